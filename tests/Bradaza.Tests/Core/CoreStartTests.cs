using Xunit;

namespace Bradaza.Tests.Core
{
    // Start and stop the core: a started BradazaManager serves native requests through the
    // interop threads; once it is destroyed the core is down, and a new manager starts it again; its
    // interop threads restart without leaving the old ones behind.
    [Collection("Unity engine")]
    public class CoreStartTests
    {
        [Fact]
        public void Core_StopsAndStartsAgain_ServingNativeRequestsEachTime()
        {
            using var core = new CoreFixture();
            var first = Auth.SetApp(7, "secret");
            Assert.True(CoreFixture.RunUntilDone(first));
            Assert.True(first.wasSuccess == true);

            core.Stop();
            Assert.False(BradazaManager.IsReady());
            Assert.False(BradazaManager.IsNativeInitialized());

            core.Start();
            Assert.True(BradazaManager.IsReady());
            var second = Auth.SetApp(8, "secret");
            Assert.True(CoreFixture.RunUntilDone(second));
            Assert.True(second.wasSuccess == true);
            Assert.Equal("8", Auth.GetAppId());

            // Restarting the interop threads while they wait leaves none of the old ones running.
            int threads = System.Diagnostics.Process.GetCurrentProcess().Threads.Count;
            for (int i = 0; i < 5; i++)
                Bradaza.Core.InterOpQueueManager.Instance.Restart();
            Assert.InRange(System.Diagnostics.Process.GetCurrentProcess().Threads.Count, 0, threads + 4);
            var third = Auth.SetApp(9, "secret");
            Assert.True(CoreFixture.RunUntilDone(third));
            Assert.True(third.wasSuccess == true);
        }
    }
}
