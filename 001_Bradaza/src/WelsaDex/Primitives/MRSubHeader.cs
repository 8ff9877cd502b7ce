/*
 * Defines a Protocol Buffers message carrying a string key, an optional nested PrimitiveBase
 * message and two integers, DataPosition and DataLength, with the copy, equality, hashing, binary
 * write, size and parse logic the Google.Protobuf runtime calls. MRHeader holds a list of these
 * and encodes each one as a length-delimited entry under its field 4. Unlike the scalar fields,
 * PrimitiveMetaInfo may be null, and null is what marks it absent: it is then skipped on write, in
 * size and in hashing. When merging or parsing, the nested message is created the first time it is
 * needed, and later data is merged into it rather than replacing it.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
namespace WelsaDex.Primitives {
  /// <summary>
  /// 场景大对象Json的图元信息
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public sealed class MRSubHeader : pb::IMessage<MRSubHeader>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser; MRHeader's codec for field 4 uses it to build each list entry.
    /// </summary>
    private static readonly pb::MessageParser<MRSubHeader> _parser = new pb::MessageParser<MRSubHeader>(() => new MRSubHeader());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MRSubHeader() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MRSubHeader(MRSubHeader other) : this() {
      key_ = other.key_;
      // The nested message is cloned rather than shared, so editing the copy's PrimitiveMetaInfo
      // does not change the source; null stays null.
      primitiveMetaInfo_ = other.primitiveMetaInfo_ != null ? other.primitiveMetaInfo_.Clone() : null;
      dataPosition_ = other.dataPosition_;
      dataLength_ = other.dataLength_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<MRSubHeader> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 selects the second message type in the reflection descriptor, after MRHeader at
      // index 0.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MRSubHeader Clone() {
      return new MRSubHeader(this);
    }

    /// <summary>Field number for the "key" field.</summary>
    public const int KeyFieldNumber = 1;
    private string key_ = "";
    /// <summary>
    /// 此图元对应的obj名称
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string Key {
      get { return key_; }
      set {
        key_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "primitiveMetaInfo" field.</summary>
    public const int PrimitiveMetaInfoFieldNumber = 2;
    private global::WelsaDex.Primitives.PrimitiveBase primitiveMetaInfo_;
    /// <summary>
    /// 图元模型
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::WelsaDex.Primitives.PrimitiveBase PrimitiveMetaInfo {
      get { return primitiveMetaInfo_; }
      set {
        // There is no null check here, unlike Key, because assigning null is how the field is
        // cleared and then omitted from output.
        primitiveMetaInfo_ = value;
      }
    }

    /// <summary>Field number for the "dataPosition" field.</summary>
    public const int DataPositionFieldNumber = 3;
    /// <summary>
    /// Any int is accepted, including negatives; zero is the default and is not written. The same
    /// holds for dataLength_.
    /// </summary>
    private int dataPosition_;
    /// <summary>
    /// 对应的模型数据在当前Json的位置
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int DataPosition {
      get { return dataPosition_; }
      set {
        dataPosition_ = value;
      }
    }

    /// <summary>Field number for the "dataLength" field.</summary>
    public const int DataLengthFieldNumber = 4;
    private int dataLength_;
    /// <summary>
    /// 模型占用的长度
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int DataLength {
      get { return dataLength_; }
      set {
        dataLength_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as MRSubHeader);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(MRSubHeader other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Key != other.Key) return false;
      // object.Equals treats two nulls as equal and otherwise calls PrimitiveBase's Equals, so a
      // null value and an empty PrimitiveBase compare unequal.
      if (!object.Equals(PrimitiveMetaInfo, other.PrimitiveMetaInfo)) return false;
      if (DataPosition != other.DataPosition) return false;
      if (DataLength != other.DataLength) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      if (Key.Length != 0) hash ^= Key.GetHashCode();
      // Hashes PrimitiveMetaInfo only when it is present, mirroring how Equals separates null from
      // set.
      if (primitiveMetaInfo_ != null) hash ^= PrimitiveMetaInfo.GetHashCode();
      if (DataPosition != 0) hash ^= DataPosition.GetHashCode();
      if (DataLength != 0) hash ^= DataLength.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Key.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Key);
      }
      if (primitiveMetaInfo_ != null) {
        // Tag 18 is (2 << 3) | 2. WriteMessage writes the nested message's length and then its
        // bytes, so an empty but non-null PrimitiveBase still costs two bytes.
        output.WriteRawTag(18);
        output.WriteMessage(PrimitiveMetaInfo);
      }
      if (DataPosition != 0) {
        output.WriteRawTag(24);
        output.WriteInt32(DataPosition);
      }
      if (DataLength != 0) {
        // Tag 32 is (4 << 3) | 0, a varint; in MRHeader, field 4 is tag 34 instead because it is
        // length-delimited.
        output.WriteRawTag(32);
        output.WriteInt32(DataLength);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (Key.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Key);
      }
      if (primitiveMetaInfo_ != null) {
        // The computed size includes the nested message's length prefix. For example, a
        // PrimitiveBase that serializes to 20 bytes adds 1 + 1 + 20 = 22.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PrimitiveMetaInfo);
      }
      if (DataPosition != 0) {
        // A value of 200 costs 1 + 2 = 3 bytes, and any negative value costs 1 + 10 = 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DataPosition);
      }
      if (DataLength != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DataLength);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(MRSubHeader other) {
      if (other == null) {
        return;
      }
      if (other.Key.Length != 0) {
        Key = other.Key;
      }
      if (other.primitiveMetaInfo_ != null) {
        // Creates an empty nested message first, so other's content merges field by field into
        // this one rather than replacing it.
        if (primitiveMetaInfo_ == null) {
          PrimitiveMetaInfo = new global::WelsaDex.Primitives.PrimitiveBase();
        }
        PrimitiveMetaInfo.MergeFrom(other.PrimitiveMetaInfo);
      }
      // As with Key, zero in other never overwrites a value already set.
      if (other.DataPosition != 0) {
        DataPosition = other.DataPosition;
      }
      if (other.DataLength != 0) {
        DataLength = other.DataLength;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // The loop ends when ReadTag returns 0 at the end of input or of the enclosing length limit,
      // which is how this message stops when read as one entry of MRHeader's list.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Unknown or mistyped tags are kept and emitted again by InternalWriteTo.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Key = input.ReadString();
            break;
          }
          case 18: {
            // A repeated tag 18 merges into the existing nested message instead of replacing it,
            // matching MergeFrom.
            if (primitiveMetaInfo_ == null) {
              PrimitiveMetaInfo = new global::WelsaDex.Primitives.PrimitiveBase();
            }
            input.ReadMessage(PrimitiveMetaInfo);
            break;
          }
          case 24: {
            // Later occurrences of tags 10, 24 and 32 overwrite earlier ones.
            DataPosition = input.ReadInt32();
            break;
          }
          case 32: {
            DataLength = input.ReadInt32();
            break;
          }
        }
      }
    }
  }
}

#endregion Messages
#endregion Designer generated code
