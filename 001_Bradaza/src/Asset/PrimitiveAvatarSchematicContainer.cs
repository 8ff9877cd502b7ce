/*
 * Wraps a protobuf PrimitiveAvatarSchematic message as a Primitive of avatar type. Its id and name
 * come from the message, and it reads and writes the message as files or bytes. A file is named by
 * the schematic id under the given directory, so ReadFromFile with that id reads back what
 * WriteToFile wrote.
 */
#pragma warning restore CS0618 // Type or member is obsolete
using Bradaza;
using Bradaza.Utils;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Google.Protobuf;
using Bradaza.Utils.ExtensionMethods;
using Bradaza.Serialization;
using WelsaDex.Primitives;


namespace Bradaza.Asset
{
    internal class PrimitiveAvatarSchematicContainer : Primitive
    {
        /// <summary>
        /// Starts as an empty message, so the id and name are the message defaults until data is
        /// read or assigned.
        /// </summary>
        private WelsaDex.Primitives.PrimitiveAvatarSchematic primitiveAvatarSchematic = new WelsaDex.Primitives.PrimitiveAvatarSchematic();

        public PrimitiveAvatarSchematicContainer()
        {
        }

        override public string primitiveID
        {
            get
            {
                // The id is read from the current message, so assigning AvatarSchematicData or
                // reading new data changes it.
                return primitiveAvatarSchematic.Id;
            }
        }

        override public string primitiveName
        {
            get
            {
                return primitiveAvatarSchematic.Name;
            }
        }

        override public WelsaDex.Primitives.BradazaPrimitiveType primitiveType
        {
            get
            {
                return WelsaDex.Primitives.BradazaPrimitiveType.PrimAvatar;
            }
        }

        public WelsaDex.Primitives.PrimitiveAvatarSchematic AvatarSchematicData
        {
            get
            {
                return primitiveAvatarSchematic;
            }
            set
            {
                primitiveAvatarSchematic = value;
            }
        }

        override public void WriteToFile( string path )
        {
            // The file name is the schematic's id, so writing a second avatar with the same id
            // replaces the first file.
            using ( var output = File.Create( path + "/" + primitiveID ) )
            {
                AvatarSchematicData.WriteTo( output );
            }
        }

        override public void ReadFromFile( string guid, string path )
        {
            // Open the existing file.
            using ( var input = File.OpenRead( path + "/" + guid ) )
            {
                // Unlike ReadFromBytes, a missing file or a parse error here is not caught and
                // reaches the caller.
                AvatarSchematicData = WelsaDex.Primitives.PrimitiveAvatarSchematic.Parser.ParseFrom( input );
            }
        }

        /// <summary>
        /// Returns false when parsing fails; the exception is logged and the previous schematic
        /// data is left in place.
        /// </summary>
        override public bool ReadFromBytes( byte[] data )
        {
            bool pass = false;
            try
            {
                AvatarSchematicData = WelsaDex.Primitives.PrimitiveAvatarSchematic.Parser.ParseFrom( data );
                pass = true;
            }
            catch ( Exception ex )
            {
                Debug.LogException( ex );
            }

            return pass;
        }

        override public byte[] ProtobufToBytes()
        {
            // Serializes the current message with the protobuf encoder, the byte-level counterpart
            // of ReadFromBytes.
            return primitiveAvatarSchematic.ToByteArray();
        }
    }
}
