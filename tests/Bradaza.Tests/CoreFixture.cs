using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Bradaza.Tests
{
    /// <summary>
    /// The core as a library caller starts it, for tests that tick the engine: a temp folder holds
    /// the engine's data root and the asset store (DB), and a BradazaManager is started on the
    /// calling thread (which is then the main thread). With content, the placeholder catalogue
    /// (host/PlaceholderContent.cs, made by the Legacy hammers before the core starts) is imported
    /// into the store from its .mr files. Dispose stops the core and resets the engine.
    /// </summary>
    public sealed class CoreFixture : System.IDisposable
    {
        public readonly string Folder;
        public readonly string CatalogFolder;
        public GameObject ManagerObject;

        public CoreFixture(bool withContent = false)
        {
            Folder = Path.Combine(Path.GetTempPath(), "bradaza-test-" + System.Guid.NewGuid().ToString("N"));
            CatalogFolder = Path.Combine(Folder, "catalog");
            Directory.CreateDirectory(Folder);
            Engine.DataRoot = Path.Combine(Folder, "UnityData");
            Engine.SleepPerFrameMs = 2;
            Configuration.SetDBPath(Path.Combine(Folder, "Bradaza.db"));
            if (withContent)
                Host.PlaceholderContent.Generate(CatalogFolder);
            Start();
            if (withContent)
            {
                var imports = Directory.GetFiles(CatalogFolder, "*.mr").Select(f => Loader.ImportMR(f)).ToArray();
                if (!RunUntilDone(imports) || imports.Any(j => j.wasSuccess != true))
                    throw new System.InvalidOperationException("placeholder content was not imported");
            }
        }

        /// <summary>Starts a BradazaManager (again, after Stop).</summary>
        public void Start()
        {
            ManagerObject = new GameObject("BradazaManager");
            ManagerObject.AddComponent<BradazaManager>();
        }

        /// <summary>Stops the core: the manager is destroyed.</summary>
        public void Stop()
        {
            if (ManagerObject != null)
                Object.DestroyImmediate(ManagerObject);
            ManagerObject = null;
        }

        /// <summary>Runs frames until every job is done and its events have run, as WaitForJob waits (false after maxFrames).</summary>
        public static bool RunUntilDone(params Job[] jobs) => RunUntilDone(3000, jobs);

        public static bool RunUntilDone(int maxFrames, params Job[] jobs)
        {
            return Engine.RunUntil(() => jobs.All(j => j.state == Job.State.DONE && j.currentEventStage == Job.JobEventStage.Finished), maxFrames);
        }

        public string TempPath(string name) => Path.Combine(Folder, name);

        public void Dispose()
        {
            Stop();
            Engine.Reset();
            Engine.SleepPerFrameMs = 0;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
