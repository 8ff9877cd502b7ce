using Bradaza.Net.Analytics;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Analytics: the TrackJob that Tracking.Track queues sends its Track request through the interop
    // queue and succeeds when the server answers; a parameter without an action fails the job.
    [Collection("Unity engine")]
    public class TrackingTests
    {
        [Fact]
        public void TrackJob_SucceedsWhenTheServerAnswers_AndFailsWithoutAnAction()
        {
            using var core = new CoreFixture();
            var sent = new TrackJob(new TrackJob.TrackParameter { AppVersion = "1.2.3", Action = "OpenedEditor", SubAction = "Tops" });
            var invalid = new TrackJob(new TrackJob.TrackParameter { AppVersion = "1.2.3" });
            MainQueue.Instance.Push(sent);
            MainQueue.Instance.Push(invalid);
            Assert.True(CoreFixture.RunUntilDone(sent, invalid));
            Assert.True(sent.wasSuccess == true);
            Assert.False(invalid.wasSuccess == true);
        }
    }
}
