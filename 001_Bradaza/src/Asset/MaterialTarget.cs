/*
 * Serializable data record that names a mesh and submesh by id and holds two blending functions,
 * tint settings and a Unity Material, with no logic of its own.
 */
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset
{
    [System.Serializable]
    public class MaterialTarget
    {
        public string                       meshId;
        public string                       submeshId;
        public BlendingFunction             materialBlendingFunction;
        public BlendingFunction             materialBlendingFunctionNormal;
        /// <summary>
        /// New instances start with Normal tint and the disable flag false.
        /// </summary>
        public TintMode                     materialTintMode = TintMode.Normal;
        public bool                         materialTintUserChoiceDisabled = false;

        [SerializeField]
        public Material                     unityMaterial;
    }
}
