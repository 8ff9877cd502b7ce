/*
 * Displays one saved payment card in a list: SetupCC stores its identifiers and shows the last
 * four digits with a sprite chosen by card type, and the delete button hands the item itself to
 * the billing settings for removal.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditCardItem : MonoBehaviour
{
    public bool isSelected { get; private set; }

    public List<CreditCardItemSprite> CreditCardItemSprites;
    public Image SpriteDisplay;
    public TextMeshProUGUI NumberText;
    public GameObject Selected;
    public Button DeleteBtn;
    public Button SelectedBtn;
    public ulong idUsed;
    public string stringId;
    public string lastFour;
    public FiatViewCreditCardList parentControl;
    public SettingsBilling settingsBilling;

    public void SetupCC(string last4, CreditCardType type, ulong id, string stringid)
    {
        idUsed = id;
        lastFour = last4;
        stringId = stringid;
        NumberText.text = "ending in " + last4;
        // The first entry in CreditCardItemSprites whose type matches is used, so later entries
        // with the same type are ignored.
        var theType = CreditCardItemSprites.Where(a => a.type == type).FirstOrDefault();
        SpriteDisplay.sprite = theType.sprite;
    }

    void Start()
    {
        DeleteBtn.onClick.AddListener(DeleteBtnSelected);
    }

    void DeleteBtnSelected()
    {
        settingsBilling.RemoveCard(this);
    }

    void OnDestroy()
    {
        // Both buttons' listeners are dropped on destruction so no click handler outlives the
        // item.
        SelectedBtn.onClick.RemoveAllListeners();
        DeleteBtn.onClick.RemoveAllListeners();
    }

    void ItemDeselected()
    {
        isSelected = false;
        Selected.SetActive(false);
    }
}

[System.Serializable]
public class CreditCardItemSprite
{
    public CreditCardType type;
    public Sprite sprite;
}
