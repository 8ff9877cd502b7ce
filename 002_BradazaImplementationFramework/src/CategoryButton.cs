using CollapsibleUI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CategoryButton : MonoBehaviour
{

    public List<Image> Images;
    public Text textItem;

    /// <summary>
    /// Applies one sprite to every image in Images. An empty list changes nothing.
    /// </summary>
    public void SetIcon(Sprite sprite)
    {
        foreach(Image image in Images)
        {
            image.sprite = sprite;
        }
    }
        
    public void SetText(string text)
    {
        // textItem is optional, and without it no text is set.
        if(textItem!=null)
        {
            textItem.text = text;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
