/*
 * Loads a placeholder male avatar, gives its Animator a controller holding a 2-second Idle clip
 * and a half-second Wave clip, and plays Wave. It then records the animation and counts the PNG
 * frames the recorder writes under the streaming-assets folder.
 */
using System.IO;
using Bradaza.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Content = Host.PlaceholderContent;

namespace Bradaza.Tests.Core
{
    // Recorder.RecordAnimationSequence on an avatar whose Animator plays a clip records one
    // screenshot per frame of the clip at the recorder's frame rate, then stops.
    [Collection("Unity engine")]
    public class RecorderAnimationTests
    {
        [Fact]
        public void RecordingAnAnimation_WritesAFramePerStepOfTheClip()
        {
            using var core = new CoreFixture(withContent: true);
            var avatarJob = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(avatarJob));
            var avatar = avatarJob.GetResult().gameObject;
            // The loaded avatar may not carry an Animator, so one is added when GetComponent finds
            // none.
            var animator = avatar.GetComponent<Animator>() ?? avatar.AddComponent<Animator>();
            var idle = new AnimationClip { name = "Idle", length = 2f };
            var wave = new AnimationClip { name = "Wave", length = 0.5f };
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { idle, wave } };
            animator.Play("Wave");

            var recorder = Recorder.GetSelf();
            recorder.gifWidth = 16;
            recorder.gifHeight = 16;
            // At 30 FPS the 0.5 s Wave clip gives 0.5 × 30 = 15 frames, while the 2 s Idle clip
            // would give 60.
            recorder.FPS = 30;
            recorder.RecordAnimationSequence(avatar);
            string frames = Path.Combine(Application.streamingAssetsPath, "recorder", "video");
            Assert.True(Engine.RunUntil(() => Directory.GetFiles(frames, "*.png").Length >= 15, 500));
            // Ten more frames after the count is reached let any frame written past the clip's end
            // show up in the exact check below.
            Engine.RunFrames(10);
            Assert.Equal(15, Directory.GetFiles(frames, "*.png").Length);
        }
    }
}
