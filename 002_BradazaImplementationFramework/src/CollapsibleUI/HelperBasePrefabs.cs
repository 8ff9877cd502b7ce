/*
 * Maps prefabs configured in the inspector to UI helper classes, so code holding a helper instance
 * can find its prefab. The table is built once in Awake and exposed through a static instance.
 */
using System.Collections.Generic;
using UnityEngine;



namespace CollapsibleUI
{
    [System.Serializable]
    public class HelperBasePrefabItems
    {
        public string helperBaseType;
        public GameObject gameObject;
    }

    public class HelperBasePrefabs : MonoBehaviour
    {
        public List<HelperBasePrefabItems> items;
        private Dictionary<System.Type, GameObject> typedObjects;
        public GameObject ToggleBase;
        public Transform SelectionPanelContent;
        public static HelperBasePrefabs _instance;

        void Awake()
        {
            _instance = this;
            typedObjects = new Dictionary<System.Type, GameObject>();
            foreach(var item in items)
            {
                switch(item.helperBaseType)
                {
                    // Only the "Color" entry is mapped, to UIColorHelper. Other type strings are
                    // ignored. A second "Color" entry makes Dictionary.Add throw.
                    case "Color":
                        typedObjects.Add(typeof(UIColorHelper), item.gameObject);
                        break;
                    default:
                        break;
                }
            }
        }

        public GameObject GetHelperObject(UIHelperBase baseType)
        {
            // Matches the exact runtime type, so a subclass of UIColorHelper gets null.
            if(typedObjects.ContainsKey(baseType.GetType()))
            {
                return typedObjects[baseType.GetType()];
            }
            return null;
        }
    }
}
