namespace Bradaza
{
    /// <summary>
    /// Timing of one job for the job tree: the DateTime values are kept as DateTime.ToBinary, the
    /// durations in milliseconds from the job's stopwatches.
    /// </summary>
    public class JobRunData
    {
        public int parentJobId = Job.kNoParentJobId;
        public long queuedDateTimeBinary;
        public long completedDateTimeBinary;
        public long waitDurationMs;
        public long runDurationMs;
        public long wholeDurationMs;
    }
}
