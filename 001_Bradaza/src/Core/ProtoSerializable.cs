using System;

namespace Bradaza.Core
{
    /// <summary>
    /// Marks a protobuf message field that ProtoSerialization stores as base64 text in the
    /// container's key and data lists and reads back after Unity deserialises the object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    internal class ProtoSerializable : Attribute
    {
    }
}
