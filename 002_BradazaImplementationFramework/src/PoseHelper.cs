/*
 * Applies preset poses to the current avatar by swapping clips into an animator override
 * controller. Start names each item by its list index and registers it under that name. Setup
 * wraps the avatar's controller in an override, ApplyPose replaces its "Pose" clip, and Finish
 * restores the original and destroys the override. Setup must therefore run before ApplyPose and
 * Finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BradazaImplementationFramework;
using System.Linq;
using CollapsibleUI.Test;

public class PoseHelper : MonoBehaviour
{
    public List<PoseHelperItem> Items;
    public static PoseHelper poseHelperInstance;
    AnimatorOverrideController animatorOverrideController;
    RuntimeAnimatorController originalController;
    Dictionary<string, PoseHelperItem> mapping = new Dictionary<string, PoseHelperItem>();

    void Start()
    {
        poseHelperInstance = this;
        for (int i = 0; i < Items.Count; i++)
        {
            Items[i].name = "AnimationIndex:" + i;
            // Every clip is renamed "Pose", and items are keyed as "AnimationIndex:" plus their
            // index, so the third item is "AnimationIndex:2".
            Items[i].clip.name = "Pose";
            mapping.Add(Items[i].name, Items[i]);
        }
    }

    public List<string> GetPoseHelperNames()
    {
        return mapping.Keys.ToList();
    }
    public void Setup()
    {

        var avatar = BradazaAppManager.GetCurrentAvatarItemGameObject();

        var animator = avatar.GetComponent<Animator>();
        originalController = animator.runtimeAnimatorController;
        animatorOverrideController = new AnimatorOverrideController(animator.runtimeAnimatorController);
        animator.runtimeAnimatorController = animatorOverrideController;
    }

    public void Finish()
    {
        var avatar = BradazaAppManager.GetCurrentAvatarItemGameObject();
        var animator = avatar.GetComponent<Animator>();
        animator.runtimeAnimatorController = originalController;
        Destroy(animatorOverrideController);
    }

    public void ApplyPose(string name)
    {
        // A name that was never registered throws from the dictionary lookup.
        var clip = mapping[name].clip;
        animatorOverrideController["Pose"] = clip;
    }

    public Texture2D GetIcon(string name)
    {
        return mapping[name].icon;
    }
}

[Serializable]
public class PoseHelperItem
{
    [HideInInspector]
    public string name;
    public AnimationClip clip;
    public Texture2D icon;
}
