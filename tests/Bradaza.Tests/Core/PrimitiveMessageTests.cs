using Google.Protobuf;
using WelsaDex.Primitives;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Issue 4: the message classes generated at build time (PrimitiveAvatarSchematic, PrimitiveMesh,
    // PrimitiveColor, PrimitiveVector3, BufferMarker, ...) and the first-commit ones
    // (PrimitiveEyeModifierRecord, PrimitiveMeshBuffer) nest in each other and share one wire format.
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

            Assert.Equal(schematic, back);
            Assert.Equal(0.35f, back.EyeModifier.IrisSize);
            Assert.Equal(0.8f, back.EyeModifier.IrisColor.B);
            Assert.Equal(bytes, back.ToByteArray());
        }

        [Fact]
        public void Mesh_WithMeshBuffer_RoundTripsThroughBytes()
        {
            var buffer = new PrimitiveMeshBuffer
            {
                Buffer = ByteString.CopyFrom(new byte[] { 0, 0, 128, 63, 0, 0, 0, 64, 0, 0, 64, 64, 7, 0, 0, 0 }),
                Vertices = new BufferMarker { Index = 0, Length = 12, Type = BufferType.V3, Stride = 12 },
            };
            buffer.SubmeshTriangles.Add(0, new BufferMarker { Index = 12, Length = 4, Type = BufferType.Int32, Stride = 4 });
            buffer.BoneSlotToGuid.Add(0, "bone-root");
            var mesh = new PrimitiveMesh { Id = "mesh-1", Name = "Body", IsPacked = true, IsSkinned = true, Rig = "rig-1", MeshBuffer = buffer };
            mesh.Triangles.Add(new[] { 0, 1, 2 });

            byte[] bytes = mesh.ToByteArray();
            var back = PrimitiveMesh.Parser.ParseFrom(bytes);

            Assert.Equal(mesh, back);
            Assert.Equal(buffer.Buffer, back.MeshBuffer.Buffer);
            Assert.Equal(BufferType.V3, back.MeshBuffer.Vertices.Type);
            Assert.Equal(bytes, back.ToByteArray());
        }
    }
}
