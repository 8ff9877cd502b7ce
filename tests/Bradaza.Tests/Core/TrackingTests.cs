using System.IO;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Job 54 (analytics): Tracking.Track queues a TrackJob whose Track request reaches the server
    // stand-in, which logs the action it was sent to the native log.
    [Collection("Unity engine")]
    public class TrackingTests
    {
        [Fact]
        public void Track_ReachesTheServer()
        {
            using var core = new CoreFixture();
            string log = core.TempPath("track.log");
            Assert.True(Configuration.SetLogPath(log));
            Configuration.SetLoggingEnabled(true);
            Configuration.SetLogLevel(LogLevel.Debug);
            try
            {
                Tracking.Track("1.2.3", "OpenedEditor", "Tops", data: new System.Collections.Generic.Dictionary<string, string> { { "k", "v" } });
                Assert.True(Engine.RunUntil(() => File.Exists(log) && ReadShared(log).Contains("server: track OpenedEditor/Tops"), 2000));
            }
            finally
            {
                Configuration.SetLoggingEnabled(false);
                Configuration.SetLogLevel(LogLevel.Info);
            }
        }

        static string ReadShared(string path)
        {
            using var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(s).ReadToEnd();
        }
    }
}
