using System.Collections.Generic;
using Bradaza.Asset;
using Bradaza.Core;
using Bradaza.Serialization;
using WelsaDex.Primitives;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Serializing an avatar: the [ProtoSerializable] fields of a primitive container are
    // flattened to key/base64 lists by ProtoSerialization and read back into a new container.
    public class ProtoSerializationTests
    {
        // A cleared Tuplets (as the decal list of a morph is cleared) forgets its old keys.
        [Fact]
        public void Tuplets_AfterClear_FindOnlyWhatIsAddedLater()
        {
            var tuplets = new Tuplets<string, string>();
            tuplets.Add("a", "x");
            tuplets.Add("b", "y");
            tuplets.Clear();
            tuplets.Add("c", "z");
            Assert.Null(tuplets.GetFromFirst("a"));
            Assert.Equal("z", tuplets.GetFromFirst("c").Second);
            tuplets.Upsert(Tuplet<string, string>.Create("b", "y"));
            Assert.Equal(2, tuplets.Items.Count);
        }

        [Fact]
        public void PrimitiveMorphableContainer_RoundTripsThroughProtoSerialization()
        {
            var source = new PrimitiveMorphableContainer();
            source.MorphData = new PrimitiveMorphable
            {
                Info = new PrimitiveMorphableInfo { Id = "morph-1", Name = "Smile", RigCoupled = true },
            };
            var target = new PrimitiveMeshTarget { MeshId = "mesh-7", VerticesCount = 3 };
            target.Vertices.Add(new PrimitiveVector3 { X = 1f, Y = 2f, Z = 3f });
            target.SparseNormals.Add(2, new PrimitiveVector3 { X = 0f, Y = 1f, Z = 0f });
            source.MorphData.MeshTargets.Add(target);

            var keys = new List<string>();
            var data = new List<string>();
            ProtoSerialization.Serialize(source, typeof(PrimitiveMorphableContainer), keys, data);

            Assert.Equal(new[] { "primitiveMorphable" }, keys);
            Assert.Single(data);

            var copy = new PrimitiveMorphableContainer();
            ProtoSerialization.Deserialize(copy, typeof(PrimitiveMorphableContainer), keys, data);

            Assert.Equal(source.MorphData, copy.MorphData);
            Assert.Equal("morph-1", copy.primitiveID);
            Assert.Equal("Smile", copy.primitiveName);
            // A load empties the lists, so a second load is a no-op.
            Assert.Empty(keys);
            Assert.Empty(data);
        }
    }
}
