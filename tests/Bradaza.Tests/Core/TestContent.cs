/*
 * Compound puts the requested item component on a new GameObject, hangs a hip/head bone pair
 * carrying a RigItem under it, and adds a body child whose skinned mesh is bound to those bones.
 * Blank makes the two materials, one per submesh. Blank looks the shader up by the placeholder
 * content's shader name, which Compound declares first.
 */
using System.Collections.Generic;
using System.Linq;
using Bradaza.Asset;
using UnityEngine;

namespace Bradaza.Tests.Core
{
    /// <summary>
    /// Small placeholder objects the core's tests author content from: a compound item on a two-bone
    /// rig with a skinned mesh of two submeshes, each with a blank material of the project's shader.
    /// </summary>
    static class TestContent
    {
        public static T Compound<T>(string name) where T : CompoundItem
        {
            Host.PlaceholderContent.DeclareShader();
            var go = new GameObject(name);
            var item = go.AddComponent<T>();
            // Each call gets a fresh guid, so two compounds with the same name stay distinct
            // items.
            item.Init(System.Guid.NewGuid().ToString(), name);
            var hip = new GameObject("hip").transform;
            hip.SetParent(go.transform, false);
            hip.localPosition = new Vector3(0, 1, 0);
            var head = new GameObject("head").transform;
            head.SetParent(hip, false);
            // The head sits at 1 + 0.5 = 1.5 in item space, matching the mesh's upper vertices.
            head.localPosition = new Vector3(0, 0.5f, 0);
            var rig = hip.gameObject.AddComponent<RigItem>();
            rig.Init(System.Guid.NewGuid().ToString(), name + " Rig");

            var body = new GameObject(name + " Mesh");
            body.transform.SetParent(go.transform, false);
            var mesh = new Mesh { name = name + " Mesh" };
            // The first four vertices form a quad from y 1 to 1.5, and vertex 4 is an apex at 1.7,
            // pushed 0.1 forward.
            mesh.vertices = new[] { new Vector3(-0.1f, 1, 0), new Vector3(0.1f, 1, 0), new Vector3(-0.1f, 1.5f, 0), new Vector3(0.1f, 1.5f, 0), new Vector3(0, 1.7f, 0.1f) };
            mesh.normals = mesh.vertices.Select(_ => Vector3.back).ToArray();
            // For example, (0.1, 1.5) maps to UV (0.6, 0.75).
            mesh.uv = mesh.vertices.Select(v => new Vector2(v.x + 0.5f, v.y / 2)).ToArray();
            mesh.subMeshCount = 2;
            // Submesh 0 holds the quad's two triangles and submesh 1 the apex triangle. They take
            // the white and red materials, in that order.
            mesh.SetTriangles(new[] { 0, 2, 1, 1, 2, 3 }, 0);
            mesh.SetTriangles(new[] { 2, 4, 3 }, 1);
            // The two lower vertices follow bone 0 (hip) and the upper three follow bone 1 (head),
            // each at full weight.
            mesh.boneWeights = new[] { 0, 0, 1, 1, 1 }.Select(b => new BoneWeight { boneIndex0 = b, weight0 = 1 }).ToArray();
            var bones = new[] { hip, head };
            // Each bindpose maps the body's space into the bone's local space at the current pose,
            // so the skin is undeformed at rest.
            mesh.bindposes = bones.Select(b => b.worldToLocalMatrix * body.transform.localToWorldMatrix).ToArray();
            var smr = body.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = mesh;
            smr.bones = bones;
            smr.rootBone = hip;
            smr.sharedMaterials = new[] { Blank(name + " A", Color.white), Blank(name + " B", Color.red) };
            body.AddComponent<MeshItem>().Init(System.Guid.NewGuid().ToString(), name + " Mesh");
            return item;
        }

        public static Material Blank(string name, Color color)
        {
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name + " Texture" };
            // The 4×4 texture takes 16 pixels, all of the one given colour.
            texture.SetPixels(Enumerable.Repeat(color, 16).ToArray());
            texture.Apply();
            var material = new Material(Shader.Find(Host.PlaceholderContent.Shader)) { name = name };
            material.SetTexture("_MainTex", texture);
            material.SetColor("_Color0", color);
            return material;
        }
    }
}
