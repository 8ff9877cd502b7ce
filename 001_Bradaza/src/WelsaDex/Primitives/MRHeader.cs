/*
 * Defines a Protocol Buffers message holding two strings, an integer and a repeated list of
 * MRSubHeader messages, along with the copy, equality, hashing, binary write, size and parse logic
 * that the Google.Protobuf runtime calls through IMessage and IBufferMessage. WriteTo and
 * MergeFrom(CodedInputStream) hand control to the runtime, which calls back into InternalWriteTo
 * and InternalMergeFrom, and CalculateSize must count exactly the bytes InternalWriteTo emits.
 * Fields at their default value (empty string, zero) are skipped on write, in size, in hashing and
 * when merging another message, so a merge never clears a field. Tags not recognized while parsing
 * are kept in _unknownFields and written back out unchanged.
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
  /// 场景大对象Json头文件
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public sealed class MRHeader : pb::IMessage<MRHeader>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser whose factory builds an empty MRHeader for each parse; it is exposed through
    /// Parser.
    /// </summary>
    private static readonly pb::MessageParser<MRHeader> _parser = new pb::MessageParser<MRHeader>(() => new MRHeader());
    /// <summary>
    /// Holds wire fields whose tags are not handled below; it stays null until such a field is read
    /// or merged, and every use checks for null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MRHeader() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MRHeader(MRHeader other) : this() {
      filePath_ = other.filePath_;
      directoryPath_ = other.directoryPath_;
      utilityFlag_ = other.utilityFlag_;
      // Strings are immutable, so sharing them is enough, but the list is cloned so that adding to
      // or removing from the copy's SubHeaders leaves the source list untouched.
      subHeaders_ = other.subHeaders_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<MRHeader> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 selects the first message type listed in TALSALIOPrimitivesReflection's
      // descriptor; MRSubHeader reads index 1.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public MRHeader Clone() {
      return new MRHeader(this);
    }

    /// <summary>Field number for the "filePath" field.</summary>
    public const int FilePathFieldNumber = 1;
    private string filePath_ = "";
    /// <summary>
    /// 文件相对地址
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string FilePath {
      get { return filePath_; }
      set {
        // Null is rejected with an exception, so an empty string means unset; that is also the
        // default and is then left off the wire.
        filePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "directoryPath" field.</summary>
    public const int DirectoryPathFieldNumber = 2;
    private string directoryPath_ = "";
    /// <summary>
    /// 目录相对地址
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public string DirectoryPath {
      get { return directoryPath_; }
      set {
        directoryPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "utilityFlag" field.</summary>
    public const int UtilityFlagFieldNumber = 3;
    private int utilityFlag_;
    /// <summary>
    /// 版本控制
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int UtilityFlag {
      get { return utilityFlag_; }
      set {
        utilityFlag_ = value;
      }
    }

    /// <summary>Field number for the "subHeaders" field.</summary>
    public const int SubHeadersFieldNumber = 4;
    /// <summary>
    /// Codec for field 4 with tag 34, that is (4 &lt;&lt; 3) | 2 for a length-delimited entry; each
    /// sub-header is written as its own tag, length and bytes.
    /// </summary>
    private static readonly pb::FieldCodec<global::WelsaDex.Primitives.MRSubHeader> _repeated_subHeaders_codec
        = pb::FieldCodec.ForMessage(34, global::WelsaDex.Primitives.MRSubHeader.Parser);
    /// <summary>
    /// Readonly and never null: callers change the contents through SubHeaders but cannot replace
    /// the list itself.
    /// </summary>
    private readonly pbc::RepeatedField<global::WelsaDex.Primitives.MRSubHeader> subHeaders_ = new pbc::RepeatedField<global::WelsaDex.Primitives.MRSubHeader>();
    /// <summary>
    /// WelsaDex.Primitives.MRSubHeader[] 各个图元模型
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public pbc::RepeatedField<global::WelsaDex.Primitives.MRSubHeader> SubHeaders {
      get { return subHeaders_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      return Equals(other as MRHeader);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(MRHeader other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (FilePath != other.FilePath) return false;
      if (DirectoryPath != other.DirectoryPath) return false;
      if (UtilityFlag != other.UtilityFlag) return false;
      // Compares element by element, so two lists holding the same sub-headers in a different
      // order are unequal.
      if(!subHeaders_.Equals(other.subHeaders_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only non-default fields, matching Equals so that equal messages
      // get equal hashes.
      int hash = 1;
      if (FilePath.Length != 0) hash ^= FilePath.GetHashCode();
      if (DirectoryPath.Length != 0) hash ^= DirectoryPath.GetHashCode();
      if (UtilityFlag != 0) hash ^= UtilityFlag.GetHashCode();
      hash ^= subHeaders_.GetHashCode();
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
      // Tag 10 is (1 << 3) | 2: field 1, length-delimited. Skipping empty strings keeps defaults
      // off the wire.
      if (FilePath.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(FilePath);
      }
      if (DirectoryPath.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(DirectoryPath);
      }
      if (UtilityFlag != 0) {
        // Tag 24 is (3 << 3) | 0, a varint; a negative UtilityFlag is sign-extended to ten bytes.
        output.WriteRawTag(24);
        output.WriteInt32(UtilityFlag);
      }
      subHeaders_.WriteTo(ref output, _repeated_subHeaders_codec);
      // Unknown fields go last, so anything kept from parsing is emitted again.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      // Each present field costs one tag byte, because field numbers below 16 fit in one byte,
      // plus its payload. For example, FilePath "a/b" adds 1 + (1 length byte + 3) = 5, and
      // UtilityFlag 300 adds 1 + 2 = 3.
      int size = 0;
      if (FilePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FilePath);
      }
      if (DirectoryPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DirectoryPath);
      }
      if (UtilityFlag != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(UtilityFlag);
      }
      // Counts the tag, length prefix and body of every sub-header; an empty list adds zero.
      size += subHeaders_.CalculateSize(_repeated_subHeaders_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(MRHeader other) {
      // Merging null does nothing.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so an empty string or zero in other cannot clear this
      // message's value.
      if (other.FilePath.Length != 0) {
        FilePath = other.FilePath;
      }
      if (other.DirectoryPath.Length != 0) {
        DirectoryPath = other.DirectoryPath;
      }
      if (other.UtilityFlag != 0) {
        UtilityFlag = other.UtilityFlag;
      }
      // Appends other's sub-headers after the existing ones instead of replacing them.
      subHeaders_.Add(other.subHeaders_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop. A field seen twice keeps its last value, except field 4, whose entries accumulate.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Unrecognized tags are stored instead of failing the parse, including a known field
            // number sent with a different wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            FilePath = input.ReadString();
            break;
          }
          case 18: {
            DirectoryPath = input.ReadString();
            break;
          }
          case 24: {
            UtilityFlag = input.ReadInt32();
            break;
          }
          case 34: {
            // Reads one length-delimited MRSubHeader for each tag 34 and appends it.
            subHeaders_.AddEntriesFrom(ref input, _repeated_subHeaders_codec);
            break;
          }
        }
      }
    }
  }
}

#endregion Messages
#endregion Designer generated code
