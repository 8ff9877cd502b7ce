/*
 * Two message types that write themselves to the protobuf binary wire format and read themselves
 * back from it. PrimitiveMaterialTarget holds a mesh id, a submesh id, four enum settings, a flag
 * and an optional nested PrimitiveMaterial. PrimitiveProjectionMeshTarget wraps a single optional
 * PrimitiveMeshTarget. In each class, InternalWriteTo and CalculateSize skip every field that
 * still holds its initial value, and both MergeFrom overloads copy only fields that are set, so an
 * unset field and a field reset to its initial value cannot be told apart once written. Tags not
 * listed in InternalMergeFrom are kept in _unknownFields and written back out, so a
 * read-then-write round trip keeps them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelsaDex.Primitives {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class PrimitiveMaterialTarget : pb::IMessage<PrimitiveMaterialTarget>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One shared parser for the whole type; its factory makes an empty instance that
    /// ParseFrom-style calls then fill through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<PrimitiveMaterialTarget> _parser = new pb::MessageParser<PrimitiveMaterialTarget>(() => new PrimitiveMaterialTarget());
    /// <summary>
    /// Holds wire fields whose tags this class does not know; null until the first such field is
    /// read or merged.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMaterialTarget() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMaterialTarget(PrimitiveMaterialTarget other) : this() {
      // Strings are immutable and enums are values, so plain assignment gives an independent copy
      // for these fields.
      meshId_ = other.meshId_;
      submeshId_ = other.submeshId_;
      materialBlendingFunction_ = other.materialBlendingFunction_;
      materialBlendingFunctionNormal_ = other.materialBlendingFunctionNormal_;
      // The nested material is deep-copied through Clone, so changing it on the copy does not
      // touch the source; null stays null.
      material_ = other.material_ != null ? other.material_.Clone() : null;
      materialTintMode_ = other.materialTintMode_;
      materialTintUserChoiceDisabled_ = other.materialTintUserChoiceDisabled_;
      materialBlendingFunctionOcclusion_ = other.materialBlendingFunctionOcclusion_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PrimitiveMaterialTarget> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 48 must match this message's position in the reflection descriptor's message list,
      // or reflection and JSON formatting would describe the wrong type.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[48]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveMaterialTarget Clone() {
      return new PrimitiveMaterialTarget(this);
    }

    /// <summary>Field number for the "mesh_id" field.</summary>
    public const int MeshIdFieldNumber = 1;
    private string meshId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string MeshId {
      get { return meshId_; }
      set {
        // CheckNotNull throws on null, so meshId_ is never null and the Length checks elsewhere
        // cannot fail; the empty string counts as unset.
        meshId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "submesh_id" field.</summary>
    public const int SubmeshIdFieldNumber = 2;
    private string submeshId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string SubmeshId {
      get { return submeshId_; }
      set {
        submeshId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "material_blending_function" field.</summary>
    public const int MaterialBlendingFunctionFieldNumber = 3;
    private global::WelsaDex.Primitives.BlendingFunction materialBlendingFunction_ = global::WelsaDex.Primitives.BlendingFunction.Normal;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BlendingFunction MaterialBlendingFunction {
      get { return materialBlendingFunction_; }
      set {
        materialBlendingFunction_ = value;
      }
    }

    /// <summary>Field number for the "material_blending_function_normal" field.</summary>
    public const int MaterialBlendingFunctionNormalFieldNumber = 5;
    private global::WelsaDex.Primitives.BlendingFunction materialBlendingFunctionNormal_ = global::WelsaDex.Primitives.BlendingFunction.Normal;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BlendingFunction MaterialBlendingFunctionNormal {
      get { return materialBlendingFunctionNormal_; }
      set {
        materialBlendingFunctionNormal_ = value;
      }
    }

    /// <summary>Field number for the "material" field.</summary>
    public const int MaterialFieldNumber = 4;
    /// <summary>
    /// Null means the material is absent; unlike the string fields, the setter accepts null.
    /// </summary>
    private global::WelsaDex.Primitives.PrimitiveMaterial material_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.PrimitiveMaterial Material {
      get { return material_; }
      set {
        material_ = value;
      }
    }

    /// <summary>Field number for the "material_tint_mode" field.</summary>
    public const int MaterialTintModeFieldNumber = 6;
    private global::WelsaDex.Primitives.TintMode materialTintMode_ = global::WelsaDex.Primitives.TintMode.Normal;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.TintMode MaterialTintMode {
      get { return materialTintMode_; }
      set {
        materialTintMode_ = value;
      }
    }

    /// <summary>Field number for the "material_tint_user_choice_disabled" field.</summary>
    public const int MaterialTintUserChoiceDisabledFieldNumber = 7;
    private bool materialTintUserChoiceDisabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool MaterialTintUserChoiceDisabled {
      get { return materialTintUserChoiceDisabled_; }
      set {
        materialTintUserChoiceDisabled_ = value;
      }
    }

    /// <summary>Field number for the "material_blending_function_occlusion" field.</summary>
    public const int MaterialBlendingFunctionOcclusionFieldNumber = 8;
    /// <summary>
    /// Field numbers here are 1 to 8 with 4 assigned to material, which is why the write and size
    /// methods handle material before the field numbered 5.
    /// </summary>
    private global::WelsaDex.Primitives.BlendingFunction materialBlendingFunctionOcclusion_ = global::WelsaDex.Primitives.BlendingFunction.Normal;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.BlendingFunction MaterialBlendingFunctionOcclusion {
      get { return materialBlendingFunctionOcclusion_; }
      set {
        materialBlendingFunctionOcclusion_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The `as` cast yields null for any other type, so the typed overload returns false for it.
      return Equals(other as PrimitiveMaterialTarget);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PrimitiveMaterialTarget other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (MeshId != other.MeshId) return false;
      if (SubmeshId != other.SubmeshId) return false;
      if (MaterialBlendingFunction != other.MaterialBlendingFunction) return false;
      if (MaterialBlendingFunctionNormal != other.MaterialBlendingFunctionNormal) return false;
      // object.Equals treats two null materials as equal and otherwise calls the material's own
      // Equals, so the comparison goes by content, not by reference.
      if (!object.Equals(Material, other.Material)) return false;
      if (MaterialTintMode != other.MaterialTintMode) return false;
      if (MaterialTintUserChoiceDisabled != other.MaterialTintUserChoiceDisabled) return false;
      if (MaterialBlendingFunctionOcclusion != other.MaterialBlendingFunctionOcclusion) return false;
      // Unknown fields take part in equality, so two messages with the same known fields still
      // differ if one carries extra unread tags.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Only fields that differ from their initial values are XORed in, so equal messages, which
      // must agree on every field, also get equal hashes.
      int hash = 1;
      if (MeshId.Length != 0) hash ^= MeshId.GetHashCode();
      if (SubmeshId.Length != 0) hash ^= SubmeshId.GetHashCode();
      if (MaterialBlendingFunction != global::WelsaDex.Primitives.BlendingFunction.Normal) hash ^= MaterialBlendingFunction.GetHashCode();
      if (MaterialBlendingFunctionNormal != global::WelsaDex.Primitives.BlendingFunction.Normal) hash ^= MaterialBlendingFunctionNormal.GetHashCode();
      if (material_ != null) hash ^= Material.GetHashCode();
      if (MaterialTintMode != global::WelsaDex.Primitives.TintMode.Normal) hash ^= MaterialTintMode.GetHashCode();
      if (MaterialTintUserChoiceDisabled != false) hash ^= MaterialTintUserChoiceDisabled.GetHashCode();
      if (MaterialBlendingFunctionOcclusion != global::WelsaDex.Primitives.BlendingFunction.Normal) hash ^= MaterialBlendingFunctionOcclusion.GetHashCode();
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
      // WriteRawMessage goes back into InternalWriteTo below through the IBufferMessage interface.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is the field number shifted left three bits OR the wire type: mesh_id is 1<<3|2 =
      // 10, a length-delimited string.
      if (MeshId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(MeshId);
      }
      if (SubmeshId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(SubmeshId);
      }
      // Tag 24 is 3<<3|0, a varint; the enum is written as its integer value and is left out while
      // it equals Normal.
      if (MaterialBlendingFunction != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        output.WriteRawTag(24);
        output.WriteEnum((int) MaterialBlendingFunction);
      }
      // Tag 34 is 4<<3|2; WriteMessage writes the nested material's length first, which it gets
      // from that material's size calculation.
      if (material_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Material);
      }
      // Field 5 goes after field 4 to keep field-number order on the wire; tag 40 is 5<<3|0.
      if (MaterialBlendingFunctionNormal != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        output.WriteRawTag(40);
        output.WriteEnum((int) MaterialBlendingFunctionNormal);
      }
      if (MaterialTintMode != global::WelsaDex.Primitives.TintMode.Normal) {
        output.WriteRawTag(48);
        output.WriteEnum((int) MaterialTintMode);
      }
      // Tag 56 is 7<<3|0; only true is written, since false is the initial value.
      if (MaterialTintUserChoiceDisabled != false) {
        output.WriteRawTag(56);
        output.WriteBool(MaterialTintUserChoiceDisabled);
      }
      if (MaterialBlendingFunctionOcclusion != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        output.WriteRawTag(64);
        output.WriteEnum((int) MaterialBlendingFunctionOcclusion);
      }
      // Unknown fields go last, after all known fields, in the order they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // The result must match exactly what InternalWriteTo writes, because a parent message uses
      // this number as this message's length prefix.
      int size = 0;
      if (MeshId.Length != 0) {
        // Every tag here is below 128, so each takes one byte; that is the leading 1 in each sum.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(MeshId);
      }
      if (SubmeshId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SubmeshId);
      }
      if (MaterialBlendingFunction != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MaterialBlendingFunction);
      }
      if (MaterialBlendingFunctionNormal != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MaterialBlendingFunctionNormal);
      }
      if (material_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Material);
      }
      if (MaterialTintMode != global::WelsaDex.Primitives.TintMode.Normal) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MaterialTintMode);
      }
      if (MaterialTintUserChoiceDisabled != false) {
        // One byte of tag plus one byte for the varint encoding of true.
        size += 1 + 1;
      }
      if (MaterialBlendingFunctionOcclusion != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MaterialBlendingFunctionOcclusion);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PrimitiveMaterialTarget other) {
      // Merging from null is a no-op, not an error.
      if (other == null) {
        return;
      }
      // Only set values overwrite, so merging cannot clear a field: merging a message with an
      // empty MeshId leaves this MeshId as it was.
      if (other.MeshId.Length != 0) {
        MeshId = other.MeshId;
      }
      if (other.SubmeshId.Length != 0) {
        SubmeshId = other.SubmeshId;
      }
      if (other.MaterialBlendingFunction != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        MaterialBlendingFunction = other.MaterialBlendingFunction;
      }
      if (other.MaterialBlendingFunctionNormal != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        MaterialBlendingFunctionNormal = other.MaterialBlendingFunctionNormal;
      }
      // The nested material is merged field by field into the existing one, not replaced; one is
      // created first if this side has none.
      if (other.material_ != null) {
        if (material_ == null) {
          Material = new global::WelsaDex.Primitives.PrimitiveMaterial();
        }
        Material.MergeFrom(other.Material);
      }
      if (other.MaterialTintMode != global::WelsaDex.Primitives.TintMode.Normal) {
        MaterialTintMode = other.MaterialTintMode;
      }
      if (other.MaterialTintUserChoiceDisabled != false) {
        MaterialTintUserChoiceDisabled = other.MaterialTintUserChoiceDisabled;
      }
      if (other.MaterialBlendingFunctionOcclusion != global::WelsaDex.Primitives.BlendingFunction.Normal) {
        MaterialBlendingFunctionOcclusion = other.MaterialBlendingFunctionOcclusion;
      }
      // Unknown fields from both sides are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives the parse through InternalMergeFrom; reading into an instance that
      // already has values merges into them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current nested message, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed below, including a known field number sent with an unexpected
            // wire type, is stored as an unknown field instead of failing the parse.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // The MeshId setter runs here, so the not-null rule also holds for parsed data.
            MeshId = input.ReadString();
            break;
          }
          case 18: {
            SubmeshId = input.ReadString();
            break;
          }
          case 24: {
            // The read integer is cast straight to the enum, so a number with no named member is
            // stored as that raw value.
            MaterialBlendingFunction = (global::WelsaDex.Primitives.BlendingFunction) input.ReadEnum();
            break;
          }
          case 34: {
            // If tag 34 occurs more than once, later occurrences merge into the material already
            // read rather than replacing it.
            if (material_ == null) {
              Material = new global::WelsaDex.Primitives.PrimitiveMaterial();
            }
            input.ReadMessage(Material);
            break;
          }
          case 40: {
            MaterialBlendingFunctionNormal = (global::WelsaDex.Primitives.BlendingFunction) input.ReadEnum();
            break;
          }
          case 48: {
            MaterialTintMode = (global::WelsaDex.Primitives.TintMode) input.ReadEnum();
            break;
          }
          case 56: {
            // A later occurrence of the same scalar tag overwrites the earlier one, so the last
            // value read wins.
            MaterialTintUserChoiceDisabled = input.ReadBool();
            break;
          }
          case 64: {
            MaterialBlendingFunctionOcclusion = (global::WelsaDex.Primitives.BlendingFunction) input.ReadEnum();
            break;
          }
        }
      }
    }
  }
  /// <summary>
  /// Message that carries only an optional nested PrimitiveMeshTarget, using the same write, size,
  /// merge and parse rules as the class above.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class PrimitiveProjectionMeshTarget : pb::IMessage<PrimitiveProjectionMeshTarget>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<PrimitiveProjectionMeshTarget> _parser = new pb::MessageParser<PrimitiveProjectionMeshTarget>(() => new PrimitiveProjectionMeshTarget());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveProjectionMeshTarget() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveProjectionMeshTarget(PrimitiveProjectionMeshTarget other) : this() {
      // The nested target is deep-copied so the clone and its source do not share it.
      meshTarget_ = other.meshTarget_ != null ? other.meshTarget_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PrimitiveProjectionMeshTarget> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 49 must match this message's position in the reflection descriptor's message list.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[49]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PrimitiveProjectionMeshTarget Clone() {
      return new PrimitiveProjectionMeshTarget(this);
    }

    /// <summary>Field number for the "mesh_target" field.</summary>
    public const int MeshTargetFieldNumber = 1;
    /// <summary>
    /// Null means no mesh target is present; nothing is written for it then.
    /// </summary>
    private global::WelsaDex.Primitives.PrimitiveMeshTarget meshTarget_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.PrimitiveMeshTarget MeshTarget {
      get { return meshTarget_; }
      set {
        meshTarget_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as PrimitiveProjectionMeshTarget);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PrimitiveProjectionMeshTarget other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares the nested targets by content; two missing targets count as equal.
      if (!object.Equals(MeshTarget, other.MeshTarget)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // A missing target adds nothing to the hash, so a message with no target and no unknown
      // fields hashes to 1.
      if (meshTarget_ != null) hash ^= MeshTarget.GetHashCode();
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
      if (meshTarget_ != null) {
        // Tag 10 is field 1 with wire type 2, a length-delimited nested message.
        output.WriteRawTag(10);
        output.WriteMessage(MeshTarget);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (meshTarget_ != null) {
        // One byte for the tag plus the nested size, which ComputeMessageSize returns with its own
        // length prefix included.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(MeshTarget);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PrimitiveProjectionMeshTarget other) {
      if (other == null) {
        return;
      }
      // Merges into the existing target, creating an empty one first if needed, so fields already
      // set here survive unless the other side sets them.
      if (other.meshTarget_ != null) {
        if (meshTarget_ == null) {
          MeshTarget = new global::WelsaDex.Primitives.PrimitiveMeshTarget();
        }
        MeshTarget.MergeFrom(other.MeshTarget);
      }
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
            // Unrecognised tags are kept, so this wrapper passes through fields it does not know.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Repeated occurrences of tag 10 are merged into one target instead of the last
            // replacing the others.
            if (meshTarget_ == null) {
              MeshTarget = new global::WelsaDex.Primitives.PrimitiveMeshTarget();
            }
            input.ReadMessage(MeshTarget);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
