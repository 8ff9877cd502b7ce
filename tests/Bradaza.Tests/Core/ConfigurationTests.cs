using System.IO;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Job 41 (configuration): Configuration.Initialize with a ProjectConfiguration sets the app, the
    // log path, logging and level, and the DB path in the native library.
    [Collection("Unity engine")]
    public class ConfigurationTests
    {
        [Fact]
        public void Initialize_AppliesTheProjectConfiguration()
        {
            using var core = new CoreFixture();
            var config = ScriptableObject.CreateInstance<ProjectConfiguration>();
            config.appId = "4242";
            config.appSecret = "secret";
            config.appEnvironment = "http://127.0.0.1:9";
            config.logEnabled = true;
            config.logPath = core.TempPath("logs/bradaza.log");
            config.logLevel = LogLevel.Debug;
            config.dbPath = core.TempPath("db/Configured.db");

            var job = Configuration.Initialize(config);
            Assert.True(CoreFixture.RunUntilDone(job));

            Assert.True(job.wasSuccess == true);
            Assert.True(job.GetResult());
            Assert.Equal(Configuration.ProjectConfigError.Success, job.GetError());
            Assert.Equal("4242", Auth.GetAppId());
            Assert.Equal(Path.GetFullPath(config.logPath), Configuration.GetLogPath());
            Assert.True(Configuration.GetLoggingEnabled());
            Assert.Equal(LogLevel.Debug, Configuration.GetLogLevel());
            Assert.Equal(Path.GetFullPath(config.dbPath), Configuration.GetDBPath());
            Configuration.SetLoggingEnabled(false);
            Configuration.SetLogLevel(LogLevel.Info);
        }
    }
}
