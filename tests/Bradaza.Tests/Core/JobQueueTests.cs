/*
 * Runs MainQueue through three stages on one fresh core: a job pushed while paused and then
 * cleared, a job pushed after Resume that a coroutine waits on, and a job that depends on one that
 * never finishes, both cut off by AbortAllJobs. Every job adds its own amount to the shared
 * counter, so one sum shows which bodies ran.
 */
using System.Collections;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Job queue: a paused MainQueue hands out no jobs; Clear drops the queued ones; after
    // Resume new jobs run, and a coroutine waiting on WaitForJob goes on once its job is finished;
    // AbortAllJobs aborts what is still waiting.
    [Collection("Unity engine")]
    public class JobQueueTests
    {
        [Fact]
        public void PauseClearResumeAndAbort_ControlWhichJobsRun()
        {
            using var core = new CoreFixture();
            var queue = MainQueue.Instance;
            // The amounts are 1, 10 and 100, so a final 10 means only "kept" ran.
            int ran = 0;
            queue.Pause();
            var dropped = new Job { name = "dropped", function = j => { ran++; return true; } };
            queue.Push(dropped);
            // Twenty frames give a paused queue time to hand out the job if it did; ran still 0
            // shows it did not.
            Engine.RunFrames(20);
            Assert.Equal(0, ran);
            queue.Clear();

            queue.Resume();
            var kept = new Job { name = "kept", function = j => { ran += 10; return true; } };
            bool waited = false;
            core.ManagerObject.GetComponent<BradazaManager>().StartCoroutine(Wait(kept, () => waited = true));
            queue.Push(kept);
            Assert.True(Engine.RunUntil(() => waited, 2000));
            Assert.Equal(10, ran);
            Assert.True(kept.wasSuccess == true);

            // This body returns null rather than true or false, and the test expects the blocker
            // to be aborted, not finished, after ten frames.
            var blocker = new Job { name = "blocker", function = j => null };
            var waiting = new Job { name = "waiting", function = j => { ran += 100; return true; } };
            waiting.DependsOn(blocker);
            queue.Push(blocker);
            queue.Push(waiting);
            Engine.RunFrames(10);
            queue.AbortAllJobs();
            Engine.RunFrames(10);
            Assert.Equal(Job.State.DONE, blocker.state);
            Assert.Equal(Job.State.DONE, waiting.state);
            Assert.True(blocker.wasAborted == true);
            Assert.True(waiting.wasAborted == true);
            Assert.Equal(10, ran);
            // "dropped" was cleared while paused, so neither Resume nor AbortAllJobs brings it to
            // DONE.
            Assert.NotEqual(Job.State.DONE, dropped.state);
        }

        /// <summary>
        /// Yields on WaitForJob, then calls then, which sets the flag the test polls.
        /// </summary>
        static IEnumerator Wait(Job job, System.Action then)
        {
            yield return new WaitForJob(job);
            then();
        }
    }
}
