/*
 * Small enums for the resource version, when mesh bounds update, the pokethrough prevention mode,
 * the level of main thread use and the subtypes of schematic body parts.
 */
namespace Bradaza
{
    public enum TALSALIOResourceVersion
    {
        /// <summary>
        /// Versions start at 1, so the C# default of zero is not a named member.
        /// </summary>
        Version1 = 1,
        Version2 = 2,
        Version3 = 3,
        Version4 = 4,
        Version5 = 5,
        Version6 = 6,
        Version7 = 7
    }

    public enum MeshBoundsUpdatedFrequency
    {
        Never,
        Init,
        Morph
    }

    public enum PokethroughPreventionMode
    {
        AlphaTest,
        Cull
    }

    public enum MainThreadUse
    {
        Low,
        Medium,
        High
    }

    public enum SchematicSubType
    {
        Unknown,
        BodyPartTeeth,
        BodyPartTongue,
        BodyPartMouthCavity,
        BodyPartMouth
    }
}
