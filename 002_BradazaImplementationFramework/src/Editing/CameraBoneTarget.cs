using System;
using UnityEngine;

/// <summary>
/// Points the edit camera at a part of the avatar (BaseFigure.FocusCameraOnFeature): the camera pans
/// to the height of the part's bone and takes the part's turn and zoom (CameraManager).
/// </summary>
public class CameraBoneTarget : VRSingleton<CameraBoneTarget>
{
    [Serializable]
    public class BodyPartTarget
    {
        public string Name;
        public HumanBodyBones Bone;
        public float RotationY;
        public float Zoom;

        public BodyPartTarget(string name, HumanBodyBones bone, float rotationY, float zoom)
        {
            Name = name;
            Bone = bone;
            RotationY = rotationY;
            Zoom = zoom;
        }
    }

    public BodyPartTarget[] Targets =
    {
        new BodyPartTarget("Body", HumanBodyBones.Hips, 0f, 45f),
        new BodyPartTarget("Head", HumanBodyBones.Head, 0f, 18f),
        new BodyPartTarget("Face", HumanBodyBones.Head, 0f, 14f),
        new BodyPartTarget("Tops", HumanBodyBones.Chest, 0f, 28f),
        new BodyPartTarget("Decals", HumanBodyBones.Spine, 0f, 35f),
        new BodyPartTarget("Arms", HumanBodyBones.RightLowerArm, -30f, 30f),
        new BodyPartTarget("Bottoms", HumanBodyBones.Hips, 0f, 32f),
        new BodyPartTarget("Feet", HumanBodyBones.LeftFoot, 0f, 22f),
        new BodyPartTarget("EyeColor", HumanBodyBones.LeftEye, 0f, 10f),
    };

    /// <summary>
    /// An unknown part, or an avatar without that bone, resets the camera instead.
    /// </summary>
    public void TargetBodyPart(string partName)
    {
        var manager = CameraManager.Instance;
        var target = Array.Find(Targets, a => a.Name == partName);
        Transform bone = target != null ? manager.GetBoneTransform(target.Bone) : null;
        if (bone == null)
        {
            manager.ResetCamera(false);
            return;
        }
        manager.SetCameraTargetPosition(bone.position.y, target.RotationY, target.Zoom);
    }
}
