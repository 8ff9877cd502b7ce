// Stand-in for the Unity engine API (UnityEngine.SceneManagement: Scene, SceneManager, LoadSceneMode); not Unity's code.
// State only: there are no scene files. The host names the active scene; LoadScene logs, makes that scene the active
// one (Single) and raises sceneLoaded, but loads no objects.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;
        internal int m_BuildIndex;
        internal int m_Handle;

        public string name { get { return m_Name; } set { m_Name = value; } }
        public string path { get { return m_Name == null ? "" : "Assets/" + m_Name + ".unity"; } }
        public int handle { get { return m_Handle; } }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object obj) { return obj is Scene && Equals((Scene)obj); }
        public override int GetHashCode() { return m_Handle; }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
    }

    public static class SceneManager
    {
        static int s_NextHandle = 1;
        static Scene s_Active = new Scene { m_Name = "Main", m_BuildIndex = 0, m_Handle = s_NextHandle++ };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex == s_Active.m_BuildIndex ? s_Active.m_Name : "Scene" + sceneBuildIndex, LoadSceneMode.Single);
        }

        /// <summary>
        /// Runs synchronously: the scene becomes active and sceneLoaded fires before this returns,
        /// where Unity loads on the next frame; any name is accepted, where Unity logs an error for
        /// a scene not in the build.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Debug.Log("SceneManager.LoadScene(\"" + sceneName + "\", " + mode + "): no scene files in the stand-in; no objects are loaded");
            var scene = new Scene { m_Name = sceneName, m_BuildIndex = s_Active.m_BuildIndex, m_Handle = s_NextHandle++ };
            if (mode == LoadSceneMode.Single)
            {
                var old = s_Active;
                s_Active = scene;
                if (activeSceneChanged != null) activeSceneChanged(old, scene);
            }
            if (sceneLoaded != null) sceneLoaded(scene, mode);
        }
    }
}
