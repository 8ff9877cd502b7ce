namespace Bradaza
{
    /// <summary>
    /// The one job queue of the process. BradazaManager starts it (side threads and the
    /// main-thread coroutine) and stops it.
    /// </summary>
    public static class MainQueue
    {
        private static readonly JobQueue _instance = new JobQueue();

        public static JobQueue Instance
        {
            get { return _instance; }
        }
    }
}
