using System;
using System.IO;
using UnityEngine;

using Google.Protobuf;
using WelsaDex.Primitives;

namespace Bradaza.Asset
{
    /// <summary>
	/// This container represents the object that Bradaza will store
	/// foward API stuff in.  Its the primitive data hung onto the game using an AssetManager
	/// </summary>
	internal class PrimitiveDecalContainer : Primitive
	{
        /// <summary>
        /// The native decal primitive object from the Mcs.Sdk
        /// </summary>
        public PrimitiveDecal primitiveDecal;

        /// <summary>
        /// The Id of the decal data
        /// </summary>
        public override string primitiveID
        {
            get
            {
                return primitiveDecal.Id;
            }
        }

        /// <summary>
        /// A friendly name property
        /// </summary>
        public override string primitiveName
        {
            get
            {
                return primitiveDecal.Name;
            }
        }

        /// <summary>
        /// type marker
        /// </summary>
        public override BradazaPrimitiveType primitiveType
        {
            get
            {
                return BradazaPrimitiveType.PrimDecal;
            }
        }

        /// <summary>
        /// Converts the decal data to protobuf bytes
        /// </summary>
        /// <returns></returns>
        public override byte[] ProtobufToBytes()
        {
            return primitiveDecal.ToByteArray();
        }

        /// <summary>
        /// Reads the decal data from protobuf bytes
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool ReadFromBytes(byte[] data)
        {
            bool success = false;
            try
            {
                // A parse failure is logged and reported as false, and primitiveDecal keeps its
                // previous value.
                primitiveDecal = PrimitiveDecal.Parser.ParseFrom(data);
                success = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return success;
        }

        /// <summary>
        /// This method loads the record located at path + GUID from the harddrive.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="path"></param>
        public override void ReadFromFile(string guid, string path)
        {
            // The file name is the guid itself, with no extension. Errors from opening or parsing
            // are not caught here.
            using (var ios = File.OpenRead(path + "/" + guid))
            {
                primitiveDecal = PrimitiveDecal.Parser.ParseFrom(ios);
            }
        }

        /// <summary>
        /// This method writes the record to path + primitiveID on the harddrive.
        /// </summary>
        /// <param name="path"></param>
        public override void WriteToFile(string path)
        {
            // The file is named after the record's own Id, which can differ from the guid passed
            // to ReadFromFile.
            using (var outFile = File.Create(path + "/" + primitiveID))
            {
                primitiveDecal.WriteTo(outFile);
            }
        }
    }
}
