// Stand-in for the Unity engine API (UnityEngine.Application, RuntimePlatform); not Unity's code.
// Paths live under Engine.DataRoot and are created on demand.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Application reports fixed headless values and takes paths, platform and quitting from
    /// Engine; RaiseLog passes each message to both log events and writes a throwing handler's
    /// exception to stderr instead of letting it escape.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
        Lumin = 33,
        Stadia = 34
    }

    public static class Application
    {
        internal static bool s_Quitting;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug.* message (on the thread that logged).</summary>
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("logMessageReceived handler threw: " + e);
            }
        }

        public static string persistentDataPath => Engine.SubFolder("persistent");
        public static string streamingAssetsPath => Engine.SubFolder("StreamingAssets");
        public static string dataPath => Engine.SubFolder("data");
        public static string temporaryCachePath => Engine.SubFolder("cache");

        public static RuntimePlatform platform => Engine.Platform;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool isMobilePlatform => Engine.Platform == RuntimePlatform.Android || Engine.Platform == RuntimePlatform.IPhonePlayer;
        public static bool runInBackground { get; set; } = true;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.company.product";

        /// <summary>Not opened (headless): logged, and remembered for tests.</summary>
        public static string LastOpenedURL { get; private set; }

        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit(" + exitCode + ")");
            quitting?.Invoke();
            Engine.Quit();
        }

        public static bool IsQuitting => s_Quitting;
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }
}
