using System.IO;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Configuration: Configuration.Initialize with a ProjectConfiguration sets the app, and the native
    // library then keeps its asset store in the configured DB file and writes its log to the configured
    // log file; a configuration without an app secret is refused before anything is applied.
    [Collection("Unity engine")]
    public class ConfigurationTests
    {
        [Fact]
        public void Initialize_PutsTheStoreAndTheLogInTheConfiguredFiles_AndRefusesAConfigWithoutASecret()
        {
            using var core = new CoreFixture();
            var config = ScriptableObject.CreateInstance<ProjectConfiguration>();
            config.appId = "4242";
            config.appEnvironment = "http://127.0.0.1:9";
            config.logEnabled = true;
            config.logPath = core.TempPath("logs/bradaza.log");
            config.logLevel = LogLevel.Debug;
            config.dbPath = core.TempPath("db/Configured.db");
            try
            {
                var refused = Configuration.Initialize(config);
                Assert.Equal(Configuration.ProjectConfigError.FailedToSetAppId, refused.GetError());
                Assert.False(File.Exists(config.dbPath));

                config.appSecret = "secret";
                var job = Configuration.Initialize(config);
                Assert.True(CoreFixture.RunUntilDone(job));
                Assert.True(job.wasSuccess == true);
                Assert.True(File.Exists(config.dbPath));
                core.Stop(); // the library logs its shutdown
                Assert.True(File.Exists(config.logPath), "nothing logged to the configured file");
            }
            finally
            {
                Configuration.SetLoggingEnabled(false);
                Configuration.SetLogLevel(LogLevel.Info);
            }
        }
    }
}
