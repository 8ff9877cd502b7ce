/*
 * Wraps a PrimitiveCompatibility protobuf message and reports PrimCompat as its type, with the
 * message's Id and ItemName as the primitive's id and name. The data can be written to a file
 * named by the id inside a folder, read back by guid, parsed from bytes, or returned as bytes.
 * Each read replaces the whole message.
 */
namespace Bradaza.Asset
{
    using Core;
    using Google.Protobuf;
    using System;
    using System.IO;
    using WelsaDex.Primitives;
    using UnityEngine;

    internal class PrimitiveCompatibilityContainer : Primitive
    {
        /// <summary>
        /// Starts as an empty message, so id and name read as protobuf defaults until data is
        /// loaded.
        /// </summary>
        PrimitiveCompatibility primitiveCompat = new PrimitiveCompatibility();

        public PrimitiveCompatibilityContainer()
		{
		}

        public override string primitiveID
		{
			get
			{
                return primitiveCompat.Id;
			}
		}

		public override string primitiveName
		{
			get
			{
                return primitiveCompat.ItemName;
			}
		}

		public override BradazaPrimitiveType primitiveType
		{
			get
			{
				return BradazaPrimitiveType.PrimCompat;
			}
		}

        public PrimitiveCompatibility CompatibilityData
		{
			get
			{
				return primitiveCompat;
			}
			set
			{
                primitiveCompat = value;
			}
		}


		public override void WriteToFile(string path)
		{
			// File.Create overwrites an existing file with the same id, and the using block closes
			// the stream even if WriteTo throws.
			using (var outStream = File.Create(path + "/" + primitiveID))
			{
				CompatibilityData.WriteTo(outStream);
			}
		}

		public override void ReadFromFile(string guid, string path)
		{
			using (var reader = File.OpenRead(path + "/" + guid))
			{
				// A missing file or malformed data throws out of this method, and the old message
				// is kept.
				CompatibilityData = PrimitiveCompatibility.Parser.ParseFrom(reader);
			}
		}

        public override bool ReadFromBytes(byte[] data)
        {
            bool result = false;
            try
            {
                // If parsing throws, the assignment never happens, so the previous message stays
                // in place and false is returned.
                CompatibilityData = PrimitiveCompatibility.Parser.ParseFrom(data);
                result = true;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }

            return result;
        }

        public override byte[] ProtobufToBytes()
        {
            // Gives the bytes that ReadFromBytes accepts back.
            return primitiveCompat.ToByteArray();
        }
    }
}
