/*
 * Holds a GameObject together with MeshRenderer and MeshFilter references.
 */
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Utils
{
    public class Quad
    {
        public GameObject gameObject;

        public MeshRenderer meshRenderer;
        public MeshFilter meshFilter;
    }
}
