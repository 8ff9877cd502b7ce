/*
 * Defines a protobuf message that carries three lists of inputs (strings in guids and paths, raw
 * bytes in datas) plus image processing options: mipmap, max width and height, flip Y, compress,
 * format, quality, output type and passthru. Serialization runs through WriteTo, which hands off
 * to InternalWriteTo, and that method must emit exactly the bytes CalculateSize counts. Parsing
 * runs through Parser or MergeFrom(CodedInputStream), which end in the InternalMergeFrom tag loop.
 * Scalar fields left at their default value are neither written nor hashed, and MergeFrom does not
 * copy them. Tags the class does not recognise are kept in _unknownFields so they are written out
 * again unchanged.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
using gio = global::Google.Protobuf.Reflection;
namespace Bradaza.Messages.Images {
  /// <summary>
  /// The debugger shows an instance through ToString, which gives the JSON diagnostic form built in
  /// ToString below.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ImageProcessRequest : pb::IMessage<ImageProcessRequest>
      , pb::IBufferMessage
      {
    /// <summary>
    /// Field number for the "guids" field.
    /// </summary>
    public const int GuidsFieldNumber = 1;
    /// <summary>
    /// The codec's tag 10 is (field 1 &lt;&lt; 3) | 2, so each guid is written as its own
    /// length-delimited entry.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_guids_codec
        = pb::FieldCodec.ForString(10);
    private readonly pbc::RepeatedField<string> guids_ = new pbc::RepeatedField<string>();

    /// <summary>
    /// Field number for the "paths" field.
    /// </summary>
    public const int PathsFieldNumber = 2;
    private static readonly pb::FieldCodec<string> _repeated_paths_codec
        = pb::FieldCodec.ForString(18);
    private readonly pbc::RepeatedField<string> paths_ = new pbc::RepeatedField<string>();

    /// <summary>
    /// Field number for the "datas" field.
    /// </summary>
    public const int DatasFieldNumber = 3;
    /// <summary>
    /// Tag 26 is (3 &lt;&lt; 3) | 2: each datas element is written as a length-delimited byte blob,
    /// the same wire layout as a string.
    /// </summary>
    private static readonly pb::FieldCodec<pb::ByteString> _repeated_datas_codec
        = pb::FieldCodec.ForBytes(26);
    private readonly pbc::RepeatedField<pb::ByteString> datas_ = new pbc::RepeatedField<pb::ByteString>();

    /// <summary>
    /// Field number for the "mipmap" field.
    /// </summary>
    public const int MipmapFieldNumber = 10;
    /// <summary>
    /// The scalar fields from here on use proto3 defaults (false, 0, 0F or the first enum value),
    /// and a field holding its default is treated as not set.
    /// </summary>
    private bool mipmap_;

    /// <summary>
    /// Field number for the "max_width" field.
    /// </summary>
    public const int MaxWidthFieldNumber = 11;
    private uint maxWidth_;

    /// <summary>
    /// Field number for the "max_height" field.
    /// </summary>
    public const int MaxHeightFieldNumber = 12;
    private uint maxHeight_;

    /// <summary>
    /// Field number for the "flip_y" field.
    /// </summary>
    public const int FlipYFieldNumber = 13;
    private bool flipY_;

    /// <summary>
    /// Field number for the "compress" field.
    /// </summary>
    public const int CompressFieldNumber = 20;
    private bool compress_;

    /// <summary>
    /// Field number for the "format" field.
    /// </summary>
    public const int FormatFieldNumber = 21;
    /// <summary>
    /// Format starts at ImageFormat.Unknown, and serialization, hashing and merging all use that
    /// value to decide that Format is unset.
    /// </summary>
    private ImageFormat format_ = ImageFormat.Unknown;

    /// <summary>
    /// Field number for the "quality" field.
    /// </summary>
    public const int QualityFieldNumber = 22;
    private float quality_;

    /// <summary>
    /// Field number for the "output_type" field.
    /// </summary>
    public const int OutputTypeFieldNumber = 30;
    /// <summary>
    /// Here PrimitiveTexture, not a value named Unknown, is the unset value, so a request asking
    /// for PrimitiveTexture output sends nothing for this field.
    /// </summary>
    private ImageProcessOutputType outputType_ = ImageProcessOutputType.PrimitiveTexture;

    /// <summary>
    /// Field number for the "passthru" field.
    /// </summary>
    public const int PassthruFieldNumber = 31;
    private bool passthru_;

    /// <summary>
    /// Holds fields read from the wire that have no case in InternalMergeFrom. It stays null until
    /// such a field appears, which is why each use checks for null or goes through UnknownFieldSet
    /// helpers.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ImageProcessRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ImageProcessRequest(ImageProcessRequest other) : this() {
      guids_ = other.guids_.Clone();
      paths_ = other.paths_.Clone();
      datas_ = other.datas_.Clone();
      mipmap_ = other.mipmap_;
      maxWidth_ = other.maxWidth_;
      maxHeight_ = other.maxHeight_;
      flipY_ = other.flipY_;
      compress_ = other.compress_;
      format_ = other.format_;
      quality_ = other.quality_;
      outputType_ = other.outputType_;
      passthru_ = other.passthru_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Parser builds each new instance through the parameterless constructor and then merges the
    /// input into it, so parsing always starts from all-default fields.
    /// </summary>
    private static readonly pb::MessageParser<ImageProcessRequest> _parser = new pb::MessageParser<ImageProcessRequest>(() => new ImageProcessRequest());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ImageProcessRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Takes the first message type from the generated file descriptor; reordering messages in
      // that descriptor would change which type this returns.
      get { return global::Bradaza.Messages.Images.BradazaMessagesImagesReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ImageProcessRequest Clone() {
      return new ImageProcessRequest(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<string> Guids {
      get { return guids_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<string> Paths {
      get { return paths_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<pb::ByteString> Datas {
      get { return datas_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Mipmap {
      get { return mipmap_; }
      set {
        mipmap_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MaxWidth {
      get { return maxWidth_; }
      set {
        maxWidth_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MaxHeight {
      get { return maxHeight_; }
      set {
        maxHeight_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool FlipY {
      get { return flipY_; }
      set {
        flipY_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Compress {
      get { return compress_; }
      set {
        compress_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ImageFormat Format {
      get { return format_; }
      set {
        format_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Quality {
      get { return quality_; }
      set {
        quality_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ImageProcessOutputType OutputType {
      get { return outputType_; }
      set {
        outputType_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Passthru {
      get { return passthru_; }
      set {
        passthru_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ImageProcessRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ImageProcessRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField equality compares the elements in order, so the same entries in a different
      // order make the messages unequal.
      if(!guids_.Equals(other.guids_)) return false;
      if(!paths_.Equals(other.paths_)) return false;
      if(!datas_.Equals(other.datas_)) return false;
      if (Mipmap != other.Mipmap) return false;
      if (MaxWidth != other.MaxWidth) return false;
      if (MaxHeight != other.MaxHeight) return false;
      if (FlipY != other.FlipY) return false;
      if (Compress != other.Compress) return false;
      if (Format != other.Format) return false;
      // Quality is compared by its bit pattern rather than with ==, so two NaN values with the
      // same bits count as equal.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Quality, other.Quality)) return false;
      if (OutputType != other.OutputType) return false;
      if (Passthru != other.Passthru) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Only fields that differ from their default are mixed in by XOR, which keeps the hash
      // consistent with Equals. For example, a request whose only set field is Mipmap = true
      // hashes to 1 ^ the three list hashes ^ true.GetHashCode().
      int hash = 1;
      hash ^= guids_.GetHashCode();
      hash ^= paths_.GetHashCode();
      hash ^= datas_.GetHashCode();
      if (Mipmap != false) hash ^= Mipmap.GetHashCode();
      if (MaxWidth != 0) hash ^= MaxWidth.GetHashCode();
      if (MaxHeight != 0) hash ^= MaxHeight.GetHashCode();
      if (FlipY != false) hash ^= FlipY.GetHashCode();
      if (Compress != false) hash ^= Compress.GetHashCode();
      if (Format != ImageFormat.Unknown) hash ^= Format.GetHashCode();
      if (Quality != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Quality);
      if (OutputType != ImageProcessOutputType.PrimitiveTexture) hash ^= OutputType.GetHashCode();
      if (Passthru != false) hash ^= Passthru.GetHashCode();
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
      // WriteRawMessage calls back into InternalWriteTo below, and the stream relies on that
      // writer and CalculateSize giving the same length.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each element of the three lists is written with its own tag. An empty list writes nothing.
      guids_.WriteTo(ref output, _repeated_guids_codec);
      paths_.WriteTo(ref output, _repeated_paths_codec);
      datas_.WriteTo(ref output, _repeated_datas_codec);
      if (Mipmap != false) {
        // Tag 80 is (10 << 3) | 0, a varint. Fields 10 to 13 fit a single tag byte because their
        // field numbers are below 16.
        output.WriteRawTag(80);
        output.WriteBool(Mipmap);
      }
      if (MaxWidth != 0) {
        output.WriteRawTag(88);
        output.WriteUInt32(MaxWidth);
      }
      if (MaxHeight != 0) {
        output.WriteRawTag(96);
        output.WriteUInt32(MaxHeight);
      }
      if (FlipY != false) {
        output.WriteRawTag(104);
        output.WriteBool(FlipY);
      }
      if (Compress != false) {
        // Field 20 gives tag 160, which takes two varint bytes, 0xA0 0x01, written here as 160, 1.
        // The two-byte tags for 21, 22, 30 and 31 (168, 181, 240, 248) follow the same rule.
        output.WriteRawTag(160, 1);
        output.WriteBool(Compress);
      }
      if (Format != ImageFormat.Unknown) {
        output.WriteRawTag(168, 1);
        output.WriteEnum((int) Format);
      }
      if (Quality != 0F) {
        // Tag 181 is (22 << 3) | 5, the fixed 32-bit wire type, so Quality always takes four bytes
        // after its tag.
        output.WriteRawTag(181, 1);
        output.WriteFloat(Quality);
      }
      if (OutputType != ImageProcessOutputType.PrimitiveTexture) {
        output.WriteRawTag(240, 1);
        output.WriteEnum((int) OutputType);
      }
      if (Passthru != false) {
        output.WriteRawTag(248, 1);
        output.WriteBool(Passthru);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      size += guids_.CalculateSize(_repeated_guids_codec);
      size += paths_.CalculateSize(_repeated_paths_codec);
      size += datas_.CalculateSize(_repeated_datas_codec);
      if (Mipmap != false) {
        // One tag byte plus one byte for the bool, which is written as a single varint byte.
        size += 1 + 1;
      }
      if (MaxWidth != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MaxWidth);
      }
      if (MaxHeight != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MaxHeight);
      }
      if (FlipY != false) {
        size += 1 + 1;
      }
      if (Compress != false) {
        // Fields numbered 16 and above have two-byte tags, so Compress costs 2 + 1 bytes.
        size += 2 + 1;
      }
      if (Format != ImageFormat.Unknown) {
        size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) Format);
      }
      if (Quality != 0F) {
        // Two tag bytes plus the fixed four-byte float, whatever value Quality holds.
        size += 2 + 4;
      }
      if (OutputType != ImageProcessOutputType.PrimitiveTexture) {
        size += 2 + pb::CodedOutputStream.ComputeEnumSize((int) OutputType);
      }
      if (Passthru != false) {
        size += 2 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ImageProcessRequest other) {
      if (other == null) {
        return;
      }
      // Add appends every entry of other's list after the existing ones, so merging a message into
      // itself doubles each list.
      guids_.Add(other.guids_);
      paths_.Add(other.paths_);
      datas_.Add(other.datas_);
      if (other.Mipmap != false) {
        Mipmap = other.Mipmap;
      }
      if (other.MaxWidth != 0) {
        MaxWidth = other.MaxWidth;
      }
      if (other.MaxHeight != 0) {
        MaxHeight = other.MaxHeight;
      }
      if (other.FlipY != false) {
        FlipY = other.FlipY;
      }
      if (other.Compress != false) {
        Compress = other.Compress;
      }
      if (other.Format != ImageFormat.Unknown) {
        Format = other.Format;
      }
      if (other.Quality != 0F) {
        Quality = other.Quality;
      }
      if (other.OutputType != ImageProcessOutputType.PrimitiveTexture) {
        OutputType = other.OutputType;
      }
      if (other.Passthru != false) {
        Passthru = other.Passthru;
      }
      // Unknown fields from both messages are combined, and the result stays null if both were
      // null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls InternalMergeFrom, so parsing into a message that already has values
      // merges with them rather than replacing them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. Each other tag is handled
      // and the loop repeats until then.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag without a case, such as a field added by a newer sender, is read and stored
            // here and not dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tag 10 appends one guid per occurrence, so entries that arrive spread across the input
          // all end up in the list in the order read.
          case 10: {
            guids_.AddEntriesFrom(ref input, _repeated_guids_codec);
            break;
          }
          case 18: {
            paths_.AddEntriesFrom(ref input, _repeated_paths_codec);
            break;
          }
          case 26: {
            datas_.AddEntriesFrom(ref input, _repeated_datas_codec);
            break;
          }
          case 80: {
            Mipmap = input.ReadBool();
            break;
          }
          case 88: {
            MaxWidth = input.ReadUInt32();
            break;
          }
          case 96: {
            MaxHeight = input.ReadUInt32();
            break;
          }
          case 104: {
            FlipY = input.ReadBool();
            break;
          }
          // ReadTag gives back the decoded varint, so this case matches 160 even though
          // InternalWriteTo writes it as the two bytes 160, 1.
          case 160: {
            Compress = input.ReadBool();
            break;
          }
          case 168: {
            // The enum number is cast without a range check, so a number unknown to ImageFormat is
            // stored as that raw value.
            Format = (global::Bradaza.Messages.Images.ImageFormat) input.ReadEnum();
            break;
          }
          // 181 matches field 22 only when it arrives with the fixed 32-bit wire type; the same
          // field sent with another wire type has a different tag and goes to the unknown fields.
          case 181: {
            Quality = input.ReadFloat();
            break;
          }
          case 240: {
            OutputType = (global::Bradaza.Messages.Images.ImageProcessOutputType) input.ReadEnum();
            break;
          }
          case 248: {
            Passthru = input.ReadBool();
            break;
          }
        }
      }
    }
  }
}

#endregion Designer generated code
