/*
 * Caches one post-processing Material per shader name, creating it on first request and destroying
 * all cached materials on Dispose.
 */
namespace UnityEngine.PostProcessing
{
    using System;
    using System.Collections.Generic;

    using Object = UnityEngine.Object;

    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// Example: "Hidden/Example/Blur" gets the name "PostFX - Blur"; a name with no '/' is used
        /// whole, because LastIndexOf returns -1. An unknown shader throws ArgumentException and
        /// nothing is cached.
        /// </summary>
        public Material Get(string shaderName)
        {
            Material material;
            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                // DontSave keeps the material out of saved scenes and stops Unity from unloading
                // it with a scene, so Dispose has to destroy it.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            // Clear all default shaders from the dictionary and destroy them
            var enumerator = m_Materials.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var material = enumerator.Current.Value;
                GraphicsUtils.Destroy(material);
            }

            // Cleared after destroying, so a later Get builds fresh materials instead of returning
            // destroyed ones.
            m_Materials.Clear();
        }
    }    
}
