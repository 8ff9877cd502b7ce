using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Startup
{
    // Issue 3: the splash delay runs on DOTween's timer, which the stand-in's player loop advances.
    [Collection("Unity engine")]
    public class SplashDelayTests : System.IDisposable
    {
        int done;
        float doneAt = -1f;

        void OnDone()
        {
            done++;
            doneAt = Time.time;
        }

        public void Dispose()
        {
            FennoRia.SplashScreenManagement.OnSplashScreenDone -= OnDone;
            Engine.Reset();
        }

        [Fact]
        public void RunSplashScreenDelay_RaisesDoneOnce_AfterTwoSecondsOfLoopTime()
        {
            FennoRia.SplashScreenManagement.OnSplashScreenDone += OnDone;
            float start = Time.time;
            FennoRia.SplashScreenManagement.RunSplashScreenDelay();

            // 1.9 s of frames: not yet.
            Engine.RunFrames((int)(1.9f / Engine.FrameTime));
            Assert.Equal(0, done);

            Assert.True(Engine.RunUntil(() => done > 0, (int)(1f / Engine.FrameTime)));
            Assert.InRange(doneAt - start, 2f - 0.001f, 2f + 2 * Engine.FrameTime);

            Engine.RunFrames((int)(3f / Engine.FrameTime));
            Assert.Equal(1, done);
        }
    }
}
