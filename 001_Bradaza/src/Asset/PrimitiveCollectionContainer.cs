/*
 * Wraps a protobuf PrimitiveCollection as a Primitive, so a collection can be parsed from bytes or
 * a file and written back. primitiveID comes from the wrapped message and falls back to
 * Guid.Empty's string when the Id is null or empty. Files are named path + "/" + id. ReadFromBytes
 * logs parse exceptions and returns false, while ReadFromFile lets them propagate to the caller.
 */
using System;
using WelsaDex.Primitives;
using Google.Protobuf;
using System.IO;
using UnityEngine;

namespace Bradaza.Asset
{
    internal class PrimitiveCollectionContainer : Primitive
    {
        private PrimitiveCollection primitiveCollection;

        public PrimitiveCollectionContainer()
        {
        }

        public override string primitiveID
        {
            get
            {
                if (string.IsNullOrEmpty(primitiveCollection.Id))
                {
                    return Guid.Empty.ToString();
                }

                return primitiveCollection.Id;
            }
        }

        public override string primitiveName
        {
            get { return primitiveCollection.Name; }
        }

        public override BradazaPrimitiveType primitiveType
        {
            get { return BradazaPrimitiveType.PrimCollection; }
        }

        /// <summary>
        /// Stays null until ReadFromBytes, ReadFromFile or this setter assigns it, and every other
        /// member reads it.
        /// </summary>
        public PrimitiveCollection CollectionData
        {
            get { return primitiveCollection; }
            set { primitiveCollection = value; }
        }

        public override byte[] ProtobufToBytes()
        {
            return primitiveCollection.ToByteArray();
        }

        public override bool ReadFromBytes(byte[] data)
        {
            bool successful = false;

            try
            {
                CollectionData = PrimitiveCollection.Parser.ParseFrom(data);
                successful = true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            return successful;
        }

        public override void ReadFromFile(string guid, string path)
        {
            using (FileStream fs = File.OpenRead(path + "/" + guid))
            {
                CollectionData = PrimitiveCollection.Parser.ParseFrom(fs);
            }
        }

        public override void WriteToFile(string path)
        {
            // The file name uses primitiveID, so a collection with no Id is written under the
            // Guid.Empty string.
            using (FileStream fs = File.Create(path + "/" + primitiveID))
            {
                CollectionData.WriteTo(fs);
            }
        }
    }
}
