/*
 * Prepares a loaded avatar for FBX export and hands the result to an external exporter executable.
 * RunAllExport reads the config and an optional bone snapshot, empties the texture folder, and
 * starts a job that loads a fresh copy of the avatar; all further work runs in that job's
 * completion handler. On success the copy's body mesh is renamed, restructured with an eyelash
 * map, given an alpha mask, has its materials baked to PNG files and its skinned meshes baked to
 * their current pose, is optionally merged into one mesh, and is finally passed to
 * ExportFigure.ExportFbx. The helpers change the copy's renderers, meshes and materials in place,
 * so their order matters: BakeMaterials must run before CombineIntoOneMesh, which atlases whatever
 * textures the materials then hold.
 */
using Bradaza.Asset;
using Bradaza.FileFormats.MCSExporter;
using Bradaza.Tools;
using Bradaza.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Bradaza.FileFormats.MCSExporter
{
    /// <summary>
    /// Holds only static methods and no static fields, so the only shared state is the avatar, mesh
    /// and material objects passed between the methods.
    /// </summary>
    internal static class MCSExportControl
    {
        /// <summary>
        /// Returns as soon as the load job is started, so the export finishes later and the caller
        /// gets no result or error back. A null boneSnapshotPath leaves the snapshot null, and
        /// parentJobId is passed unchanged to the load job.
        /// </summary>
        public static void  RunAllExport(GameObject figure, string configDataPath, string folderToSaveFBX, string fbxName, string exporterExePath, string boneSnapshotPath = null, int parentJobId = -1)
        {
            Bradaza.Tools.BoneSnapshot snapshot = null;
            string snapshotJson;
            if (boneSnapshotPath != null)
            {
                // A missing or unreadable snapshot file throws here, before any folder is touched
                // or any job is started.
                snapshotJson = File.ReadAllText(boneSnapshotPath);
                snapshot = JsonUtility.FromJson<BoneSnapshot>(snapshotJson);
            }

            var data = GetConfigData(configDataPath);
            UnityEngine.Debug.Log($"RunAllExport: {figure.name} config file: {configDataPath} output: {folderToSaveFBX}/{fbxName}.fbx exporter: {exporterExePath}");
            // With folderToSaveFBX "out" and fbxName "Eva" the mask is written to
            // "out/Eva-alpha_body_mask.png", next to the FBX.
            var maskPath = $"{folderToSaveFBX}/{fbxName}-alpha_body_mask.png";
            
            var textureFolderPath = Application.persistentDataPath + "/MyTempTexturesMCS";
            // When textures are not embedded they go to "<fbxName>.fbm" beside the FBX, e.g.
            // "out/Eva.fbm"; otherwise they go to a temporary folder under persistentDataPath.
            if (!data.SettingData.EmbedTextures)
            {
                textureFolderPath = $"{folderToSaveFBX}/{fbxName}.fbm";
            }

            //DELETE TEXTURE FOLDER
            if (Directory.Exists(textureFolderPath))
            {
                // The recursive delete clears textures left by an earlier export, so only files
                // written by this run end up in the folder that is passed to the exporter.
                Directory.Delete(textureFolderPath, true);
            }
            Directory.CreateDirectory(textureFolderPath);
            // Storing the snapshot on the config object is how it reaches ExportFbx, which
            // receives data as a whole; it stays null when no snapshot path was given.
            data.BoneSnapshot = snapshot;
            
            string avatarGuid = figure.GetComponent<AvatarItem>().BradazaGuid;
            
            // Lets instanstiate a FRESH avatar with new GUID
            AvatarInfo info = new AvatarInfo(figure.GetComponent<AvatarItem>());
            // Every later step modifies the job's result, not the figure passed in.
            AvatarLoadJob j = Loader.LoadAvatar(info, parentJobId);

            // The handler runs when the job ends either way; on failure the error is only logged
            // and no files beyond the emptied texture folder are produced.
            j.OnJobFinally += (Job args) =>
            {
                if (args.wasSuccess != true)
                {
                    UnityEngine.Debug.LogError("Failed to clone avatar");
                }
                else
                {
                    // The whole export pipeline runs inside this callback, so its steps execute
                    // after RunAllExport has returned.
                    TALSALIODispatcher.InvokeAsync(() =>
                    {
                        GameObject cloned_avatar = j.GetResult().gameObject;

                        // Lets fix their name again, as the clone removes "_GameObject" from the name.
                        MeshItem clonedMeshItem = cloned_avatar.GetComponent<AvatarItem>().BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);
                        GameObject clonedMeshObject = clonedMeshItem.gameObject;

                        // Fix gameobject name
                        {
                            var cloneFigureGameObjectName = clonedMeshObject.name;
                            // With a mesh object named "Body_GameObject" the name becomes "Body";
                            // every occurrence of the substring is removed.
                            clonedMeshObject.name = cloneFigureGameObjectName.Replace("_GameObject", null /* null defaults to "" */);
                            // The component, the renderer and the mesh asset are all given the
                            // same name so the exported mesh carries one consistent name.
                            clonedMeshItem.name = clonedMeshObject.name;
                            clonedMeshItem.BradazaName = clonedMeshObject.name;

                            SkinnedMeshRenderer smr = clonedMeshObject.GetComponent<SkinnedMeshRenderer>();

                            // Fix skin mesh name
                            smr.name = clonedMeshObject.name;
                            // Fix mesh name
                            smr.sharedMesh.name = clonedMeshObject.name;
                            UnityEngine.Debug.Log($"New Name: {clonedMeshObject.name}");
                        }

                        //Restructure mesh using metadata from video games enabling us to fix seams in the eyelashes
                        RestructureMeshUsingMaterialIds(cloned_avatar);

                        Texture2D alphaTexture;
                        // Returns the renderers under the body mesh object and a mask texture that
                        // is never null, because a 1x1 white texture is substituted when the
                        // figure has no mask.
                        List<Renderer> allRenderers = AdjustLodLevelAndRemoveExtraMeshes(cloned_avatar, out alphaTexture, data.SettingData.MaxTriCount);
                        //Retrieving missing objects since the hide poly list is getting corrupted somewhere
                        allRenderers = cloned_avatar.GetComponentsInChildren<Renderer>().ToList();
                        // The mask PNG is written before baking, so it holds the mask exactly as
                        // AdjustLodLevelAndRemoveExtraMeshes returned it.
                        File.WriteAllBytes(maskPath, alphaTexture.EncodeToPNG());

                        // Materials are baked before meshes are combined because
                        // CombineIntoOneMesh reads textures from the materials and should atlas
                        // the baked copies.
                        BakeMaterials(allRenderers, textureFolderPath, alphaTexture, data.SettingData);
                        // After this each skinned mesh holds its current deformed shape as plain
                        // geometry while keeping its bone weights and bind poses.
                        BakeMeshes(allRenderers);

                        // Avoid doubling blendshapes on the mesh
                        data.BlendshapeItems.Clear();

                        // Collects every skinned renderer for combining; body ends up as the last
                        // one whose parent chain contains a FigureItem, and that renderer receives
                        // the merged mesh.
                        List<SkinnedMeshRenderer> smrs = new List<SkinnedMeshRenderer>();
                        SkinnedMeshRenderer body = null;
                        foreach (var r in allRenderers)
                        {
                            SkinnedMeshRenderer smr = r as SkinnedMeshRenderer;
                            if (smr)
                            {
                                smrs.Add(smr);
                                FigureItem fItem = smr.GetComponentInParent<FigureItem>();
                                if (fItem != null) // bizarre part is the body doesn't have a figure item!
                                { // its part of the FigureItem MeshItem GameObject
                                    body = smr;
                                }
                            }
                        }
                        // When combining is off, each renderer keeps its own mesh and materials
                        // and is exported as a separate mesh.
                        if (data.SettingData.CombineMesh)
                        {
                            CombineIntoOneMesh(body, smrs, textureFolderPath, data.SettingData);
                        }

                        // The load job's id is passed on so the export is linked to the job that
                        // produced the avatar.
                        ExportFigure.ExportFbx(cloned_avatar, folderToSaveFBX, fbxName, exporterExePath, textureFolderPath,
                            data,
                            j.id);
                    });
                }
            };
        }

        /// <summary>
        /// Accumulates one blendshape's per-vertex deltas across all merged submeshes; entries are
        /// appended in the same order as the meshes are combined, so entry n matches vertex n of
        /// the combined mesh.
        /// </summary>
        private class BlendshapeData
        {
            public List<Vector3> deltaVerts;
            public List<Vector3> deltaNorms;
            public List<Vector3> deltaTans;

            public BlendshapeData()
            {
                this.deltaVerts = new List<Vector3>();
                this.deltaNorms = new List<Vector3>();
                this.deltaTans = new List<Vector3>();
            }
        }

        private static void ExportFigure_OnExportComplete(string texturePath)
        {
            
        }

        /// <summary>
        /// Deletes a folder tree depth-first: attributes are reset to Normal so read-only files can
        /// be deleted, and subfolders are emptied first so the final non-recursive Directory.Delete
        /// finds an empty folder. It throws if target_dir does not exist.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }
        
        /// <summary>
        /// Merges the submeshes of every renderer in all into one mesh placed on body, remapping
        /// bone indices to body's bone order and carrying over blendshapes by name. Each bone used
        /// by any renderer must appear in body.bones, or the boneMap lookup throws. When
        /// AtlasTextures is set, all textures are packed into atlases and one material named "Body"
        /// replaces the per-submesh materials.
        /// </summary>
        public static void CombineIntoOneMesh(SkinnedMeshRenderer body, List<SkinnedMeshRenderer> all, string matPath, SettingsData settingsData, int atlasSize = -1)
        {
            Transform[] originalBones = body.bones;
            Mesh originalMesh = body.sharedMesh;

            //Aggregate blendshape information
            Dictionary<string, BlendshapeData> bsData = new Dictionary<string, BlendshapeData>();
            // Only blendshape names found on body's own mesh are carried over; shapes that exist
            // only on other meshes are dropped from the result.
            for (int bIndex = 0; bIndex < originalMesh.blendShapeCount; bIndex++)
            {
                BlendshapeData bs = new BlendshapeData();
                bsData.Add(originalMesh.GetBlendShapeName(bIndex), bs);
            }
            Matrix4x4[] bindPoses = originalMesh.bindposes;
            Transform rootBone = body.rootBone;

            //Update bone index to match new combined order (all meshes should have the same rig anyway)
            List<SkinnedMeshRenderer> allClone = new List<SkinnedMeshRenderer>();
            Dictionary<Transform, int> boneMap = new Dictionary<Transform, int>();
            // Maps each of body's bone transforms to its index, which becomes the shared bone
            // order for every merged mesh.
            for (int i = 0; i < originalBones.Length; i++)
            {
                boneMap.Add(originalBones[i], i);
            }

            foreach (SkinnedMeshRenderer smr in all)
            {
                // A copy of the mesh is remapped so the shared source asset is not changed.
                Mesh orig = UnityEngine.Object.Instantiate(smr.sharedMesh);
                Dictionary<int, Transform> bones = new Dictionary<int, Transform>();
                for (int i = 0; i < smr.bones.Length; i++)
                {
                    bones.Add(i, smr.bones[i]);
                }
                BoneWeight[] weights = orig.boneWeights;
                for (int i = 0; i < weights.Length; i++)
                {
                    // Translates a renderer-local bone index into body's order: if smr.bones[3] is
                    // the transform at body.bones[17], a weight with boneIndex0 = 3 becomes 17.
                    weights[i].boneIndex0 = boneMap[bones[weights[i].boneIndex0]];
                    weights[i].boneIndex1 = boneMap[bones[weights[i].boneIndex1]];
                    weights[i].boneIndex2 = boneMap[bones[weights[i].boneIndex2]];
                    weights[i].boneIndex3 = boneMap[bones[weights[i].boneIndex3]];
                }
                orig.boneWeights = weights;
                // Once weights are remapped, every renderer uses body's bones, bind poses and root
                // bone, so the combined bone weights all refer to one skeleton.
                orig.bindposes = originalMesh.bindposes;
                smr.sharedMesh = orig;
                smr.bones = originalBones;
                smr.rootBone = rootBone;
                allClone.Add(smr);
            }

            List<BoneWeight> boneWeights = new List<BoneWeight>();
            List<Material> mats = new List<Material>();
            Dictionary<string, List<Texture2D>> matTextures = new Dictionary<string, List<Texture2D>>();

            //Find all textures we should atlas and combind into one texture
            for (int i = 0; i < allClone.Count; i++)
            {
                // This first pass only decides which map types occur: a type gets a list if any
                // material on any renderer has a non-null texture for it.
                for (int j = 0; j < allClone[i].materials.Length; j++)
                {
                    foreach (MaterialMapTypeData materialMap in settingsData.MaterialMapTypes)
                    {
                        if (allClone[i].materials[j].HasProperty(materialMap.Type))
                        {
                            if (allClone[i].materials[j].GetTexture(materialMap.Type) != null)
                            {
                                if (!matTextures.ContainsKey(materialMap.Type))
                                {
                                    matTextures.Add(materialMap.Type, new List<Texture2D>());
                                }
                            }
                        }
                    }
                }
            }

            List<CombineInstance> cis = new List<CombineInstance>();
            for (int i = 0; i < allClone.Count; i++)
            {
                for (int j = 0; j < allClone[i].sharedMesh.subMeshCount; j++)
                {
                    Dictionary<int, int> subToVertLookup = new Dictionary<int, int>();
                    // The returned lookup maps each submesh vertex index to its index in the full
                    // mesh, which is how blendshape deltas are copied below.
                    Mesh subMesh = allClone[i].sharedMesh.GetSubmesh(j, out subToVertLookup);

                    // Submeshes with zero or one vertex are skipped entirely, adding no instance,
                    // material, weights, textures or deltas, so all parallel lists stay aligned.
                    if (subMesh.vertexCount > 1)
                    {
                        // For every known map type exactly one texture is added per kept submesh,
                        // either the real one or a placeholder, so each list's index j matches
                        // cis[j] and the packed rect for that submesh.
                        foreach (KeyValuePair<string, List<Texture2D>> matType in matTextures)
                        {
                            if (allClone[i].materials[j].HasProperty(matType.Key))
                            {
                                if (allClone[i].materials[j].GetTexture(matType.Key) != null)
                                {
                                    matTextures[matType.Key].Add(allClone[i].materials[j].GetTexture(matType.Key) as Texture2D);
                                    continue;
                                }
                            }

                            //Need to "atlas" this material if we made it this far
                            var matData = settingsData.MaterialMapTypes.Where(a => a.Type == matType.Key).FirstOrDefault();
                            int size = matData.Size;

                            Texture2D renderTexture = new Texture2D(size, size);
                            // Placeholder fill: a flat normal color of (0.5, 0.5, 1) for normal
                            // maps, so the surface is not perturbed, and black for every other map
                            // type.
                            var color = matType.Key == "_BumpMap" ? new Color(0.5f, 0.5f, 1) : Color.black;
                            var texColors = renderTexture.GetPixels();
                            for (int k = 0; k < texColors.Length; k++) texColors[k] = color;
                            renderTexture.SetPixels(texColors);
                            renderTexture.Apply();
                            matTextures[matType.Key].Add(renderTexture);
                        }

                        CombineInstance ci = new CombineInstance();
                        ci.mesh = subMesh;
                        // Vertices are combined in world space using the renderer's transform at
                        // this moment.
                        ci.transform = allClone[i].transform.localToWorldMatrix;

                        // The source object is hidden once its geometry is taken; body is in the
                        // list too and is switched back on after the loop.
                        allClone[i].gameObject.SetActive(false);

                        cis.Add(ci);
                        mats.Add(allClone[i].materials[j]);
                        // Bone weights are appended in the same order CombineMeshes concatenates
                        // vertices, so the combined weight array lines up with the combined
                        // vertices.
                        boneWeights.AddRange(subMesh.boneWeights);

                        // Blendshapes
                        {
                            // The buffers are sized to the whole source mesh because
                            // GetBlendShapeFrameVertices fills one entry per vertex of that mesh;
                            // they are reused for every blendshape name.
                            Vector3[] origDeltaVerts = new Vector3[allClone[i].sharedMesh.vertexCount];
                            Vector3[] origDeltaNorms = new Vector3[allClone[i].sharedMesh.vertexCount];
                            Vector3[] origDeltaTans = new Vector3[allClone[i].sharedMesh.vertexCount];

                            foreach (KeyValuePair<string, BlendshapeData> s in bsData)
                            {
                                int bIndex = allClone[i].sharedMesh.GetBlendShapeIndex(s.Key);

                                if (bIndex > -1)
                                {
                                    // Only frame 0 of each shape is read, so shapes with several
                                    // frames keep just their first frame.
                                    allClone[i].sharedMesh.GetBlendShapeFrameVertices(bIndex, 0, origDeltaVerts, origDeltaNorms, origDeltaTans);
                                }
                                else
                                {
                                    // If this mesh lacks the shape, its vertices get zero deltas,
                                    // so they stay put for that shape while the delta lists still
                                    // grow by one entry per vertex.
                                    Array.Clear(origDeltaVerts, 0, origDeltaVerts.Length);
                                    Array.Clear(origDeltaNorms, 0, origDeltaNorms.Length);
                                    Array.Clear(origDeltaTans, 0, origDeltaTans.Length);
                                }

                                Vector3[] spDeltaVerts = new Vector3[subMesh.vertexCount];
                                Vector3[] spDeltaNorms = new Vector3[subMesh.vertexCount];
                                Vector3[] spDeltaTans = new Vector3[subMesh.vertexCount];

                                // If submesh vertex 0 maps to source vertex 42, the deltas of
                                // vertex 42 become entry 0 for this submesh.
                                for (int k = 0; k < spDeltaVerts.Length; k++)
                                {
                                    spDeltaVerts[k] = origDeltaVerts[subToVertLookup[k]];
                                    spDeltaNorms[k] = origDeltaNorms[subToVertLookup[k]];
                                    spDeltaTans[k] = origDeltaTans[subToVertLookup[k]];
                                }

                                s.Value.deltaVerts.AddRange(spDeltaVerts);
                                s.Value.deltaNorms.AddRange(spDeltaNorms);
                                s.Value.deltaTans.AddRange(spDeltaTans);
                            }
                        }
                    }
                }
            }

            body.gameObject.SetActive(true);
            Rect[] uvTiles = null;
            
            //We're actually going to go through and atlas the materials
            if (settingsData.AtlasTextures)
            {
                // Each map type is packed into one square texture of the configured size with no
                // padding, written to matPath and set on the new Standard material.
                Debug.Log("Atlasing Textures now");
                Material atlasMat = new Material(Shader.Find("Standard"));
                atlasMat.name = "Body";
                foreach (KeyValuePair<string, List<Texture2D>> matType in matTextures)
                {
                    var matData = settingsData.MaterialMapTypes.Where(a => a.Type == matType.Key).FirstOrDefault();
                    var size = matData.Size;
                    var tex = new Texture2D(size, size) ;
                    Rect[] packedTex = tex.PackTextures(matType.Value.ToArray(), 0, size);
                    var bytes = tex.EncodeToPNG();
                    atlasMat.EnableKeyword(matType.Key);
                    // File names are "Body" followed by the suffix SettingsData.MatTypeNameMap
                    // gives for the property.
                    var newFileName = atlasMat.name + SettingsData.MatTypeNameMap[matType.Key];
                    tex.name = newFileName;
                    atlasMat.SetTexture(matType.Key, tex);
                    var outputFile = $"{matPath}/{newFileName}.png";
                    Debug.Log("tex: " + outputFile);
                    File.WriteAllBytes(outputFile, bytes);

                    //Cache uv tile from first packed texture to rebuild the UV coordinates, all textures should pack at the same coords
                    if (uvTiles == null)
                    {
                        uvTiles = packedTex;
                    }
                }

                //Completely rearrange UVs and rebuild uv coordinates
                for (int j = 0; j < cis.Count; j++)
                {
                    Vector2[] uv = cis[j].mesh.uv;
                    Vector2[] newUVs = new Vector2[uv.Length];
                    for (int i = 0; i < uv.Length; i++)
                    {
                        // Repeat wraps tiled UVs into [0, 1): 1.25 becomes 0.25 and -0.25 becomes
                        // 0.75, while exactly 1 stays 1 so an edge coordinate does not jump to 0.
                        float x = uv[i].x == 1 ? 1 : Mathf.Repeat(uv[i].x, 1);
                        float y = uv[i].y == 1 ? 1 : Mathf.Repeat(uv[i].y, 1);

                        // Scales the wrapped UV into the submesh's packed rect: with rect x 0.5
                        // and width 0.5, u = 0.25 becomes 0.625.
                        newUVs[i] = new Vector2((x * uvTiles[j].width) + uvTiles[j].x, (y * uvTiles[j].height) + uvTiles[j].y);
                    }
                    cis[j].mesh.uv = newUVs;
                }

                // After atlasing, the single atlas material replaces the per-submesh list.
                mats.Clear();
                mats.Add(atlasMat);
            }

            //Combine all the meshes and delta info to make one mesh and update prefab so it will export in the exe
            Mesh combinedMesh = new Mesh();
            combinedMesh.name = "ExportMesh";
            // Submeshes are merged into one when atlasing, matching the single material; otherwise
            // one submesh per instance is kept, matching the order of mats.
            combinedMesh.CombineMeshes(cis.ToArray(), settingsData.AtlasTextures);
            combinedMesh.boneWeights = boneWeights.ToArray();
            foreach (KeyValuePair<string, BlendshapeData> s in bsData)
            {
                // Each carried-over shape gets a single frame whose delta arrays have one entry
                // per vertex of the combined mesh.
                combinedMesh.AddBlendShapeFrame(s.Key, 1000, s.Value.deltaVerts.ToArray(), s.Value.deltaNorms.ToArray(), s.Value.deltaTans.ToArray());
            }
            // Renderer blendshape weights are reset to zero before the new mesh is assigned.
            for (int i = 0; i < body.sharedMesh.blendShapeCount; i++)
            {
                body.SetBlendShapeWeight(i, 0);
            }
            body.sharedMesh = combinedMesh;
            body.sharedMesh.RecalculateBounds();
            body.materials = mats.ToArray();
            // Bind poses and bones are restored from body's original mesh, which is the order all
            // bone indices were remapped to.
            body.sharedMesh.bindposes = bindPoses;
            body.bones = originalBones;
            body.rootBone = rootBone;
        }

        /// <summary>
        /// Makes a plain Unity copy of the object, without the job-based loading used in
        /// RunAllExport.
        /// </summary>
        public static GameObject CopyAvatar(GameObject figure)
        {
            var newFigure = UnityEngine.Object.Instantiate(figure);
            return newFigure;
        }

        /// <summary>
        /// Picks a female or male eyelash UV boundary map from StreamingAssets by checking whether
        /// the lowercased body mesh name contains "rpo_f_figure", then passes it as the map for
        /// material id 1 to RestructureMeshFromMaterialMaps. If the file is missing, the mesh is
        /// left unchanged.
        /// </summary>
        public static void RestructureMeshUsingMaterialIds(GameObject go)
        {
            FigureItem body = go.GetComponent<AvatarItem>().BodyManager.BaseFigure; // asset.FigureItem
            MeshItem bodyItem = body.Meshes.GetItemAtIndex<MeshItem>(0); // asset.MeshItem
            GameObject bodyMesh = bodyItem.gameObject; // UnityEngine.GameObject

            bool isFemale = bodyMesh.name.ToLower().Contains("rpo_f_figure");
            // For a female figure this gives
            // "<streamingAssetsPath>/MaterialIdMaps/female_eyelashes_uv_boundary_512.png".
            var textureLocalPath = $"{Application.streamingAssetsPath}/MaterialIdMaps/{(isFemale ? "female" : "male")}" + "_eyelashes_uv_boundary_512.png";
            if (!File.Exists(textureLocalPath))
            {
                UnityEngine.Debug.Log($"Didn't find texture for mesh restructuring at path: {textureLocalPath} skipping");
                return;
            }

            UnityEngine.Debug.Log($"Using texture: {textureLocalPath}");
            Dictionary<int, MeshUtilities.MaterialIdNode> idToMaterial = new Dictionary<int, MeshUtilities.MaterialIdNode>();
            // Id 0 gets a node with no map and id 1 gets the eyelash texture.
            idToMaterial[0] = new MeshUtilities.MaterialIdNode();
            idToMaterial[1] = new MeshUtilities.MaterialIdNode();
            // The 2x2 size is only a starting value; LoadImage resizes the texture to match the
            // PNG data.
            Texture2D texture = new Texture2D(2, 2);
            byte[] fileData = System.IO.File.ReadAllBytes(textureLocalPath);
            texture.LoadImage(fileData);
            texture.name = "eyelashuvtexture";
            idToMaterial[1].map = texture;

            Bradaza.Asset.MeshUtilities.RestructureMeshFromMaterialMaps(bodyMesh, idToMaterial);

        }

        /// <summary>
        /// Writes every texture used by the renderers to matPath as PNG and swaps the baked copies
        /// into the materials. Eye renderers are flattened into a single albedo and given a new
        /// Standard material; all other materials are processed once per configured map type that
        /// has a texture.
        /// </summary>
        public static void BakeMaterials(List<Renderer> rends, string matPath, Texture2D alphaMask, SettingsData data)
        { 
            foreach (Renderer childRenderer in rends)
            {
                UnityEngine.Debug.Log($"Baking Materials for: {childRenderer.name}");
                // Eyes are recognised only by "_leye" or "_reye" in the lowercased renderer name.
                if (childRenderer.name.ToLower().Contains("_leye") || childRenderer.name.ToLower().Contains("_reye"))
                {
                    UnityEngine.Debug.Log($"Baking eye as flat texture");
                    // The bump maps and parallax are cleared on the eye material before rendering,
                    // so the flattened texture holds only the color.
                    var mat = childRenderer.sharedMaterial;
                    mat.SetTexture("_CorneaBump", null);
                    mat.SetTexture("_EyeBump", null);
                    mat.SetTexture("_IrisBump", null);
                    mat.SetFloat("_parallax", 0);
                    var flatTexture = TextureUtilities.RenderMaterialToTexture2D(mat, false, null, false);

                    Material addTexMat = new Material(Shader.Find("Standard"));
                    addTexMat.mainTexture = flatTexture;
                    
                    // Renderer "Figure_LEye" with material "Eye Mat (Instance)" gives
                    // "Figure_LEye_EyeMat" and the file "Figure_LEye_EyeMat_albedo.png".
                    var texture_name = $"{childRenderer.name}_{mat.name.Replace("(Instance)", "").Replace(" ", "")}";
                    var addedTypeWithExtension = "_albedo";
                    flatTexture.name = texture_name + addedTypeWithExtension;
                    var bytes = flatTexture.EncodeToPNG();
                    var outputFile = $"{matPath}/{texture_name}{addedTypeWithExtension}.png";

                    if (data.CombineMesh && data.AtlasTextures)
                    {
                        File.WriteAllBytes(outputFile, bytes);
                    }
                    else
                    {
                        UnityEngine.Debug.Log($"Wrote out non-atlas'd texture: {outputFile}");
                        File.WriteAllBytes(outputFile, bytes);
                    }

                    // Finally lets replace all the things
                    childRenderer.sharedMaterial = addTexMat;

                    // Eyes skip the per-map loop below, since their material has been fully
                    // replaced.
                    continue;
                }

                // Renderer.materials returns an array; it is assigned back after the loop so the
                // renderer keeps the edited materials.
                var mats = childRenderer.materials;
                for (int i = 0; i < mats.Length; i++)
                {
                    var mat = mats[i];
                    var matName = mat.name.ToLower();
                    var namePostFix = childRenderer.name + "_" + mat.name.Replace("(Instance)", "").Replace(" ", "");
                    foreach (var matType in data.MaterialMapTypes)
                    {
                        if (mat.HasProperty(matType.Type))
                        {
                            Texture tex = mat.GetTexture(matType.Type);
                            if (tex != null)
                            {
                                bool isAlbedo = false;
                                bool isNormal = false;
                                bool isMetallic = false;
                                // In Bradaza, the material type tends to be a String that is an Int
                                // but it depends on the Decal Texture swap below
                                String materialType = matType.Type;
                                // Only these three property names set a flag; any other map type
                                // is baked with all flags false.
                                switch(materialType)
                                {
                                    case "_MainTex":
                                        isAlbedo = true;
                                        break;
                                    case "_BumpMap":
                                        isNormal = true;
                                        break;
                                    case "_MetallicGlossMap":
                                        isMetallic = true;
                                        break;
                                }
                                // From here materialType holds the name suffix for the property,
                                // which is used in file names and in the albedo check below.
                                materialType = SettingsData.MatTypeNameMap[materialType];

                                // for heads, we swap out _DecalTex for _MainTex
                                if (isAlbedo && mat.HasProperty("_DecalTex") && matName.Contains("head"))
                                {
                                    var decal = (Texture)mat.GetTexture("_DecalTex");
                                    if (decal != null)
                                    {
                                        // Render decal texture w/o the alpha blended into the main texture.
                                        // Seems to look closer to what we'd see in Studio.
                                        var decalMat = new Material(mat);
                                        // This is weird because it appears the Metalic comes through but not the smoothness??
                                        decalMat.SetTexture("_BRDFsss", null);
                                        // The listed maps are cleared only on the copy, so the
                                        // original material keeps them for its own map passes.
                                        decalMat.SetTexture("_BumpMap", null);
                                        decalMat.SetTexture("_DecalGlossMap", null);
                                        decalMat.SetTexture("_DecalNormal", null);
                                        decalMat.SetTexture("_MetallicGlossMap", null);
                                        decalMat.SetTexture("_Oclussion", null);
                                        decalMat.SetTexture("_SSSDepthMap", null);
                                        var RenderTexture2D = TextureUtilities.RenderMaterialToTexture2D(decalMat, true); // this included Smoothness map from Bradaza decal
                                        tex = RenderTexture2D;
                                    }
                                }

                                // #1 Process textures
                                // cap dimensions to the smallest one
                                int newDim = Mathf.Min(matType.Size, tex.width, tex.height);
                                Texture2D newTex;
                                // Metallic maps skip Bake; they are rescaled to newDim only when
                                // their format is neither RGBA32 nor RGB24, and otherwise keep
                                // their original size.
                                if (isMetallic)
                                {
                                    Texture2D texture = tex as Texture2D;
                                    if (texture.format != TextureFormat.RGBA32
                                        && texture.format != TextureFormat.RGB24)
                                    {
                                        texture = texture.QuickScale(newDim, newDim, TextureFormat.ARGB32, false);
                                    }
                                    newTex = texture;
                                } else
                                {
                                    newTex = BakeMaterial.Bake(tex as Texture2D, newDim, isNormal, isMetallic);
                                }

                                UnityEngine.Debug.Log($"Texture: {tex.name} mat: {matName} type: {materialType} mask: {(alphaMask == null ? "null" : alphaMask.name)}");
                                
                                // #2 Add alpha to albedo maps
                                if (materialType == "_albedo" && ((matName.Contains("_skins_") && matName.Contains("body")) || matName.Equals("body")))
                                {
                                    UnityEngine.Debug.Log($"Embedding alpha injection into: {newTex.name}");
                                    BakeMaterial.CombineTextureWithAlphaMask(newTex, alphaMask);
                                }
                                else
                                {
                                    UnityEngine.Debug.LogWarning($"Other tex: {newTex.name}");
                                }
                                

                                // #3 Save Textures with appropriate file/texture names and paths
                                newTex.name = namePostFix + materialType;
                                var bytes = newTex.EncodeToPNG();

                                string outputFile;
                                // With SimplifyNames the file is named from the parent
                                // CompoundItem's region group plus the suffix, e.g.
                                // "<group>_albedo.png", instead of the renderer and material
                                // names.
                                if (data.SimplifyNames) // unreal engine prefers simple file names.
                                {
                                    CompoundItem compound = childRenderer.gameObject.GetComponentInParent<CompoundItem>();
                                    string helGroup = compound.GetHELRegionGroup();
                                    outputFile = $"{matPath}/{helGroup}{materialType}.png";
                                }
                                else
                                {
                                    outputFile = $"{matPath}/{namePostFix}{materialType}.png";
                                }

                                if (data.CombineMesh && data.AtlasTextures)
                                {
                                    File.WriteAllBytes(outputFile, bytes);
                                }
                                else
                                {
                                    UnityEngine.Debug.Log($"Wrote out non-atlas'd texture: {outputFile}");
                                    File.WriteAllBytes(outputFile, bytes);
                                }

                                // The baked texture replaces the source on the material, so later
                                // steps and the exporter see the baked version.
                                mat.SetTexture(matType.Type, newTex);
                            }
                        }
                    }
                    mat.name = namePostFix; // asset name names can't have hypens, so our materials won't either (can't rely on the same material to produce all the textures)
                }
                childRenderer.materials = mats;
            }
        }
        
        /// <summary>
        /// Replaces each skinned mesh with a snapshot of its current deformed shape, then copies
        /// the original bone weights and bind poses onto the snapshot so it stays skinned to the
        /// same bones.
        /// </summary>
        public static void BakeMeshes(List<Renderer> rends)
        {
            foreach (Renderer childRenderer in rends)
            {
                var smr = childRenderer as SkinnedMeshRenderer;
                if (smr)
                {
                    Mesh m = new Mesh();
                    m.name = "BakeMesh";
                    Mesh origMesh = smr.sharedMesh;
                    Transform[] origBones = smr.bones;
                    // The original mesh and bones are captured before the swap because BakeMesh's
                    // output replaces sharedMesh.
                    smr.BakeMesh(m);
                    smr.sharedMesh = m;
                    smr.sharedMesh.boneWeights = origMesh.boneWeights;
                    smr.sharedMesh.bindposes = origMesh.bindposes;
                    m.RecalculateBounds(); // save bounding box -- the Bake Mesh seems to ignore the Bounding Box, not sure why.
                    for (var i = 0; i < m.blendShapeCount; i++)
                    {
                        smr.SetBlendShapeWeight(i, 0);
                    }
                }
            }
        }

        //Read in config settings and parse them into a class.
        public static FigureConfiguarionData GetConfigData(string path)
        {
            return new FigureConfiguarionData(path, true); // (path): the (string json) constructor would be chosen
        }

        //Parse config settings for each figurecomponent
        public static void AddMorphs(GameObject figure, FigureConfiguarionData data)
        {

            AvatarItem avatar = figure.GetComponent<AvatarItem>();
            string bodyMeshGuid = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0).BradazaGuid;

            foreach (var morph in data.BlendshapeItems)
            {
                UnityEngine.Debug.LogError($"This was removed during part of a refactor");
                throw new Exception("Need to reimplement with SetMorph calls");
            }

        }

        /// <summary>
        /// Forces the mask manager to compute its masks at up to 1024 pixels, returns the body mask
        /// through alphatexture and returns all renderers under the body mesh object.
        /// </summary>
        public static List<Renderer> AdjustLodLevelAndRemoveExtraMeshes(GameObject figure, out Texture2D alphatexture, int maxPolygons = 20000)
        {
            
            //Making sure we're using the most detailed texture
            var avatar = figure.GetComponent<AvatarItem>();
            avatar.AlphaMaskManager.MaxAIMaskDimension = 1024;
            avatar.AlphaMaskManager.ComputeAIMasks();
            //Fixing our mask/alpha map

            alphatexture = avatar.BodyManager.BaseFigure.AIBodyMask;
            if (alphatexture != null)
            {
                // The mask is converted through GetReadableTexture before it is encoded to PNG and
                // used as an alpha mask.
                alphatexture = TextureUtilities.GetReadableTexture(alphatexture);
            }
            else
            {
                // A 1x1 white texture stands in when the figure has no mask, so callers never
                // receive null.
                alphatexture = new Texture2D(1, 1);
                alphatexture.SetPixel(0, 0, Color.white);
            }

            GameObject mc = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0).gameObject;

            List<Renderer> allRenderers = new List<Renderer>();
            allRenderers = mc.GetComponentsInChildren<Renderer>().ToList();
            return allRenderers;
        }

        //Checking for a transparency across a mesh taking into account where it falls inside the UV space based on the transparency texture
        public static bool CheckTransparency(Vector2 uv, Texture2D texture)
        {
            // UV is scaled to pixel coordinates and truncated: uv (0.5, 0.25) on a 512x512 texture
            // reads pixel (256, 128). Only pure black (r, g and b all at or below zero) counts as
            // transparent; alpha is ignored.
            Color tColor = texture.GetPixel((int)(uv.x * texture.width), (int)(uv.y * texture.height));
            return tColor.r <= 0 && tColor.g <= 0 && tColor.b <= 0;
        }
    }
}
