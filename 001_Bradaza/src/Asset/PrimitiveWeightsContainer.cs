/*
 * Wraps a protobuf PrimitiveWeights message as a Primitive. It saves the message to a file named
 * by its id under a directory, reads it back by guid, and parses it from raw bytes, logging any
 * failure.
 */
using System;
using WelsaDex;
using UnityEngine;
using WelsaDex.Primitives;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Google.Protobuf;

namespace Bradaza.Asset {
    class PrimitiveWeightsContainer : Primitive
    {
        // Protobuf Data
        public PrimitiveWeights primitiveWeights;

        #region PROPERTIES
        public override string primitiveID {
            get {
                // An empty or missing Id falls back to the string of a default-constructed Guid,
                // and that string then also names the written file.
                if(string.IsNullOrEmpty(primitiveWeights.Id))
					return new System.Guid().ToString();
                return primitiveWeights.Id;
            }
        }

        public override string primitiveName {
            get {
                return primitiveWeights.Name;
            }
        }

        public override BradazaPrimitiveType primitiveType {
            get {
                return BradazaPrimitiveType.PrimWeights;
            }
        }

        public PrimitiveWeights WeightsData {
            get {
                return primitiveWeights;
            }
            set {
                primitiveWeights = value;
            }
        }
        #endregion

        #region IPrimitive
        public override void WriteToFile(string path)
        {
            // Writes to path + "/" + id, so ReadFromFile must be given the same id as its guid.
            using (FileStream f = File.Create (path + "/" + primitiveID))
            { 
                WeightsData.WriteTo (f);
            }
        }

        public override void ReadFromFile(string guid, string path)
        {
            using (FileStream f = File.OpenRead (path + "/" + guid)) { 
                WeightsData = PrimitiveWeights.Parser.ParseFrom (f);
            }
        }

        public override bool ReadFromBytes(byte[] data)
        {
            bool success = false;
            try {
                // A parse error is logged and returns false, leaving WeightsData unchanged.
                WeightsData = PrimitiveWeights.Parser.ParseFrom(data);
                success = true;
            } catch (System.Exception e) {
                UnityEngine.Debug.LogException (e);
            }
            return success;
        }

        public override byte[] ProtobufToBytes()
        {
            // Returns the protobuf wire encoding of the current message.
            return primitiveWeights.ToByteArray();
        }
        #endregion
    }
}
