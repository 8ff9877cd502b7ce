using System.Collections.Generic;
using System.Text;
using Bradaza.Core;
using WelsaDex.Primitives;

namespace Bradaza.Utils
{
    /// <summary>
    /// Writes .mr resource files from raw records, through Core.Resource.
    /// </summary>
    internal static class TALSALIOResource
    {
        /// <summary>
        /// Writes one record per id to the .mr file at path: ids, headers and bodies run in
        /// parallel by index, and each header is the text form of a PrimitiveBase (its protobuf
        /// bytes decoded as ISO-8859-1, as MRExporter makes it). A header that no longer parses gets a
        /// PrimitiveBase holding only the id. With append the records are upserted into the
        /// existing file; otherwise the file is created anew (Resource.CreateWithData, which drops
        /// duplicate ids). Returns false when the native side refuses.
        /// </summary>
        public static bool BuildResourceFromBytes(string path, string[] ids, string[] headers, List<byte[]> bodies, bool append)
        {
            var entries = new List<UnityWrapper.ResourceEntry>();
            for (int i = 0; i < ids.Length; i++)
            {
                PrimitiveBase subHeader;
                try
                {
                    subHeader = PrimitiveBase.Parser.ParseFrom(Encoding.GetEncoding("ISO-8859-1").GetBytes(headers[i] ?? ""));
                }
                catch (Google.Protobuf.InvalidProtocolBufferException)
                {
                    subHeader = new PrimitiveBase();
                }
                // The record's key is the given id, whatever the header says.
                subHeader.Id = ids[i];

                var entry = new UnityWrapper.ResourceEntry();
                entry.sub_header = subHeader;
                entry.body = bodies[i];
                entries.Add(entry);
            }

            var resource = new Resource(path);
            bool ok;
            if (append && System.IO.File.Exists(path))
            {
                ok = resource.Open() && resource.Upsert(entries);
            }
            else
            {
                ok = resource.CreateWithData(entries);
            }
            resource.Close();
            return ok;
        }
    }
}
