/*
 * Captures and drives bone poses on a rig. PoseTarget holds each bone's local position and
 * rotation, keyed by bone id. PoseItem sits on the same GameObject as its RigItem and keeps two of
 * them: a snapshot of the bones taken in Awake, and a target to apply. Activate writes the target
 * onto the bone transforms, and Deactivate writes the snapshot back. OnDestroy calls Deactivate by
 * default, so a destroyed pose leaves the rig as it found it.
 */
using System;												// for collections
using System.Collections.Generic;							// for collections
using UnityEngine;											// for all of Unity!
using WelsaDex.Primitives;
using Bradaza.Utils.ExtensionMethods;
using UObject = UnityEngine.Object;

namespace Bradaza.Asset
{
///<summary>
/// container for all the target data for a single pose
/// which includes a reference guid
///</summary>
[Serializable]
public class PoseBoneTarget {
    public string boneId;
    public Vector3 localPosition;
    public Quaternion localRotation;
    /// <summary>
    /// Index of the bone in the rig's bone array; it stays -1 until a snapshot or a pose load fills
    /// it.
    /// </summary>
    public int boneSlot = -1;
}

[Serializable]
public class PoseTarget {
    public string id;
    public string name;
    public string rigId;
    public PoseType poseType = PoseType.PoseUnknown;

    [SerializeField]public List<PoseBoneTarget> bones = new List<PoseBoneTarget>();

    /// <summary>
    /// Linear search by bone id that returns the first match, or null when none matches, so its
    /// cost grows with the bone count.
    /// </summary>
    public PoseBoneTarget GetBoneTargetById(string boneId) {
        foreach (PoseBoneTarget pbt in bones) {
            if (pbt.boneId == boneId) {
                return pbt;
            }
        }
        return (null);
    }
}

///<summary>
/// manager component for converting a PoseItem
/// primitive and driving its target
///</summary>

public class PoseItem : ItemBase {

    internal PoseTarget     PoseDataSnapshot;
    internal PoseTarget     PoseDataTarget;

    protected RigItem _rigItem;

    // this actually means restore to zero (ie destroy on Avatar delete)
    public bool RestoreStateOnDestroy = true;
    public bool UsePositions = true;

    protected bool _applied = false;

    public PoseItem() {
    }

    public RigItem rigItem {
        get { 
            if (_rigItem == null) {
                // Cached lookup, so the RigItem must be on this same GameObject.
                _rigItem = gameObject.GetComponent<RigItem>();
            }
            return _rigItem;
        }
    }

    public bool IsApplied {
        get { 
            return (_applied);
        }
    }

    public void Snapshot() {
        Transform[] boneTransforms = rigItem.GetBoneArrayTransforms();

        // An existing snapshot is reused by clearing its bones, so only the bone data is refreshed
        // and id, name and rig id stay as they were.
        if (PoseDataSnapshot == null) {
            PoseDataSnapshot = new PoseTarget();
        } else {
            PoseDataSnapshot.bones.Clear();
        }

        for (int ix = 0; ix < boneTransforms.Length; ix++) {
            Transform boneTransform = boneTransforms[ix];
            string boneGuid = boneTransform.GetComponent<BoneItem>().BradazaGuid;
            Vector3 localPos = boneTransform.localPosition;
            Quaternion localRot = boneTransform.localRotation;
            PoseBoneTarget pbt = new PoseBoneTarget();
            pbt.boneId = boneGuid;
            // The slot is the loop index, so snapshot bones are stored in the order of the rig's
            // bone array.
            pbt.boneSlot = ix;
            pbt.localPosition = localPos;
            pbt.localRotation = localRot;
            PoseDataSnapshot.bones.Add(pbt);
        }
    }

    public void DrivePose(PoseTarget pose) {
        foreach (PoseBoneTarget poseRef in pose.bones) {
            string guid = poseRef.boneId;
            BoneItem boneItem = rigItem.GetBoneItemByGuid (guid);

            // With UsePositions off only rotations change, and the bone offsets already on the rig
            // are left as they are.
            if (UsePositions)
                boneItem.transform.localPosition = poseRef.localPosition;

            boneItem.transform.localRotation = poseRef.localRotation;
        }
    }

    #region EXPORTED_METHODS
    public void Activate() {
        if (PoseDataTarget != null) {
            DrivePose(PoseDataTarget);
            // _applied changes only when there is data to drive; with a null target, both the call
            // and the flag are no-ops.
            _applied = true;
        }
    }

        public void Deactivate() {
            if (PoseDataSnapshot != null) {
                DrivePose(PoseDataSnapshot);
                _applied = false;
            }
        } 
    #endregion

    #region MONO_BEHAVIOUR_METHODS
    void Awake() {
        // Taking the snapshot here captures the bones before any target is applied, and this is
        // the state that Deactivate later restores.
        if (PoseDataSnapshot == null) { 
            Snapshot();
        }
    }

    void OnEnable() {
        // not necessary - optimization
    }

    void OnDisable() {
        // not necessary - optimization
    }

    void OnDestroy() {
        if (RestoreStateOnDestroy) {
            Deactivate();
        }
    }

                    #endregion
                    #region DEBUG_METHODS
                    public void Debug() {
        foreach(PoseBoneTarget poseRef in PoseDataTarget.bones) {
            string guid = poseRef.boneId;
            BoneItem boneItem = rigItem.GetBoneItemByGuid (guid);
            UnityEngine.Debug.Log ("Bone: " + boneItem.name + " => " + boneItem.transform.localPosition + "|" + boneItem.transform.localRotation.eulerAngles + " => " + 
                poseRef.localPosition + "|" + poseRef.localRotation.eulerAngles);
        }
    }

    #endregion

}
}
