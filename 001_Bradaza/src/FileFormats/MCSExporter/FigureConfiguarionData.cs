/*
 * Holds a figure's bone and blendshape settings and loads or saves them as JSON with Unity's
 * JsonUtility. The loading constructors parse into a temporary instance and copy only BoneItems,
 * BlendshapeItems and SettingData, so BoneSnapshot is still null afterwards. Bone lookups by name
 * go through a lowercase dictionary, built once from BoneSnapshot on the first query.
 */
namespace Bradaza.FileFormats.MCSExporter {
    using Bradaza.Tools;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    [System.Serializable]
    class FigureConfiguarionData
    {
        public List<BoneItem> BoneItems;
        public List<BlendshapeItem> BlendshapeItems;
        public SettingsData SettingData;
        public BoneSnapshot BoneSnapshot = null;

        /// <summary>
        /// Built lazily and never rebuilt, so names added to BoneSnapshot after the first lookup
        /// are not found.
        /// </summary>
        protected Dictionary<string, int> _boneSnapshotNameToSlot = null;

        public FigureConfiguarionData(string json)
        {
            FigureConfiguarionData data = JsonUtility.FromJson<FigureConfiguarionData>(json);
            this.BoneItems = data.BoneItems;
            this.BlendshapeItems = data.BlendshapeItems;
            this.SettingData = data.SettingData;

        }

        /// <summary>
        /// A call with only a string binds to the JSON constructor above, so the bool must be
        /// passed for the string to be read as a file path.
        /// </summary>
        public FigureConfiguarionData(string filePath, bool useFilePath = true)
        {
            string jsonString = File.ReadAllText(filePath);

            FigureConfiguarionData data = JsonUtility.FromJson<FigureConfiguarionData>(jsonString);
            this.BoneItems = data.BoneItems;
            this.BlendshapeItems = data.BlendshapeItems;
            this.SettingData = data.SettingData;
        }

        public FigureConfiguarionData()
        {
            this.BoneItems = new List<BoneItem>();
            this.BlendshapeItems = new List<BlendshapeItem>();
            this.SettingData = new SettingsData();
        }
        /// <summary>
        /// Returns the position of name in BoneSnapshot.names, matched without regard to case, or
        /// -1 when there is no snapshot or no match. If names are ["Hip", "hip"], "HIP" returns 1,
        /// because the later duplicate overwrites the earlier one.
        /// </summary>
        public int GetBoneIndexFromSnapshot(string name)
        {
            int slotIdx = -1;

            if (BoneSnapshot == null)
            {
                return slotIdx;
            }


            if (_boneSnapshotNameToSlot == null)
            {
                _boneSnapshotNameToSlot = new Dictionary<string, int>();

                for (int idx = 0; idx < BoneSnapshot.names.Count; ++idx)
                {
                    string n = BoneSnapshot.names[idx].ToLower();
                    Debug.LogError($"Name: {n} => {idx}");

                    _boneSnapshotNameToSlot[n] = idx;
                }
            }

            if (!_boneSnapshotNameToSlot.TryGetValue(name.ToLower(), out slotIdx))
            {
                return -1;
            }

            Debug.Log($"Bone: {name} => {slotIdx}");

            return slotIdx;
        }

        public string SerializeData()
        {
            string json = JsonUtility.ToJson(this, true);
            return json;
        }

        public void SerializeAndSaveToFile(string path)
        {
            string json = JsonUtility.ToJson(this, true);
            File.WriteAllText(path, json);
        }

        /// <summary>
        /// Writes the JSON fields into dataObject, not into this instance.
        /// </summary>
        public void DeSerialize(FigureConfiguarionData dataObject, string json)
        {
            JsonUtility.FromJsonOverwrite(json, dataObject);
        }
    }

    [System.Serializable]
    internal class BoneItem
    {
        public string name;
        public bool keep;
        public string NewName;
        public int index;
        public bool Straighten;
        public string ParentName;
        public Vector3 poseRotation;
        public Vector3 straightRot;
        public Vector3 bakeOutOffset;
        public Vector3 preRotation;
        public Vector3 nonScaleOffset = Vector3.zero;
    }

    [System.Serializable]
    internal class BlendshapeItem
    {
        public string baseName;
        public string maleName;
        public string femaleName;
        public string displayName;
        public string NewName;
        public bool keep;
    }
}
