/*
 * Holds a set of numeric, boolean and enum options plus an int-to-float map (CostScale) as a
 * Protocol Buffers message, and converts it to and from the protobuf binary wire format. Parsing
 * enters through Parser or MergeFrom(CodedInputStream), which pass the stream to
 * InternalMergeFrom; writing enters through WriteTo, which passes it to InternalWriteTo.
 * CalculateSize must count exactly the bytes InternalWriteTo emits. Every scalar follows proto3
 * rules: zero, false or Pos counts as unset, so it is not written, not hashed and not copied by
 * MergeFrom. Tags the reader does not recognise are kept in _unknownFields and written back out,
 * so they survive a parse-and-write round trip.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelsaDex.Primitives {
  #region Messages
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public sealed partial class DecimationOptions : pb::IMessage<DecimationOptions>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser for all callers. The lambda builds a fresh empty instance for each parse, so
    /// parsed messages never share field or map state.
    /// </summary>
    private static readonly pb::MessageParser<DecimationOptions> _parser = new pb::MessageParser<DecimationOptions>(() => new DecimationOptions());
    /// <summary>
    /// Fields read from the wire whose tags no case in InternalMergeFrom handles. It stays null
    /// until one is seen, and every member that uses it either checks for null or passes null
    /// through to UnknownFieldSet.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<DecimationOptions> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this type's descriptor by its index in the MessageTypes list of the shared
      // TALSALIOPrimitivesReflection descriptor. Reflection-based tools such as JsonFormatter read
      // field names and numbers through it.
      get { return global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor.MessageTypes[60]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DecimationOptions() {
      // Partial hook. If no other part of this partial class implements OnConstruction, the
      // language removes the call, so construction then only sets the field initialisers.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DecimationOptions(DecimationOptions other) : this() {
      // Scalars and the enum are value types, so plain assignment gives the copy values that are
      // independent of the source.
      quadricType_ = other.quadricType_;
      triangleReduction_ = other.triangleReduction_;
      maxCost_ = other.maxCost_;
      triangleCullEnabled_ = other.triangleCullEnabled_;
      triangleCullArea_ = other.triangleCullArea_;
      objectCullEnabled_ = other.objectCullEnabled_;
      objectCullArea_ = other.objectCullArea_;
      normalTestEnabled_ = other.normalTestEnabled_;
      normalTestAngle_ = other.normalTestAngle_;
      edgeMovementEnabled_ = other.edgeMovementEnabled_;
      edgeMovementScale_ = other.edgeMovementScale_;
      seamMovementEnabled_ = other.seamMovementEnabled_;
      seamMovementScale_ = other.seamMovementScale_;
      vertexWeldEnabled_ = other.vertexWeldEnabled_;
      vertexWeldDistance_ = other.vertexWeldDistance_;
      vertexWeldNormalTestAngle_ = other.vertexWeldNormalTestAngle_;
      vertexWeldUvTestDist_ = other.vertexWeldUvTestDist_;
      vertexWeldUv2TestDist_ = other.vertexWeldUv2TestDist_;
      spatialMergeEnabled_ = other.spatialMergeEnabled_;
      spatialMergeDistance_ = other.spatialMergeDistance_;
      preserveDetailEnabled_ = other.preserveDetailEnabled_;
      preserveDetailExponent_ = other.preserveDetailExponent_;
      preserveXAxisSymmetry_ = other.preserveXAxisSymmetry_;
      preserveBoneWeightsEnabled_ = other.preserveBoneWeightsEnabled_;
      preserveBoneWeightsScale_ = other.preserveBoneWeightsScale_;
      // The map is cloned rather than shared. Adding or removing keys in the copy's CostScale
      // leaves the source's map unchanged, which a plain reference copy would not.
      costScale_ = other.costScale_.Clone();
      testOption_ = other.testOption_;
      testValue_ = other.testValue_;
      // Unknown fields are cloned too, so a copy writes the same unrecognised data as its source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DecimationOptions Clone() {
      // Deep copy through the copy constructor. The result is Equal to this instance until either
      // one is changed.
      return new DecimationOptions(this);
    }

    /// <summary>Field number for the "quadric_type" field.</summary>
    public const int QuadricTypeFieldNumber = 1;
    /// <summary>
    /// Pos is enum value 0, the proto3 default. Every check below treats Pos as unset, so a message
    /// whose QuadricType is Pos writes no byte for field 1.
    /// </summary>
    private global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType quadricType_ = global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType.Pos;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType QuadricType {
      get { return quadricType_; }
      set {
        quadricType_ = value;
      }
    }

    /// <summary>Field number for the "triangle_reduction" field.</summary>
    public const int TriangleReductionFieldNumber = 2;
    /// <summary>
    /// As with every double field here, 0 means unset. It is the value a new instance starts with
    /// and the value that InternalWriteTo, GetHashCode and MergeFrom skip.
    /// </summary>
    private double triangleReduction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double TriangleReduction {
      get { return triangleReduction_; }
      set {
        triangleReduction_ = value;
      }
    }

    /// <summary>Field number for the "max_cost" field.</summary>
    public const int MaxCostFieldNumber = 3;
    private double maxCost_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double MaxCost {
      get { return maxCost_; }
      set {
        maxCost_ = value;
      }
    }

    /// <summary>Field number for the "triangle_cull_enabled" field.</summary>
    public const int TriangleCullEnabledFieldNumber = 4;
    private bool triangleCullEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool TriangleCullEnabled {
      get { return triangleCullEnabled_; }
      set {
        triangleCullEnabled_ = value;
      }
    }

    /// <summary>Field number for the "triangle_cull_area" field.</summary>
    public const int TriangleCullAreaFieldNumber = 5;
    private double triangleCullArea_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double TriangleCullArea {
      get { return triangleCullArea_; }
      set {
        triangleCullArea_ = value;
      }
    }

    /// <summary>Field number for the "object_cull_enabled" field.</summary>
    public const int ObjectCullEnabledFieldNumber = 6;
    private bool objectCullEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool ObjectCullEnabled {
      get { return objectCullEnabled_; }
      set {
        objectCullEnabled_ = value;
      }
    }

    /// <summary>Field number for the "object_cull_area" field.</summary>
    public const int ObjectCullAreaFieldNumber = 7;
    private double objectCullArea_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double ObjectCullArea {
      get { return objectCullArea_; }
      set {
        objectCullArea_ = value;
      }
    }

    /// <summary>Field number for the "normal_test_enabled" field.</summary>
    public const int NormalTestEnabledFieldNumber = 8;
    private bool normalTestEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool NormalTestEnabled {
      get { return normalTestEnabled_; }
      set {
        normalTestEnabled_ = value;
      }
    }

    /// <summary>Field number for the "normal_test_angle" field.</summary>
    public const int NormalTestAngleFieldNumber = 9;
    private double normalTestAngle_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double NormalTestAngle {
      get { return normalTestAngle_; }
      set {
        normalTestAngle_ = value;
      }
    }

    /// <summary>Field number for the "edge_movement_enabled" field.</summary>
    public const int EdgeMovementEnabledFieldNumber = 10;
    private bool edgeMovementEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool EdgeMovementEnabled {
      get { return edgeMovementEnabled_; }
      set {
        edgeMovementEnabled_ = value;
      }
    }

    /// <summary>Field number for the "edge_movement_scale" field.</summary>
    public const int EdgeMovementScaleFieldNumber = 25;
    /// <summary>
    /// Declared next to field 10 but numbered 25. The field number, not its place in the class,
    /// decides the tag bytes and where the field is written. Numbers 16 and above need a two-byte
    /// tag.
    /// </summary>
    private double edgeMovementScale_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double EdgeMovementScale {
      get { return edgeMovementScale_; }
      set {
        edgeMovementScale_ = value;
      }
    }

    /// <summary>Field number for the "seam_movement_enabled" field.</summary>
    public const int SeamMovementEnabledFieldNumber = 26;
    private bool seamMovementEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool SeamMovementEnabled {
      get { return seamMovementEnabled_; }
      set {
        seamMovementEnabled_ = value;
      }
    }

    /// <summary>Field number for the "seam_movement_scale" field.</summary>
    public const int SeamMovementScaleFieldNumber = 27;
    private double seamMovementScale_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double SeamMovementScale {
      get { return seamMovementScale_; }
      set {
        seamMovementScale_ = value;
      }
    }

    /// <summary>Field number for the "vertex_weld_enabled" field.</summary>
    public const int VertexWeldEnabledFieldNumber = 11;
    private bool vertexWeldEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool VertexWeldEnabled {
      get { return vertexWeldEnabled_; }
      set {
        vertexWeldEnabled_ = value;
      }
    }

    /// <summary>Field number for the "vertex_weld_distance" field.</summary>
    public const int VertexWeldDistanceFieldNumber = 12;
    private double vertexWeldDistance_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double VertexWeldDistance {
      get { return vertexWeldDistance_; }
      set {
        vertexWeldDistance_ = value;
      }
    }

    /// <summary>Field number for the "vertex_weld_normal_test_angle" field.</summary>
    public const int VertexWeldNormalTestAngleFieldNumber = 13;
    private double vertexWeldNormalTestAngle_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double VertexWeldNormalTestAngle {
      get { return vertexWeldNormalTestAngle_; }
      set {
        vertexWeldNormalTestAngle_ = value;
      }
    }

    /// <summary>Field number for the "vertex_weld_uv_test_dist" field.</summary>
    public const int VertexWeldUvTestDistFieldNumber = 14;
    private double vertexWeldUvTestDist_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double VertexWeldUvTestDist {
      get { return vertexWeldUvTestDist_; }
      set {
        vertexWeldUvTestDist_ = value;
      }
    }

    /// <summary>Field number for the "vertex_weld_uv2_test_dist" field.</summary>
    public const int VertexWeldUv2TestDistFieldNumber = 28;
    /// <summary>
    /// Field 28 is the highest number here. InternalWriteTo writes it last, after fields 25 to 27.
    /// </summary>
    private double vertexWeldUv2TestDist_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double VertexWeldUv2TestDist {
      get { return vertexWeldUv2TestDist_; }
      set {
        vertexWeldUv2TestDist_ = value;
      }
    }

    /// <summary>Field number for the "spatial_merge_enabled" field.</summary>
    public const int SpatialMergeEnabledFieldNumber = 15;
    private bool spatialMergeEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool SpatialMergeEnabled {
      get { return spatialMergeEnabled_; }
      set {
        spatialMergeEnabled_ = value;
      }
    }

    /// <summary>Field number for the "spatial_merge_distance" field.</summary>
    public const int SpatialMergeDistanceFieldNumber = 16;
    private double spatialMergeDistance_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double SpatialMergeDistance {
      get { return spatialMergeDistance_; }
      set {
        spatialMergeDistance_ = value;
      }
    }

    /// <summary>Field number for the "preserve_detail_enabled" field.</summary>
    public const int PreserveDetailEnabledFieldNumber = 17;
    private bool preserveDetailEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool PreserveDetailEnabled {
      get { return preserveDetailEnabled_; }
      set {
        preserveDetailEnabled_ = value;
      }
    }

    /// <summary>Field number for the "preserve_detail_exponent" field.</summary>
    public const int PreserveDetailExponentFieldNumber = 18;
    private double preserveDetailExponent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double PreserveDetailExponent {
      get { return preserveDetailExponent_; }
      set {
        preserveDetailExponent_ = value;
      }
    }

    /// <summary>Field number for the "preserve_x_axis_symmetry" field.</summary>
    public const int PreserveXAxisSymmetryFieldNumber = 19;
    private bool preserveXAxisSymmetry_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool PreserveXAxisSymmetry {
      get { return preserveXAxisSymmetry_; }
      set {
        preserveXAxisSymmetry_ = value;
      }
    }

    /// <summary>Field number for the "preserve_bone_weights_enabled" field.</summary>
    public const int PreserveBoneWeightsEnabledFieldNumber = 20;
    private bool preserveBoneWeightsEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool PreserveBoneWeightsEnabled {
      get { return preserveBoneWeightsEnabled_; }
      set {
        preserveBoneWeightsEnabled_ = value;
      }
    }

    /// <summary>Field number for the "preserve_bone_weights_scale" field.</summary>
    public const int PreserveBoneWeightsScaleFieldNumber = 21;
    private double preserveBoneWeightsScale_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double PreserveBoneWeightsScale {
      get { return preserveBoneWeightsScale_; }
      set {
        preserveBoneWeightsScale_ = value;
      }
    }

    /// <summary>Field number for the "cost_scale" field.</summary>
    public const int CostScaleFieldNumber = 22;
    /// <summary>
    /// Map entries travel as small embedded messages. Key tag 8 is (1 &lt;&lt; 3) | 0, field 1 as a
    /// varint int32. Value tag 21 is (2 &lt;&lt; 3) | 5, field 2 as a fixed 32-bit float. Entry tag
    /// 178 is (22 &lt;&lt; 3) | 2, a length-delimited field 22.
    /// </summary>
    private static readonly pbc::MapField<int, float>.Codec _map_costScale_codec
        = new pbc::MapField<int, float>.Codec(pb::FieldCodec.ForInt32(8, 0), pb::FieldCodec.ForFloat(21, 0f), 178);
    /// <summary>
    /// Readonly with a getter only, so callers change the map in place and cannot swap or null it.
    /// This means the hash, write and merge code can use it without a null check.
    /// </summary>
    private readonly pbc::MapField<int, float> costScale_ = new pbc::MapField<int, float>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<int, float> CostScale {
      get { return costScale_; }
    }

    /// <summary>Field number for the "test_option" field.</summary>
    public const int TestOptionFieldNumber = 23;
    private bool testOption_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool TestOption {
      get { return testOption_; }
      set {
        testOption_ = value;
      }
    }

    /// <summary>Field number for the "test_value" field.</summary>
    public const int TestValueFieldNumber = 24;
    private double testValue_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double TestValue {
      get { return testValue_; }
      set {
        testValue_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // A reference that is not a DecimationOptions becomes null through "as", and the typed
      // overload then returns false.
      return Equals(other as DecimationOptions);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(DecimationOptions other) {
      // Nothing equals null, even an instance with every field at its default.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // Same instance: true without comparing any fields.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The enum is compared by its numeric value, so two out-of-range numbers that are the same
      // still count as equal.
      if (QuadricType != other.QuadricType) return false;
      // Doubles are compared by bit pattern rather than with ==. Two NaNs with the same bits are
      // equal, which keeps Equals reflexive. 0.0 and -0.0 differ because their bits differ.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(TriangleReduction, other.TriangleReduction)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(MaxCost, other.MaxCost)) return false;
      if (TriangleCullEnabled != other.TriangleCullEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(TriangleCullArea, other.TriangleCullArea)) return false;
      if (ObjectCullEnabled != other.ObjectCullEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(ObjectCullArea, other.ObjectCullArea)) return false;
      if (NormalTestEnabled != other.NormalTestEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(NormalTestAngle, other.NormalTestAngle)) return false;
      if (EdgeMovementEnabled != other.EdgeMovementEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(EdgeMovementScale, other.EdgeMovementScale)) return false;
      if (SeamMovementEnabled != other.SeamMovementEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SeamMovementScale, other.SeamMovementScale)) return false;
      if (VertexWeldEnabled != other.VertexWeldEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(VertexWeldDistance, other.VertexWeldDistance)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(VertexWeldNormalTestAngle, other.VertexWeldNormalTestAngle)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(VertexWeldUvTestDist, other.VertexWeldUvTestDist)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(VertexWeldUv2TestDist, other.VertexWeldUv2TestDist)) return false;
      if (SpatialMergeEnabled != other.SpatialMergeEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SpatialMergeDistance, other.SpatialMergeDistance)) return false;
      if (PreserveDetailEnabled != other.PreserveDetailEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(PreserveDetailExponent, other.PreserveDetailExponent)) return false;
      if (PreserveXAxisSymmetry != other.PreserveXAxisSymmetry) return false;
      if (PreserveBoneWeightsEnabled != other.PreserveBoneWeightsEnabled) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(PreserveBoneWeightsScale, other.PreserveBoneWeightsScale)) return false;
      // Compares the maps' key/value contents, not their references. A clone therefore compares
      // equal even though it holds its own map.
      if (!CostScale.Equals(other.CostScale)) return false;
      if (TestOption != other.TestOption) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(TestValue, other.TestValue)) return false;
      // The static object.Equals returns true when both sides are null. When they are not,
      // UnknownFieldSet decides, so unrecognised data also affects equality.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-default field. XOR does not depend on order,
      // and default fields add nothing, so a field left at zero and a field never set hash the
      // same.
      int hash = 1;
      if (QuadricType != global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType.Pos) hash ^= QuadricType.GetHashCode();
      // Uses the same bitwise comparer as Equals, so values that Equals treats as equal, such as
      // NaNs with the same bits, also hash the same.
      if (TriangleReduction != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(TriangleReduction);
      if (MaxCost != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(MaxCost);
      if (TriangleCullEnabled != false) hash ^= TriangleCullEnabled.GetHashCode();
      if (TriangleCullArea != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(TriangleCullArea);
      if (ObjectCullEnabled != false) hash ^= ObjectCullEnabled.GetHashCode();
      if (ObjectCullArea != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(ObjectCullArea);
      if (NormalTestEnabled != false) hash ^= NormalTestEnabled.GetHashCode();
      if (NormalTestAngle != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(NormalTestAngle);
      if (EdgeMovementEnabled != false) hash ^= EdgeMovementEnabled.GetHashCode();
      if (EdgeMovementScale != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(EdgeMovementScale);
      if (SeamMovementEnabled != false) hash ^= SeamMovementEnabled.GetHashCode();
      if (SeamMovementScale != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SeamMovementScale);
      if (VertexWeldEnabled != false) hash ^= VertexWeldEnabled.GetHashCode();
      if (VertexWeldDistance != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(VertexWeldDistance);
      if (VertexWeldNormalTestAngle != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(VertexWeldNormalTestAngle);
      if (VertexWeldUvTestDist != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(VertexWeldUvTestDist);
      if (VertexWeldUv2TestDist != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(VertexWeldUv2TestDist);
      if (SpatialMergeEnabled != false) hash ^= SpatialMergeEnabled.GetHashCode();
      if (SpatialMergeDistance != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SpatialMergeDistance);
      if (PreserveDetailEnabled != false) hash ^= PreserveDetailEnabled.GetHashCode();
      if (PreserveDetailExponent != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(PreserveDetailExponent);
      if (PreserveXAxisSymmetry != false) hash ^= PreserveXAxisSymmetry.GetHashCode();
      if (PreserveBoneWeightsEnabled != false) hash ^= PreserveBoneWeightsEnabled.GetHashCode();
      if (PreserveBoneWeightsScale != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(PreserveBoneWeightsScale);
      // The map is always mixed in, even when empty. Its contents, not its identity, feed the
      // hash, which matches how Equals compares it.
      hash ^= CostScale.GetHashCode();
      if (TestOption != false) hash ^= TestOption.GetHashCode();
      if (TestValue != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(TestValue);
      // Unknown fields feed the hash only when present, which matches how Equals treats them.
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Produces JSON text through reflection on the descriptor. It is meant for logs and
      // debugging, not as the wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo below through IBufferMessage, so all the
      // actual encoding happens there.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each raw tag is (fieldNumber << 3) | wireType written as a varint. Here tag 8 is (1 << 3)
      // | 0, field 1 as a varint. Skipping Pos means a default enum costs no bytes.
      if (QuadricType != global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType.Pos) {
        output.WriteRawTag(8);
        output.WriteEnum((int) QuadricType);
      }
      if (TriangleReduction != 0D) {
        // 17 is (2 << 3) | 1: field 2, wire type 1, a fixed 8-byte little-endian double. For
        // example, TriangleReduction = 0.5 writes the byte 17 followed by eight bytes.
        output.WriteRawTag(17);
        output.WriteDouble(TriangleReduction);
      }
      if (MaxCost != 0D) {
        output.WriteRawTag(25);
        output.WriteDouble(MaxCost);
      }
      if (TriangleCullEnabled != false) {
        // 32 is (4 << 3) | 0, a varint. A true bool is written as one byte, which is why
        // CalculateSize counts 1 + 1.
        output.WriteRawTag(32);
        output.WriteBool(TriangleCullEnabled);
      }
      if (TriangleCullArea != 0D) {
        output.WriteRawTag(41);
        output.WriteDouble(TriangleCullArea);
      }
      if (ObjectCullEnabled != false) {
        output.WriteRawTag(48);
        output.WriteBool(ObjectCullEnabled);
      }
      if (ObjectCullArea != 0D) {
        output.WriteRawTag(57);
        output.WriteDouble(ObjectCullArea);
      }
      if (NormalTestEnabled != false) {
        output.WriteRawTag(64);
        output.WriteBool(NormalTestEnabled);
      }
      if (NormalTestAngle != 0D) {
        output.WriteRawTag(73);
        output.WriteDouble(NormalTestAngle);
      }
      if (EdgeMovementEnabled != false) {
        output.WriteRawTag(80);
        output.WriteBool(EdgeMovementEnabled);
      }
      // Output follows ascending field number, so field 11 comes right after field 10.
      // EdgeMovementScale, the seam fields and VertexWeldUv2TestDist (fields 25 to 28) are written
      // near the end even though they are declared earlier.
      if (VertexWeldEnabled != false) {
        output.WriteRawTag(88);
        output.WriteBool(VertexWeldEnabled);
      }
      if (VertexWeldDistance != 0D) {
        output.WriteRawTag(97);
        output.WriteDouble(VertexWeldDistance);
      }
      if (VertexWeldNormalTestAngle != 0D) {
        output.WriteRawTag(105);
        output.WriteDouble(VertexWeldNormalTestAngle);
      }
      if (VertexWeldUvTestDist != 0D) {
        output.WriteRawTag(113);
        output.WriteDouble(VertexWeldUvTestDist);
      }
      if (SpatialMergeEnabled != false) {
        output.WriteRawTag(120);
        output.WriteBool(SpatialMergeEnabled);
      }
      if (SpatialMergeDistance != 0D) {
        // Field 16 with wire type 1 gives tag 129. That is too large for a single varint byte, so
        // it is encoded as 129 (the low seven bits, value 1, plus the continuation bit) followed
        // by 1. Every field from 16 upward needs these two bytes.
        output.WriteRawTag(129, 1);
        output.WriteDouble(SpatialMergeDistance);
      }
      if (PreserveDetailEnabled != false) {
        output.WriteRawTag(136, 1);
        output.WriteBool(PreserveDetailEnabled);
      }
      if (PreserveDetailExponent != 0D) {
        output.WriteRawTag(145, 1);
        output.WriteDouble(PreserveDetailExponent);
      }
      if (PreserveXAxisSymmetry != false) {
        output.WriteRawTag(152, 1);
        output.WriteBool(PreserveXAxisSymmetry);
      }
      if (PreserveBoneWeightsEnabled != false) {
        output.WriteRawTag(160, 1);
        output.WriteBool(PreserveBoneWeightsEnabled);
      }
      if (PreserveBoneWeightsScale != 0D) {
        output.WriteRawTag(169, 1);
        output.WriteDouble(PreserveBoneWeightsScale);
      }
      // Writes each map entry as its own tag-178 record using the codec above. An empty map writes
      // nothing.
      costScale_.WriteTo(ref output, _map_costScale_codec);
      if (TestOption != false) {
        output.WriteRawTag(184, 1);
        output.WriteBool(TestOption);
      }
      if (TestValue != 0D) {
        output.WriteRawTag(193, 1);
        output.WriteDouble(TestValue);
      }
      // Field 25: (25 << 3) | 1 = 201, written as 201, 1. Placing it after TestValue (field 24)
      // keeps the ascending field-number order.
      if (EdgeMovementScale != 0D) {
        output.WriteRawTag(201, 1);
        output.WriteDouble(EdgeMovementScale);
      }
      if (SeamMovementEnabled != false) {
        // 208 is (26 << 3) | 0, a two-byte varint tag for this bool.
        output.WriteRawTag(208, 1);
        output.WriteBool(SeamMovementEnabled);
      }
      if (SeamMovementScale != 0D) {
        output.WriteRawTag(217, 1);
        output.WriteDouble(SeamMovementScale);
      }
      if (VertexWeldUv2TestDist != 0D) {
        // 225 is (28 << 3) | 1, the highest known field and the last one written before the
        // unknown fields.
        output.WriteRawTag(225, 1);
        output.WriteDouble(VertexWeldUv2TestDist);
      }
      if (_unknownFields != null) {
        // Unrecognised fields are appended after all known ones, carrying forward the bytes that
        // were parsed.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // The conditions here must match InternalWriteTo one for one. The library uses this size for
      // length prefixes and buffer sizing, so any mismatch yields malformed output. For an enum, 1
      // tag byte plus its varint: PosUv (1) gives 1 + 1 = 2 bytes. A negative value would take 10
      // bytes.
      if (QuadricType != global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType.Pos) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) QuadricType);
      }
      if (TriangleReduction != 0D) {
        // One tag byte, because 17 is below 128, plus the fixed 8 bytes of a double.
        size += 1 + 8;
      }
      if (MaxCost != 0D) {
        size += 1 + 8;
      }
      if (TriangleCullEnabled != false) {
        // One tag byte plus one byte for the bool's varint.
        size += 1 + 1;
      }
      if (TriangleCullArea != 0D) {
        size += 1 + 8;
      }
      if (ObjectCullEnabled != false) {
        size += 1 + 1;
      }
      if (ObjectCullArea != 0D) {
        size += 1 + 8;
      }
      if (NormalTestEnabled != false) {
        size += 1 + 1;
      }
      if (NormalTestAngle != 0D) {
        size += 1 + 8;
      }
      if (EdgeMovementEnabled != false) {
        size += 1 + 1;
      }
      if (EdgeMovementScale != 0D) {
        // Field 25's tag (201) is at least 128, so it takes two varint bytes: 2 + 8. For example,
        // only TriangleReduction = 0.5 and SeamMovementEnabled = true set gives 9 + 3 = 12 bytes.
        size += 2 + 8;
      }
      if (SeamMovementEnabled != false) {
        size += 2 + 1;
      }
      if (SeamMovementScale != 0D) {
        size += 2 + 8;
      }
      if (VertexWeldEnabled != false) {
        size += 1 + 1;
      }
      if (VertexWeldDistance != 0D) {
        size += 1 + 8;
      }
      if (VertexWeldNormalTestAngle != 0D) {
        size += 1 + 8;
      }
      if (VertexWeldUvTestDist != 0D) {
        size += 1 + 8;
      }
      if (VertexWeldUv2TestDist != 0D) {
        size += 2 + 8;
      }
      if (SpatialMergeEnabled != false) {
        size += 1 + 1;
      }
      if (SpatialMergeDistance != 0D) {
        // Field 16 is the first to need a two-byte tag, as its tag 129 exceeds 127.
        size += 2 + 8;
      }
      if (PreserveDetailEnabled != false) {
        size += 2 + 1;
      }
      if (PreserveDetailExponent != 0D) {
        size += 2 + 8;
      }
      if (PreserveXAxisSymmetry != false) {
        size += 2 + 1;
      }
      if (PreserveBoneWeightsEnabled != false) {
        size += 2 + 1;
      }
      if (PreserveBoneWeightsScale != 0D) {
        size += 2 + 8;
      }
      // The codec adds the tag, the length prefix and the key and value bytes for every entry. An
      // empty map contributes 0.
      size += costScale_.CalculateSize(_map_costScale_codec);
      if (TestOption != false) {
        size += 2 + 1;
      }
      if (TestValue != 0D) {
        size += 2 + 8;
      }
      if (_unknownFields != null) {
        // Counts the stored unknown bytes that InternalWriteTo appends at the end.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(DecimationOptions other) {
      // Merging null leaves this instance unchanged rather than throwing.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so a zero in other cannot clear a value here. For
      // example, if this has MaxCost = 2 and other has MaxCost = 0, MaxCost stays 2. Setting it
      // back to 0 needs the property setter.
      if (other.QuadricType != global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType.Pos) {
        QuadricType = other.QuadricType;
      }
      if (other.TriangleReduction != 0D) {
        TriangleReduction = other.TriangleReduction;
      }
      if (other.MaxCost != 0D) {
        MaxCost = other.MaxCost;
      }
      if (other.TriangleCullEnabled != false) {
        TriangleCullEnabled = other.TriangleCullEnabled;
      }
      if (other.TriangleCullArea != 0D) {
        TriangleCullArea = other.TriangleCullArea;
      }
      if (other.ObjectCullEnabled != false) {
        ObjectCullEnabled = other.ObjectCullEnabled;
      }
      if (other.ObjectCullArea != 0D) {
        ObjectCullArea = other.ObjectCullArea;
      }
      if (other.NormalTestEnabled != false) {
        NormalTestEnabled = other.NormalTestEnabled;
      }
      if (other.NormalTestAngle != 0D) {
        NormalTestAngle = other.NormalTestAngle;
      }
      if (other.EdgeMovementEnabled != false) {
        EdgeMovementEnabled = other.EdgeMovementEnabled;
      }
      if (other.EdgeMovementScale != 0D) {
        EdgeMovementScale = other.EdgeMovementScale;
      }
      if (other.SeamMovementEnabled != false) {
        SeamMovementEnabled = other.SeamMovementEnabled;
      }
      if (other.SeamMovementScale != 0D) {
        SeamMovementScale = other.SeamMovementScale;
      }
      if (other.VertexWeldEnabled != false) {
        VertexWeldEnabled = other.VertexWeldEnabled;
      }
      if (other.VertexWeldDistance != 0D) {
        VertexWeldDistance = other.VertexWeldDistance;
      }
      if (other.VertexWeldNormalTestAngle != 0D) {
        VertexWeldNormalTestAngle = other.VertexWeldNormalTestAngle;
      }
      if (other.VertexWeldUvTestDist != 0D) {
        VertexWeldUvTestDist = other.VertexWeldUvTestDist;
      }
      if (other.VertexWeldUv2TestDist != 0D) {
        VertexWeldUv2TestDist = other.VertexWeldUv2TestDist;
      }
      if (other.SpatialMergeEnabled != false) {
        SpatialMergeEnabled = other.SpatialMergeEnabled;
      }
      if (other.SpatialMergeDistance != 0D) {
        SpatialMergeDistance = other.SpatialMergeDistance;
      }
      if (other.PreserveDetailEnabled != false) {
        PreserveDetailEnabled = other.PreserveDetailEnabled;
      }
      if (other.PreserveDetailExponent != 0D) {
        PreserveDetailExponent = other.PreserveDetailExponent;
      }
      if (other.PreserveXAxisSymmetry != false) {
        PreserveXAxisSymmetry = other.PreserveXAxisSymmetry;
      }
      if (other.PreserveBoneWeightsEnabled != false) {
        PreserveBoneWeightsEnabled = other.PreserveBoneWeightsEnabled;
      }
      if (other.PreserveBoneWeightsScale != 0D) {
        PreserveBoneWeightsScale = other.PreserveBoneWeightsScale;
      }
      // Adds every entry from other's map. When a key already exists here, other's value replaces
      // it.
      costScale_.MergeFrom(other.costScale_);
      if (other.TestOption != false) {
        TestOption = other.TestOption;
      }
      if (other.TestValue != 0D) {
        TestValue = other.TestValue;
      }
      // Combines both sets of unknown fields. The result is null only when both are null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls InternalMergeFrom below. Fields absent from the input keep their
      // current values, so parsing into a used instance merges rather than replaces.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          // Any tag not listed falls here, including a known field number sent with a different
          // wire type. For example, field 2 as a varint has tag 16 and is kept as an unknown field
          // rather than read as TriangleReduction.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // The cast does not check the range, so numbers other than 0 to 2 are stored as they
            // are. Because they are not Pos, they are written back unchanged.
            QuadricType = (global::WelsaDex.Primitives.DecimationOptions.Types.QuadricType) input.ReadEnum();
            break;
          }
          case 17: {
            // If a field appears more than once in the input, each read overwrites the last, so
            // the final occurrence wins.
            TriangleReduction = input.ReadDouble();
            break;
          }
          case 25: {
            MaxCost = input.ReadDouble();
            break;
          }
          case 32: {
            TriangleCullEnabled = input.ReadBool();
            break;
          }
          case 41: {
            TriangleCullArea = input.ReadDouble();
            break;
          }
          case 48: {
            ObjectCullEnabled = input.ReadBool();
            break;
          }
          case 57: {
            ObjectCullArea = input.ReadDouble();
            break;
          }
          case 64: {
            NormalTestEnabled = input.ReadBool();
            break;
          }
          case 73: {
            NormalTestAngle = input.ReadDouble();
            break;
          }
          case 80: {
            EdgeMovementEnabled = input.ReadBool();
            break;
          }
          case 88: {
            VertexWeldEnabled = input.ReadBool();
            break;
          }
          case 97: {
            VertexWeldDistance = input.ReadDouble();
            break;
          }
          case 105: {
            VertexWeldNormalTestAngle = input.ReadDouble();
            break;
          }
          case 113: {
            VertexWeldUvTestDist = input.ReadDouble();
            break;
          }
          case 120: {
            SpatialMergeEnabled = input.ReadBool();
            break;
          }
          // ReadTag has already decoded the two bytes 129, 1 into the single value 129, so the
          // case matches the decoded tag.
          case 129: {
            SpatialMergeDistance = input.ReadDouble();
            break;
          }
          case 136: {
            PreserveDetailEnabled = input.ReadBool();
            break;
          }
          case 145: {
            PreserveDetailExponent = input.ReadDouble();
            break;
          }
          case 152: {
            PreserveXAxisSymmetry = input.ReadBool();
            break;
          }
          case 160: {
            PreserveBoneWeightsEnabled = input.ReadBool();
            break;
          }
          case 169: {
            PreserveBoneWeightsScale = input.ReadDouble();
            break;
          }
          case 178: {
            // Each tag-178 record adds one key/value entry to the existing map, so entries spread
            // over the stream accumulate.
            costScale_.AddEntriesFrom(ref input, _map_costScale_codec);
            break;
          }
          case 184: {
            TestOption = input.ReadBool();
            break;
          }
          case 193: {
            TestValue = input.ReadDouble();
            break;
          }
          case 201: {
            // Fields 25 to 28 arrive at the end of this class's own output, but the switch matches
            // any order, so input from other writers with a different order parses the same.
            EdgeMovementScale = input.ReadDouble();
            break;
          }
          case 208: {
            SeamMovementEnabled = input.ReadBool();
            break;
          }
          case 217: {
            SeamMovementScale = input.ReadDouble();
            break;
          }
          case 225: {
            VertexWeldUv2TestDist = input.ReadDouble();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the DecimationOptions message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static partial class Types {
      /// <summary>
      /// Values for field 1. OriginalName keeps the schema names for JSON and reflection. Pos,
      /// being 0, is the default and is never written.
      /// </summary>
      public enum QuadricType {
        [pbr::OriginalName("POS")] Pos = 0,
        [pbr::OriginalName("POS_UV")] PosUv = 1,
        [pbr::OriginalName("POS_UV_NORM")] PosUvNorm = 2,
      }

    }
    #endregion

  }
  #endregion
}
