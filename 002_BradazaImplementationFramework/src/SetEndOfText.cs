/*
 * Moves this object's RectTransform sideways to the left or right edge of a TextMeshPro text's
 * bounds, either when SetPosition is called or once on the next frame after go is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetEndOfText : MonoBehaviour
{
    public bool go = false;
    public bool doMin = false;
    public TextMeshProUGUI MainItemToFollow = null;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void SetPosition()
    {
        // Rebuilds the text mesh first so textBounds matches the current text rather than the last
        // rendered one.
        MainItemToFollow.ForceMeshUpdate();
        var rect = GetComponent<RectTransform>();
        if (doMin)
        {
            rect.anchoredPosition = new Vector2(MainItemToFollow.textBounds.min.x, rect.anchoredPosition.y);
        }
        else
        {
            rect.anchoredPosition = new Vector2(MainItemToFollow.textBounds.max.x, rect.anchoredPosition.y);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (go)
        {
            go = false;
            SetPosition();
        }
    }
}
