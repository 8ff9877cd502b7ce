using System;
using System.IO;
using Google.Protobuf;
using UnityEngine;

namespace Bradaza.Asset
{

    /// <summary>
    /// Provides a container for passing PrimitiveEye primitives around
    /// for SDK methods.
    /// </summary>
    internal class PrimitiveEyeContainer : Primitive
    {

        /// <summary>
        /// Protobuf PrimitiveEye primitive.
        /// </summary>
        private WelsaDex.Primitives.PrimitiveEye primitiveEye;


        /// <summary>
        /// Create a new container.
        /// </summary>
        public PrimitiveEyeContainer()
        {

        }

        #region UMC.Primitive
        /// <summary>
        /// A GUID that uniquely identifies this primitive to BradazaIds.
        /// </summary>
        public override string primitiveID
        {
            get
            {
                // Reading Id before a protobuf has been assigned throws, because primitiveEye is
                // only set through EyeData or one of the read methods.
                if (string.IsNullOrEmpty(this.primitiveEye.Id))
                {
                    // new Guid() is the all-zero Guid, not a fresh one, so every eye with an empty
                    // Id reports the same ID and WriteToFile gives them the same filename.
                    return new Guid().ToString();
                }
                else
                {
                    return this.primitiveEye.Id;
                }
            }
        }


        /// <summary>
        /// A UTF-16 friendly string for the image primitive.
        /// </summary>
        public override string primitiveName
        {
            get { return this.primitiveEye.Name; }
        }


        /// <summary>
        /// Get the type of primitive for this container.
        /// </summary>
        public override WelsaDex.Primitives.BradazaPrimitiveType primitiveType
        {
            get { return WelsaDex.Primitives.BradazaPrimitiveType.PrimEye; }
        }


        /// <summary>
        /// Serializes the protobuf primitive into a byte array for offline storing.
        /// </summary>
        /// <returns>Primitive data serialized to a protobuf and returned as a byte array.</returns>
        public override byte[] ProtobufToBytes()
        {
            return this.primitiveEye.ToByteArray();
        }


        /// <summary>
        /// Parses the passed byte array into the protobuf primitive stored in this container.
        /// </summary>
        /// <returns><c>true</c>, if the protobuf was sucessfully created from the byte array. <c>false</c> otherwise.</returns>
        /// <param name="data">Byte array representing a primitive protobuf.</param>
        public override bool ReadFromBytes(byte[] data)
        {
            // Any parse failure is logged and reported as false rather than thrown, so callers
            // must check the result; EyeData keeps its previous value when parsing fails.
            bool success = false;

            try
            {
                // On success this replaces any eye data already held by the container.
                this.EyeData = WelsaDex.Primitives.PrimitiveEye.Parser.ParseFrom(data);
                success = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return success;
        }


        /// <summary>
        /// Load this object from a previously serialized file.
        /// </summary>
        /// <param name="guid">PrimitiveID of the file, used as a filename.</param>
        /// <param name="path">Path of this primitive's container.</param>
        public override void ReadFromFile(string guid, string path)
        {
            // Unlike ReadFromBytes, errors from opening or parsing the file are not caught here
            // and reach the caller.
            using (FileStream fileStream = File.OpenRead(path + "/" + guid))
            {
                this.EyeData = WelsaDex.Primitives.PrimitiveEye.Parser.ParseFrom(fileStream);
            }
        }


        /// <summary>
        /// Write this object to a file.
        ///                 This method currently uses the primitiveID as the filename for the created.
        /// </summary>
        /// <param name="path">Path of this primitive's container.</param>
        public override void WriteToFile(string path)
        {
            // The filename comes from primitiveID, so this must match the guid later passed to
            // ReadFromFile; File.Create overwrites an existing file of that name.
            using (FileStream fileStream = File.Create(path + "/" + this.primitiveID))
            {
                this.EyeData.WriteTo(fileStream);
            }
        }
        #endregion


        /// <summary>
        /// Protobuf PrimitiveEye primitive.
        /// </summary>
        public WelsaDex.Primitives.PrimitiveEye EyeData
        {
            get { return this.primitiveEye; }
            set { this.primitiveEye = value; }
        }
    }
}
