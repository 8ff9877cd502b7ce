/*
 * Cycles one Material through a list of presets. Next and Previous move currentId with
 * wrap-around. When affectMaterial is set, swapValues then writes the preset's textures and
 * colours to the named shader properties, but only those whose use flag is on.
 */
using System.Collections.Generic;
using UnityEngine;







public class UNOToggler_Material : MonoBehaviour
{

    /// <summary>
    /// Each use flag decides whether its texture or colour is written. Properties with the flag off
    /// keep whatever the previous preset set.
    /// </summary>
    [System.Serializable]
    public class materialData
    {
        public Texture2D texture1;
        public bool useTexture1;
        public Texture2D texture2;
        public bool useTexture2;
        public bool useColor1;
        public bool useColor2;
        public Color color1 = Color.white;
        public Color color2 = Color.white;
    }

    public Material affectMaterial;
    /// <summary>
    /// These property names are passed straight to SetTexture and SetColor, so they must match the
    /// shader's property names.
    /// </summary>
    public string texture1Property = "_MainTex";
    public string texture2Property = "_DecalTex";
    public string color1Property = "_Color";
    public string color2Property = "_Color2";
    public bool startWithId;
    public int currentId;
    public List<materialData> matValues;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Next()
    {
        if (currentId >= matValues.Count - 1)
        {
            currentId = 0;
        }
        else
        {
            currentId++;
        }
        // currentId advances even when affectMaterial is null, so the next applied preset follows
        // from the moved index.
        if (affectMaterial != null)
        {
            swapValues();
        }
    }

    public void Previous()
    {
        // currentId 0 wraps to Count - 1.
        if (currentId <= 0)
        {
            currentId = matValues.Count - 1;
        }
        else
        {
            currentId--;
        }
        if(affectMaterial != null)
        {
            swapValues();
        }
    }
    public void ActivateArrayId(int number)
    {
    }

    void swapValues()
    {
        // Reads matValues[currentId], so the list must not be empty when a material is assigned.
        if (matValues[currentId].useTexture1 == true)
        {
            affectMaterial.SetTexture(texture1Property, matValues[currentId].texture1);
        }
        if (matValues[currentId].useTexture2== true)
        {
            affectMaterial.SetTexture(texture2Property, matValues[currentId].texture2);
        }
        if (matValues[currentId].useColor1 == true)
        {
            affectMaterial.SetColor(color1Property, matValues[currentId].color1);
        }
        if (matValues[currentId].useColor2 == true)
        {
            affectMaterial.SetColor(color2Property, matValues[currentId].color2);
        }
    }

}
