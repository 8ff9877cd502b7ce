using System.Collections.Generic;
using System.Reflection;
namespace Bradaza.Tests.Issue19
{
    static class DebugDump
    {
        public static void Queue()
        {
            foreach (var f in new[] { "_jobs", "_jobsMainThread", "_jobsRunning" })
            {
                var list = (List<Job>)typeof(JobQueue).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainQueue.Instance);
                lock (list) foreach (var j in list.ToArray()) System.Console.WriteLine("DBG " + f + " " + j.id + " " + j.name + " " + j.state + " frozen? parent " + j.parentId);
            }
        }
    }
}
