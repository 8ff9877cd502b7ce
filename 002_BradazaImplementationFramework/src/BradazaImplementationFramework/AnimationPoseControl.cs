using System.Collections.Generic;
using UnityEngine;

namespace BradazaImplementationFramework
{
    /// <summary>
    /// The avatar's animator controllers: the idle controller of each gender and the pose
    /// controllers (found by name), and the reaction animations, which are ReponseAnimationControl's
    /// triggers run on the current avatar. The app calls it statically; the controllers are set on
    /// the one in the scene (one is made, with none set, when the scene has none).
    /// </summary>
    public class AnimationPoseControl : ReponseAnimationControl
    {
        public enum Gender
        {
            Male,
            Female
        }

        public RuntimeAnimatorController maleIdleAnimationController;
        public RuntimeAnimatorController femaleIdleAnimationController;
        public List<RuntimeAnimatorController> animationPoses = new List<RuntimeAnimatorController>();

        private static AnimationPoseControl instance;
        private static AnimationPoseControl Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<AnimationPoseControl>();
                }
                if (instance == null)
                {
                    instance = new GameObject("AnimationPoseControl").AddComponent<AnimationPoseControl>();
                }
                return instance;
            }
        }

        public static RuntimeAnimatorController MaleIdleAnimationController
        {
            get { return Instance.maleIdleAnimationController; }
        }

        public static RuntimeAnimatorController FemaleIdleAnimationController
        {
            get { return Instance.femaleIdleAnimationController; }
        }

        private static Animator CurrentAnimator()
        {
            GameObject avatar = BradazaAppManager.GetCurrentAvatarItemGameObject();
            return avatar != null ? avatar.GetComponent<Animator>() : null;
        }

        /// <summary>
        /// Sets the trigger on the current avatar's animator; does nothing while no avatar is loaded.
        /// </summary>
        public static void RunResponseAnimation(string animationString)
        {
            Animator animator = CurrentAnimator();
            if (animator == null)
            {
                return;
            }
            ResponseAnimator = animator;
            Instance.RunAnimation(animator, animationString);
        }

        public static void SetIdle()
        {
            RunResponseAnimation(IdleString);
        }

        /// <summary>
        /// Puts the current avatar back on the idle controller of the given gender.
        /// </summary>
        public static void ResetAnimationPoseUsed(Gender gender)
        {
            Animator animator = CurrentAnimator();
            if (animator != null)
            {
                animator.runtimeAnimatorController = gender == Gender.Male ? MaleIdleAnimationController : FemaleIdleAnimationController;
            }
        }

        public static bool isValidAnimationPose(string name)
        {
            return GetAnimationPoseFromName(name) != null;
        }

        /// <summary>
        /// The pose controller with that name, or null.
        /// </summary>
        public static RuntimeAnimatorController GetAnimationPoseFromName(string name)
        {
            foreach (RuntimeAnimatorController pose in Instance.animationPoses)
            {
                if (pose != null && pose.name == name)
                {
                    return pose;
                }
            }
            return null;
        }

        /// <summary>
        /// The name of the pose controller the animator runs, or an empty string when it runs none.
        /// </summary>
        public static string GetCurrentPoseAnimationUsed(Animator animator)
        {
            if (animator != null && animator.runtimeAnimatorController != null && isValidAnimationPose(animator.runtimeAnimatorController.name))
            {
                return animator.runtimeAnimatorController.name;
            }
            return string.Empty;
        }
    }
}
