/*
 * Wraps a protobuf PrimitiveRig as a Primitive. It writes the message to a file named by its id
 * under a directory, reads it back, and parses it from raw bytes; RigData gives direct access to
 * the message.
 */
using System;
using WelsaDex;
using UnityEngine;
using WelsaDex.Primitives;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Google.Protobuf;

namespace Bradaza.Asset {
    [Serializable]
    class PrimitiveRigContainer : Primitive
    {
        /// <summary>
        /// The field starts with an empty message, so id, name and serialization work before any
        /// data is loaded.
        /// </summary>
        protected PrimitiveRig primitiveRig = new PrimitiveRig(); 

        #region PROPERTIES
        public override string primitiveID {
            // Unlike the pose and weights containers, this one applies no fallback when the Id is
            // empty.
            get { return primitiveRig.Id; }
        }

        public override string primitiveName {
            get { return primitiveRig.Name; }
        }

        public override BradazaPrimitiveType primitiveType {
            get { return BradazaPrimitiveType.PrimRig; }
        }

        public PrimitiveRig RigData {
            get {
                return primitiveRig;
            }
            set {
                primitiveRig = value;
            }
        }
        #endregion

        #region IPrimitive
        public override void WriteToFile(string path)
        {
            using (FileStream f = File.Create (path + "/" + primitiveID))
            { 
                RigData.WriteTo (f);
            }
        }

        public override void ReadFromFile(string guid, string path)
        {
            using (FileStream f = File.OpenRead (path + "/" + guid)) { 
                RigData = PrimitiveRig.Parser.ParseFrom (f);
            }
        }

        public override bool ReadFromBytes(byte[] data)
        {
            bool success = false;
            try {
                // Parse errors are logged and turned into a false return, and RigData keeps its
                // previous message.
                RigData = PrimitiveRig.Parser.ParseFrom(data);
                success = true;
            } catch (System.Exception e) {
                UnityEngine.Debug.LogException (e);
            }
            return success;
        }

        public override byte[] ProtobufToBytes()
        {
            return primitiveRig.ToByteArray();
        }

        #endregion
    }
}
