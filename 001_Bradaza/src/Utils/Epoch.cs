/*
 * Reads the UTC clock as whole Unix-epoch seconds in an int, and measures absolute gaps between
 * such timestamps.
 */
using UnityEngine;

namespace Bradaza.Utils
{
    public static class Epoch
    {
        public static int Current()
        {
            System.DateTime Jan1st1970 = new System.DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            int Result = (int)(System.DateTime.UtcNow - Jan1st1970).TotalSeconds;
            return Result;
        }

        public static int SecondsElapsed(int t1)
        {
            var seconds = Current() - t1;
            return Mathf.Abs(seconds);
        }
        
        public static int SecondsElapsed(int t1, int t2)
        {
            var seconds = t1 - t2;
            // The result is an absolute value, so argument order doesn't matter: 100 and 160 give
            // 60 either way.
            return Mathf.Abs(seconds);
        }
    }
}
