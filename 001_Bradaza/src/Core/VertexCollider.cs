/*
 * On Awake, even in edit mode, adds a sphere collider of radius 0.001 to its object and exposes an
 * integer index.
 */
using System;
using UnityEngine;

namespace Bradaza.Core
{
    [ExecuteInEditMode]
    [Obsolete]
    public class VertexCollider : MonoBehaviour
    {
        private SphereCollider sc = null;

        public int index = 0;

        private void Awake()
        {
            sc = gameObject.AddComponent<SphereCollider>();
            sc.radius = 0.001f;
        }
    }
}
