/*
 * Wraps a PrimitiveMountingPoint protobuf message as the PrimMount primitive, one of the types
 * Primitive's factory map creates. Its id and name come from the message. It is written to a file
 * named by that id in a folder, read back by guid, parsed from bytes, or turned into bytes; each
 * read replaces the whole message.
 */
namespace Bradaza.Asset
{
	using Google.Protobuf;
	using WelsaDex.Primitives;
	using System;
	using System.IO;

	internal class PrimitiveMountingPointContainer : Primitive
	{
		/// <summary>
		/// An empty message until loaded, so Id and Name give protobuf defaults before any read.
		/// </summary>
		private PrimitiveMountingPoint primitiveMountingPoint = new PrimitiveMountingPoint();

		public override string primitiveID => primitiveMountingPoint.Id;

        public override string primitiveName => primitiveMountingPoint.Name;

        public override BradazaPrimitiveType primitiveType => BradazaPrimitiveType.PrimMount;

        public PrimitiveMountingPoint MountingPointData
		{
			get	{ return primitiveMountingPoint; }
			set { primitiveMountingPoint = value; }
		}

		public override void WriteToFile(string path)
		{
			// Creates or overwrites path/primitiveID; the stream closes even if writing fails.
			using (FileStream outStream = File.Create(path + "/" + primitiveID))
			{
				MountingPointData.WriteTo(outStream);
			}
		}

		public override void ReadFromFile(string guid, string path)
		{
			using (FileStream reader = File.OpenRead(path + "/" + guid))
			{
				// File or parse errors propagate, and MountingPointData stays unchanged.
				MountingPointData = PrimitiveMountingPoint.Parser.ParseFrom(reader);
			}
		}

		public override bool ReadFromBytes(byte[] data)
        {
            bool result = false;
            try
            {
                // A parse exception skips both the assignment and the result update, so the old
                // data is kept and false is returned.
                MountingPointData = PrimitiveMountingPoint.Parser.ParseFrom(data);
                result = true;
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            return result;
        }

        public override byte[] ProtobufToBytes()
        {
            // Serializes the current message in the format ReadFromBytes parses.
            return primitiveMountingPoint.ToByteArray();
        }
	}
}
