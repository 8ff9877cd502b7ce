namespace Bradaza.Asset
{
    using Bradaza.Serialization;
    using Bradaza.Utils;
    using WelsaDex.Primitives;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    internal class PrimitiveEditorUtils
    {
#if UNITY_EDITOR

        private class ShaderPropertyInfo
        {
            public enum PropertyType
            {
                Color,
                Float,
                TexEnv,
                Vector
            }

            public string Name { get; set; }
            public PropertyType Type { get; set; }
            public bool Linear { get; set; }
        }

        /// <summary>
        /// This function is only for use in development and should only be called within unity editor and used carefully
        /// </summary>
        public static PrimitiveMaterial ConvertUnityMaterialToPrimitiveMaterial(Material mat, SerializableDictionary<string, string> textureSlotToGuid = null, bool convertTexturesToSourcePNG = true)
        {
            var shader = mat.shader;

            List<ShaderPropertyInfo> shaderPropertyInfos = new List<ShaderPropertyInfo>();
            if (shader.name == "Bradaza/StandardColorCustomize")
            {
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_Cutoff", Type = ShaderPropertyInfo.PropertyType.Float });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_BaseTexture", Type = ShaderPropertyInfo.PropertyType.TexEnv });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_MainTex", Type = ShaderPropertyInfo.PropertyType.TexEnv });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_BumpMap", Type = ShaderPropertyInfo.PropertyType.TexEnv, Linear = true });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_IdTex", Type = ShaderPropertyInfo.PropertyType.TexEnv });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_MetalSmoothAOEmissiveTex", Type = ShaderPropertyInfo.PropertyType.TexEnv });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_Color0", Type = ShaderPropertyInfo.PropertyType.Color });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_Color1", Type = ShaderPropertyInfo.PropertyType.Color });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_Color2", Type = ShaderPropertyInfo.PropertyType.Color });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_EmissionColor", Type = ShaderPropertyInfo.PropertyType.Color });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_SmoothnessMin", Type = ShaderPropertyInfo.PropertyType.Float });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_Smoothnessmax", Type = ShaderPropertyInfo.PropertyType.Float });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "_texcoord", Type = ShaderPropertyInfo.PropertyType.TexEnv });
                shaderPropertyInfos.Add(new ShaderPropertyInfo() { Name = "__dirty", Type = ShaderPropertyInfo.PropertyType.Float });
            }
            else
            {
                Debug.LogError($"ConvertUnityMaterialToPrimitiveMaterial - Shader:{shader.name} is support with runtime authoring");
                throw new Exception("ConvertUnityMaterialToPrimitiveMaterial failed");
            }

            PrimitiveMaterial matResult = new PrimitiveMaterial() { Id = BradazaUtils.GenerateGuid(), Name = mat.name, NodeName = mat.shader.name };

            int shaderPropertiesCount = shaderPropertyInfos.Count;
            for(int i=0;i<shaderPropertiesCount; ++i)
            {
                var name = shaderPropertyInfos[i].Name;
                switch (shaderPropertyInfos[i].Type)
                {
                    case ShaderPropertyInfo.PropertyType.Color:
                    {
                        var newcColor = new PrimitiveColor();
                        var c = mat.GetColor(name);
                        newcColor.R = c.r;
                        newcColor.G = c.g;
                        newcColor.B = c.b;
                        newcColor.A = c.a;
                        matResult.PropertyColors.Add(name, newcColor);
                        break;
                    }
                    case ShaderPropertyInfo.PropertyType.Float:
                    {
                        matResult.PropertyFloats.Add(name, mat.GetFloat(name));
                        break;
                }
                    case ShaderPropertyInfo.PropertyType.TexEnv:
                    {
                        var texEnv = new PrimitiveMaterialTexture();
                        var texture2d = mat.GetTexture(name) as Texture2D;
                        var scale = mat.GetTextureScale(name);
                        var offset = mat.GetTextureOffset(name);
                        var scaleV2 = new PrimitiveVector2();
                        var offsetV2 = new PrimitiveVector2();
                        scaleV2.X = scale.x;
                        scaleV2.Y = scale.y;
                        offsetV2.X = offset.x;
                        offsetV2.Y = offset.y;
                        texEnv.Scale = scaleV2;
                        texEnv.Offset = offsetV2;

                        var textureContainer = new PrimitiveTextureContainer();
                        if (texture2d != null)
                        {
                            string texGuid = null;
                            if (textureSlotToGuid != null)
                            {
                                if (!textureSlotToGuid.TryGetValue(name, out texGuid))
                                {
                                    Debug.LogWarning("Requested name is missing from map, generating new one instead");
                                    texGuid = BradazaUtils.GenerateGuid();
                                }
                            }
                            else
                            {
                                texGuid = BradazaUtils.GenerateGuid();
                            }

                            textureContainer.ConvertFromTexture2D(texture2d, texGuid, convertTexturesToSourcePNG, shaderPropertyInfos[i].Linear);
                            ReferencePool.Push(textureContainer.TextureData.Id, typeof(PrimitiveTextureContainer), textureContainer);
                            texEnv.TextureId = textureContainer.TextureData.Id;
                        }

                        matResult.PropertyTextures.Add(name, texEnv);
                        break;
                    }
                    case ShaderPropertyInfo.PropertyType.Vector:
                    {
                        var newVector4 = new PrimitiveVector4();
                        var v = mat.GetVector(name);
                        newVector4.X = v.x;
                        newVector4.Y = v.y;
                        newVector4.Z = v.z;
                        newVector4.W = v.w;
                        matResult.PropetryVectors.Add(name, newVector4);
                        break;
                    }
                    default:
                    {
                        continue;
                    }
                }
            }

            var keywords = mat.shaderKeywords;
            foreach(var i in keywords)
                matResult.UnityKeywords.Add(i);

            string[] DefaultTags30 = new string[]
            {
                "Queue",
                "RenderType",
                "DisableBatching",
                "ForceNoShadowCasting",
                "IgnoreProjector",
                "CanUseSpriteAtlas",
                "PreviewType",
                "LightMode",
                "PassFlags",
                "RequireOptions",
            };

            foreach(var switchTag in DefaultTags30)
            {
                var tagResult = mat.GetTag(switchTag, true, "NotFoundInShader");
                if(tagResult != "NotFoundInShader")
                    matResult.UnityTags.Add(switchTag, tagResult);
            }

            return matResult;
        }
#endif
        public PrimitiveEditorUtils() {}

    }
}
