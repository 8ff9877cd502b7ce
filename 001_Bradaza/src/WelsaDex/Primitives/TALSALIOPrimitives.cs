/*
 * Defines two protobuf message classes and their conversion to and from the protobuf binary
 * format. PrimitiveMeshTarget holds a string id, three ordered lists and three int-keyed maps of
 * PrimitiveVector3, and three int counters. PrimitiveRigTarget holds a string id and a
 * string-keyed map of PrimitiveVector3. Writing goes from WriteTo into InternalWriteTo, and
 * reading goes from MergeFrom(CodedInputStream) into InternalMergeFrom, which dispatches on each
 * wire tag. Each field's tag must agree across its codec, the write path, the size calculation and
 * the read switch, or encoded data will not round-trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelsaDex.Primitives {
  #region Messages

  /// <summary>
  /// Fields set to their default value (empty string, zero, empty collection) are left out of the
  /// encoding, so they cost no bytes and parse back to the same defaults.
  /// </summary>
  public sealed class PrimitiveMeshTarget : pb::IMessage<PrimitiveMeshTarget>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory yields a fresh empty instance for every parse, so parsed
    /// messages never share state.
    /// </summary>
    private static readonly pb::MessageParser<PrimitiveMeshTarget> _parser = new pb::MessageParser<PrimitiveMeshTarget>(() => new PrimitiveMeshTarget());
    /// <summary>
    /// Holds tags the read switch does not recognise; it stays null until one arrives, which is why
    /// every use below checks it or goes through a null-tolerant UnknownFieldSet helper.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMeshTarget() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMeshTarget(PrimitiveMeshTarget other) : this() {
      // Strings are immutable, so assigning the id is enough; the collections below are cloned
      // instead, so adding to or removing from the copy's lists and maps leaves the source's
      // collections unchanged.
      meshId_ = other.meshId_;
      vertices_ = other.vertices_.Clone();
      normals_ = other.normals_.Clone();
      tangents_ = other.tangents_.Clone();
      sparseVertices_ = other.sparseVertices_.Clone();
      sparseNormals_ = other.sparseNormals_.Clone();
      sparseTangents_ = other.sparseTangents_.Clone();
      verticesCount_ = other.verticesCount_;
      normalsCount_ = other.normalsCount_;
      tangentsCount_ = other.tangentsCount_;
      // Carrying unknown fields into the copy means a clone re-encodes to the same bytes as the
      // source, including fields this class does not define.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PrimitiveMeshTarget> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Picks this message's entry by its fixed position in the shared file descriptor, so the
      // index must stay in step with the message order that descriptor lists.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[46]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMeshTarget Clone() {
      return new PrimitiveMeshTarget(this);
    }

    /// <summary>Field number for the "meshId" field.</summary>
    public const int MeshIdFieldNumber = 1;
    /// <summary>
    /// Starts empty, never null: the setter rejects null, so code below can read Length without a
    /// null check.
    /// </summary>
    private string meshId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string MeshId {
      get { return meshId_; }
      set {
        // Throws ArgumentNullException on null; clear the id by assigning an empty string instead.
        meshId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "vertices" field.</summary>
    public const int VerticesFieldNumber = 2;
    /// <summary>
    /// Tag 18 is field 2 with wire type 2 (length-delimited), computed as (2 &lt;&lt; 3) | 2; each
    /// list element is written as its own tagged, length-prefixed message.
    /// </summary>
    private static readonly pb::FieldCodec<global::WelsaDex.Primitives.PrimitiveVector3> _repeated_vertices_codec
        = pb::FieldCodec.ForMessage(18, global::WelsaDex.Primitives.PrimitiveVector3.Parser);
    /// <summary>
    /// Readonly and exposed only through a getter, so callers change the list's contents but never
    /// swap the list itself.
    /// </summary>
    private readonly pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3> vertices_ = new pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3> Vertices {
      get { return vertices_; }
    }

    /// <summary>Field number for the "normals" field.</summary>
    public const int NormalsFieldNumber = 3;
    private static readonly pb::FieldCodec<global::WelsaDex.Primitives.PrimitiveVector3> _repeated_normals_codec
        = pb::FieldCodec.ForMessage(26, global::WelsaDex.Primitives.PrimitiveVector3.Parser);
    private readonly pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3> normals_ = new pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3> Normals {
      get { return normals_; }
    }

    /// <summary>Field number for the "tangents" field.</summary>
    public const int TangentsFieldNumber = 4;
    private static readonly pb::FieldCodec<global::WelsaDex.Primitives.PrimitiveVector3> _repeated_tangents_codec
        = pb::FieldCodec.ForMessage(34, global::WelsaDex.Primitives.PrimitiveVector3.Parser);
    private readonly pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3> tangents_ = new pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::WelsaDex.Primitives.PrimitiveVector3> Tangents {
      get { return tangents_; }
    }

    /// <summary>Field number for the "sparseVertices" field.</summary>
    public const int SparseVerticesFieldNumber = 5;
    /// <summary>
    /// Each map entry is encoded as a small nested message: key with tag 8 (field 1, varint), value
    /// with tag 18 (field 2, length-delimited), and the whole entry under tag 42, which is field 5
    /// length-delimited.
    /// </summary>
    private static readonly pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>.Codec _map_sparseVertices_codec
        = new pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>.Codec(pb::FieldCodec.ForInt32(8), pb::FieldCodec.ForMessage(18, global::WelsaDex.Primitives.PrimitiveVector3.Parser), 42);
    private readonly pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3> sparseVertices_ = new pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3> SparseVertices {
      get { return sparseVertices_; }
    }

    /// <summary>Field number for the "sparseNormals" field.</summary>
    public const int SparseNormalsFieldNumber = 6;
    /// <summary>
    /// Same entry layout as the map above, carried under tag 50 (field 6).
    /// </summary>
    private static readonly pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>.Codec _map_sparseNormals_codec
        = new pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>.Codec(pb::FieldCodec.ForInt32(8), pb::FieldCodec.ForMessage(18, global::WelsaDex.Primitives.PrimitiveVector3.Parser), 50);
    private readonly pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3> sparseNormals_ = new pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3> SparseNormals {
      get { return sparseNormals_; }
    }

    /// <summary>Field number for the "sparseTangents" field.</summary>
    public const int SparseTangentsFieldNumber = 7;
    /// <summary>
    /// Same entry layout again, carried under tag 58 (field 7).
    /// </summary>
    private static readonly pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>.Codec _map_sparseTangents_codec
        = new pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>.Codec(pb::FieldCodec.ForInt32(8), pb::FieldCodec.ForMessage(18, global::WelsaDex.Primitives.PrimitiveVector3.Parser), 58);
    private readonly pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3> sparseTangents_ = new pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, global::WelsaDex.Primitives.PrimitiveVector3> SparseTangents {
      get { return sparseTangents_; }
    }

    /// <summary>Field number for the "verticesCount" field.</summary>
    public const int VerticesCountFieldNumber = 8;
    /// <summary>
    /// Plain int with no range check; a negative value is accepted and encodes as a ten-byte
    /// varint.
    /// </summary>
    private int verticesCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int VerticesCount {
      get { return verticesCount_; }
      set {
        verticesCount_ = value;
      }
    }

    /// <summary>Field number for the "normalsCount" field.</summary>
    public const int NormalsCountFieldNumber = 9;
    private int normalsCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int NormalsCount {
      get { return normalsCount_; }
      set {
        normalsCount_ = value;
      }
    }

    /// <summary>Field number for the "tangentsCount" field.</summary>
    public const int TangentsCountFieldNumber = 10;
    private int tangentsCount_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int TangentsCount {
      get { return tangentsCount_; }
      set {
        tangentsCount_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // A null or non-PrimitiveMeshTarget argument becomes null through the as cast and is then
      // rejected by the typed overload.
      return Equals(other as PrimitiveMeshTarget);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PrimitiveMeshTarget other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String comparison here is ordinal and by value, not by reference.
      if (MeshId != other.MeshId) return false;
      // Lists compare element by element in order, so the same vectors in a different order make
      // the messages unequal.
      if(!vertices_.Equals(other.vertices_)) return false;
      if(!normals_.Equals(other.normals_)) return false;
      if(!tangents_.Equals(other.tangents_)) return false;
      // Maps compare by their key and value sets, regardless of insertion order.
      if (!SparseVertices.Equals(other.SparseVertices)) return false;
      if (!SparseNormals.Equals(other.SparseNormals)) return false;
      if (!SparseTangents.Equals(other.SparseTangents)) return false;
      if (VerticesCount != other.VerticesCount) return false;
      if (NormalsCount != other.NormalsCount) return false;
      if (TangentsCount != other.TangentsCount) return false;
      // Two messages whose defined fields match still differ if only one of them carries unknown
      // fields.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Default scalars are skipped so they add nothing to the hash, in line with how they are
      // skipped when writing; collections are always folded in, whatever their size.
      int hash = 1;
      if (MeshId.Length != 0) hash ^= MeshId.GetHashCode();
      hash ^= vertices_.GetHashCode();
      hash ^= normals_.GetHashCode();
      hash ^= tangents_.GetHashCode();
      hash ^= SparseVertices.GetHashCode();
      hash ^= SparseNormals.GetHashCode();
      hash ^= SparseTangents.GetHashCode();
      if (VerticesCount != 0) hash ^= VerticesCount.GetHashCode();
      if (NormalsCount != 0) hash ^= NormalsCount.GetHashCode();
      if (TangentsCount != 0) hash ^= TangentsCount.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Yields a JSON rendering meant for logs and debugging.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Delegates to InternalWriteTo through the IBufferMessage path.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 is field 1 length-delimited; the whole id is omitted when empty, which a reader
      // cannot tell apart from an explicit empty string.
      if (MeshId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(MeshId);
      }
      // Empty lists and maps write nothing; otherwise each element or entry is emitted with its
      // codec's tag in insertion order.
      vertices_.WriteTo(ref output, _repeated_vertices_codec);
      normals_.WriteTo(ref output, _repeated_normals_codec);
      tangents_.WriteTo(ref output, _repeated_tangents_codec);
      sparseVertices_.WriteTo(ref output, _map_sparseVertices_codec);
      sparseNormals_.WriteTo(ref output, _map_sparseNormals_codec);
      sparseTangents_.WriteTo(ref output, _map_sparseTangents_codec);
      // Tag 64 is field 8 as a varint ((8 << 3) | 0); 72 and 80 below follow the same rule for
      // fields 9 and 10.
      if (VerticesCount != 0) {
        output.WriteRawTag(64);
        output.WriteInt32(VerticesCount);
      }
      if (NormalsCount != 0) {
        output.WriteRawTag(72);
        output.WriteInt32(NormalsCount);
      }
      if (TangentsCount != 0) {
        output.WriteRawTag(80);
        output.WriteInt32(TangentsCount);
      }
      // Unknown fields are written last, after every known field.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must add up exactly what InternalWriteTo emits, since callers use it to size buffers and
      // length prefixes.
      int size = 0;
      if (MeshId.Length != 0) {
        // One byte for tag 10 plus the length varint and UTF-8 bytes; for example an id of "abc"
        // gives 1 + (1 + 3) = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(MeshId);
      }
      size += vertices_.CalculateSize(_repeated_vertices_codec);
      size += normals_.CalculateSize(_repeated_normals_codec);
      size += tangents_.CalculateSize(_repeated_tangents_codec);
      size += sparseVertices_.CalculateSize(_map_sparseVertices_codec);
      size += sparseNormals_.CalculateSize(_map_sparseNormals_codec);
      size += sparseTangents_.CalculateSize(_map_sparseTangents_codec);
      if (VerticesCount != 0) {
        // One tag byte plus the varint; for example 300 needs two varint bytes, giving 3, while
        // any negative value gives 1 + 10 = 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(VerticesCount);
      }
      if (NormalsCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(NormalsCount);
      }
      if (TangentsCount != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(TangentsCount);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PrimitiveMeshTarget other) {
      // Merging from null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Scalars from the other message overwrite this one's only when non-default, so merging
      // cannot reset a field to empty or zero.
      if (other.MeshId.Length != 0) {
        MeshId = other.MeshId;
      }
      // Lists are concatenated: the other message's elements are appended after this one's, so
      // merging twice duplicates them.
      vertices_.Add(other.vertices_);
      normals_.Add(other.normals_);
      tangents_.Add(other.tangents_);
      // Maps merge key by key; a key already present takes the other message's value, and keys
      // only this message has are kept.
      sparseVertices_.MergeFrom(other.sparseVertices_);
      sparseNormals_.MergeFrom(other.sparseNormals_);
      sparseTangents_.MergeFrom(other.sparseTangents_);
      if (other.VerticesCount != 0) {
        VerticesCount = other.VerticesCount;
      }
      if (other.NormalsCount != 0) {
        NormalsCount = other.NormalsCount;
      }
      if (other.TangentsCount != 0) {
        TangentsCount = other.TangentsCount;
      }
      // Combines both unknown-field sets; the result stays null when both are null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads tagged fields until the input is exhausted and merges them into the current contents
      // rather than replacing them.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any unrecognised tag, including a known field number sent with a different wire
            // type, is kept as an unknown field so it survives re-encoding.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated tag 10 in the input leaves the last value read.
            MeshId = input.ReadString();
            break;
          }
          case 18: {
            // Each tag 18 occurrence appends to the list, so elements accumulate across the input.
            vertices_.AddEntriesFrom(ref input, _repeated_vertices_codec);
            break;
          }
          case 26: {
            normals_.AddEntriesFrom(ref input, _repeated_normals_codec);
            break;
          }
          case 34: {
            tangents_.AddEntriesFrom(ref input, _repeated_tangents_codec);
            break;
          }
          case 42: {
            // Each tag 42 occurrence holds one key/value entry; a later entry with the same key
            // replaces the earlier value.
            sparseVertices_.AddEntriesFrom(ref input, _map_sparseVertices_codec);
            break;
          }
          case 50: {
            sparseNormals_.AddEntriesFrom(ref input, _map_sparseNormals_codec);
            break;
          }
          case 58: {
            sparseTangents_.AddEntriesFrom(ref input, _map_sparseTangents_codec);
            break;
          }
          case 64: {
            // As with the id, a later occurrence of tag 64 overwrites the earlier value; 72 and 80
            // below behave the same way.
            VerticesCount = input.ReadInt32();
            break;
          }
          case 72: {
            NormalsCount = input.ReadInt32();
            break;
          }
          case 80: {
            TangentsCount = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Pairs a string id with a string-keyed map of PrimitiveVector3, using the same write, size,
  /// merge and read scheme as PrimitiveMeshTarget.
  /// </summary>
  public sealed class PrimitiveRigTarget : pb::IMessage<PrimitiveRigTarget>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<PrimitiveRigTarget> _parser = new pb::MessageParser<PrimitiveRigTarget>(() => new PrimitiveRigTarget());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveRigTarget() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveRigTarget(PrimitiveRigTarget other) : this() {
      rigId_ = other.rigId_;
      // The map is cloned so that changes to the copy's entries leave the source's map untouched.
      worldDelta_ = other.worldDelta_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PrimitiveRigTarget> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Uses the next position in the same shared descriptor list as PrimitiveMeshTarget.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[47]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveRigTarget Clone() {
      return new PrimitiveRigTarget(this);
    }

    /// <summary>Field number for the "rigId" field.</summary>
    public const int RigIdFieldNumber = 1;
    private string rigId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string RigId {
      get { return rigId_; }
      set {
        // Null is rejected with ArgumentNullException, so the id is never null and Length checks
        // below are safe.
        rigId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "worldDelta" field.</summary>
    public const int WorldDeltaFieldNumber = 2;
    /// <summary>
    /// Entries are nested messages: string key under tag 10 with an empty-string default, value
    /// under tag 18, and the whole entry also under tag 18, because the map is field 2
    /// length-delimited.
    /// </summary>
    private static readonly pbc::MapField<string, global::WelsaDex.Primitives.PrimitiveVector3>.Codec _map_worldDelta_codec
        = new pbc::MapField<string, global::WelsaDex.Primitives.PrimitiveVector3>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForMessage(18, global::WelsaDex.Primitives.PrimitiveVector3.Parser), 18);
    private readonly pbc::MapField<string, global::WelsaDex.Primitives.PrimitiveVector3> worldDelta_ = new pbc::MapField<string, global::WelsaDex.Primitives.PrimitiveVector3>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<string, global::WelsaDex.Primitives.PrimitiveVector3> WorldDelta {
      get { return worldDelta_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as PrimitiveRigTarget);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PrimitiveRigTarget other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Both the id and the map must match, and then the unknown fields as well.
      if (RigId != other.RigId) return false;
      if (!WorldDelta.Equals(other.WorldDelta)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // An empty id adds nothing to the hash, matching the way an empty id is left out when
      // writing.
      if (RigId.Length != 0) hash ^= RigId.GetHashCode();
      hash ^= WorldDelta.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes the id under tag 10 only when it is non-empty, so an empty id costs no bytes.
      if (RigId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(RigId);
      }
      // Writes one tagged entry per map pair; an empty map contributes no bytes.
      worldDelta_.WriteTo(ref output, _map_worldDelta_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (RigId.Length != 0) {
        // Same sizing as the mesh id: one tag byte plus length varint plus UTF-8 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RigId);
      }
      size += worldDelta_.CalculateSize(_map_worldDelta_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PrimitiveRigTarget other) {
      if (other == null) {
        return;
      }
      // A non-empty id from the other message replaces this one; an empty id leaves this one
      // unchanged.
      if (other.RigId.Length != 0) {
        RigId = other.RigId;
      }
      // Key-by-key merge, where the other message's value wins for a shared key.
      worldDelta_.MergeFrom(other.worldDelta_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Loops until ReadTag yields 0 at the end of input; tags other than 10 and 18 fall through
      // to the unknown-field set.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            RigId = input.ReadString();
            break;
          }
          case 18: {
            // Each tag 18 occurrence adds one string-keyed entry; a repeated key keeps the value
            // read last.
            worldDelta_.AddEntriesFrom(ref input, _map_worldDelta_codec);
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
