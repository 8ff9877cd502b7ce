/*
 * Keeps one shared pool of Unity meshes together with a map from pool key to the MeshItem that
 * supplied it. Insert(string, MeshItem) fills both, and Snapshot depends on that because it reads
 * the map by key. CacheAvatarMeshs and Snapshot both copy a mesh with Instantiate and store the
 * copy under a key that BradazaGuid builds from several strings. SwapMesh points an item and its
 * renderer at any mesh already in the pool.
 */
using Bradaza.Asset;
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace Bradaza.Utils
{
    [Serializable]
    class PoolMesh : Pool<Mesh>
    {
        /// <summary>
        /// Created lazily by Instance and read by Ready, both under the base class's _instanceLock.
        /// </summary>
        protected static PoolMesh _instance = null;
        /// <summary>
        /// Filled by Insert(string, MeshItem) and by Snapshot; Snapshot throws KeyNotFoundException
        /// for a key never added here.
        /// </summary>
        public Dictionary<string, MeshItem> meshItemReference = new Dictionary<string, MeshItem>();
        /// <summary>
        /// derived class should always override this function to declare itself as an singleton
        /// </summary>
        new public static PoolMesh Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so two threads can't
                // each build a pool.
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new PoolMesh();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// whether singleton is ready
        /// </summary>
        public new static bool Ready
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance != null;
                }
            }
        }

        /// <summary>
        /// ovride insert to cache Unity Mesh.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public int Insert(string key, MeshItem item)
        {

            // On a duplicate key the first MeshItem stays mapped, but the mesh is still passed to
            // the base Insert, whose int result is returned.
            if (!meshItemReference.ContainsKey(key))
                meshItemReference.Add(key, item);

            return Insert(key, item.UnityMesh);
        }

        public void CacheAvatarMeshs(string key, MeshItem item)
        {

            // Hack for face base and other meshes since face meshes are morphable by avatar BS
            AvatarItem parentAvatar = item.GetComponentInParent<AvatarItem>();
            // Only items under an AvatarItem whose morphable manager has a rig target get a
            // private mesh copy; all other items are left untouched.
            if (parentAvatar != null && parentAvatar.MorphableManager.HasRigTarget())
            {
                var guids = new List<string>();
                guids.Add(item.BradazaGuid);
                guids.Add(parentAvatar.MorphableManager.cachedMorphableGUID.ToString());
                // The copy's key combines the item's own guid with the avatar's cached morphable
                // guid.
                BradazaGuid strkey = new BradazaGuid(guids);

                Mesh meshCopy = GameObject.Instantiate(item.UnityMesh);
                string lastGuid = item.meshCopyGuid;
                meshCopy.name = item.UnityMesh.name + "_" + strkey.ToString();
                // The renderer, rigTargetGUID, UnityMesh and meshCopyGuid all move to the copy
                // before it is inserted, so Insert maps the new key to the updated item.
                item.SMR.sharedMesh = meshCopy;
                item.rigTargetGUID = strkey.ToString();
                item.UnityMesh = meshCopy;
                item.meshCopyGuid = strkey.ToString();
                Insert(strkey.ToString(), item);

                // The copy in memory we want to release
                string cacheKey = lastGuid != null ? lastGuid : item.BradazaGuid;
                // Release mem of the mesh we're replacing.
                Release(cacheKey);
            }

        }

        // Necessary to trigger Rebuild when changing morphable post load.
        public void Snapshot(string key)
        {

            Mesh originalMesh = null;
            this.Get(key, out originalMesh);

            // Throws if key was never added through Insert(string, MeshItem).
            var originalItem = meshItemReference[key];
            List<MeshItem.BlendShapData> blendShapeDataList = originalItem.GetBlendshapData();

            var guids = new List<string>();
            guids.Add(key);
            // The snapshot key is built from the source key followed by every blend shape name, in
            // list order.
            foreach (var blendshapeItem in blendShapeDataList)
            {
                guids.Add(blendshapeItem.name);
            }
            BradazaGuid strkey = new BradazaGuid(guids);
            Mesh meshCopy = GameObject.Instantiate(originalMesh);
            meshCopy.name = originalMesh.name + "_" + strkey.ToString();
            Insert(strkey.ToString(), meshCopy);

            // The snapshot key maps to the same MeshItem as the source key, so a lookup by either
            // key reaches the same item.
            if (!meshItemReference.ContainsKey(strkey.ToString()))
            {
                meshItemReference.Add(strkey.ToString(), meshItemReference[key]);
            }
        }
        public void SwapMesh(MeshItem meshItem, string meshKey)
        {
            Mesh outMesh = null;
            // If meshKey isn't pooled, the error is logged and meshItem keeps its current mesh.
            if (!Get(meshKey, out outMesh))
            {
                UnityEngine.Debug.LogError("Unable to Revert to snapshot: Mesh was not found in PoolMesh");
                return;
            }

            meshItem.UnityMesh = outMesh;
            meshItem.SMR.sharedMesh = outMesh;
        }


    }
}
