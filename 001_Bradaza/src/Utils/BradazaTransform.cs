/*
 * Keeps a tree of bone-like nodes in which each node stores both local and world position and
 * rotation, and keeps them consistent. Each setter recomputes the other half from the parent's
 * world values and then pushes world values down through all descendants. Static builders turn a
 * rig's bone list and parent map into a graph keyed by id, or clone an existing graph and
 * overwrite local positions from a target's delta entries. A cached world-to-local matrix is
 * rebuilt only after a change has marked the node dirty.
 */
using System.Collections.Generic;
using Bradaza.Asset;
using WelsaDex.Primitives;
using UnityEngine;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace Bradaza.Utils
{
    [System.Serializable]
    public class BradazaTransform : ISerializationCallbackReceiver
    {
        public string id;
        public string name;
        /// <summary>
        /// Cached inverse of the world transform, rebuilt lazily in worldToLocalMatrix while the
        /// dirty flag below is set.
        /// </summary>
        private Matrix4x4 _worldToLocalMatrix;
        public string instanceId = BradazaUtils.GenerateGuid();

        public BradazaTransform _parent = null;
        public string parentId = null;

        /// <summary>
        /// Not serialized, so the downward links exist only as built by the parent setter.
        /// </summary>
        [System.NonSerialized]
        public List<BradazaTransform> children = new List<BradazaTransform>();

        [SerializeField] protected Vector3 _localPosition = Vector3.zero;
        [SerializeField] protected Vector3 _worldPosition = Vector3.zero;
        
        [SerializeField] protected Quaternion _localRotation = Quaternion.identity;
        [SerializeField] protected Quaternion _worldRotation = Quaternion.identity;
        
        [SerializeField] protected Vector3 _localScale = Vector3.one;
        protected bool _frozen = false;

        public bool Frozen
        {
            get => _frozen;
            set => _frozen = value;
        }

        private bool _worldToLocalMatrixDirty = true;
        
        /// <summary>
        /// Both serialization callbacks are empty, so nothing is rebuilt after loading.
        /// </summary>
        public void OnBeforeSerialize()
        {
            
        }

        public void OnAfterDeserialize()
        {
            
        }


        /// <summary>
        /// Copies raw field values without running setters, so descendants are not re-synced and
        /// the matrix is not marked dirty. The parent link, children, instanceId and frozen flag
        /// are left unchanged.
        /// </summary>
        public void CopyValues(BradazaTransform other)
        {
            _localPosition = other.localPosition;
            _worldPosition = other.position;
            _localRotation = other.localRotation;
            _worldRotation = other.rotation;
            _localScale = other.localScale;
            name = other.name;
            id = other.id;
            parentId = other.parentId;
        }


        /// <summary>
        /// Works in three passes: create every node, then link parents, then apply transforms.
        /// Linking comes before transforms so each setter sees the final parent. A throw is used
        /// instead of returning null.
        /// </summary>
        public static BradazaTransformGraph BuildHierarchyMapFromRig(PrimitiveRig rig)
        {
            if (rig == null)
            {
                Debug.LogError("PrimitiveRig rig must not be null, did this object get unserialized?");
                throw new UnityException("Invalid rig");
            }
            var map = new BradazaTransformGraph();
            map.id = rig.Id;
            
            foreach (var bone in rig.BoneList)
            {
                var node = new BradazaTransform();
                node.id = bone.Id;
                node.name = bone.Name;
                map[node.id] = node;
            }

            foreach (var entry in rig.BoneHierarchy)
            {
                // Each hierarchy entry maps a child id (key) to its parent id (value). Going
                // through the parent setter also fills the parent's children list and parentId.
                map[entry.Key].parent = map[entry.Value];
            }

            foreach (var bone in rig.BoneList)
            {
                var node = map[bone.Id];
                node._frozen = true;
                var position = new Vector3(
                    (float)bone.LocalTranslation[0], 
                    (float)bone.LocalTranslation[1], 
                    (float)bone.LocalTranslation[2]);
                // The four stored values are read in x, y, z, w order.
                var rotation = new Quaternion(
                    (float)bone.LocalRotation[0], 
                    (float)bone.LocalRotation[1],
                    (float)bone.LocalRotation[2], 
                    (float)bone.LocalRotation[3]);
                var scale = Vector3.one;
                // An empty scaling list means unit scale; a non-empty list is read as three
                // components.
                if (bone.LocalScaling.Count > 0)
                {
                    scale = new Vector3(
                        (float)bone.LocalScaling[0],
                        (float)bone.LocalScaling[1],
                        (float)bone.LocalScaling[2]);
                }

                node.localScale = scale;
                // The translation goes through the world position setter, so local position is
                // derived from the parent's current world values. Child results match the rig only
                // when BoneList lists parents before children. If a child comes first, its local
                // position is taken against a parent still at the origin, and the parent's later
                // sync shifts the child.
                node.position = position;
                node.localRotation = rotation;
                node._frozen = false;
            }

            return map;
        }

        /// <summary>
        /// Clones the source graph so the source is not edited, then replaces each listed node's
        /// local position with the entry's vector rather than adding to it.
        /// </summary>
        public static BradazaTransformGraph BuildHierarchyMapFromRig(RigTarget source, PrimitiveRigTarget target)
        {
            var map = source.graph.Clone();
            foreach (var entry in target.WorldDelta)
            {
                var node = map[entry.Key];
                var vec = entry.Value;
                var position = new Vector3(vec.X, vec.Y, vec.Z);
                node.localPosition = position;
            }
            return map;
        }

        public static BradazaTransformGraph BuildHierarchyMapFromRig(BradazaTransformGraph source, PrimitiveRigTarget target)
        {
            var map = source.Clone();
            foreach (var entry in target.WorldDelta)
            {
                var node = map[entry.Key];
                var vec = entry.Value;
                var position = new Vector3(vec.X, vec.Y, vec.Z);
                node.localPosition = position;
            }

            return map;
        }

        /// <summary>
        /// Builds a fresh graph from the rig, then applies the target's entries in the same way as
        /// the other overloads.
        /// </summary>
        public static BradazaTransformGraph BuildHierarchyMapFromRig(PrimitiveRig rig, PrimitiveRigTarget target)
        {
            var map = BuildHierarchyMapFromRig(rig);

            foreach (var entry in target.WorldDelta)
            {
                var node = map[entry.Key];
                var vec = entry.Value;
                var position = new Vector3(vec.X, vec.Y, vec.Z);
                node.localPosition = position;
            }

            return map;
        }

        /// <summary>
        /// Sets only the back-reference. Unlike the parent setter, it leaves both children lists,
        /// parentId and world values unchanged.
        /// </summary>
        public void SetParentInPlace(BradazaTransform parentNode)
        {
            _parent = parentNode;
        }

        /// <summary>
        /// Reparenting keeps local values and moves the world pose. Syncing the new parent
        /// recomputes this node's world position and rotation from its stored local ones.
        /// </summary>
        public BradazaTransform parent
        {
            get => _parent;
            set
            {
                if (_parent != null)
                {
                    if (_parent.children.Contains(this))
                    {
                        _parent.children.Remove(this);
                        _parent.SyncChildren(_parent);
                    }
                }

                _parent = value;
                if (!_parent.children.Contains(this))
                {
                    _parent.children.Add(this);
                    _parent.SyncChildren(_parent);
                }
                parentId = _parent.id;
            }
        }

        /// <summary>
        /// Scale is stored and passed on to syncing, but world positions and rotations never use
        /// it.
        /// </summary>
        public Vector3 localScale
        {
            get => _localScale;
            set
            {
                _localScale = value;
                SyncChildren(this);
            }
        }

        public Vector3 localPosition
        {
            get => _localPosition;
            set
            {
                _localPosition = value;
                var pos = parent != null ? parent.position : Vector3.zero;
                var rot = parent != null ? parent.rotation : Quaternion.identity;
                // Example: a parent at (1,0,0) rotated 90° about Y, with local (0,0,1), gives
                // world (2,0,0).
                _worldPosition = pos + rot * _localPosition;
                SyncChildren(this);
            }
        }

        public Vector3 position
        {
            get => _worldPosition;
            set
            {
                _worldPosition = value;
                var pos = parent != null ? parent.position : Vector3.zero;
                // This is the inverse of the localPosition setter: world (2,0,0) under that same
                // parent gives back local (0,0,1).
                _localPosition = Quaternion.Inverse(parent != null ? parent.rotation : Quaternion.identity) * (_worldPosition - pos);
                SyncChildren(this);
            }
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set
            {
                _localRotation = value;
                var rot = parent != null ? parent.rotation : Quaternion.identity;
                _worldRotation = rot * _localRotation;

                // World position depends only on the parent and local position, and is refreshed
                // here from the parent's current values.
                _worldPosition = (parent != null ? parent.position : Vector3.zero) + rot * _localPosition;
                SyncChildren(this);
            }
        }

        public Quaternion rotation
        {
            get => _worldRotation;
            set
            {
                // The rotation change from the old world rotation to the new one, used to swing
                // the position when not frozen.
                var deltaRotation = value * Quaternion.Inverse(_worldRotation);

                _worldRotation = value;
                var rot = parent != null ? parent.rotation : Quaternion.identity;
                _localRotation = Quaternion.Inverse(rot) * _worldRotation;
                if (!_frozen)
                {
                    // Rotates the world position about the world origin, not about the parent.
                    // Example: a node at (1,0,0) turned from identity to 90° about Y moves to
                    // (0,0,-1). The position setter then recomputes local position and syncs
                    // descendants.
                    position = deltaRotation * position;
                }
                else
                {
                    // When frozen, the world position stays put and only local position is
                    // recomputed against the parent.
                    _localPosition = Quaternion.Inverse(rot) * (_worldPosition - (parent != null ? parent.position : Vector3.zero));
                }

                SyncChildren(this);
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                if (_worldToLocalMatrixDirty)
                {
                    _worldToLocalMatrix = default;
                    // Scale is fixed at one, matching how world values ignore localScale.
                    _worldToLocalMatrix.SetTRS(position, rotation, Vector3.one);
                    _worldToLocalMatrix = _worldToLocalMatrix.inverse;
                    _worldToLocalMatrixDirty = false;
                }

                return _worldToLocalMatrix;
            }
        }

        /// <summary>
        /// Each descendant's world position becomes the parent's world position plus its own local
        /// position rotated by the parent's world rotation, with no scale applied, and its world
        /// rotation is the parent's world rotation times its local rotation. For example, an
        /// unrotated parent at (1,2,3) with child local (0,1,0) gives (1,3,3). Recursion goes as
        /// deep as the tree.
        /// </summary>
        protected void SyncChildren(BradazaTransform currentTransform)
        {
            // Every setter ends here, so this is the point where the cached matrix of the changed
            // node and each descendant is invalidated.
            currentTransform._worldToLocalMatrixDirty = true;
            var pos = currentTransform._worldPosition;
            foreach (var node in currentTransform.children)
            {
                node._worldToLocalMatrixDirty = true;
                // Writes fields directly instead of using setters, so each descendant's local
                // values are kept as they are and only world values change.
                node._worldPosition = pos + currentTransform._worldRotation * node._localPosition;
                node._worldRotation = currentTransform._worldRotation * node._localRotation;
                if (node.children.Count > 0)
                {
                    SyncChildren(node);
                }
            }
        }

        public int childCount => children.Count;

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            // Goes through the rotation setter, so the frozen rule and position swing apply here
            // too.
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Follows parent links to the top; a node without a parent returns itself.
        /// </summary>
        public BradazaTransform root
        {
            get
            {
                var currentTransform = this;
                while (currentTransform.parent != null)
                {
                    currentTransform = currentTransform.parent;
                }

                return currentTransform;
            }
        }
    }
}
