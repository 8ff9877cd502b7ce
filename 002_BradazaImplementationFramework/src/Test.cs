/*
 * On start, converts the colour lists set in the Inspector into RGBA hex strings grouped per ID,
 * registers them in ColorData, and then passes itemLists to the selection panel. ColorTemp and
 * ColorTempItem are serializable holders, so these nested lists can be edited in the Inspector.
 * _instance ends up pointing at the last Test whose Start ran.
 */
using BradazaImplementationFramework;
using CollapsibleUI;
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class ColorTemp{
    public string idName;
    public List<ColorTempItem> colors;
}
[System.Serializable]
public class ColorTempItem
{
    public List<Color> colorsItems;
}


public class Test : MonoBehaviour
{
    public SelectionPanelManager selectionPanel;
    public List<string> itemLists;
    public List<ColorTemp> colorData;
    public static Test _instance;
    void Start()
    {
        _instance = this;
        foreach(ColorTemp data in colorData)
        {
            string id = data.idName;
            // This local shadows the field of the same name; inside the loop it holds only the
            // current ID's groups.
            List<List<string>> colorData = new List<List<string>>();
            foreach(ColorTempItem item in data.colors)
            {
                List<string> colors = new List<string>();
                foreach(Color c in item.colorsItems)
                {
                    // Gives eight hex digits with no leading '#'; for example, opaque red becomes
                    // FF0000FF.
                    string HTMLCode = ColorUtility.ToHtmlStringRGBA(c);
                    colors.Add(HTMLCode);
                }
                colorData.Add(colors);
            }
            ColorData.AddColors(data.idName, colorData);
        }
        selectionPanel.ApplyCategorySetup(itemLists);
    }

    
    void Update()
    {
        
    }
}
