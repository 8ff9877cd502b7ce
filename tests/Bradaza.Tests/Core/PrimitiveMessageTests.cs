/*
 * Fills a schematic with scalars, nested messages, a map and a repeated field, turns it into bytes
 * and parses them back. Value equality, two nested fields and a second encoding are then checked.
 */
using Google.Protobuf;
using WelsaDex.Primitives;
using Xunit;

namespace Bradaza.Tests.Core
{
    // The message classes generated at build time (PrimitiveAvatarSchematic, PrimitiveColor,
    // PrimitiveVector3, ...) and the ones in the source tree (PrimitiveEyeModifierRecord) nest in each
    // other and share one wire format.
    public class PrimitiveMessageTests
    {
        [Fact]
        public void AvatarSchematic_WithEyeModifierRecord_RoundTripsThroughBytes()
        {
            var schematic = new PrimitiveAvatarSchematic
            {
                Id = "avatar-1",
                Name = "Base",
                OwnerId = "owner-7",
                Scale = new PrimitiveVector3 { X = 1f, Y = 1.1f, Z = 0.9f },
                EyeModifier = new PrimitiveEyeModifierRecord
                {
                    ItemId = "eyes-1",
                    IrisColor = new PrimitiveColor { R = 0.2f, G = 0.4f, B = 0.8f, A = 1f },
                    IrisSize = 0.35f,
                    PupilDilation = 0.6f,
                    ScleraShadow = 0.25f,
                },
            };
            schematic.AvatarAssets.Add("hair", "hair-guid");
            schematic.ActiveMorphs.Add(new PrimitiveMorphRecord { Id = "m1", MorphId = "nose", Value = 0.5f });

            byte[] bytes = schematic.ToByteArray();
            var back = PrimitiveAvatarSchematic.Parser.ParseFrom(bytes);

            // Protobuf messages compare by value, so any field lost or changed in the round trip
            // fails here.
            Assert.Equal(schematic, back);
            // These reach two levels into the parsed copy, through the eye modifier to its colour.
            Assert.Equal(0.35f, back.EyeModifier.IrisSize);
            Assert.Equal(0.8f, back.EyeModifier.IrisColor.B);
            // Encoding the parsed copy must give exactly the first bytes, not just equal values.
            Assert.Equal(bytes, back.ToByteArray());
        }
    }
}
