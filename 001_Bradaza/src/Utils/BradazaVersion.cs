using System;
using Bradaza.Core;

namespace Bradaza.Utils
{
    /// <summary>
    /// Version of the native Bradaza library the SDK runs on.
    /// </summary>
    internal static class BradazaVersion
    {
        /// <summary>
        /// "major.minor.patch" as the native library reports it (bradaza_version).
        /// </summary>
        public static string GetUnitySdkVersionStr()
        {
            UInt32 major = 0, minor = 0, patch = 0;
            Wrapper.bradaza_version(ref major, ref minor, ref patch);
            return major + "." + minor + "." + patch;
        }
    }
}
