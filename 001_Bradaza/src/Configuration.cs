/*
 * Applies a ProjectConfiguration asset to the native Bradaza library and exposes getters and
 * setters for its preferences. Initialize checks the environment and app credentials, then starts
 * an asynchronous app registration whose callback may log in. While that registration runs, it
 * applies the log path, logging flag, log level and database path synchronously through the setter
 * methods. Each setter forwards to native Preferences or DB calls and reports success as a bool,
 * which Initialize maps to a ProjectConfigError on the returned job. The getters read values back
 * from the native side, converting returned pointers and lengths to strings.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Bradaza.Core;
using UnityEngine;

namespace Bradaza
{
    /// <summary>
    /// Serialized settings read by Configuration.Initialize; an empty logPath or dbPath skips that
    /// setting, and an empty userLogin skips login.
    /// </summary>
    public class ProjectConfiguration : ScriptableObject
    {
        [Tooltip("The provided App Id for this app")] public string appId;

        [Tooltip("The provided App secret key for this app, used to authenticate with the Bradaza service")]
        public string appSecret;

        [Tooltip("The provided environment for the assets used for this app")]
        public string appEnvironment;

        [Tooltip("Optional: Login to use as the default Bradaza ID")]
        public string userLogin;

        [Tooltip("Optional: Password to use for the default Bradaza ID")]
        public string userPassword;

        [Tooltip("Whether logging Bradaza events to file is enabled")]
        public bool logEnabled;

        [Tooltip("Path to log Bradaza events")] public string logPath;

        [Tooltip("Location of the Database used to store Bradaza content")]
        public string dbPath;

        [Tooltip("LogLevel for events")] public LogLevel logLevel = LogLevel.Info;
    }

    public static class Configuration
    {
        /// <summary>
        /// Reason a ProjectConfigJob failed; Success is the value kept when no step fails.
        /// </summary>
        public enum ProjectConfigError
        {
            Success,
            FailedToSetLogPath,
            FailedToSetLoggingEnabled,
            FailedToSetLogLevel,
            FailedToSetDBPath,
            FailedToSetAppId,
            FailedToLogin,
            FailedToSetAppEnvironment,
        }

        /// <summary>
        /// Job returned by Initialize; Error and Result are written before each CompleteWithFailure
        /// or CompleteWithSuccess call, so done handlers can read them.
        /// </summary>
        public class ProjectConfigJob : ApiJobWithResult<bool, ProjectConfigError>
        {
            internal ProjectConfigError Error;
            internal bool Result;

            public override ProjectConfigError GetError()
            {
                return Error;
            }

            public override bool GetResult()
            {
                return Result;
            }
        }


        // ReSharper disable Unity.PerformanceAnalysis
        public static ProjectConfigJob Initialize(ProjectConfiguration config)
        {
            // Starts out optimistic, with Result true and Success, and is overwritten by the first
            // step that fails.
            var job = new ProjectConfigJob();
            job.Result = true;
            job.Error = ProjectConfigError.Success;
            // Setup login
            if (String.IsNullOrEmpty(config.appEnvironment))
            {
                job.Result = false;
                job.Error = ProjectConfigError.FailedToSetAppEnvironment;
                Debug.LogError("Failed to set appEnvironment: " + config.appEnvironment);
                job.CompleteWithFailure();
                return job;
            }

            // Both appId and appSecret must be non-empty, and this is checked before any native
            // Auth call changes state.
            if (string.IsNullOrEmpty(config.appId) || string.IsNullOrEmpty(config.appSecret))
            {
                job.Result = false;
                job.Error = ProjectConfigError.FailedToSetAppId;
                Debug.LogError("Failed to set app id");
                job.CompleteWithFailure();
                return job;
            }

            // The environment is applied to Auth before SetApp, so the app registration runs
            // against it.
            if (!Auth.SetEnvironmentCustom(config.appEnvironment))
            {
                job.Result = false;
                job.Error = ProjectConfigError.FailedToSetAppEnvironment;
                Debug.LogError("Failed to set appEnvironment: " + config.appEnvironment);
                job.CompleteWithFailure();
                return job;
            }


            // UInt64.Parse throws, rather than returning a failed job, when appId is not a decimal
            // number within 64-bit range, e.g. "12ab".
            var appId = UInt64.Parse(config.appId);
            var setAppJob = Auth.SetApp(appId, config.appSecret);

            Debug.Log("app: " + appId);
            // This handler runs when SetApp finishes, which can be after Initialize has returned;
            // login starts only after a successful app registration.
            setAppJob.OnJobDone += job1 =>
            {
                if (job1.wasSuccess != true)
                {
                    job.Result = false;
                    job.Error = ProjectConfigError.FailedToSetAppId;
                    Debug.LogError("Failed to set app id");
                    job.CompleteWithFailure();
                    return;
                }

                // Login is optional: with userLogin empty, the job succeeds as soon as the app is
                // set; userPassword is passed as is, even when empty.
                if (!String.IsNullOrEmpty(config.userLogin))
                {
                    var loginJob = Auth.LoginWithBradazaId(config.userLogin, config.userPassword);

                    loginJob.OnJobDone += __ =>
                    {
                        if (loginJob.wasSuccess == true)
                        {
                            // success
                            Debug.Log("Login success, handle: " + loginJob.GetResult());
                            job.CompleteWithSuccess();
                        }
                        else
                        {
                            job.Result = false;
                            job.Error = ProjectConfigError.FailedToLogin;
                            Debug.LogError("Failed to login");
                            job.CompleteWithFailure();
                        }
                    };
                }
                else
                {
                    job.CompleteWithSuccess();
                }
            };


            // set logging
            if (!SetLogPath(config.logPath))
            {
                // Logging and DB settings are applied at once, without waiting for SetApp; each
                // failure returns immediately, so the settings after it are not applied.
                job.Error = ProjectConfigError.FailedToSetLogPath;
                job.Result = false;
                job.CompleteWithFailure();
                return job;
            }

            if (!SetLoggingEnabled(config.logEnabled))
            {
                job.Error = ProjectConfigError.FailedToSetLoggingEnabled;
                job.Result = false;
                job.CompleteWithFailure();
                return job;
            }

            if (!SetLogLevel(config.logLevel))
            {
                job.Error = ProjectConfigError.FailedToSetLogLevel;
                job.Result = false;
                job.CompleteWithFailure();
                return job;
            }


            if (!SetDBPath(config.dbPath))
            {
                job.Error = ProjectConfigError.FailedToSetDBPath;
                job.Result = false;
                job.CompleteWithFailure();
                return job;
            }

            // On this path the job is still pending and is completed by the SetApp callback.
            return job;
        }

        /// <summary>
        /// A null or empty path leaves the native setting unchanged and counts as success.
        /// Otherwise the path is made absolute against the current directory, e.g.
        /// "logs/bradaza.log" becomes that file under the working directory, and its parent folder
        /// is created if missing before the full path is passed on.
        /// </summary>
        public static bool SetLogPath(string logPath)
        {
            if (!String.IsNullOrEmpty(logPath))
            {
                var path = Path.GetFullPath(logPath);
                var parentDir = Path.GetDirectoryName(path);
                if (!Directory.Exists(parentDir))
                {
                    Directory.CreateDirectory(parentDir!);
                }

                Debug.Log("Setting log path to: " + path + " dir: " + parentDir);
                if (!Preferences.bradaza_preferences_set_log_path(path))
                {
                    Debug.Log("Failed to set log path at: " + path);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when the native call fails; otherwise it copies len ANSI
        /// characters from the returned pointer.
        /// </summary>
        public static string GetLogPath()
        {
            var ret = "";
            IntPtr path;
            int len;
            if (Preferences.bradaza_preferences_get_log_path(out path, out len))
                ret = Marshal.PtrToStringAnsi(path, len);
            return ret;
        }

        public static bool SetLoggingEnabled(bool enableLog)
        {
            var success = Preferences.bradaza_preferences_set_logging(enableLog);
            if (!success)
                Debug.Log($"Failed to set logging: {enableLog}");
            return success;
        }

        public static bool GetLoggingEnabled()
        {
            return Preferences.bradaza_preferences_get_logging();
        }

        public static bool SetLogLevel(LogLevel logLevel)
        {
            var success = Preferences.bradaza_preferences_set_log_level((int) logLevel);
            if (!success)
                Debug.Log($"Failed to set log level: {logLevel}");
            return success;
        }

        /// <summary>
        /// Native level values that match no LogLevel member are reported as LogLevel.None instead
        /// of being cast.
        /// </summary>
        public static LogLevel GetLogLevel()
        {
            var level = Preferences.bradaza_preferences_get_log_level();
            if (Enum.IsDefined(typeof(LogLevel), level))
            {
                return (LogLevel) level;
            }

            return LogLevel.None;
        }
        
        /// <summary>
        /// As with SetLogPath, an empty path means no change and success. The database file's
        /// parent folder is first set as the native temp directory; if that fails, the database
        /// path is not set. The DB call signals success by returning 0.
        /// </summary>
        public static bool SetDBPath(string dbPath)
        {
            if (!String.IsNullOrEmpty(dbPath))
            {
                var path = Path.GetFullPath(dbPath);
                var parentDir = Path.GetDirectoryName(path);
                if (!Directory.Exists(parentDir))
                {
                    Directory.CreateDirectory(parentDir!);
                }

                Debug.Log("Setting db path to: " + path + " dir: " + parentDir);
                var success = Preferences.bradaza_preferences_set_temp_dir(parentDir);
                
                if(success)
                    success = DB.bradaza_db_set_default_path(path) == 0;
                

                return success;
            }

            return true;
        }

        /// <summary>
        /// Returns null, not an empty string, when the native path cannot be read.
        /// </summary>
        public static string GetDBPath()
        {
            if (!DB.bradaza_db_get_default_path(out var value, out var length))
            {
                Debug.Log("Failed to retrieve the DB default path");
                return null;
            }

            return Marshal.PtrToStringAnsi(value, length);
        }

        /// <summary>
        /// Each level sets MainQueue's MaxDurationOnMainThread to 10, 30 or 60; any other value
        /// leaves the current limit untouched.
        /// </summary>
        public static void SetMainThreadUse(MainThreadUse mainThreadUse)
        {
            switch (mainThreadUse)
            {
                case MainThreadUse.Low:
                    MainQueue.Instance.MaxDurationOnMainThread = 10;
                    break;
                case MainThreadUse.Medium:
                    MainQueue.Instance.MaxDurationOnMainThread = 30;
                    break;
                case MainThreadUse.High:
                    MainQueue.Instance.MaxDurationOnMainThread = 60;
                    break;
                default:
                    break;
            }
        }
    }
}
