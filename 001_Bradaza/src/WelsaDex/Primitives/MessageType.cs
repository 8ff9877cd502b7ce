#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelsaDex.Primitives {

  /// <summary>
  /// Bradaza Primitive Types
  /// These primitives contain data defining how a subject is represented in digital
  /// form by definiting things like its shape, surface qualities and its supporting
  /// systems. Certain primitives are artist editable such as geometry (Meshs),
  /// textures (Materials), and rigging (Rigs).
  /// </summary>
  public enum BradazaPrimitiveType {
    /// <summary>
    /// Proto3 reads an unset type as PrimUnknown (0).
    /// </summary>
    [pbr::OriginalName("PRIM_UNKNOWN")] PrimUnknown = 0,
    /// <summary>
    /// Artist Editable
    /// </summary>
    [pbr::OriginalName("PRIM_MESH")] PrimMesh = 1,
    /// <summary>
    /// Values run 1 to 19 with no gaps. New members need the next free number, and existing numbers
    /// must not move.
    /// </summary>
    [pbr::OriginalName("PRIM_RIG")] PrimRig = 2,
    /// <summary>
    /// Reference to SCHEMATIC material to be applied to the output geometry
    /// </summary>
    [pbr::OriginalName("PRIM_MATERIAL")] PrimMaterial = 3,
    /// <summary>
    /// Non-artist editable primitive used to descibe surface qualities
    /// </summary>
    [pbr::OriginalName("PRIM_SCHEMATIC")] PrimSchematic = 4,
    /// <summary>
    /// Non-artist editable primitive used to define how scanned texture images should
    /// be projected onto mesh for texturing purposes
    /// </summary>
    [pbr::OriginalName("PRIM_TEXTURE")] PrimTexture = 5,
    /// <summary>
    /// Used to create more flexibility when applying RIGs and operations to create
    /// final output. Helps simplify rigs by providing a buffer between rigs and
    /// geometry (AVATAR)
    /// </summary>
    [pbr::OriginalName("PRIM_MOUNT")] PrimMount = 6,
    /// <summary>
    /// Artist Editable (Unimplemented)
    /// </summary>
    [pbr::OriginalName("PRIM_AVATAR")] PrimAvatar = 7,
    /// <summary>
    /// Artist Editable
    /// </summary>
    [pbr::OriginalName("PRIM_MORPHABLE")] PrimMorphable = 8,
    /// <summary>
    /// The members from 9 on have no doc comments. Their meaning comes only from their names.
    /// </summary>
    [pbr::OriginalName("PRIM_EYE")] PrimEye = 9,
    [pbr::OriginalName("PRIM_COMPAT")] PrimCompat = 10,
    [pbr::OriginalName("PRIM_DECAL")] PrimDecal = 11,
    [pbr::OriginalName("PRIM_POSE")] PrimPose = 12,
    [pbr::OriginalName("PRIM_MORPHABLE_MASK_WEIGHTS")] PrimMorphableMaskWeights = 13,
    [pbr::OriginalName("PRIM_MATERIAL_VARIATION")] PrimMaterialVariation = 14,
    [pbr::OriginalName("PRIM_PART")] PrimPart = 15,
    [pbr::OriginalName("PRIM_MORPHABLE_ANIMATION")] PrimMorphableAnimation = 16,
    /// <summary>
    /// Removing a member does not free its number for reuse, because old data would then read as
    /// the new member.
    /// </summary>
    [pbr::OriginalName("PRIM_COLLECTION")] PrimCollection = 17,
    [pbr::OriginalName("PRIM_MORPHABLE_MATERIAL_ID_MASK")] PrimMorphableMaterialIdMask = 18,
    [pbr::OriginalName("PRIM_WEIGHTS")] PrimWeights = 19,
  }

  /// <summary>
  /// Static is 0, so an unset decal type reads as Static.
  /// </summary>
  public enum DecalType {
    [pbr::OriginalName("STATIC")] Static = 0,
    [pbr::OriginalName("DYNAMIC")] Dynamic = 1,
  }

  public enum WeightedMode {
    /// <summary>
    /// Both is 3, the value of In (1) and Out (2) taken together. The enum is not marked as flags,
    /// though.
    /// </summary>
    [pbr::OriginalName("None")] None = 0,
    [pbr::OriginalName("In")] In = 1,
    [pbr::OriginalName("Out")] Out = 2,
    [pbr::OriginalName("Both")] Both = 3,
  }

  public enum WeightsType {
    /// <summary>
    /// RelaxedJointCorrectionBuilder vars
    /// </summary>
    [pbr::OriginalName("WeightsTypeUnknown")] Unknown = 0,
    /// <summary>
    /// Values 1 to 7 are the relax settings and 8 is the rigid weight. Keep that grouping when
    /// adding members.
    /// </summary>
    [pbr::OriginalName("WeightsTypeRelaxAngleWeight")] RelaxAngleWeight = 1,
    [pbr::OriginalName("WeightsTypeRelaxAngleMin")] RelaxAngleMin = 2,
    [pbr::OriginalName("WeightsTypeRelaxAngleMax")] RelaxAngleMax = 3,
    [pbr::OriginalName("WeightsTypeRelaxNormalWeight")] RelaxNormalWeight = 4,
    [pbr::OriginalName("WeightsTypeRelaxNormalMin")] RelaxNormalMin = 5,
    [pbr::OriginalName("WeightsTypeRelaxNormalMax")] RelaxNormalMax = 6,
    [pbr::OriginalName("WeightsTypeRelaxNormalBias")] RelaxNormalBias = 7,
    /// <summary>
    /// RigidJointCorrectionBuilder vars
    /// </summary>
    [pbr::OriginalName("WeightsTypeRigidWeight")] RigidWeight = 8,
  }

  /// <summary>
  /// Animation
  /// Playback-related enumerations for animation data. Mode refers to the
  /// requested method of playback while the type refers to the actual method
  /// used for playback. When mode is Manual the player will enter Bind mode
  /// and allow direct modification of values without receiving input from
  /// an attached controller.
  /// </summary>
  public enum PlayMode {
    /// <summary>
    /// Manual is 0, so an unset mode gives Manual playback.
    /// </summary>
    [pbr::OriginalName("Manual")] Manual = 0,
    /// <summary>
    /// Input is generally parameter space threshold values, values between 0-1
    /// </summary>
    [pbr::OriginalName("Controller")] Controller = 1,
    [pbr::OriginalName("ControllerNormalized")] ControllerNormalized = 2,
  }

  public enum BlendingFunction {
    [pbr::OriginalName("blending_function_normal")] Normal = 0,
    [pbr::OriginalName("blending_function_replace")] Replace = 1,
    [pbr::OriginalName("blending_function_additive")] Additive = 2,
    /// <summary>
    /// Inherit, Disabled and Delete start at 100, apart from the ordinary modes 0 to 2. Range
    /// checks such as value &gt;= 100 would separate the two groups.
    /// </summary>
    [pbr::OriginalName("blending_function_inherit")] Inherit = 100,
    [pbr::OriginalName("blending_function_disabled")] Disabled = 101,
    [pbr::OriginalName("blending_function_delete")] Delete = 102,
  }

  public enum TintMode {
    /// <summary>
    /// Normal is 0 and is the default when no tint mode is set.
    /// </summary>
    [pbr::OriginalName("tint_mode_normal")] Normal = 0,
    [pbr::OriginalName("tint_mode_mesh")] Mesh = 1,
    [pbr::OriginalName("tint_mode_disabled")] Disabled = 2,
  }

  /// <summary>
  /// Buffer Type
  /// Describes the format of the buffer data
  /// </summary>
  public enum BufferType {
    /// <summary>
    /// Int32 is 0, so an unset buffer type reads as Int32.
    /// </summary>
    [pbr::OriginalName("Int32")] Int32 = 0,
    [pbr::OriginalName("UInt32")] Uint32 = 1,
    [pbr::OriginalName("Float")] Float = 2,
    [pbr::OriginalName("V2")] V2 = 3,
    [pbr::OriginalName("V3")] V3 = 4,
    [pbr::OriginalName("V4")] V4 = 5,
  }

  /// <summary>
  /// Compression
  /// Available compression methods
  /// </summary>
  public enum CompressionType {
    /// <summary>
    /// None is 0, so data with no compression field set is read as uncompressed.
    /// </summary>
    [pbr::OriginalName("CompressionTypeNone")] None = 0,
    [pbr::OriginalName("CompressionTypeZLib")] Zlib = 1,
    [pbr::OriginalName("CompressionTypeLZ4")] Lz4 = 2,
  }

  /// <summary>
  /// Hasher MCS primitive proto
  /// This is fundamentally to uniquely identify two assets.
  /// </summary>
  public enum HashType {
    /// <summary>
    /// The values fall in numbered bands: mesh hashes 1 to 9, VHash 50 to 52, and image hashes from
    /// 100. ImageDhash is 151, not 101.
    /// </summary>
    [pbr::OriginalName("HashTypeUnknown")] Unknown = 0,
    [pbr::OriginalName("HashTypeMeshVertices")] MeshVertices = 1,
    [pbr::OriginalName("HashTypeMeshNormals")] MeshNormals = 2,
    [pbr::OriginalName("HashTypeMeshUVs")] MeshUvs = 3,
    [pbr::OriginalName("HashTypeMeshTangents")] MeshTangents = 4,
    [pbr::OriginalName("HashTypeMeshColors")] MeshColors = 5,
    [pbr::OriginalName("HashTypeMeshSkinWeights")] MeshSkinWeights = 6,
    [pbr::OriginalName("HashTypeMeshGeo")] MeshGeo = 7,
    [pbr::OriginalName("HashTypeMeshPartial")] MeshPartial = 8,
    /// <summary>
    /// combines HashTypeMeshGeo, HashTypeMeshUVs
    /// </summary>
    [pbr::OriginalName("HashTypeMeshComplete")] MeshComplete = 9,
    /// <summary>
    /// Associated with C2 virtual poses
    /// </summary>
    [pbr::OriginalName("HashTypeMeshVHashX")] MeshVhashX = 50,
    /// <summary>
    /// Y and Z follow X at 51 and 52. The axis is the value minus 50.
    /// </summary>
    [pbr::OriginalName("HashTypeMeshVHashY")] MeshVhashY = 51,
    [pbr::OriginalName("HashTypeMeshVHashZ")] MeshVhashZ = 52,
    [pbr::OriginalName("HashTypeImageHash")] ImageHash = 100,
    [pbr::OriginalName("HashTypeImageDHash")] ImageDhash = 151,
  }

  public enum PoseType {
    /// <summary>
    /// Members keep the Pose prefix in C#, unlike most enums here.
    /// </summary>
    [pbr::OriginalName("PoseUnknown")] PoseUnknown = 0,
    [pbr::OriginalName("PoseT")] PoseT = 1,
    [pbr::OriginalName("PoseRelaxed")] PoseRelaxed = 2,
    [pbr::OriginalName("PoseFreeform")] PoseFreeform = 3,
    [pbr::OriginalName("PoseUnreal")] PoseUnreal = 4,
  }

  /// <summary>
  /// MCS Topology proto
  /// Topology refers to the method in which vertices are linked to form faces
  /// for mesh exports which is to say, how polygons are selected from their
  /// vertices. Vertex count should be divisible by polygon polygon count.
  /// </summary>
  public enum Topology {
    /// <summary>
    /// Triangles is 0, so an unset topology reads as triangles.
    /// </summary>
    [pbr::OriginalName("TopologyTriangles")] Triangles = 0,
    [pbr::OriginalName("TopologyQuads")] Quads = 1,
    /// <summary>
    /// The OriginalName spelling is the JSON name. Changing it breaks text-form round trips with
    /// existing data.
    /// </summary>
    [pbr::OriginalName("ToplogyPoints")] ToplogyPoints = 2,
  }

  /// <summary>
  /// WrapMode
  /// </summary>
  public enum WrapMode {
    [pbr::OriginalName("Default")] Default = 0,
    [pbr::OriginalName("Clamp")] Clamp = 1,
    [pbr::OriginalName("Loop")] Loop = 2,
    /// <summary>
    /// PingPong is 4 and 3 is unused. The value 3 must not be taken as PingPong.
    /// </summary>
    [pbr::OriginalName("PingPong")] PingPong = 4,
  }

  /// <summary>
  /// MCS SchematicSubType proto
  /// NOTE: This provides no functional change
  /// This just makes it a little easier to categorize items when
  /// managing content for the code base.
  /// </summary>
  public enum SchematicSubType {
    /// <summary>
    /// The code applies no behaviour to these values, as the summary says. They are used only for
    /// categorising.
    /// </summary>
    [pbr::OriginalName("SchematicSubTypeUnknown")] Unknown = 0,
    [pbr::OriginalName("SchematicSubTypeBodyPartTeeth")] BodyPartTeeth = 1,
    [pbr::OriginalName("SchematicSubTypeBodyPartTongue")] BodyPartTongue = 2,
    [pbr::OriginalName("SchematicSubTypeBodyPartMouthCavity")] BodyPartMouthCavity = 3,
    [pbr::OriginalName("SchematicSubTypeBodyPartMouth")] BodyPartMouth = 4,
    /// <summary>
    /// Teeth + Tongue + Cavity
    /// </summary>
    [pbr::OriginalName("SchematicSubTypeBodyPartMouthCombined")] BodyPartMouthCombined = 5,
  }

  /// <summary>
  /// MCS SchematicType proto
  /// </summary>
  public enum SchematicType {
    /// <summary>
    /// The numbering differs from BradazaPrimitiveType. FigureItem is 1 here, but 1 there is
    /// PrimMesh, so casting between the two enums mixes up the meanings.
    /// </summary>
    [pbr::OriginalName("Unknown")] Unknown = 0,
    [pbr::OriginalName("FigureItem")] FigureItem = 1,
    [pbr::OriginalName("ClothItem")] ClothItem = 2,
    [pbr::OriginalName("HairItem")] HairItem = 3,
    [pbr::OriginalName("PropItem")] PropItem = 4,
    [pbr::OriginalName("MaterialItem")] MaterialItem = 5,
    [pbr::OriginalName("AvatarItem")] AvatarItem = 6,
    [pbr::OriginalName("MorphableItem")] MorphableItem = 7,
    [pbr::OriginalName("DecalItem")] DecalItem = 8,
    [pbr::OriginalName("PoseItem")] PoseItem = 9,
    [pbr::OriginalName("MorphableMaskWeightsItem")] MorphableMaskWeightsItem = 10,
    [pbr::OriginalName("MaterialVariationItem")] MaterialVariationItem = 11,
    [pbr::OriginalName("EyeItem")] EyeItem = 12,
    [pbr::OriginalName("PartItem")] PartItem = 13,
    [pbr::OriginalName("MorphableAnimationItem")] MorphableAnimationItem = 14,
    [pbr::OriginalName("CollectionItem")] CollectionItem = 15,
    /// <summary>
    /// Weights is 17 here, while PrimWeights is 19 in BradazaPrimitiveType.
    /// </summary>
    [pbr::OriginalName("MorphableMaterialIdMask")] MorphableMaterialIdMask = 16,
    [pbr::OriginalName("Weights")] Weights = 17,
  }

  /// <summary>
  /// Morphable
  /// Enumerations pertaining to the different pipelines supported by morphables
  /// </summary>
  public enum MorphableType {
    /// <summary>
    /// Static is 0 and is the default pipeline when the field is unset.
    /// </summary>
    [pbr::OriginalName("Static")] Static = 0,
    [pbr::OriginalName("Dynamic")] Dynamic = 1,
  }

  public enum ProjectionCorrelationType {
    /// <summary>
    /// Members repeat the full type name. Vertex is 0 and is the default.
    /// </summary>
    [pbr::OriginalName("ProjectionCorrelationVertex")] ProjectionCorrelationVertex = 0,
    [pbr::OriginalName("ProjectionCorrelationFace")] ProjectionCorrelationFace = 1,
  }

  public enum AnchorType {
    /// <summary>
    /// Unknown is 0. BoneToMesh is the only anchor type defined so far.
    /// </summary>
    [pbr::OriginalName("AnchorTypeUnknown")] Unknown = 0,
    [pbr::OriginalName("AnchorTypeBoneToMesh")] BoneToMesh = 1,
  }

}

#endregion Designer generated code
