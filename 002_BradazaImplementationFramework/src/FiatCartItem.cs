/*
 * Displays one purchasable coin pack: Setup writes the coin count, description and price text and,
 * when an icon texture is given, builds a centred sprite from the whole texture.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FiatCartItem : MonoBehaviour
{
    public int coins { get; private set; }
    public int price { get; private set; }

    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI ActualPrice;
    public TextMeshProUGUI CoinText;
    public Button SelectedButton;
    public Image Icon;

    private bool selected;

    private void Awake()
    {
    }

    void OnDestroy()
    {
        SelectedButton.onClick.RemoveAllListeners();
    }

    public void Setup(uint name, string description, string actualPrice, Texture2D icon)
    {
        // The n0 format adds digit grouping and no decimals, e.g. 12500 becomes "12,500 Coins"
        // under an English culture.
        CoinText.text = String.Format("{0:n0} Coins", name);
        DescriptionText.text = description;
        ActualPrice.text = actualPrice;
        if (icon != null)
        {
            Icon.sprite = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
