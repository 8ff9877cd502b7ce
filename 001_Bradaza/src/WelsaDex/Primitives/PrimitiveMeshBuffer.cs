/*
 * Holds one byte blob together with six optional BufferMarker sub-messages and four integer-keyed
 * maps, and turns them to and from the protobuf wire format. Writing runs WriteTo, then
 * WriteRawMessage, then InternalWriteTo. Reading runs MergeFrom(CodedInputStream), then
 * ReadRawMessage, then InternalMergeFrom. Both paths walk the same tags, so a field's number, its
 * tag in the write and read chains, its size term and its map codec have to change together.
 * CalculateSize must give exactly the byte count InternalWriteTo produces. Clone, Equals,
 * GetHashCode and MergeFrom each touch every field, so any added field needs a line in each of
 * them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelsaDex.Primitives {
  #region Messages
  /// <summary>
  /// Implements IBufferMessage so the span-based reader and writer can call InternalMergeFrom and
  /// InternalWriteTo directly.
  /// </summary>
  public sealed class PrimitiveMeshBuffer : pb::IMessage<PrimitiveMeshBuffer>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory hands each parse a fresh empty instance, which InternalMergeFrom
    /// then fills.
    /// </summary>
    private static readonly pb::MessageParser<PrimitiveMeshBuffer> _parser = new pb::MessageParser<PrimitiveMeshBuffer>(() => new PrimitiveMeshBuffer());
    /// <summary>
    /// Keeps tags the reader did not recognise so they survive a round trip; stays null until the
    /// first unknown tag arrives, which is why every use checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PrimitiveMeshBuffer> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 19 picks this message out of the reflection descriptor's message list, so it has to
      // stay aligned with the order in which that descriptor declares its messages.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[19]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMeshBuffer() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMeshBuffer(PrimitiveMeshBuffer other) : this() {
      // ByteString is immutable, so the blob is shared rather than copied. The markers and maps
      // below are cloned, so edits to the copy don't reach the original.
      buffer_ = other.buffer_;
      // A null marker stays null in the copy, which keeps "field not set" distinct from "set to an
      // empty marker".
      vertices_ = other.vertices_ != null ? other.vertices_.Clone() : null;
      normals_ = other.normals_ != null ? other.normals_.Clone() : null;
      tangents_ = other.tangents_ != null ? other.tangents_.Clone() : null;
      colors_ = other.colors_ != null ? other.colors_.Clone() : null;
      skinIndices_ = other.skinIndices_ != null ? other.skinIndices_.Clone() : null;
      skinWeights_ = other.skinWeights_ != null ? other.skinWeights_.Clone() : null;
      // The map fields are never null, so they are cloned without a check.
      uvs_ = other.uvs_.Clone();
      submeshTriangles_ = other.submeshTriangles_.Clone();
      submeshQuads_ = other.submeshQuads_.Clone();
      boneSlotToGuid_ = other.boneSlotToGuid_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMeshBuffer Clone() {
      return new PrimitiveMeshBuffer(this);
    }

    /// <summary>Field number for the "buffer" field.</summary>
    public const int BufferFieldNumber = 1;
    /// <summary>
    /// Starts as the empty ByteString rather than null; an empty blob counts as unset and is
    /// neither written nor merged.
    /// </summary>
    private pb::ByteString buffer_ = pb::ByteString.Empty;

    /// <summary>Field number for the "vertices" field.</summary>
    public const int VerticesFieldNumber = 2;
    /// <summary>
    /// Each BufferMarker field is null until it is set or read. Null means absent, and it is what
    /// the write, size, hash and merge paths test for.
    /// </summary>
    private global::WelsaDex.Primitives.BufferMarker vertices_;

    /// <summary>Field number for the "normals" field.</summary>
    public const int NormalsFieldNumber = 3;
    private global::WelsaDex.Primitives.BufferMarker normals_;

    /// <summary>Field number for the "tangents" field.</summary>
    public const int TangentsFieldNumber = 4;
    private global::WelsaDex.Primitives.BufferMarker tangents_;

    /// <summary>Field number for the "colors" field.</summary>
    public const int ColorsFieldNumber = 5;
    private global::WelsaDex.Primitives.BufferMarker colors_;

    /// <summary>Field number for the "skinIndices" field.</summary>
    public const int SkinIndicesFieldNumber = 6;
    private global::WelsaDex.Primitives.BufferMarker skinIndices_;

    /// <summary>Field number for the "skinWeights" field.</summary>
    public const int SkinWeightsFieldNumber = 7;
    private global::WelsaDex.Primitives.BufferMarker skinWeights_;

    /// <summary>Field number for the "uvs" field.</summary>
    public const int UvsFieldNumber = 8;
    /// <summary>
    /// Each entry is a small message: the key is a varint under tag 8 (entry field 1) and the value
    /// is a length-delimited marker under tag 18 (entry field 2). Each entry goes out under outer
    /// tag 66, which is field 8 times 8 (64) plus wire type 2.
    /// </summary>
    private static readonly pbc::MapField<int, WelsaDex.Primitives.BufferMarker>.Codec _map_uvs_codec
        = new pbc::MapField<int, WelsaDex.Primitives.BufferMarker>.Codec(pb::FieldCodec.ForInt32(8U, 0), pb::FieldCodec.ForMessage(18U, BufferMarker.Parser), 66U);
    /// <summary>
    /// Read-only field, so the map is mutated in place and can't be swapped for another instance.
    /// </summary>
    private readonly pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker> uvs_ = new pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker>();

    /// <summary>Field number for the "submeshTriangles" field.</summary>
    public const int SubmeshTrianglesFieldNumber = 9;
    /// <summary>
    /// Same entry layout as the uvs codec; the outer tag is 74, which is 9 times 8 plus 2.
    /// </summary>
    private static readonly pbc::MapField<int, WelsaDex.Primitives.BufferMarker>.Codec _map_submeshTriangles_codec
        = new pbc::MapField<int, WelsaDex.Primitives.BufferMarker>.Codec(pb::FieldCodec.ForInt32(8U, 0), pb::FieldCodec.ForMessage(18U, global::WelsaDex.Primitives.BufferMarker.Parser), 74U);
    private readonly pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker> submeshTriangles_ = new pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker>();

    /// <summary>Field number for the "submeshQuads" field.</summary>
    public const int SubmeshQuadsFieldNumber = 11;
    /// <summary>
    /// Field number 11 comes after boneSlotToGuid's 10; the outer tag is 90, which is 11 times 8
    /// plus 2.
    /// </summary>
    private static readonly pbc::MapField<int, WelsaDex.Primitives.BufferMarker>.Codec _map_submeshQuads_codec
        = new pbc::MapField<int, WelsaDex.Primitives.BufferMarker>.Codec(pb::FieldCodec.ForInt32(8U, 0), pb::FieldCodec.ForMessage(18U, global::WelsaDex.Primitives.BufferMarker.Parser), 90U);
    private readonly pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker> submeshQuads_ = new pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker>();

    /// <summary>Field number for the "boneSlotToGuid" field.</summary>
    public const int BoneSlotToGuidFieldNumber = 10;
    /// <summary>
    /// Values are strings under entry tag 18; the outer tag is 82, which is 10 times 8 plus 2.
    /// </summary>
    private static readonly pbc::MapField<int, string>.Codec _map_boneSlotToGuid_codec
        = new pbc::MapField<int, string>.Codec(pb::FieldCodec.ForInt32(8U, 0), pb::FieldCodec.ForString(18U, ""), 82U);
    private readonly pbc::MapField<int, string> boneSlotToGuid_ = new pbc::MapField<int, string>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pb::ByteString Buffer {
      get { return buffer_; }
      set {
        // Assigning null throws instead of storing it, so Buffer is never null and the Length
        // checks elsewhere need no null guard.
        buffer_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BufferMarker Vertices {
      get { return vertices_; }
      set {
        // Null is accepted here and clears the field, so the field is skipped on the next write
        // and in the size count.
        vertices_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BufferMarker Normals {
      get { return normals_; }
      set {
        normals_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BufferMarker Tangents {
      get { return tangents_; }
      set {
        tangents_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BufferMarker Colors {
      get { return colors_; }
      set {
        colors_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BufferMarker SkinIndices {
      get { return skinIndices_; }
      set {
        skinIndices_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BufferMarker SkinWeights {
      get { return skinWeights_; }
      set {
        skinWeights_ = value;
      }
    }

    /// <summary>
    /// There is no setter; callers add and remove entries on the returned map, which is the same
    /// instance the serializer writes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker> Uvs {
      get { return uvs_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker> SubmeshTriangles {
      get { return submeshTriangles_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, global::WelsaDex.Primitives.BufferMarker> SubmeshQuads {
      get { return submeshQuads_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, string> BoneSlotToGuid {
      get { return boneSlotToGuid_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // A non-PrimitiveMeshBuffer argument, or null, becomes null through the as cast and so
      // compares unequal.
      return Equals(other as PrimitiveMeshBuffer);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PrimitiveMeshBuffer other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // ByteString's != compares contents, so two different instances holding the same bytes count
      // as equal.
      if (Buffer != other.Buffer) return false;
      // object.Equals treats two null markers as equal and a null marker against a set one as
      // unequal. Otherwise it falls back to BufferMarker's own Equals.
      if (!object.Equals(Vertices, other.Vertices)) return false;
      if (!object.Equals(Normals, other.Normals)) return false;
      if (!object.Equals(Tangents, other.Tangents)) return false;
      if (!object.Equals(Colors, other.Colors)) return false;
      if (!object.Equals(SkinIndices, other.SkinIndices)) return false;
      if (!object.Equals(SkinWeights, other.SkinWeights)) return false;
      // MapField equality compares entries by key and value, not by insertion order.
      if (!Uvs.Equals(other.Uvs)) return false;
      if (!SubmeshTriangles.Equals(other.SubmeshTriangles)) return false;
      if (!SubmeshQuads.Equals(other.SubmeshQuads)) return false;
      if (!BoneSlotToGuid.Equals(other.BoneSlotToGuid)) return false;
      // Unknown fields count as well, so two messages read from inputs that differ only in
      // unrecognised tags are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each set field. An empty blob or a null marker is skipped,
      // matching how Equals treats unset fields.
      int hash = 1;
      if (Buffer.Length != 0) hash ^= Buffer.GetHashCode();
      if (vertices_ != null) hash ^= Vertices.GetHashCode();
      if (normals_ != null) hash ^= Normals.GetHashCode();
      if (tangents_ != null) hash ^= Tangents.GetHashCode();
      if (colors_ != null) hash ^= Colors.GetHashCode();
      if (skinIndices_ != null) hash ^= SkinIndices.GetHashCode();
      if (skinWeights_ != null) hash ^= SkinWeights.GetHashCode();
      hash ^= Uvs.GetHashCode();
      hash ^= SubmeshTriangles.GetHashCode();
      hash ^= SubmeshQuads.GetHashCode();
      hash ^= BoneSlotToGuid.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Renders the message as JSON through the diagnostic formatter, for debugging output.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the stream to the buffer-based writer, which comes back into InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields go out in ascending field-number order, and unset fields write nothing. Each tag
      // byte is the field number times 8 plus wire type 2: Buffer is 1 times 8 plus 2, giving 10,
      // and Vertices is 2 times 8 plus 2, giving 18.
      if (Buffer.Length != 0) {
        output.WriteRawTag(10);
        output.WriteBytes(Buffer);
      }
      if (vertices_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(Vertices);
      }
      if (normals_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Normals);
      }
      if (tangents_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Tangents);
      }
      if (colors_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(Colors);
      }
      if (skinIndices_ != null) {
        output.WriteRawTag(50);
        output.WriteMessage(SkinIndices);
      }
      if (skinWeights_ != null) {
        output.WriteRawTag(58);
        output.WriteMessage(SkinWeights);
      }
      // An empty map writes nothing. Otherwise each entry is written as its own tag-prefixed entry
      // message.
      uvs_.WriteTo(ref output, _map_uvs_codec);
      submeshTriangles_.WriteTo(ref output, _map_submeshTriangles_codec);
      // Writing boneSlotToGuid (field 10) before submeshQuads (field 11) keeps ascending field
      // order. CalculateSize lists them the other way round, which doesn't change the total.
      boneSlotToGuid_.WriteTo(ref output, _map_boneSlotToGuid_codec);
      submeshQuads_.WriteTo(ref output, _map_submeshQuads_codec);
      // Unknown fields go out last, after all the known ones.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Mirrors InternalWriteTo term by term. Every tag fits in one byte because all field numbers
      // are below 16, hence the "1 +". For example, a 3-byte Buffer adds 1 tag byte, 1 length byte
      // and 3 data bytes, for 5 in total.
      int size = 0;
      if (Buffer.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Buffer);
      }
      if (vertices_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Vertices);
      }
      if (normals_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Normals);
      }
      if (tangents_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Tangents);
      }
      if (colors_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Colors);
      }
      if (skinIndices_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SkinIndices);
      }
      if (skinWeights_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SkinWeights);
      }
      // The order of these sums doesn't matter. Each map adds the tag, length and entry bytes for
      // every entry it holds.
      size += uvs_.CalculateSize(_map_uvs_codec);
      size += submeshTriangles_.CalculateSize(_map_submeshTriangles_codec);
      size += submeshQuads_.CalculateSize(_map_submeshQuads_codec);
      size += boneSlotToGuid_.CalculateSize(_map_boneSlotToGuid_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PrimitiveMeshBuffer other) {
      // Merging null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // An empty blob in other never overwrites this one. A non-empty blob replaces it entirely
      // rather than being appended.
      if (other.Buffer.Length != 0) {
        Buffer = other.Buffer;
      }
      // Markers merge field by field into the existing one, after first creating an empty marker
      // if this side has none. Values set here but absent in other survive the merge.
      if (other.vertices_ != null) {
        if (vertices_ == null) {
          Vertices = new global::WelsaDex.Primitives.BufferMarker();
        }
        Vertices.MergeFrom(other.Vertices);
      }
      if (other.normals_ != null) {
        if (normals_ == null) {
          Normals = new global::WelsaDex.Primitives.BufferMarker();
        }
        Normals.MergeFrom(other.Normals);
      }
      if (other.tangents_ != null) {
        if (tangents_ == null) {
          Tangents = new global::WelsaDex.Primitives.BufferMarker();
        }
        Tangents.MergeFrom(other.Tangents);
      }
      if (other.colors_ != null) {
        if (colors_ == null) {
          Colors = new global::WelsaDex.Primitives.BufferMarker();
        }
        Colors.MergeFrom(other.Colors);
      }
      if (other.skinIndices_ != null) {
        if (skinIndices_ == null) {
          SkinIndices = new global::WelsaDex.Primitives.BufferMarker();
        }
        SkinIndices.MergeFrom(other.SkinIndices);
      }
      if (other.skinWeights_ != null) {
        if (skinWeights_ == null) {
          SkinWeights = new global::WelsaDex.Primitives.BufferMarker();
        }
        SkinWeights.MergeFrom(other.SkinWeights);
      }
      // Other's map entries are added here, and any key present in both maps takes other's value.
      uvs_.MergeFrom(other.uvs_);
      submeshTriangles_.MergeFrom(other.submeshTriangles_);
      submeshQuads_.MergeFrom(other.submeshQuads_);
      boneSlotToGuid_.MergeFrom(other.boneSlotToGuid_);
      // Unknown fields from both sides are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // Delegates to the buffer-based reader, which calls InternalMergeFrom. Reading into a
      // message that already holds data merges into it rather than replacing it.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, or at the end of an enclosing length-limited
      // message, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Unrecognised tags are stored in the unknown set instead of failing the read. This
            // includes a known field number sent with a different wire type, since that yields a
            // different tag.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated Buffer tag replaces the earlier value, so the last one in the input wins.
            Buffer = input.ReadBytes();
            break;
          }
          case 18: {
            // A second occurrence of the same marker tag merges into the marker already read
            // rather than replacing it.
            if (vertices_ == null) {
              Vertices = new global::WelsaDex.Primitives.BufferMarker();
            }
            input.ReadMessage(Vertices);
            break;
          }
          case 26: {
            if (normals_ == null) {
              Normals = new global::WelsaDex.Primitives.BufferMarker();
            }
            input.ReadMessage(Normals);
            break;
          }
          case 34: {
            if (tangents_ == null) {
              Tangents = new global::WelsaDex.Primitives.BufferMarker();
            }
            input.ReadMessage(Tangents);
            break;
          }
          case 42: {
            if (colors_ == null) {
              Colors = new global::WelsaDex.Primitives.BufferMarker();
            }
            input.ReadMessage(Colors);
            break;
          }
          case 50: {
            if (skinIndices_ == null) {
              SkinIndices = new global::WelsaDex.Primitives.BufferMarker();
            }
            input.ReadMessage(SkinIndices);
            break;
          }
          case 58: {
            if (skinWeights_ == null) {
              SkinWeights = new global::WelsaDex.Primitives.BufferMarker();
            }
            input.ReadMessage(SkinWeights);
            break;
          }
          case 66: {
            // Each tag 66 carries a single map entry. A key seen again later in the input
            // overwrites the earlier value.
            uvs_.AddEntriesFrom(ref input, _map_uvs_codec);
            break;
          }
          case 74: {
            submeshTriangles_.AddEntriesFrom(ref input, _map_submeshTriangles_codec);
            break;
          }
          case 82: {
            // Tags may arrive in any order in the input, because each case handles its own tag
            // independently.
            boneSlotToGuid_.AddEntriesFrom(ref input, _map_boneSlotToGuid_codec);
            break;
          }
          case 90: {
            submeshQuads_.AddEntriesFrom(ref input, _map_submeshQuads_codec);
            break;
          }
        }
      }
    }
  }

  #endregion
}

#endregion Designer generated code
