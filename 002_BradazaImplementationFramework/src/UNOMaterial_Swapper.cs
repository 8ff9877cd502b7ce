/*
 * Swaps materials on renderers from named lists. ActivateArrayId puts a chosen material from a
 * named set into one slot of this object's own renderer. Next and Previous step every set that has
 * a target object one place forward or back, wrapping at the ends, and write into that target's
 * affectsMaterialsId slot. Update watches a single hotkey and records an index in hotkeyMatId.
 */
using System.Collections.Generic;
using UnityEngine;






public class UNOMaterial_Swapper : MonoBehaviour
{


    /// <summary>
    /// activeId is the index in materials last applied. affectsMaterialsId is the renderer slot
    /// that Next and Previous overwrite on affectGameObject.
    /// </summary>
    [System.Serializable]
    public class MatListData
    {
        public string matSetName;
        public GameObject affectGameObject;
        public int activeId;
        public int affectsMaterialsId;
        public Material[] materials;
    }
    public bool showDebug;
    public int useMaterialSet;
    [HideInInspector]
    public int hotkeyMatId;
    public List<MatListData> materialSets;
    bool hotkeyUsed;
    string hotkeyUseGroup;
    KeyCode hotkeyTemp;
    public KeyCode useHotkey = KeyCode.Escape;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.anyKeyDown)
        {
            // The same key is tested on every pass, so one press leaves hotkeyMatId at the last
            // index, materialSets.Count - 1.
            for (int x = 0; x < materialSets.Count; x++)
            {
                hotkeyTemp = useHotkey;
                if (Input.GetKeyDown(hotkeyTemp))
                {
                    hotkeyMatId = x;
                }

            }
        }
    }

    /// <summary>
    /// Only the first set whose name matches is used, because of the break. A set with an empty
    /// materials array changes nothing. Both materialGroupNumber and rendererMaterial must be valid
    /// indexes.
    /// </summary>
    public void ActivateArrayId(string materialGroup, int materialGroupNumber, int rendererMaterial)
    {
        for (int i = 0; i < materialSets.Count; i++)
        {
            if (materialSets[i].matSetName == materialGroup)
            {
                if (materialSets[i].materials.Length > 0)
                {
                    // This targets this object's renderer, not the set's affectGameObject. The
                    // array is edited and then assigned back so the renderer receives the change.
                    Material[] mats = GetComponent<Renderer>().sharedMaterials;
                    Material tempMat = materialSets[i].materials[materialGroupNumber];
                    mats[rendererMaterial] = tempMat;
                    GetComponent<Renderer>().sharedMaterials = mats;
                    // activeId is taken from materialGroupNumber.
                    materialSets[i].activeId = materialGroupNumber;

                }
                break;
            }
        }
    }
    public void Next()
    {
        for (int i = 0; i < materialSets.Count; i++)
        {
            if (materialSets[i].affectGameObject != null)
            {
                Material[] mats = materialSets[i].affectGameObject.GetComponent<Renderer>().sharedMaterials;
                // Wraps forward. With 3 materials, activeId 1 becomes 2 and activeId 2 becomes 0,
                // so the ids cycle 0, 1, 2, 0.
                if (materialSets[i].activeId > materialSets[i].materials.Length - 2)
                {
                    materialSets[i].activeId = 0;
                }
                else
                {
                    materialSets[i].activeId++;
                }

                Material tempMat = materialSets[i].materials[materialSets[i].activeId];
                mats[materialSets[i].affectsMaterialsId] = tempMat;
                // Writes through materials, whereas ActivateArrayId writes sharedMaterials.
                mats = materialSets[i].affectGameObject.GetComponent<Renderer>().materials = mats;
            }
        }
    }

    public void Previous()
    {
        for (int i = 0; i < materialSets.Count; i++)
        {
            if (materialSets[i].affectGameObject != null)
            {
                Material[] mats = materialSets[i].affectGameObject.GetComponent<Renderer>().sharedMaterials;
                // Wraps backward. With 3 materials, activeId 0 becomes 2.
                if (materialSets[i].activeId < 1)
                {
                    materialSets[i].activeId = materialSets[i].materials.Length - 1;
                }
                else
                {
                    materialSets[i].activeId--;
                }

                Material tempMat = materialSets[i].materials[materialSets[i].activeId];
                mats[materialSets[i].affectsMaterialsId] = tempMat;
                mats = materialSets[i].affectGameObject.GetComponent<Renderer>().materials = mats;
            }
        }
    }
}
