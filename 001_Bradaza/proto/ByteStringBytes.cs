// Stand-in for the `bytes` member that the Unity build's Google.Protobuf ByteString had; not Google.Protobuf's code.
// The core reads texture and thumbnail data as `RawData.bytes`; the NuGet runtime has no such member.
using Google.Protobuf;

namespace Bradaza
{
    internal static class ByteStringBytes
    {
        extension(ByteString value)
        {
            /// <summary>The contents as a new array (callers only read it).</summary>
            internal byte[] bytes => value.ToByteArray();
        }
    }
}
