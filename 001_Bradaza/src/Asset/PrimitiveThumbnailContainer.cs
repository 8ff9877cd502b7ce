/*
 * Holds one PrimitiveThumbnail protobuf message behind the Primitive base, so it can be turned
 * into bytes, parsed from bytes, or read from and written to a file named by an id inside a
 * folder.
 */
using System;
using System.IO;
using Google.Protobuf;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>Wraps a PrimitiveThumbnail. This extends the Primitive abstract, but contains a custom protobuf class inside.  
    /// </summary>
    internal class PrimitiveThumbnailContainer : Primitive
    {
        /// <summary>Constructs an empty PrimitiveThumbnail.
        /// </summary>
        public PrimitiveThumbnailContainer() : base()
        {
        }

        public override byte[] ProtobufToBytes()
        {
            return primitiveThumbnail.ToByteArray();
        }

        /// <summary>
        /// Logs and returns false when parsing fails; ThumbnailData is only replaced after a
        /// successful parse, so the old message survives bad input.
        /// </summary>
        public override bool ReadFromBytes(byte[] data)
        {
            bool success = false;
            try
            {
                this.ThumbnailData = PrimitiveThumbnail.Parser.ParseFrom(data);
                success = true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return success;
        }

        /// <summary>
        /// Reads path + "/" + guid, e.g. "cache/abc"; open or parse errors are not caught here and
        /// reach the caller.
        /// </summary>
        public override void ReadFromFile(string guid, string path)
        {
            using (FileStream file = File.OpenRead(path + "/" + guid))
            {
                this.ThumbnailData = PrimitiveThumbnail.Parser.ParseFrom(file);
            }
        }

        /// <summary>
        /// The file name comes from primitiveID rather than a parameter, and File.Create overwrites
        /// an existing file of that name.
        /// </summary>
        public override void WriteToFile(string path)
        {
            using (FileStream file = File.Create(path + "/" + primitiveID))
            {
                this.ThumbnailData.WriteTo(file);
            }
        }
        /// <summary>
        /// Starts as an empty message, so bytes can be produced before anything is read.
        /// </summary>
        PrimitiveThumbnail primitiveThumbnail = new PrimitiveThumbnail();
        public PrimitiveThumbnail ThumbnailData
        {
            get { return primitiveThumbnail; }
            set { primitiveThumbnail = value; }
        }
    }
}
