using UnityEngine;
using Bradaza.Utils;
using UObject = UnityEngine.Object;

namespace Bradaza.Asset
{
    public class BoneItem : ItemBase {

        /// <summary>
        /// Name of the owning rig, used to find bones that belong together.
        /// </summary>
        public string parentRig;        // belongs to this rig, helps with discovery
        public string MecanimMapping;   // human bones will be mapped to their correct slots in 
                                        // the mecanim rig based on this property
        public RigItem rigItem;

		public bool IsSupplemental = false;
		public bool IsProjected = false;
		#region REF_COUNTING
        protected int _refCount = 0;    // in process think we should use this to tell if this is still used
        #endregion

        public BoneItem() {
        }

        #region INTERNAL_METHODS

		/// <summary>
		/// Unlike the other Init overloads this sets only id and name, not parentRig.
		/// </summary>
		internal void Init(WelsaDex.Primitives.PrimitiveBone pb) {
			BradazaGuid = pb.Id;
			BradazaName = pb.Name;
		}

        internal void Init(string _guid, string _name, string _rig) {
            base.Init(_guid, _name.Trim());
            parentRig = _rig;
        }

        /// <summary>
        /// Used when a bone is found in the scene rather than loaded; the name is trimmed.
        /// </summary>
        internal void DiscoverInit(string _name, string _rig) {
            base.Init();
            BradazaName = _name.Trim();
            parentRig = _rig;
        }

        /// <summary>
        /// Destroy is deferred and only valid in play mode, so edit mode uses DestroyImmediate.
        /// </summary>
        internal void DestroyBone() {
            // Remove from application
            if (Application.isPlaying) {
                Destroy(this.gameObject);
            } else {
                DestroyImmediate(this.gameObject);
            }
        }

        internal void OnDestroy() {
            rigItem = null;
        }

        /// <summary>
        /// Expects the parent transform to carry a BoneItem; a root bone or non-bone parent fails
        /// here.
        /// </summary>
        public string ParentGuid() {
            BoneItem pBone = this.transform.parent.gameObject.GetComponent<BoneItem>();
            return pBone.BradazaGuid;
        }

        internal void ApplyPrimitiveTransform(GameObject parent) {
            // do the move only, think its OK to not check this since the PoseItem
            // doesnt have the ability to set an offset before loading so it is at identity
            gameObject.transform.SetParent(parent.transform);
        }
        #endregion
        
        #region MONO_BEHAVIOUR_METHODS
        /// <summary>
        /// Bones are drawn only when their rig turns DrawBones on.
        /// </summary>
        void OnDrawGizmos() {
            if (rigItem == null || !rigItem.DrawBones)
                return;

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, 0.005f);
        }

        void OnDrawGizmosSelected () {
            if (rigItem == null || !rigItem.DrawBones)
                return;

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, 0.005f);
        }


		#endregion

		#region REF_COUNTING

        /// <summary>
        /// Counts are not clamped, so unmatched Release calls can go negative.
        /// </summary>
        internal int Reference() {
            _refCount++;
            return _refCount;
        }

        internal int Release() {
            _refCount--;
            return _refCount;
        }

        internal int ReferenceCount() {
            return _refCount;
        }

		#endregion
    }
}
