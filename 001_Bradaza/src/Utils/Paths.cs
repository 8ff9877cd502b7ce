using System;
using System.IO;

namespace Bradaza.Utils
{
    /// <summary>
    /// File-system and command-line helpers for the export and recording tools.
    /// </summary>
    internal static class Paths
    {
        /// <summary>
        /// Deletes the folder and everything in it; a missing folder or a failed delete is only
        /// logged, so the caller goes on.
        /// </summary>
        public static void TryDirectoryDelete(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Could not delete folder: " + path + " " + e.Message);
            }
        }

        /// <summary>
        /// One command-line argument: left as it is when it has no space or quote, otherwise put
        /// in double quotes with inner quotes escaped ("a b" for a b, "a\"b" for a"b).
        /// </summary>
        public static string QuoteShellArg(string arg)
        {
            if (string.IsNullOrEmpty(arg))
                return "\"\"";

            if (arg.IndexOfAny(new[] { ' ', '\t', '\n', '"' }) < 0)
                return arg;

            return "\"" + arg.Replace("\"", "\\\"") + "\"";
        }
    }
}
