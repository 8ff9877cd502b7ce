/*
 * Lets a Unity coroutine pause until a given job is done and its event stage has finished.
 */
using UnityEngine;

namespace Bradaza
{
    public class WaitForJob : CustomYieldInstruction
    {
        private Job _job;

        public WaitForJob(Job job) { _job = job;  }

        public override bool keepWaiting
        {
            get
            {
                // Waiting stops only when both hold, so a DONE job whose events are not yet
                // Finished still blocks.
                return _job.state != Job.State.DONE || _job.currentEventStage != Job.JobEventStage.Finished;
            }
        }
    }
}
