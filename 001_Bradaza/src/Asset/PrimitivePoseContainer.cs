/*
 * Wraps a protobuf PrimitivePose as a Primitive. It saves and loads the message as a file named by
 * its id under a directory, parses it from raw bytes, and exposes the id, the name and the pose
 * itself to loaders such as the pose load job.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Google.Protobuf;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset {
    class PrimitivePoseContainer : Primitive
    {
        // Protobuf primitivePose Data
        private PrimitivePose primitivePose;

        #region IPrimitive
        public override void WriteToFile(string path)
        {
            // The file name is the primitive id, which ReadFromFile expects to receive as its guid
            // argument.
            using (FileStream f = File.Create (path + "/" + primitiveID))
            { 
                primitivePose.WriteTo (f);
            }
        }

        public override void ReadFromFile(string guid, string path)
        {
            using (FileStream f = File.OpenRead (path + "/" + guid)) { 
                primitivePose = PrimitivePose.Parser.ParseFrom (f);
            }
        }

        public override bool ReadFromBytes(byte[] data)
        {
            bool success = false;
            try {
                // Parse errors are logged and reported as false instead of being thrown. On
                // failure the previous message is kept.
                primitivePose = PrimitivePose.Parser.ParseFrom(data);
                success = true;
            } catch (System.Exception e) {
                UnityEngine.Debug.LogException (e);
            }
            return success;
        }

        public override byte[] ProtobufToBytes()
        {
            return primitivePose.ToByteArray();
        }
        #endregion

        #region PROPERTIES
        public override string primitiveID {
            get {
                // An empty or missing Id falls back to the string of a default-constructed Guid.
                if(string.IsNullOrEmpty(primitivePose.Id))
					return new System.Guid().ToString();
                return primitivePose.Id;
            }
        }

        public override string primitiveName {
            get {
                return primitivePose.Name;
            }
        }

        public override BradazaPrimitiveType primitiveType {
            get {
                return BradazaPrimitiveType.PrimPose;
            }
        }

        public PrimitivePose PoseData {
            get {
                return primitivePose;
            }
            set {
                primitivePose = value;
            }
        }
        #endregion
    }
}
