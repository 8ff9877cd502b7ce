/*
 * Builds a five-vertex pyramid, a square base at z = 0 and an apex at (0.5, 0.5, 1), with six
 * triangles, puts it on a GameObject, exports it to a temp file and imports it again. Positions
 * are compared index by index within a small tolerance. Each source face must match some imported
 * triangle whose corners agree up to cyclic rotation. A different face order or starting corner
 * passes, but reversed winding fails. The theory runs once with UVs and once without.
 */
using System.IO;
using System.Linq;
using Bradaza.FileFormats;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // OBJ export and import: ObjFile.Export of a GameObject with a mesh writes an OBJ that
    // ObjFile.Import reads back to the same vertices and faces, with or without UVs.
    public class ObjFileTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Export_ThenImport_GivesTheSameVerticesAndFaces(bool withUvs)
        {
            var verts = new[]
            {
                new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(1f, 1f, 0f),
                new Vector3(0f, 1f, 0f), new Vector3(0.5f, 0.5f, 1f),
            };
            // The first two triangles make the base and the last four the sides; for example, face
            // 2 is 0, 1, 4.
            var tris = new[] { 0, 2, 1, 0, 3, 2, 0, 1, 4, 1, 2, 4, 2, 3, 4, 3, 0, 4 };

            var mesh = new Mesh();
            mesh.vertices = verts;
            // Each UV copies its vertex's x and y, so the apex gets (0.5, 0.5).
            if (withUvs) mesh.uv = verts.Select(v => new Vector2(v.x, v.y)).ToArray();
            mesh.triangles = tris;
            mesh.RecalculateNormals();

            var go = new GameObject("pyramid");
            go.AddComponent<MeshFilter>().sharedMesh = mesh;

            // A Guid in the name keeps runs apart, and the finally block deletes the file whether
            // or not the asserts pass.
            string path = Path.Combine(Path.GetTempPath(), "bradaza-objfile-" + System.Guid.NewGuid() + ".obj");
            try
            {
                ObjFile.Export(path, go);
                Assert.True(File.Exists(path));

                var data = ObjFile.Import(path);
                Mesh imported = data.mesh;

                // Same positions, in the order they were written.
                Assert.Equal(verts.Length, data.verticesSrc.Count);
                for (int i = 0; i < verts.Length; i++)
                    AssertClose(verts[i], data.verticesSrc[i]);

                // Same faces with the same winding (compared by corner positions, up to rotation).
                int[] outTris = imported.triangles;
                // Triangles are checked by corner positions, not indices, so the imported vertex
                // numbering does not enter the comparison.
                Vector3[] outVerts = imported.vertices;
                Assert.Equal(tris.Length, outTris.Length);
                for (int f = 0; f < tris.Length / 3; f++)
                {
                    var expected = new[] { verts[tris[3 * f]], verts[tris[3 * f + 1]], verts[tris[3 * f + 2]] };
                    bool found = Enumerable.Range(0, outTris.Length / 3).Any(g =>
                    {
                        var got = new[] { outVerts[outTris[3 * g]], outVerts[outTris[3 * g + 1]], outVerts[outTris[3 * g + 2]] };
                        // r picks the rotation: at r = 1 expected corner k is compared with got[(k
                        // + 1) % 3], so source (a, b, c) matches imported (c, a, b), while (c, b,
                        // a) matches at no r.
                        return Enumerable.Range(0, 3).Any(r => Enumerable.Range(0, 3).All(k => Close(expected[k], got[(k + r) % 3])));
                    });
                    Assert.True(found, "face " + f + " not found with the same winding");
                }
            }
            finally
            {
                if (File.Exists(path)) File.Delete(path);
            }
        }

        /// <summary>
        /// Distances under 1e-5 count as equal, which allows for floats written as text and parsed
        /// back.
        /// </summary>
        static bool Close(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;

        static void AssertClose(Vector3 expected, Vector3 actual)
        {
            Assert.True(Close(expected, actual), "expected " + expected + " got " + actual);
        }
    }
}
