using System;
using System.Collections.Generic;
using System.Text;

namespace Bradaza.Utils
{
    /// <summary>
    /// A guid derived from a list of parts: the same parts in the same order always give the same
    /// guid, so it can serve as a cache key for a combination (e.g. a mesh and a morph state).
    /// </summary>
    internal class BradazaGuid
    {
        private readonly Guid _guid;

        public BradazaGuid(List<string> parts)
        {
            // The parts are joined with a NUL so that ["ab","c"] and ["a","bc"] differ.
            string joined = string.Join("\0", parts ?? new List<string>());
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                _guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(joined)));
            }
        }

        public override string ToString()
        {
            return _guid.ToString();
        }
    }
}
