using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Bradaza.Asset;
using Bradaza.FileFormats;
using Bradaza.Legacy;
using Bradaza.Utils;
using UnityEngine;
using WelsaDex.Primitives;

namespace Host
{
    /// <summary>
    /// The blank placeholder content the server stand-in serves (the catalogue folder the native stand-in
    /// reads, see README): the app's male and female base avatars and one item of each kind the editing uses.
    /// It is made by the project's own authoring code from blank placeholder objects: the Legacy hammers
    /// (CompoundHammer / EyeHammer Discover and pack, AvatarHammer) and MRExporter, one .mr file per package.
    /// Call it before the core starts (the hammers leave their own jobs and pools behind).
    /// </summary>
    public static class PlaceholderContent
    {
        // BaseFigure's base-figure pairs (002 BaseFigure.cs): rigs, meshes, default avatars (pair 0 VRChat, pair 1 None).
        public const string MaleRig = "ce582b3b-dabf-42c6-88b7-d9931e2bc933", FemaleRig = "b789d1cc-3376-473b-aafb-9aece3aa1610";
        public const string MaleMesh = "2059414d-aeba-4de3-978b-68fdddafd45f", FemaleMesh = "a77fba63-1e86-4030-b68f-b94989836f79";
        public static readonly string[] MaleAvatars = { "2679ae4c-412d-4d40-b6e7-1feb5da6b8b2", "2eb57ff5-bacc-4493-b659-efd026419751" };
        public static readonly string[] FemaleAvatars = { "9623bded-04a1-41a2-8d29-13b2429a183g", "f4e1a71f-c9d2-4c26-9f9b-6acd6751a4ce" };

        // The eyelid pair and closed mouth that Blink and CloseMouth (002) set on each current avatar, by figure.
        public static readonly string[] MaleFaceMorphs = { "5c5e4162-94f2-483b-952c-6631b1873dc0", "ad7d61a2-4aee-4d94-a09c-d6231dda2587", "5954ba11-ab87-4d0c-a8c0-b8ee42499e2c" };
        public static readonly string[] FemaleFaceMorphs = { "fc13f455-5cf1-4a70-b056-692b08d481fe", "e376645e-a7b5-461c-b196-5d9a38037c20", "0e5e86a2-95c4-4351-80d3-19346d903bfa" };

        // The items' guids: fixed, so that a catalogue made again keeps them.
        public static readonly string MaleFigure = Id("MaleFigure"), FemaleFigure = Id("FemaleFigure");
        public static readonly string MalePose = Id("MaleTPose"), FemalePose = Id("FemaleTPose");
        public static readonly string MaleSkin = Id("MaleSkin");
        public static readonly string Clothing = Id("Top"), Bottom = Id("Bottom"), Hair = Id("Hair"), Morph = Id("Nose"), Decal = Id("Tattoo"), Eyes = Id("Eyes"), Collection = Id("Collection");

        // An MCS-style spine under a root bone that maps to no Mecanim bone (as the product's rigs have).
        static readonly string[] BoneNames = { "root", "hip", "abdomenLower", "abdomenUpper", "chestLower", "chestUpper", "neckLower", "head" };

        static string Id(string name)
        {
            var h = MD5.HashData(Encoding.UTF8.GetBytes("placeholder:" + name));
            return new Guid(h).ToString();
        }

        /// <summary>The project's material shader (its source is not in the tree) with the properties the
        /// hammers' converter reads; a material of an undeclared property drops its textures on load.</summary>
        public const string Shader = "Bradaza/StandardColorCustomize";
        /// <summary>The project's skin shader, the figures' body material's: the same slots, and the decal slots that
        /// MeshItem.SyncDecals fills (FigureItem.SkinMaterialSlots tints the materials of a skin shader).</summary>
        public const string SkinShader = "Bradaza/SkinColorCustomize";

        public static void DeclareShader()
        {
            var properties = new[] { "_Cutoff", "_BaseTexture", "_MainTex", "_BumpMap", "_IdTex", "_MetalSmoothAOEmissiveTex",
                "_Color0", "_Color1", "_Color2", "_EmissionColor", "_SmoothnessMin", "_Smoothnessmax", "_texcoord", "__dirty" };
            UnityEngine.Shader.DeclareProperties(Shader, properties);
            UnityEngine.Shader.DeclareProperties(SkinShader, properties.Concat(new[] { "_DecalTex", "_DecalNormal", "_DecalGlossMap", "_DecalTint",
                "_DecalAlbedoStrength", "_DecalNormalStrength" }).ToArray());
        }

        public static void Generate(string catalogDir)
        {
            DeclareShader();
            // Meshes are served packed (mesh buffer with bone slots), as the app asks for at its start.
            bool packed = FeatureDetection.GetSupportsPackedMesh();
            FeatureDetection.SetSupportsPackedMesh(true);
            Directory.CreateDirectory(catalogDir);
            Directory.CreateDirectory(Application.streamingAssetsPath);
            var made = new List<GameObject>();
            // The eyes first: each figure names them (FigureItem.Eyes -> its schematic's EyeGuid), so they load with it.
            var eyes = EyePrimitives(made);
            // The app reads a figure's gender from its name ("_M_" male, "_F_" female: BradazaAppManager).
            var meshes = new[] {
                Figure("Male", "Placeholder_M_Figure", MaleFigure, MaleRig, MaleMesh, MalePose, catalogDir, made),
                Figure("Female", "Placeholder_F_Figure", FemaleFigure, FemaleRig, FemaleMesh, FemalePose, catalogDir, made) };
            Avatars("Male", MaleAvatars, made[1], catalogDir, made);
            Avatars("Female", FemaleAvatars, made[2], catalogDir, made);
            // A second skin of the male figure (the edit screen's Skin list): the figure's mesh with another material;
            // FigureItem.Swap maps the materials by the body's submesh guids.
            Figure("MaleSkin", "Placeholder_M_Skin", MaleSkin, MaleRig, MaleMesh, MalePose, catalogDir, made, meshes[0]);

            var top = Compound<ClothItem>("Placeholder Top", Clothing, made);
            top.HELZBias = 4; // the tops' layer over the body (0): evicts only items of its layer and regions
            Export(catalogDir, "Top", Pack(top, "LEFT SHOULDER", "RIGHT SHOULDER"));
            // A piece of clothing the catalogue sells to no one: every account's closet holds it.
            var bottom = Compound<ClothItem>("Placeholder Bottom", Bottom, made);
            bottom.HELZBias = 4;
            Export(catalogDir, "Bottom", Pack(bottom, "LEFT UPPER THIGH", "RIGHT UPPER THIGH"));
            var hair = Compound<HairItem>("Placeholder Hair", Hair, made);
            hair.HELZBias = 6;
            Export(catalogDir, "Hair", Pack(hair, "HEAD"));
            Export(catalogDir, "Eyes", eyes);
            Export(catalogDir, "Nose", MorphPrimitives(meshes));
            Export(catalogDir, "Tattoo", DecalPrimitives(meshes));

            var collection = new PrimitiveCollection { Id = Collection, Name = "Placeholder Collection", RigId = MaleRig };
            collection.AssetIds.Add(Clothing);
            collection.AssetIds.Add(Hair);
            Export(catalogDir, "Collection", new List<Primitive> {
                new PrimitiveCollectionContainer { CollectionData = collection },
                Compat(Collection, collection.Name, SchematicType.CollectionItem, null) });

            File.WriteAllText(Path.Combine(catalogDir, "catalog.txt"),
                "# Placeholder catalogue (host/PlaceholderContent.cs): products sold in the asset cart, coin packs\n" +
                $"product {Clothing} 100 Placeholder Top\nproduct {Hair} 150 Placeholder Hair\n" +
                "coins 500 499 500 Coins\ncoins 1200 999 1200 Coins\n");

            foreach (var go in made)
                if (go != null) UnityEngine.Object.DestroyImmediate(go);
            // The conversions pooled the placeholder textures; a load in this process must fetch the served ones.
            foreach (var id in pooled)
                while (PoolTex2D.Instance.Release(id, UnityEngine.Object.DestroyImmediate)) { }
            pooled.Clear();
            FeatureDetection.SetSupportsPackedMesh(packed);
        }

        /// <summary>A figure: rig, few-triangle skinned mesh, blank material, packed by its CompoundHammer with its T-pose;
        /// skinOf: another skin of that figure's mesh (its submesh guids), with a tinted material.</summary>
        static MeshItem Figure(string name, string itemName, string guid, string rigGuid, string meshGuid, string poseGuid, string dir, List<GameObject> made,
                               MeshItem skinOf = null)
        {
            var go = new GameObject(itemName);
            made.Add(go);
            var figure = go.AddComponent<FigureItem>();
            figure.Init(guid, itemName);
            var rig = Skeleton(go.transform, rigGuid, name + " Rig");
            var mesh = Body(go.transform, "Body", rig, meshGuid, skinOf);
            if (skinOf != null)
            {
                mesh.SMR.sharedMaterial.name = itemName + " Material";
                mesh.SMR.sharedMaterial.SetColor("_Color0", new Color(0.8f, 0.6f, 0.45f));
            }
            figure.Eyes = made[0].GetComponent<EyeItem>(); // the placeholder eyes, made first

            var prims = Pack(figure, null, true);
            // The runtime converter writes the standard shader only; the body's material is of the skin shader, whose slots it shares.
            foreach (var material in prims.OfType<PrimitiveMaterialContainer>())
                material.MaterialData.NodeName = SkinShader;
            var pose = new PrimitivePose { Id = poseGuid, Name = name + " T-Pose", RigId = rigGuid, PoseType = PoseType.PoseT };
            foreach (BoneItem bone in rig.Skeleton.Values)
            {
                var t = bone.transform;
                pose.LocalPositions[bone.BradazaGuid] = new PrimitiveVector3 { X = t.localPosition.x, Y = t.localPosition.y, Z = t.localPosition.z };
                pose.LocalRotations[bone.BradazaGuid] = new PrimitiveVector4 { X = t.localRotation.x, Y = t.localRotation.y, Z = t.localRotation.z, W = t.localRotation.w };
            }
            prims.Add(new PrimitivePoseContainer { PoseData = pose });
            prims.Add(Compat(poseGuid, pose.Name, SchematicType.PoseItem, new[] { rigGuid }));
            Export(dir, name + "Figure", prims);
            return mesh;
        }

        /// <summary>The app avatars of one figure: AvatarHammer gathers the figure into an AvatarItem, whose
        /// SerializationManager writes the PrimitiveAvatarSchematic; one app avatar record per guid.</summary>
        static void Avatars(string name, string[] guids, GameObject figure, string dir, List<GameObject> made)
        {
            var go = new GameObject(name + " Avatar");
            made.Add(go);
            var avatar = go.AddComponent<AvatarItem>();
            avatar.Setup();
            avatar.Init(guids[0], name);
            figure.transform.SetParent(go.transform, false);
            var hammer = go.AddComponent<AvatarHammer>();
            hammer.FindAvatar();
            hammer.GatherCompoundItems();
            var schematic = ((PrimitiveAvatarSchematicContainer)avatar.SerializationManager.SerializeAvatarToPrimitive()).AvatarSchematicData;
            if (!schematic.AvatarAssets.Values.Contains(figure.GetComponent<FigureItem>().BradazaGuid))
                schematic.AvatarAssets[BradazaUtils.GenerateBradazaInstanceId()] = figure.GetComponent<FigureItem>().BradazaGuid;
            for (int i = 0; i < guids.Length; i++)
            {
                var s = schematic.Clone();
                s.Id = guids[i];
                s.Name = name + (i == 0 ? " (VRChat)" : "");
                s.IsApp = true;
                s.ReadOnly = true;
                Export(dir, name + "Avatar" + i, new List<Primitive> { new PrimitiveAvatarSchematicContainer { AvatarSchematicData = s } });
            }
        }

        /// <summary>A compound item (clothing, hair) on its own copy of the skeleton, compatible with both base rigs.</summary>
        static T Compound<T>(string name, string guid, List<GameObject> made) where T : CompoundItem
        {
            var go = new GameObject(name);
            made.Add(go);
            var item = go.AddComponent<T>();
            item.Init(guid, name);
            var rig = Skeleton(go.transform, Id(name + " Rig"), name + " Rig");
            Body(go.transform, name + " Mesh", rig, Id(name + " Mesh"));
            return item;
        }

        /// <summary>CompoundHammer.Discover, then its Pack (what Serialize writes); the compatibility record
        /// names both base rigs and the regions.</summary>
        static List<Primitive> Pack(CompoundItem item, params string[] regions) => Pack(item, regions, false);

        static List<Primitive> Pack(CompoundItem item, string[] regions, bool figure)
        {
            var hammer = item.gameObject.AddComponent<CompoundHammer>();
            hammer.ProcessingFigure = figure;
            hammer.ci = item;
            if (regions != null) item.Tags.AddRange(regions);
            if (regions != null) item.HELRegions.AddRange(regions); // the eviction (ALEManager) regions
            hammer.Discover();
            // The authoring step that gives the materials their tint regions from the shader's colour properties (colour tint).
            hammer.InjectColorPaletteData(ColorPaletteUtils.PopulateColorPaletteContainer(item.gameObject));
            var prims = hammer.Pack(hammer);
            if (!figure)
            {
                var compat = prims.OfType<PrimitiveCompatibilityContainer>().First().CompatibilityData;
                compat.RigGuids.Clear();
                compat.RigGuids.Add(MaleRig);
                compat.RigGuids.Add(FemaleRig);
                compat.ItemThumbnail = Thumbnail();
            }
            return prims;
        }

        /// <summary>Eyes: an EyeItem with left and right eye meshes, packed by the EyeHammer's own steps (as its Serialize does).</summary>
        static List<Primitive> EyePrimitives(List<GameObject> made)
        {
            var go = new GameObject("Placeholder Eyes");
            made.Add(go);
            var eyes = go.AddComponent<EyeItem>();
            eyes.Init(Eyes, "Placeholder Eyes");
            var rig = Skeleton(go.transform, Id("Eyes Rig"), "Eyes Rig");
            Body(go.transform, "LeftEye", rig, Id("LeftEye"));
            Body(go.transform, "RightEye", rig, Id("RightEye"));
            foreach (var smr in go.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                var material = go.AddComponent<MaterialItem>();
                material.Init(smr.sharedMaterial);
                material.BradazaName = smr.sharedMaterial.name;
            }
            var hammer = go.AddComponent<EyeHammer>();
            hammer.Discover();
            var prims = new List<Primitive>();
            prims.AddRange(hammer.RegisterRigsWithDataStore());
            prims.AddRange(hammer.RegisterMeshesWithDataStore());
            // RegisterMaterialsAndTexturesWithDataStore converts through MaterialUtils' editor-only converter,
            // which throws in a player: the materials go through the hammers' runtime converter instead.
            foreach (MaterialItem item in eyes.Materials.Values)
            {
                var material = Convert(item.UnityMaterial, prims);
                material.Id = item.BradazaGuid;
                material.Name = item.BradazaName;
                prims.Add(new PrimitiveMaterialContainer { MaterialData = material });
            }
            prims.Add(hammer.RegisterItemWithDataStore());
            var compat = hammer.SerializeCompatibilityToPrimitives();
            compat.CompatibilityData.ItemType = SchematicType.EyeItem;
            compat.CompatibilityData.RigGuids.Add(FemaleRig);
            compat.CompatibilityData.RigGuids.Add(MaleRig);
            prims.Add(compat);
            return prims;
        }

        /// <summary>A morph of the figure meshes that moves their vertices a little along +z; in its package, the face
        /// morphs as blank morphs (no offset) of their figure's mesh, installed with it at the content install and,
        /// having no compatibility record, in none of the edit screen's morph searches.</summary>
        static List<Primitive> MorphPrimitives(MeshItem[] figureMeshes)
        {
            var morph = Morphable(Morph, "Placeholder Nose", figureMeshes, 0.01f);
            morph.MorphData.Info.CategoriesRegions.Add("Nose");
            var prims = new List<Primitive> { morph, Compat(Morph, "Placeholder Nose", SchematicType.MorphableItem, null, figureMeshes, "Nose", "BRADAZA/MPT") };
            prims.AddRange(MaleFaceMorphs.Select(id => Morphable(id, "Placeholder Face Morph", new[] { figureMeshes[0] }, 0)));
            prims.AddRange(FemaleFaceMorphs.Select(id => Morphable(id, "Placeholder Face Morph", new[] { figureMeshes[1] }, 0)));
            return prims;
        }

        /// <summary>A morph that moves every vertex of the meshes by z along +z.</summary>
        static PrimitiveMorphableContainer Morphable(string id, string name, MeshItem[] meshes, float z)
        {
            var morph = new PrimitiveMorphable { Info = new PrimitiveMorphableInfo { Id = id, Name = name } };
            foreach (var mesh in meshes)
            {
                var target = new PrimitiveMeshTarget { MeshId = mesh.BradazaGuid };
                foreach (var v in mesh.SMR.sharedMesh.vertices)
                    target.Vertices.Add(new PrimitiveVector3 { X = 0, Y = 0, Z = z });
                target.VerticesCount = target.Vertices.Count;
                morph.MeshTargets.Add(target);
            }
            return new PrimitiveMorphableContainer { MorphData = morph };
        }

        /// <summary>A decal on the figure meshes' first submesh: a blank material converted by the hammer's material conversion.</summary>
        static List<Primitive> DecalPrimitives(MeshItem[] figureMeshes)
        {
            var prims = new List<Primitive>();
            var material = Convert(BlankMaterial("Placeholder Tattoo"), prims);
            var decal = new PrimitiveDecal { Id = Decal, Name = "Placeholder Tattoo", DecalType = DecalType.Static, DefaultLayer = 1, DefaultStrength = 1, DecalStatic = new PrimitiveDecalStatic() };
            foreach (var mesh in figureMeshes)
                decal.MaterialTargets.Add(new PrimitiveMaterialTarget { MeshId = mesh.BradazaGuid, SubmeshId = mesh.SubmeshMap.Items[0].First, Material = material });
            decal.CategoriesRegions.Add("Makeup/Face/Tattoo");
            prims.Add(new PrimitiveDecalContainer { primitiveDecal = decal });
            prims.Add(Compat(Decal, decal.Name, SchematicType.DecalItem, null, figureMeshes, "Makeup/Face/Tattoo"));
            return prims;
        }

        /// <summary>CompoundHammer's runtime material conversion; the textures it pools go into the package.</summary>
        static PrimitiveMaterial Convert(Material material, List<Primitive> prims)
        {
            var converted = CompoundHammer.ConvertUnityMaterialToPrimitiveMaterial(material, null, true);
            foreach (var slot in converted.PropertyTextures.Values)
                if (!string.IsNullOrEmpty(slot.TextureId) && PoolTex2D.Instance.Get(slot.TextureId, out Texture2D _, out Primitive texture))
                    prims.Add(texture);
            return converted;
        }

        static PrimitiveCompatibilityContainer Compat(string itemId, string name, SchematicType type, string[] rigs, MeshItem[] meshes = null, params string[] tags)
        {
            var c = new PrimitiveCompatibility { Id = Id("compat:" + itemId), ItemId = itemId, ItemName = name, ItemType = type };
            c.RigGuids.AddRange(rigs ?? new[] { MaleRig, FemaleRig });
            c.MeshGuids.AddRange((meshes ?? new MeshItem[0]).Select(m => m.BradazaGuid));
            c.Tags.AddRange(tags);
            c.ItemThumbnail = Thumbnail();
            return new PrimitiveCompatibilityContainer { CompatibilityData = c };
        }

        /// <summary>A blank thumbnail for an item's compatibility record: the shop's asset info (item icons) reads it.</summary>
        static PrimitiveThumbnail Thumbnail() => new PrimitiveThumbnail { RawData = Google.Protobuf.ByteString.CopyFrom(new Texture2D(4, 4).EncodeToPNG()), Width = 4, Height = 4 };

        /// <summary>MRExporter writes the package under the streaming assets folder; it is moved into the catalogue.</summary>
        static readonly HashSet<string> pooled = new HashSet<string>();

        static void Export(string dir, string name, List<Primitive> prims)
        {
            pooled.UnionWith(prims.OfType<PrimitiveTextureContainer>().Select(t => t.primitiveID));
            var exporter = new MRExporter();
            exporter.ExportMRFromItem(dir, name, prims);
            File.Move(exporter.MRFilePath, Path.Combine(dir, name + ".mr"), true);
        }

        /// <summary>A chain of bones up the y axis under parent, with the RigItem on the root bone.</summary>
        static RigItem Skeleton(Transform parent, string rigGuid, string rigName)
        {
            Transform up = parent;
            for (int i = 0; i < BoneNames.Length; i++)
            {
                var bone = new GameObject(BoneNames[i]).transform;
                bone.SetParent(up, false);
                bone.localPosition = new Vector3(0, i == 0 ? 0f : i == 1 ? 1f : 0.12f, 0);
                // Bone guids follow the rig guid and bone name, so skeletons of one rig share them.
                bone.gameObject.AddComponent<BoneItem>().Init(Id(rigGuid + "/" + BoneNames[i]), BoneNames[i], rigGuid);
                up = bone;
            }
            var rig = parent.Find(BoneNames[0]).gameObject.AddComponent<RigItem>();
            rig.Init(rigGuid, rigName);
            foreach (BoneItem bone in rig.Skeleton.Values)
                bone.rigItem = rig;
            return rig;
        }

        /// <summary>A strip of two triangles per bone, each vertex bound to one bone, with one blank material.</summary>
        static MeshItem Body(Transform parent, string name, RigItem rig, string meshGuid, MeshItem submeshesOf = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var bones = rig.GetComponentsInChildren<Transform>();
            var vertices = new List<Vector3>();
            var weights = new List<BoneWeight>();
            var triangles = new List<int>();
            for (int i = 1; i < bones.Length; i++)   // the root bone carries no vertices
            {
                var y = bones[i].position.y;
                vertices.Add(new Vector3(-0.1f, y, 0));
                vertices.Add(new Vector3(0.1f, y, 0));
                weights.Add(new BoneWeight { boneIndex0 = i, weight0 = 1 });
                weights.Add(new BoneWeight { boneIndex0 = i, weight0 = 1 });
                int v = vertices.Count - 2;
                if (i > 1)
                    triangles.AddRange(new[] { v - 2, v, v - 1, v - 1, v, v + 1 });
            }
            var mesh = new Mesh { name = name };
            mesh.vertices = vertices.ToArray();
            mesh.normals = vertices.Select(_ => Vector3.back).ToArray();
            mesh.uv = vertices.Select(v => new Vector2(v.x + 0.5f, v.y / 2)).ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.boneWeights = weights.ToArray();
            mesh.bindposes = bones.Select(b => b.worldToLocalMatrix * go.transform.localToWorldMatrix).ToArray();
            var smr = go.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = mesh;
            smr.bones = bones;
            smr.rootBone = bones[0];
            smr.sharedMaterial = BlankMaterial(name + " Material");
            var item = go.AddComponent<MeshItem>();
            if (submeshesOf != null)
                foreach (var record in submeshesOf.SubmeshMap) item.SubmeshMap.Add(record.GUID, record.Name, record.Slot);
            item.Init(meshGuid, name);
            return item;
        }

        /// <summary>A material of the project's customisable shader (the one the hammers convert) with a blank white texture.</summary>
        static Material BlankMaterial(string name)
        {
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name + " Texture" };
            texture.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
            texture.Apply();
            var material = new Material(UnityEngine.Shader.Find(Shader)) { name = name };
            material.SetTexture("_MainTex", texture);
            material.SetColor("_Color0", Color.white);
            return material;
        }
    }
}
