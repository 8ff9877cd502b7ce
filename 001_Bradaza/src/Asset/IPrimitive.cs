/*
 * Internal contract for a primitive with a read-only id, name, type and protobuf header and a
 * settable timestamp. It reads from files or byte arrays, writes files and protobuf bytes, and
 * ReadFromBytes reports success as a bool.
 */
using System;
using WelsaDex.Primitives;

namespace Bradaza.Asset
{
    interface IPrimitive
    {
        string primitiveID { get; }

        string primitiveName { get; }

        BradazaPrimitiveType primitiveType { get; }

        DateTime Timestamp { get; set; }

        PrimitiveBase primitiveHeader { get; }

        void DoCustomDatastoreRegistration(string path = null);
        void WriteToFile(string path);
        void ReadFromFile(string guid, string path);
        bool ReadFromBytes(byte[] data);
        byte[] ProtobufToBytes();
    }
}
