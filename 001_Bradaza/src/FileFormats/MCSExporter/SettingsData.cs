namespace Bradaza.FileFormats.MCSExporter {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One texture slot the export writes out: Type is the shader property ("_MainTex") and Size
    /// the largest side its texture is written at.
    /// </summary>
    [Serializable]
    class MaterialMapTypeData
    {
        public string Type;
        public int Size = 1024;
    }

    /// <summary>
    /// Export settings of a figure configuration, read by JsonUtility from the configuration file
    /// (FigureConfiguarionData.SettingData); a new one holds the defaults below.
    /// </summary>
    [Serializable]
    class SettingsData
    {
        /// <summary>
        /// File-name suffix of each exported texture slot, e.g. "Body" + "_Albedo".
        /// </summary>
        public static Dictionary<string, string> MatTypeNameMap = new Dictionary<string, string>()
        {
            { "_MainTex", "_Albedo" },
            { "_BumpMap", "_Normal" },
            { "_MetallicGlossMap", "_Metallic" },
            { "_OcclusionMap", "_Occlusion" },
            { "_EmissionMap", "_Emission" },
            { "_SpecGlossMap", "_Specular" },
            { "_ParallaxMap", "_Height" },
        };

        public List<MaterialMapTypeData> MaterialMapTypes = new List<MaterialMapTypeData>()
        {
            new MaterialMapTypeData() { Type = "_MainTex" },
            new MaterialMapTypeData() { Type = "_BumpMap" },
            new MaterialMapTypeData() { Type = "_MetallicGlossMap" },
        };
        public bool SimplifyNames = false;
        public bool AtlasTextures = false;
        public bool CombineMesh = false;
        public bool EmbedTextures = false;
        public int MaxTriCount = 20000;
    }
}
