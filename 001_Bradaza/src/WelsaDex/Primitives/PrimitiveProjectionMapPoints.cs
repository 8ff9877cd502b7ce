/*
 * Holds two repeated lists as a protobuf message: unsigned vertex indices in field 1 and float
 * weights in field 2. The lists are separate RepeatedFields, and nothing here checks that their
 * lengths match or pairs their entries. Writing goes through WriteTo into InternalWriteTo, and
 * reading goes through Parser or MergeFrom(CodedInputStream) into InternalMergeFrom, with
 * unrecognised tags kept in _unknownFields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = System.Collections.Generic;
namespace WelsaDex.Primitives {

  #region Messages
  public sealed class PrimitiveProjectionMapPoints : pb::IMessage<PrimitiveProjectionMapPoints>
      , pb::IBufferMessage
  {
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Never null; the list properties have no setter, so callers change contents in place through
    /// SourceVertIndex and Weight.
    /// </summary>
    private readonly pbc::RepeatedField<uint> sourceVertIndex_ = new pbc::RepeatedField<uint>();
    private readonly pbc::RepeatedField<float> weight_ = new pbc::RepeatedField<float>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveProjectionMapPoints() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveProjectionMapPoints(PrimitiveProjectionMapPoints other) : this() {
      // Cloning the lists keeps the copy from sharing storage with the source.
      sourceVertIndex_ = other.sourceVertIndex_.Clone();
      weight_ = other.weight_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PrimitiveProjectionMapPoints> Parser { get { return _parser; } }
    private static readonly pb::MessageParser<PrimitiveProjectionMapPoints> _parser = new pb::MessageParser<PrimitiveProjectionMapPoints>(() => new PrimitiveProjectionMapPoints());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // 41 is this message's position in the list of message types of the descriptor it belongs
      // to.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[41]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveProjectionMapPoints Clone() {
      return new PrimitiveProjectionMapPoints(this);
    }

    /// <summary>Field number for the "source_vert_index" field.</summary>
    public const int SourceVertIndexFieldNumber = 1;
    /// <summary>
    /// Tag 10 is (1 &lt;&lt; 3) | 2, so the indices are written packed, as one length-delimited
    /// block of varints.
    /// </summary>
    private static readonly pb::FieldCodec<uint> _repeated_sourceVertIndex_codec
        = pb::FieldCodec.ForUInt32(10);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<uint> SourceVertIndex {
      get { return sourceVertIndex_; }
    }

    /// <summary>Field number for the "weight" field.</summary>
    public const int WeightFieldNumber = 2;
    /// <summary>
    /// Tag 18 is (2 &lt;&lt; 3) | 2, so the weights are written packed, as one length-delimited
    /// block of 4-byte floats.
    /// </summary>
    private static readonly pb::FieldCodec<float> _repeated_weight_codec
        = pb::FieldCodec.ForFloat(18);

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<float> Weight {
      get { return weight_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as PrimitiveProjectionMapPoints);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PrimitiveProjectionMapPoints other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The lists compare element by element, so the same values in a different order are unequal.
      if(!sourceVertIndex_.Equals(other.sourceVertIndex_)) return false;
      if(!weight_.Equals(other.weight_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Both lists are hashed even when empty.
      hash ^= sourceVertIndex_.GetHashCode();
      hash ^= weight_.GetHashCode();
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
      // An empty list writes nothing, not even a tag.
      sourceVertIndex_.WriteTo(ref output, _repeated_sourceVertIndex_codec);
      weight_.WriteTo(ref output, _repeated_weight_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      size += sourceVertIndex_.CalculateSize(_repeated_sourceVertIndex_codec);
      size += weight_.CalculateSize(_repeated_weight_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PrimitiveProjectionMapPoints other) {
      if (other == null) {
        return;
      }
      // Merging appends other's entries after this message's own, so both lists grow rather than
      // being replaced.
      sourceVertIndex_.Add(other.sourceVertIndex_);
      weight_.Add(other.weight_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Both the packed form (10) and the unpacked form (8 = (1 << 3) | 0, a single varint)
          // are accepted, and AddEntriesFrom appends in either case.
          case 10:
          case 8: {
            sourceVertIndex_.AddEntriesFrom(ref input, _repeated_sourceVertIndex_codec);
            break;
          }
          // 21 is (2 << 3) | 5, a single unpacked float; 18 is the packed block.
          case 21:
          case 18: {
            weight_.AddEntriesFrom(ref input, _repeated_weight_codec);
            break;
          }
        }
      }
    }
  }

  #endregion

}
