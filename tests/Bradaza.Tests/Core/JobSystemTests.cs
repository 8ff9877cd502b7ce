using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Core
{
    // The job system as the core joins it. A BradazaManager on a GameObject starts the
    // native library, MainQueue.Instance (side threads and the main-thread coroutine on the manager)
    // and the interop threads; the jobs below go through MainQueue.Instance while the stand-in's
    // player loop runs frames. Each test starts the core (CoreFixture) on its own thread, which then
    // is the main thread the frames run on.
    [Collection("Unity engine")]
    public class JobSystemTests : System.IDisposable
    {
        private CoreFixture _core;

        private void StartManager()
        {
            _core = new CoreFixture();
        }

        public void Dispose()
        {
            if (_core != null)
                _core.Dispose();
        }

        private static bool RunUntilDone(params Job[] jobs)
        {
            return CoreFixture.RunUntilDone(2000, jobs);
        }

        private class ValueJob : ApiJobWithResult<int, string>
        {
            public int value;
            public string error;
            public override int GetResult() { return value; }
            public override string GetError() { return error; }
        }

        [Fact]
        public void DependentJob_RunsAfterItsDependency()
        {
            StartManager();
            var order = new List<string>();
            var first = new Job { name = "first" };
            first.function = j => { Thread.Sleep(50); lock (order) order.Add("first"); return true; };
            var second = new Job { name = "second" };
            second.function = j => { lock (order) order.Add("second"); return true; };
            second.DependsOn(first);

            // The dependant is queued first; it still waits for the dependency's history.
            MainQueue.Instance.Push(second);
            MainQueue.Instance.Push(first);

            Assert.True(RunUntilDone(first, second));
            Assert.Equal(new[] { "first", "second" }, order.ToArray());
            Assert.True(first.wasSuccess == true);
            Assert.True(second.wasSuccess == true);
        }

        [Fact]
        public void MainThreadJob_RunsOnTheMainThread_AfterASideThreadJob()
        {
            StartManager();
            bool? sideOnMain = null;
            bool? mainOnMain = null;
            var side = new Job { name = "side" };
            side.function = j => { sideOnMain = BradazaManager.OnMainThread(); return true; };
            var main = new Job { name = "main", mainThread = true };
            main.function = j => { mainOnMain = BradazaManager.OnMainThread(); return true; };
            main.DependsOn(side);
            MainQueue.Instance.Push(main);
            MainQueue.Instance.Push(side);

            Assert.True(RunUntilDone(side, main));
            Assert.False(sideOnMain);
            Assert.True(mainOnMain);
        }

        [Fact]
        public void FailedDependency_AbortsDependant_AndFailsTheJobsThatCompleteAfterIt()
        {
            StartManager();
            bool dependantRan = false;
            var failing = new Job { name = "failing" };
            failing.function = j => false;

            // DependsOn: a failed dependency aborts the dependant, which never runs.
            var dependant = new Job { name = "dependant" };
            dependant.function = j => { dependantRan = true; return true; };
            dependant.DependsOn(failing);

            // CompleteAfter(abortOnFailure: false): completes with failure.
            var watcher = new Job { name = "watcher", functionNoOp = true };
            watcher.CompleteAfter(new List<Job> { failing }, false);
            // An aborted job counts as failed for the jobs that complete after it.
            var afterAborted = new Job { name = "after aborted", functionNoOp = true };
            afterAborted.CompleteAfter(new List<Job> { dependant }, false);

            // The API wrappers complete with the inner job, failure included.
            var wrapper = ApiJobNoResult.CreateSimpleWrapperJob(failing);
            string wrapError = null;
            var wrapped = new ValueJob();
            wrapped.WrapAndQueueJob(failing, j => { wrapped.value = 1; }, j => { wrapError = "inner failed"; });

            MainQueue.Instance.Push(dependant);
            MainQueue.Instance.Push(watcher);
            MainQueue.Instance.Push(afterAborted);
            MainQueue.Instance.Push(failing);

            Assert.True(RunUntilDone(failing, dependant, watcher, afterAborted, wrapper, wrapped));
            Assert.True(failing.wasSuccess == false);
            Assert.False(dependantRan);
            Assert.True(dependant.wasAborted == true);
            Assert.True(watcher.wasSuccess == false);
            Assert.True(afterAborted.wasSuccess == false);
            Assert.True(wrapper.wasSuccess == false);
            Assert.True(wrapped.wasSuccess == false);
            Assert.Equal("inner failed", wrapError);
            Assert.Equal(0, wrapped.GetResult());
        }

        [Fact]
        public void Wrappers_CompleteWithTheInnerJob_AndPassItsProgressOn()
        {
            StartManager();
            var inner = new Job { name = "inner" };
            inner.function = j => { j.stepsTotal = 4; j.stepsCurrent = 3; return true; };

            var wrapper = ApiJobNoResult.CreateSimpleWrapperJob(inner);
            float seenProgress = -1f;
            wrapper.OnJobProgress += j => { seenProgress = j.progress; };
            var wrapped = new ValueJob();
            wrapped.WrapAndQueueJob(inner, j => { wrapped.value = 42; }, j => { wrapped.error = "failed"; });
            MainQueue.Instance.Push(inner);

            Assert.True(RunUntilDone(inner, wrapper, wrapped));
            Assert.True(wrapper.wasSuccess == true);
            Assert.Equal(0.75f, wrapper.progress);
            Assert.True(Engine.RunUntil(() => seenProgress == 0.75f, 100));
            Assert.True(wrapped.wasSuccess == true);
            Assert.Equal(42, wrapped.GetResult());
            Assert.Null(wrapped.GetError());
        }
    }
}
