/*
 * Holds one eye-appearance record as a protobuf message with sixteen numbered fields: two string
 * identifiers, three nested PrimitiveColor messages and eleven floats. Writing goes through
 * WriteTo, which hands the record to the library writer that calls InternalWriteTo. Reading goes
 * through Parser or MergeFrom(CodedInputStream) into InternalMergeFrom. A field at its default
 * (empty string, 0F or null colour) is skipped by CalculateSize, InternalWriteTo, GetHashCode and
 * MergeFrom(record) alike, so those four must stay in step whenever a field is added or changed.
 * Tags the reader does not recognise are kept in _unknownFields and written back after the known
 * fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = System.Collections.Generic;
namespace WelsaDex.Primitives {

  #region Messages
  /// <summary>
  /// Equality is by value over every field plus the unknown fields, not by reference, so two
  /// separately parsed copies of the same bytes compare equal.
  /// </summary>
  public sealed class PrimitiveEyeModifierRecord : pb::IMessage<PrimitiveEyeModifierRecord>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Stays null until an unrecognised tag is read or merged in; the hash, size and write paths
    /// check it for null before use.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Leaves both strings empty, every float at 0 and every colour null, which is the state the
    /// serializer treats as entirely absent.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveEyeModifierRecord() {
    }

    /// <summary>
    /// Makes a deep copy: the three colours are cloned so that editing the copy's colours never
    /// reaches the source, and a null colour stays null; strings are immutable, so sharing them is
    /// enough.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveEyeModifierRecord(PrimitiveEyeModifierRecord other) : this() {
      itemId_ = other.itemId_;
      compoundItemInstanceId_ = other.compoundItemInstanceId_;
      irisColor_ = other.irisColor_ != null ? other.irisColor_.Clone() : null;
      irisShadow_ = other.irisShadow_;
      irisSize_ = other.irisSize_;
      limbalRing_ = other.limbalRing_;
      scleraColor_ = other.scleraColor_ != null ? other.scleraColor_.Clone() : null;
      glowColor_ = other.glowColor_ != null ? other.glowColor_.Clone() : null;
      pupilDilation_ = other.pupilDilation_;
      parallaxEffect_ = other.parallaxEffect_;
      eyeScleraSize_ = other.eyeScleraSize_;
      specular_ = other.specular_;
      smoothness_ = other.smoothness_;
      reflectionTerm_ = other.reflectionTerm_;
      overallBrightness_ = other.overallBrightness_;
      scleraShadow_ = other.scleraShadow_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PrimitiveEyeModifierRecord> Parser { get { return _parser; } }
    /// <summary>
    /// Shared across threads and calls; its factory gives each parse a fresh empty record, which
    /// InternalMergeFrom then fills.
    /// </summary>
    private static readonly pb::MessageParser<PrimitiveEyeModifierRecord> _parser = new pb::MessageParser<PrimitiveEyeModifierRecord>(() => new PrimitiveEyeModifierRecord());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // 42 is this message's position in the list of message types of the descriptor it belongs
      // to, so it has to match that descriptor's order.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[42]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveEyeModifierRecord Clone() {
      return new PrimitiveEyeModifierRecord(this);
    }

    /// <summary>Field number for the "item_id" field.</summary>
    public const int ItemIdFieldNumber = 1;
    /// <summary>
    /// Starts as an empty string rather than null, so the Length checks in the hash, size, write
    /// and merge paths never meet null.
    /// </summary>
    private string itemId_ = "";

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string ItemId {
      get { return itemId_; }
      set {
        // Null is rejected with an exception, which keeps the non-null rule those Length checks
        // rely on.
        itemId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "compound_item_instance_id" field.</summary>
    public const int CompoundItemInstanceIdFieldNumber = 2;
    private string compoundItemInstanceId_ = "";

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string CompoundItemInstanceId {
      get { return compoundItemInstanceId_; }
      set {
        compoundItemInstanceId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "iris_color" field.</summary>
    public const int IrisColorFieldNumber = 3;
    /// <summary>
    /// Null means the field is absent; unlike the string setters, the colour setters accept null,
    /// and assigning it clears the field.
    /// </summary>
    private global::WelsaDex.Primitives.PrimitiveColor irisColor_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.PrimitiveColor IrisColor {
      get { return irisColor_; }
      set {
        irisColor_ = value;
      }
    }

    /// <summary>Field number for the "iris_shadow" field.</summary>
    public const int IrisShadowFieldNumber = 4;
    /// <summary>
    /// Like every float field here, 0F counts as unset: it is not hashed, written, sized or merged,
    /// and -0F compares equal to 0F, so it is treated the same way.
    /// </summary>
    private float irisShadow_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float IrisShadow {
      get { return irisShadow_; }
      set {
        irisShadow_ = value;
      }
    }

    /// <summary>Field number for the "iris_size" field.</summary>
    public const int IrisSizeFieldNumber = 5;
    private float irisSize_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float IrisSize {
      get { return irisSize_; }
      set {
        irisSize_ = value;
      }
    }

    /// <summary>Field number for the "limbal_ring" field.</summary>
    public const int LimbalRingFieldNumber = 6;
    private float limbalRing_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float LimbalRing {
      get { return limbalRing_; }
      set {
        limbalRing_ = value;
      }
    }

    /// <summary>Field number for the "sclera_color" field.</summary>
    public const int ScleraColorFieldNumber = 7;
    private global::WelsaDex.Primitives.PrimitiveColor scleraColor_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.PrimitiveColor ScleraColor {
      get { return scleraColor_; }
      set {
        scleraColor_ = value;
      }
    }

    /// <summary>Field number for the "glow_color" field.</summary>
    public const int GlowColorFieldNumber = 8;
    private global::WelsaDex.Primitives.PrimitiveColor glowColor_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.PrimitiveColor GlowColor {
      get { return glowColor_; }
      set {
        glowColor_ = value;
      }
    }

    /// <summary>Field number for the "pupil_dilation" field.</summary>
    public const int PupilDilationFieldNumber = 9;
    private float pupilDilation_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float PupilDilation {
      get { return pupilDilation_; }
      set {
        pupilDilation_ = value;
      }
    }

    /// <summary>Field number for the "parallax_effect" field.</summary>
    public const int ParallaxEffectFieldNumber = 10;
    private float parallaxEffect_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float ParallaxEffect {
      get { return parallaxEffect_; }
      set {
        parallaxEffect_ = value;
      }
    }

    /// <summary>Field number for the "eye_sclera_size" field.</summary>
    public const int EyeScleraSizeFieldNumber = 11;
    private float eyeScleraSize_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float EyeScleraSize {
      get { return eyeScleraSize_; }
      set {
        eyeScleraSize_ = value;
      }
    }

    /// <summary>Field number for the "specular" field.</summary>
    public const int SpecularFieldNumber = 12;
    private float specular_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Specular {
      get { return specular_; }
      set {
        specular_ = value;
      }
    }

    /// <summary>Field number for the "smoothness" field.</summary>
    public const int SmoothnessFieldNumber = 13;
    private float smoothness_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Smoothness {
      get { return smoothness_; }
      set {
        smoothness_ = value;
      }
    }

    /// <summary>Field number for the "reflection_term" field.</summary>
    public const int ReflectionTermFieldNumber = 14;
    private float reflectionTerm_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float ReflectionTerm {
      get { return reflectionTerm_; }
      set {
        reflectionTerm_ = value;
      }
    }

    /// <summary>Field number for the "overall_brightness" field.</summary>
    public const int OverallBrightnessFieldNumber = 15;
    private float overallBrightness_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float OverallBrightness {
      get { return overallBrightness_; }
      set {
        overallBrightness_ = value;
      }
    }

    /// <summary>Field number for the "sclera_shadow" field.</summary>
    public const int ScleraShadowFieldNumber = 16;
    /// <summary>
    /// Field 16 is the only field whose tag needs two bytes on the wire, which is why its write,
    /// size and read steps differ from the other floats.
    /// </summary>
    private float scleraShadow_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float ScleraShadow {
      get { return scleraShadow_; }
      set {
        scleraShadow_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // Anything that is not a record, and null, becomes null through 'as' and so compares
      // unequal.
      return Equals(other as PrimitiveEyeModifierRecord);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PrimitiveEyeModifierRecord other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Strings compare by value, using ordinal equality.
      if (ItemId != other.ItemId) return false;
      if (CompoundItemInstanceId != other.CompoundItemInstanceId) return false;
      // object.Equals counts two null colours as equal and otherwise uses the colour's own value
      // equality.
      if (!object.Equals(IrisColor, other.IrisColor)) return false;
      // Floats compare by bit pattern, so a NaN equals a NaN with the same bits, while 0F and -0F
      // count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(IrisShadow, other.IrisShadow)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(IrisSize, other.IrisSize)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(LimbalRing, other.LimbalRing)) return false;
      if (!object.Equals(ScleraColor, other.ScleraColor)) return false;
      if (!object.Equals(GlowColor, other.GlowColor)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(PupilDilation, other.PupilDilation)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(ParallaxEffect, other.ParallaxEffect)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(EyeScleraSize, other.EyeScleraSize)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Specular, other.Specular)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Smoothness, other.Smoothness)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(ReflectionTerm, other.ReflectionTerm)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(OverallBrightness, other.OverallBrightness)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(ScleraShadow, other.ScleraShadow)) return false;
      // Unknown fields take part as well, so two records that differ only in unrecognised data are
      // unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // XORs in the hash of each non-default field; starting at 1 and skipping defaults means a
      // record with every field at its default and no unknown fields hashes to 1.
      int hash = 1;
      if (ItemId.Length != 0) hash ^= ItemId.GetHashCode();
      if (CompoundItemInstanceId.Length != 0) hash ^= CompoundItemInstanceId.GetHashCode();
      if (irisColor_ != null) hash ^= IrisColor.GetHashCode();
      if (IrisShadow != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(IrisShadow);
      if (IrisSize != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(IrisSize);
      if (LimbalRing != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(LimbalRing);
      if (scleraColor_ != null) hash ^= ScleraColor.GetHashCode();
      if (glowColor_ != null) hash ^= GlowColor.GetHashCode();
      if (PupilDilation != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(PupilDilation);
      if (ParallaxEffect != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(ParallaxEffect);
      if (EyeScleraSize != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(EyeScleraSize);
      if (Specular != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Specular);
      if (Smoothness != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Smoothness);
      if (ReflectionTerm != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(ReflectionTerm);
      if (OverallBrightness != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(OverallBrightness);
      if (ScleraShadow != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(ScleraShadow);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Produces a JSON rendering meant for logs and debugging.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // The library routes this call to InternalWriteTo, which produces the bytes.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields go out in field-number order, each as a precomputed tag followed by its value. A
      // tag is the field number shifted left 3 bits, OR'd with the wire type; for example ItemId
      // is (1 << 3) | 2 = 10, a length-delimited string.
      if (ItemId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ItemId);
      }
      if (CompoundItemInstanceId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(CompoundItemInstanceId);
      }
      if (irisColor_ != null) {
        // 26 is (3 << 3) | 2; nested colours are written length-prefixed, so an empty but non-null
        // colour still costs a tag and a zero length.
        output.WriteRawTag(26);
        output.WriteMessage(IrisColor);
      }
      if (IrisShadow != 0F) {
        // 37 is (4 << 3) | 5, where wire type 5 is a fixed 4-byte float.
        output.WriteRawTag(37);
        output.WriteFloat(IrisShadow);
      }
      if (IrisSize != 0F) {
        output.WriteRawTag(45);
        output.WriteFloat(IrisSize);
      }
      if (LimbalRing != 0F) {
        output.WriteRawTag(53);
        output.WriteFloat(LimbalRing);
      }
      if (scleraColor_ != null) {
        output.WriteRawTag(58);
        output.WriteMessage(ScleraColor);
      }
      if (glowColor_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(GlowColor);
      }
      if (PupilDilation != 0F) {
        output.WriteRawTag(77);
        output.WriteFloat(PupilDilation);
      }
      if (ParallaxEffect != 0F) {
        output.WriteRawTag(85);
        output.WriteFloat(ParallaxEffect);
      }
      if (EyeScleraSize != 0F) {
        output.WriteRawTag(93);
        output.WriteFloat(EyeScleraSize);
      }
      if (Specular != 0F) {
        output.WriteRawTag(101);
        output.WriteFloat(Specular);
      }
      if (Smoothness != 0F) {
        output.WriteRawTag(109);
        output.WriteFloat(Smoothness);
      }
      if (ReflectionTerm != 0F) {
        output.WriteRawTag(117);
        output.WriteFloat(ReflectionTerm);
      }
      if (OverallBrightness != 0F) {
        output.WriteRawTag(125);
        output.WriteFloat(OverallBrightness);
      }
      if (ScleraShadow != 0F) {
        // (16 << 3) | 5 = 133 is above 127, so as a varint it takes two bytes: 133 (the low seven
        // bits, 5, with the continuation bit set) and then 1.
        output.WriteRawTag(133, 1);
        output.WriteFloat(ScleraShadow);
      }
      if (_unknownFields != null) {
        // Unknown fields are appended after all known ones, so they survive a read and write round
        // trip.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must equal exactly what InternalWriteTo emits for the same state; each branch mirrors a
      // branch there.
      int size = 0;
      if (ItemId.Length != 0) {
        // One tag byte plus the string's length prefix and UTF-8 bytes; for example "abc" gives 1
        // + (1 + 3) = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ItemId);
      }
      if (CompoundItemInstanceId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CompoundItemInstanceId);
      }
      if (irisColor_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(IrisColor);
      }
      if (IrisShadow != 0F) {
        // One tag byte plus a fixed 4-byte float, whatever the value.
        size += 1 + 4;
      }
      if (IrisSize != 0F) {
        size += 1 + 4;
      }
      if (LimbalRing != 0F) {
        size += 1 + 4;
      }
      if (scleraColor_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ScleraColor);
      }
      if (glowColor_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(GlowColor);
      }
      if (PupilDilation != 0F) {
        size += 1 + 4;
      }
      if (ParallaxEffect != 0F) {
        size += 1 + 4;
      }
      if (EyeScleraSize != 0F) {
        size += 1 + 4;
      }
      if (Specular != 0F) {
        size += 1 + 4;
      }
      if (Smoothness != 0F) {
        size += 1 + 4;
      }
      if (ReflectionTerm != 0F) {
        size += 1 + 4;
      }
      if (OverallBrightness != 0F) {
        size += 1 + 4;
      }
      if (ScleraShadow != 0F) {
        // The tag of field 16 takes two bytes, as in InternalWriteTo.
        size += 2 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PrimitiveEyeModifierRecord other) {
      // Merging null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Only non-default values in other overwrite this record, so an empty string or 0F in other
      // never clears a value already set here.
      if (other.ItemId.Length != 0) {
        ItemId = other.ItemId;
      }
      if (other.CompoundItemInstanceId.Length != 0) {
        CompoundItemInstanceId = other.CompoundItemInstanceId;
      }
      if (other.irisColor_ != null) {
        // Colours are merged field by field rather than replaced; an empty colour is created first
        // when this record has none.
        if (irisColor_ == null) {
          IrisColor = new global::WelsaDex.Primitives.PrimitiveColor();
        }
        IrisColor.MergeFrom(other.IrisColor);
      }
      if (other.IrisShadow != 0F) {
        IrisShadow = other.IrisShadow;
      }
      if (other.IrisSize != 0F) {
        IrisSize = other.IrisSize;
      }
      if (other.LimbalRing != 0F) {
        LimbalRing = other.LimbalRing;
      }
      if (other.scleraColor_ != null) {
        if (scleraColor_ == null) {
          ScleraColor = new global::WelsaDex.Primitives.PrimitiveColor();
        }
        ScleraColor.MergeFrom(other.ScleraColor);
      }
      if (other.glowColor_ != null) {
        if (glowColor_ == null) {
          GlowColor = new global::WelsaDex.Primitives.PrimitiveColor();
        }
        GlowColor.MergeFrom(other.GlowColor);
      }
      if (other.PupilDilation != 0F) {
        PupilDilation = other.PupilDilation;
      }
      if (other.ParallaxEffect != 0F) {
        ParallaxEffect = other.ParallaxEffect;
      }
      if (other.EyeScleraSize != 0F) {
        EyeScleraSize = other.EyeScleraSize;
      }
      if (other.Specular != 0F) {
        Specular = other.Specular;
      }
      if (other.Smoothness != 0F) {
        Smoothness = other.Smoothness;
      }
      if (other.ReflectionTerm != 0F) {
        ReflectionTerm = other.ReflectionTerm;
      }
      if (other.OverallBrightness != 0F) {
        OverallBrightness = other.OverallBrightness;
      }
      if (other.ScleraShadow != 0F) {
        ScleraShadow = other.ScleraShadow;
      }
      // Unknown fields from both records are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // The library routes this call to InternalMergeFrom; values already held are kept unless the
      // input overwrites them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of this message's input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed below, including a known field number sent with a different wire
            // type, is stored in _unknownFields rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a scalar field appears more than once, the last value read wins.
            ItemId = input.ReadString();
            break;
          }
          case 18: {
            CompoundItemInstanceId = input.ReadString();
            break;
          }
          case 26: {
            // A colour that appears again is merged into the existing colour instead of replacing
            // it, matching MergeFrom(record).
            if (irisColor_ == null) {
              IrisColor = new global::WelsaDex.Primitives.PrimitiveColor();
            }
            input.ReadMessage(IrisColor);
            break;
          }
          case 37: {
            IrisShadow = input.ReadFloat();
            break;
          }
          case 45: {
            IrisSize = input.ReadFloat();
            break;
          }
          case 53: {
            LimbalRing = input.ReadFloat();
            break;
          }
          case 58: {
            if (scleraColor_ == null) {
              ScleraColor = new global::WelsaDex.Primitives.PrimitiveColor();
            }
            input.ReadMessage(ScleraColor);
            break;
          }
          case 66: {
            if (glowColor_ == null) {
              GlowColor = new global::WelsaDex.Primitives.PrimitiveColor();
            }
            input.ReadMessage(GlowColor);
            break;
          }
          case 77: {
            PupilDilation = input.ReadFloat();
            break;
          }
          case 85: {
            ParallaxEffect = input.ReadFloat();
            break;
          }
          case 93: {
            EyeScleraSize = input.ReadFloat();
            break;
          }
          case 101: {
            Specular = input.ReadFloat();
            break;
          }
          case 109: {
            Smoothness = input.ReadFloat();
            break;
          }
          case 117: {
            ReflectionTerm = input.ReadFloat();
            break;
          }
          case 125: {
            OverallBrightness = input.ReadFloat();
            break;
          }
          // 133 is the decoded two-byte tag of field 16, the same value InternalWriteTo writes as
          // the bytes 133, 1.
          case 133: {
            ScleraShadow = input.ReadFloat();
            break;
          }
        }
      }
    }
  }

  #endregion

}
