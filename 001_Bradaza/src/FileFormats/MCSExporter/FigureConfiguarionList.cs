/*
 * Holds a list of blendshape display, male and female names and round-trips it through indented
 * JSON with Unity's JsonUtility. The file constructor parses into a temporary instance and copies
 * its list. The parameterless constructor starts with an empty list.
 */
using Bradaza.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Bradaza.FileFormats.MCSExporter
{
    [Serializable]
    class BlendShapeFileList
    {
        public List<BlendShapeFileData> blendShapeData;

        public BlendShapeFileList(string filePath)
        {
            string jsonString = File.ReadAllText(filePath);

            BlendShapeFileList data = JsonUtility.FromJson<BlendShapeFileList>(jsonString);
            this.blendShapeData = data.blendShapeData;
        }

        public BlendShapeFileList() => blendShapeData = new List<BlendShapeFileData>();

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
    }

    [System.Serializable]
    class BlendShapeFileData
    {
        public string DisplayName;
        public string MaleName;
        public string FemaleName;
    }
}
