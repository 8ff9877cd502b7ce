/*
 * Converts a Unity figure hierarchy into an FBX file: it writes a JSON description of the bones,
 * materials, skinned meshes, weight clusters, blend shapes and settings, then feeds that JSON to
 * an external converter executable. ExportFbx drives the export. It first rebuilds each figure
 * renderer's skeleton from the bone configuration with ChangeAvatarPerDefinition and fills an
 * ExporterContext with per-bone and per-blend-shape choices. It then poses the skeleton and writes
 * bones before meshes, so that every mesh, cluster and parent reference can point at an id already
 * handed out. ExporterContext owns the output stream, the running id counter, the map from Unity
 * objects to ids and a stack of item counts that decides where commas go. The caller's culture and
 * the figure's ancestor transforms are changed for the export and restored at the end, and the
 * JSON writer is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

using UnityEngine;

using Bradaza.Asset;
using Bradaza.Utils;

namespace Bradaza.FileFormats.MCSExporter
{
	/// <summary>
	/// Holds no state apart from the OnExportComplete event; all per-export state lives in the
	/// ExporterContext built inside ExportFbx.
	/// </summary>
	static class ExportFigure
	{
		public static event ExportComplete OnExportComplete;
		/// <summary>
		/// Receives the texturePath passed to ExportFbx and the caller's job id, which is -1 when
		/// none was given.
		/// </summary>
		public delegate void ExportComplete(string textureFolderPath, int parentJobId = -1);

        //folder = the root directory for the fbx
        //name = name of fbx, not including the .fbx
        //texturePath = root directory for textures
		public static void ExportFbx(
            GameObject gameObject,
            string folder,
            string name,
            string exePath,
            string texturePath,
            FigureConfiguarionData data,
            int parentJobId = -1)
		{
			bool isFemale = false;
			// Every renderer collected here is exported later. isFemale becomes true when any
			// rebuilt renderer's original name contains "_f_" in any letter case, and it switches
			// blend shape names to their female variants.
			SkinnedMeshRenderer[] objectsToExport = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

			for (int i = 0; i < objectsToExport.Length; i++)
			{
				// Only enabled renderers that sit under a FigureItem and not under an EyeItem get
				// their skeleton rebuilt. All collected renderers are passed along so their bind
				// poses follow the moved bones.
				if (objectsToExport[i].enabled &&
					objectsToExport[i].GetComponentInParent<FigureItem>() != null &&
					objectsToExport[i].GetComponentInParent<EyeItem>() == null)
				{
					// The renderer is renamed to "Body" below, so this check runs first and sees
					// the original name.
					if (objectsToExport[i].name.ToLower().Contains("_f_"))
					{
						isFemale = true;
					}
					// The slot receives the returned renderer, which is the same object, now
					// carrying the extra custom bones and the new root bone.
					objectsToExport[i] = ChangeAvatarPerDefinition(objectsToExport[i], data, objectsToExport.ToList());
				}
			}


			// Counts kept bones only for the log line below.
			int kepeCount = 0;

			foreach( var bone in data.BoneItems)
			{
				if(bone.keep)
				{
					kepeCount++;
				}
			}
			Debug.LogError("Bones: " + data.BoneItems.Count + " keeping: " + (kepeCount));

			// Numbers are written with invariant culture formatting.
			CultureInfo callerCulture = CultureInfo.CurrentCulture;
			// Switching the culture makes the float-to-string concatenations in the
			// ExporterContext writers print a dot as decimal separator. The caller's culture is
			// restored after the converter has run.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// With stdOut false the JSON goes to a temporary file that End later redirects into
			// the converter. With deleteJsonFile false that file stays on disk.
			ExporterContext ctx = new ExporterContext(folder, name, exePath, false, false);
			ctx.texturePath = texturePath;

			foreach (var blendshape in data.BlendshapeItems)
			{
				if (blendshape.keep)
				{
					// The key must match the blend shape name stored in the mesh, because
					// ExportBlendShape looks it up by that name. Example: an item with an empty
					// baseName, maleName "A" and femaleName "B" is keyed as "B" on a female figure
					// and as "A" otherwise.
					string blendshapeName = blendshape.baseName;
					if (string.IsNullOrEmpty(blendshape.baseName))
					{
						blendshapeName = blendshape.maleName;
					}

					if (isFemale && !string.IsNullOrEmpty(blendshape.femaleName))
					{
						blendshapeName = blendshape.femaleName;
					}

					ctx.blendShapes[blendshapeName] = true;

					// The exported label is NewName when it is set, otherwise displayName.
					if (string.IsNullOrEmpty(blendshape.NewName))
					{
						ctx.blendshapeNames[blendshapeName] = blendshape.displayName;
					}
					else
					{
						ctx.blendshapeNames[blendshapeName] = blendshape.NewName;
					}
				}
			}

			// Every configured bone gets an entry in each lookup. pose and exportBone index
			// deletes by transform name, so each transform they visit needs a BoneItem of the same
			// name.
			foreach (var bone in data.BoneItems)
			{
				ctx.deletes[bone.name] = !bone.keep;
				ctx.straighten[bone.name] = bone.Straighten;
				// Each bone's pose is the identity rotation, which pose applies as its local
				// rotation.
				ctx.pose[bone.name] = Quaternion.identity;
				ctx.bonePreRot[bone.name] = bone.preRotation;
				ctx.boneNames[bone.name] = string.IsNullOrEmpty(bone.NewName) ? bone.name : bone.NewName;
			}

			// The whole JSON document is one top-level array of objects.
			ctx.OpenArray();

			foreach (SkinnedMeshRenderer smr in objectsToExport)
			{
				if (!smr.enabled)
				{
					continue;
				}

				// ZeroParents clears the local position and rotation of everything above the root
				// bone, so the world positions written later are relative to the figure's own
				// root. pose then resets and straightens the skeleton.
				Transform rootBone = smr.rootBone;
				ctx.ZeroParents(rootBone.parent);
				pose(rootBone, ctx);

				// Bones are exported here only for renderers attached directly to a FigureItem.
				// exportBone skips transforms that already have an id, so bones shared between
				// renderers are written once.
				if (smr.transform.parent.GetComponent<FigureItem>() != null)
				{
					Debug.Log("exportBone called: " + smr.name + " on root: " + rootBone.name);
					exportBone(rootBone, ctx);
				}
			}

			// This second pass exports the skeletons of renderers whose parent has no FigureItem,
			// whether enabled or not, without posing them first.
			foreach (SkinnedMeshRenderer smr in objectsToExport)
			{
				if (smr.transform.parent.GetComponent<FigureItem>() == null)
				{
					Transform rootBone = smr.rootBone;
					exportBone(rootBone, ctx);
				}
			}

			// Meshes come after all bones so that their clusters can reference bone ids.
			foreach (SkinnedMeshRenderer smr in objectsToExport)
			{
				if (!smr.enabled)
				{
					continue;
				}

                exportSkinnedMesh(smr, ctx, data);
			}

			// The settings object takes the next id after all bones, materials and meshes.
			exportSettings(ctx, data);

			ctx.CloseArray();
			// Closing the writer flushes and releases the JSON file before End hands it to the
			// converter.
			ctx.streamWriter.Close();

			// End blocks until the converter exits, so the FBX is already written when the event
			// fires.
			ctx.End();
			CultureInfo.CurrentCulture = callerCulture;
			// UnZeroParents puts back the saved local positions and rotations of the ancestors
			// zeroed during posing.
			ctx.UnZeroParents();
			if (OnExportComplete != null)
			{
				OnExportComplete(texturePath, parentJobId);
			}
		}

		public static void MapNodeByName(Transform node, Dictionary<string, Transform> map)
		{
			// Walks the tree depth-first. When names repeat, the node visited last wins.
			map[node.name] = node;
			for (int i = 0; i < node.childCount; i++)
			{
				MapNodeByName(node.GetChild(i), map);
			}
		}

		/// <summary>
		/// Rebuilds one renderer's skeleton from the configuration. It creates any missing
		/// "CustomBone" bones, reparents every transform under the root bone as BoneItem.ParentName
		/// says, applies offsets and recomputes bind poses so that the current layout becomes the
		/// rest pose. It renames the renderer's GameObject to "Body" and returns the same renderer.
		/// Every transform under the root bone needs a BoneItem of the same name, because
		/// boneNameToBoneDef is indexed directly below.
		/// </summary>
		public static SkinnedMeshRenderer ChangeAvatarPerDefinition(
            SkinnedMeshRenderer skinnedRenderer
            , FigureConfiguarionData data
            , List<SkinnedMeshRenderer> renderersToReBind = null)
		{
			Debug.LogError("ChangeAvatarPerDefinition");
            skinnedRenderer.name = "Body";
			// origRootBone is the old root's parent; a node without a configured parent is
			// attached there.
			Transform origRootBone = skinnedRenderer.rootBone.parent;
			Transform newRootBone = skinnedRenderer.rootBone;

			//current set of bones
			var currentBones = skinnedRenderer.bones.ToList();

            //bones
			List<BoneItem> newBones = new List<BoneItem>();
			List<Transform> newBoneTransforms = new List<Transform>();

			Dictionary<string, Transform> nameToNewBoneTransforms = new Dictionary<string, Transform>();
			Dictionary<string, Transform> allBonesMap = new Dictionary<string, Transform>();
			Dictionary<string, BoneItem> boneNameToBoneDef = new Dictionary<string, BoneItem>();

			if (renderersToReBind == null)
			{
				renderersToReBind = new List<SkinnedMeshRenderer> { skinnedRenderer };
			}


			//go through bone tree, create any bones we need to create, and assign parents from definition
			foreach (BoneItem bone in data.BoneItems)
			{
				// A custom bone is created only when no bone of the renderer already has its name.
				// A new GameObject starts at the world origin and is attached under the current
				// root bone. It is also appended to the bone list, so its index follows all
				// existing ones.
				if (bone.name.Contains("CustomBone") && !currentBones.Any(b => b != null && b.name == bone.name))
				{
					newBones.Add(bone);
					GameObject newBoneGameObject = new GameObject(bone.name);
					newBoneTransforms.Add(newBoneGameObject.transform);
					newBoneGameObject.transform.SetParent(newRootBone);
					nameToNewBoneTransforms[bone.name] = newBoneGameObject.transform;
					allBonesMap[bone.name] = newBoneGameObject.transform;
					currentBones.Add(newBoneGameObject.transform);
				}

				boneNameToBoneDef[bone.name] = bone;
			}

			// Makes sure the root bone itself is in the node list.
			List<Transform> allNodes = skinnedRenderer.rootBone.GetComponentsInChildren<Transform>().ToList();
			if (!allNodes.Contains(skinnedRenderer.rootBone))
			{
				allNodes.Add(skinnedRenderer.rootBone);
			}
			// Every node is first detached into world space while keeping its world transform. The
			// reparenting below can then run in any order without one move dragging already placed
			// children along.
			foreach (Transform bn in allNodes)
			{
				allBonesMap[bn.name] = bn;
				bn.SetParent(null, true);
			}

			foreach (Transform bn in allNodes)
			{
				BoneItem bone = boneNameToBoneDef[bn.name];
				Transform newParentBone = null;

				// A missing or unknown parent name leaves newParentBone null, which makes this
				// node a root.
				if (!string.IsNullOrEmpty(bone.ParentName))
				{
					allBonesMap.TryGetValue(bone.ParentName, out newParentBone);
				}

				if (newParentBone != null)
				{
					// Custom bones keep their local values, which after detaching equal their
					// world values. A custom bone created above at the world origin therefore
					// lands on its new parent's origin. Other bones keep their world placement.
					if (bn.name.Contains("CustomBone"))
					{
						bn.SetParent(newParentBone, false);
					}
					else
					{
						bn.SetParent(newParentBone, true);
					}
				}
				else
				{
					// When several nodes have no parent, the last one in the list becomes the root
					// bone.
					newRootBone = bn;
					bn.SetParent(origRootBone, true);
				}
			}

			// The mesh is copied and the copy is edited, so the shared mesh asset keeps its bind
			// poses.
			Mesh mesh = MonoBehaviour.Instantiate(skinnedRenderer.sharedMesh);
			skinnedRenderer.sharedMesh = mesh;

			//bind poses
			List<Matrix4x4> bindPoses = mesh.bindposes.ToList();

			foreach (var newBone in newBoneTransforms)
			{
				// Adds one bind pose per created bone, in the same order the bones were appended
				// to currentBones, so the indices line up.
				bindPoses.Add(newBone.worldToLocalMatrix * skinnedRenderer.transform.localToWorldMatrix);
			}
			mesh.bindposes = bindPoses.ToArray();

			skinnedRenderer.bones = currentBones.ToArray();

			Debug.Log("Assigning root bone: " + newRootBone.name);
			skinnedRenderer.rootBone = newRootBone;

			//Put in offsetes according to bakeOutOffsets
			foreach (Transform bone in allNodes)
			{
				BoneItem bonedef = boneNameToBoneDef[bone.name];
				// Offsets no longer than 0.001, and the offsets of bones that are not kept, are
				// ignored. Moving a bone carries its whole subtree with it. Example: a
				// bakeOutOffset of (0, 0.02, 0) raises the bone and its children by 0.02 along the
				// parent's local y axis.
				if (bonedef.bakeOutOffset.magnitude <= (.001f))
				{
					continue;
				}

				if (!bonedef.keep)
				{
					continue;
				}
				Debug.Log("Moving bone: " + bone.name + " => " + bonedef.bakeOutOffset.ToString("F6"));

				bone.transform.localPosition += bonedef.bakeOutOffset;
			}


			//Put in offsets according to nonScaleOffsets

			//nonscaleoffsets just propogates that transformation down until transform is a NonScaleChild
			foreach (var bone in allNodes)
			{
				BoneItem bonedef = boneNameToBoneDef[bone.name];
				// Uses the same thresholds and runs after the bake-out offsets, so a bone can
				// receive both.
				if (bonedef.nonScaleOffset.magnitude <= (.001f))
				{
					continue;
				}

				if (!bonedef.keep)
				{
					continue;
				}
				Debug.Log("Moving bone: " + bone.name + " => " + bonedef.nonScaleOffset.ToString("F6"));

				// Each direct child is moved back by the same local vector. For a bone without
				// rotation or scale this leaves the children at their world positions, so only the
				// bone itself shifts.
				bone.transform.localPosition += bonedef.nonScaleOffset;
				for (int child = 0; child < bone.childCount; child++)
				{
					Transform ch = bone.GetChild(child);
					ch.transform.localPosition -= bonedef.nonScaleOffset;
				}
			}

			Debug.Log("Renderer count: " + renderersToReBind.Count);
			// Rebinding after all moves makes each renderer's current bone layout its bind pose,
			// so the mesh shows in its stored shape with the bones at their new places.
			foreach (var smr in renderersToReBind)
			{
				// Another renderer keeps its own bone list (the same transforms, moved above), which
				// its bone weights index; only this renderer's list gained the new bones.
				var smrBones = (smr == skinnedRenderer) ? currentBones : smr.bones.ToList();
				// The list is sized to the bone count so that each index can be assigned directly.
				bindPoses = new List<Matrix4x4>(new Matrix4x4[smrBones.Count]);
				for (int i = 0; i < smrBones.Count; i++)
				{
					// One bind pose per bone of this renderer, in the order of its bone list.
					bindPoses[i] = smrBones[i].worldToLocalMatrix * smr.transform.localToWorldMatrix;
				}
				smr.bones = smrBones.ToArray();
				smr.sharedMesh.bindposes = bindPoses.ToArray();

			}

			return skinnedRenderer;
		}

		/// <summary>
		/// Returns true when any ancestor, but not the transform itself, carries the given name.
		/// </summary>
		private static bool HasParent(string name, Transform transform)
		{
			while (transform.parent != null)
			{
				if (transform.parent.name == name) return true;
				transform = transform.parent;
			}
			return false;
		}

		/// <summary>
		/// Recursively resets each node's local rotation, can rotate its parent so the bone points
		/// along one world axis, applies the configured pose rotation and then descends into the
		/// children. Because straightening turns the parent, a node can be rotated again after its
		/// own turn, when its single child is straightened.
		/// </summary>
		private static void pose(Transform node, ExporterContext ctx)
		{
			node.localRotation = Quaternion.Euler(0, 0, 0);

			if (!ctx.deletes[node.name])
			{
				Transform parentNode = ctx.resolveParentTransform(node);
				// Straightening applies only to a kept bone with its straighten flag set, and only
				// when its nearest kept ancestor has exactly one child.
				if (parentNode != null && parentNode.childCount == 1 && ctx.straighten[node.name])
				{
					Vector3 boneUpVector = node.position - parentNode.position;


					// The dominant component of the parent-to-bone vector picks the target axis a,
					// keeping its sign. Example: (0.1, -2, 0.3) gives a = (0, -1, 0). When the two
					// largest components tie, a stays zero.
					float absX = Mathf.Abs(boneUpVector.x);
					float absY = Mathf.Abs(boneUpVector.y);
					float absZ = Mathf.Abs(boneUpVector.z);

					Vector3 a = new Vector3(0, 0, 0);

					if (absX > absY && absX > absZ)
					{
						a.x = 1;
						if (boneUpVector.x < 0) a.x = -1;
					}
					else if (absY > absX && absY > absZ)
					{
						a.y = 1;
						if (boneUpVector.y < 0) a.y = -1;
					}
					else if (absZ > absX && absZ > absY)
					{
						a.z = 1;
						if (boneUpVector.z < 0) a.z = -1;
					}

					// Under a hand the z component is dropped before the angle and the rotation
					// axis are computed; a was already chosen from the full vector.
					if (HasParent("rHand", node) || HasParent("lHand", node)) boneUpVector.z = 0;

					Vector3 boneUpNormalized = Vector3.Normalize(boneUpVector);
					Vector3 crossProduct = Vector3.Cross(a, boneUpVector);

					// This is the angle between a and the bone direction. Rotating the parent by
					// its negative about a × direction turns the bone onto a, and 57.29578
					// converts radians to degrees. Example: direction (0.1, 1, 0) gives
					// acos(0.995), about 5.7 degrees.
					float dotProduct = Vector3.Dot(a, boneUpNormalized);

					float acosine = Mathf.Acos(dotProduct);

					float acosineDegrees = acosine * 57.29578f;
					// RotateAround turns the parent about its own position, so the parent stays in
					// place and only its children swing.
					parentNode.RotateAround(parentNode.position, crossProduct, -acosineDegrees);
				}
			}

			Quaternion poseJunk;
			// A node without a pose entry keeps the zero rotation set at the start.
			if (ctx.pose.TryGetValue(node.name, out poseJunk)) node.localRotation = poseJunk;

			for (int i = 0; i < node.childCount; i++)
			{
				pose(node.GetChild(i), ctx);
			}
		}

		/// <summary>
		/// Writes a bone object for each kept transform in depth-first preorder, taking ids from
		/// nodeIdTicket. Deleted bones get no id, but their children are still visited, so those
		/// children name their nearest exported ancestor as parent.
		/// </summary>
		private static void exportBone(Transform node, ExporterContext ctx)
		{
            if (!ctx.nodeIds.ContainsKey(node))
            {
                if (!ctx.deletes[node.name])
                {
                    int nodeId = ++ctx.nodeIdTicket;
                    ctx.nodeIds[node] = nodeId;

                    ctx.OpenObject();

                    ctx.Write("id", nodeId);
                    ctx.Write("type", "bone");
                    ctx.Write("name", ctx.boneNames[node.name]);

                    // resolveParent returns the id of the nearest ancestor already written, or 0
                    // when there is none, and then the parent key is left out. Preorder visits
                    // ancestors before descendants.
                    int parentId = ctx.resolveParent(node);
                    if (parentId != 0)
                    {
                        ctx.Write("parent", parentId);
                    }

                    // Writes the world position, measured while ExportFbx has the figure's
                    // ancestors zeroed.
                    ctx.Write("pos", node.position);
                    ctx.Write("preRot", ctx.bonePreRot[node.name]);
                    ctx.CloseObject();
                }
            }

            for (int i = 0; i < node.childCount; i++) {
                exportBone(node.GetChild(i), ctx);
            }
        }

        /// <summary>
        /// Writes a settings object with its own id and the texture-embedding flag.
        /// </summary>
        private static void exportSettings(ExporterContext ctx, FigureConfiguarionData data)
        {
            int settingsId = ++ctx.nodeIdTicket;
            ctx.OpenObject();

            ctx.Write("id", settingsId);
            ctx.Write("type", "settings");
            ctx.Write("name", "Settings");
            ctx.Write("embed", data.SettingData.EmbedTextures);


            ctx.CloseObject();
        }

        //also write out bone clusters and blendshapes
		private static void exportSkinnedMesh(SkinnedMeshRenderer smr, ExporterContext ctx, FigureConfiguarionData data)
        {
			// Writes a renderer only once: its materials, a skinmesh object, one cluster per
			// exported bone and then one object per selected blend shape. Materials come first so
			// that the submesh list can look up their ids.
			if (ctx.nodeIds.ContainsKey(smr))
				return;
			for (int k = 0; k < smr.sharedMaterials.Length; k++)
				exportMaterial(smr, smr.sharedMaterials[k], ctx, data);

			int nodeId;
			nodeId = ++ctx.nodeIdTicket;
			ctx.nodeIds[smr] = nodeId;

			// BakeMesh captures the renderer's current pose, so vertices and normals are posed,
			// while uvs and triangles come from the shared mesh.
			Mesh mesh = new Mesh();
			mesh.name = "ExportMesh";

			smr.BakeMesh(mesh);
			ctx.OpenObject();

			ctx.Write("id", nodeId);
			ctx.Write("type", "skinmesh");
			ctx.Write("name", smr.name);

			ctx.Write("vertices", mesh.vertices);
			ctx.Write("normals", mesh.normals);
			ctx.Write("uvs", smr.sharedMesh.uv);

			ctx.OpenMemberArray("submeshes");

			List<int> submeshIndex = new List<int>();

			// Expects at least as many shared materials as submeshes. A submesh whose material has
			// _Color with alpha 0, or which has no triangles, is left out, and the materials list
			// stays parallel to the submeshes actually written.
			for (int i = 0; i < smr.sharedMesh.subMeshCount; i++)
			{
				Material mtl = smr.sharedMaterials[i];
				if (mtl.HasProperty("_Color") && mtl.color[3] == 0f)
				{
					continue;
				}

				int[] triangles = smr.sharedMesh.GetTriangles(i);

				if (triangles.Length > 0)
				{
					ctx.Write(triangles);
					submeshIndex.Add(ctx.nodeIds[smr.sharedMaterials[i]]);
				}
			}

			ctx.CloseMemberArray();

			ctx.Write("materials", submeshIndex.ToArray());
			ctx.CloseObject();

            // weightIndicesPerBone[b] and weightsPerBone[b] list the vertices that bone index b
            // influences and their weights. Vertices are scanned in order, so each list is sorted
            // by vertex index, which the merge below relies on.
            Transform[] bonesToAdd = smr.bones;
            List<int>[] weightIndicesPerBone = new List<int>[bonesToAdd.Length];
            List<float>[] weightsPerBone = new List<float>[bonesToAdd.Length];
            for (int i = 0; i < bonesToAdd.Length; i++)
            {
                weightIndicesPerBone[i] = new List<int>();
                weightsPerBone[i] = new List<float>();
            }
            BoneWeight[] boneWeights = smr.sharedMesh.boneWeights;

            //Collecting list of bones and destructuring it columnwise so we have cluster to bone/weight pairs
            for (int i = 0; i < boneWeights.Length; i++)
            {
                BoneWeight weight = boneWeights[i];
                // Zero weights and negative indices are skipped. Example: vertex 7 with boneIndex0
                // 2 at 0.75 and boneIndex1 5 at 0.25 adds (7, 0.75) to bone 2 and (7, 0.25) to
                // bone 5.
                if (weight.boneIndex0 >= 0 && weight.weight0 > 0)
                {
                    weightIndicesPerBone[weight.boneIndex0].Add(i);
                    weightsPerBone[weight.boneIndex0].Add(weight.weight0);
                }

                if (weight.boneIndex1 >= 0 && weight.weight1 > 0)
                {
                    weightIndicesPerBone[weight.boneIndex1].Add(i);
                    weightsPerBone[weight.boneIndex1].Add(weight.weight1);
                }

                if (weight.boneIndex2 >= 0 && weight.weight2 > 0)
                {
                    weightIndicesPerBone[weight.boneIndex2].Add(i);
                    weightsPerBone[weight.boneIndex2].Add(weight.weight2);
                }

                if (weight.boneIndex3 >= 0 && weight.weight3 > 0)
                {
                    weightIndicesPerBone[weight.boneIndex3].Add(i);
                    weightsPerBone[weight.boneIndex3].Add(weight.weight3);
                }
            }

            // Maps each exported bone's id back to its slot in this renderer's bone array.
            Dictionary<int, int> nodeIdToIndex = new Dictionary<int, int>();
            for (int i = 0; i < bonesToAdd.Length; i++)
            {
                int id = 0;
                if (ctx.nodeIds.TryGetValue(bonesToAdd[i], out id))
                {
					nodeIdToIndex[id] = i;
                }
            }

            //Weights of bones that are not exported go to their exported parent
            for (int i = 0; i < weightIndicesPerBone.Length; i++)
            {
                var indexList = weightIndicesPerBone[i];
                var weightList = weightsPerBone[i];

                var boner = bonesToAdd[i];

                if (indexList.Count == 0)
                {
                    continue;
                }

                // A bone without an id hands its weights to the nearest exported ancestor found by
                // resolveParent. That ancestor must also be in this renderer's bone list for the
                // index lookup to succeed.
                if (!ctx.nodeIds.ContainsKey(boner))
                {
					int parentId = ctx.resolveParent(boner);
					int parentBoneIndex = nodeIdToIndex[parentId];

					var parentWeightIndices = weightIndicesPerBone[parentBoneIndex];
					var parentVertexWeights = weightsPerBone[parentBoneIndex];

					int parentListIterator = 0;

					//Merge two ordered lists
					for (int j = 0; j < indexList.Count; j++)
					{
						int vertexIndex = indexList[j];
						float vertexWeight = weightList[j];

						bool found = false;
						// Both lists are ascending, so the parent iterator only moves forward. A
						// matching vertex adds its weight to the parent's entry; otherwise the
						// vertex is inserted before the first larger index. Example: parent [3, 9]
						// and child [5, 9] give parent [3, 5, 9], with the child's weight added at
						// vertex 9.
						for (; parentListIterator < parentWeightIndices.Count; parentListIterator++)
						{
							if (parentWeightIndices[parentListIterator] == vertexIndex)
							{
								parentVertexWeights[parentListIterator] += vertexWeight;
								found = true;
								break;
							}

							if (parentWeightIndices[parentListIterator] > vertexIndex)
							{
								break;
							}
						}

						if (!found)
						{
							parentWeightIndices.Insert(parentListIterator, vertexIndex);
							parentVertexWeights.Insert(parentListIterator, vertexWeight);
						}
					}
				}
			}

			// Only bones with an id get a cluster, written as a flat list of vertex index and
			// weight pairs. An exported bone with no vertices still gets a cluster, with an empty
			// list.
			for (int bonesCounter = 0; bonesCounter < weightIndicesPerBone.Length; bonesCounter++)
            {
                var indexList = weightIndicesPerBone[bonesCounter];
                var weightList = weightsPerBone[bonesCounter];

                var boner = bonesToAdd[bonesCounter];
                if (!ctx.nodeIds.ContainsKey(boner))
                {
					continue;
                }

				ctx.OpenObject();
				ctx.Write("type", "cluster");
				ctx.Write("name", boner.name);
				ctx.Write("skin", nodeId);
				ctx.Write("bone", ctx.nodeIds[boner]);
				ctx.OpenMemberArray("weights");

				for (int i = 0; i < indexList.Count; i++)
				{
					ctx.Write(indexList[i]);
					ctx.Write(weightList[i]);
				}

				ctx.CloseMemberArray();
				ctx.CloseObject();
			}

            //Write the blendshapes.
			{
				// Exports only the first frame of each blend shape listed in the context, under
				// its configured name.
				for (int k = 0; k < smr.sharedMesh.blendShapeCount; k++)
				{
					var name = smr.sharedMesh.GetBlendShapeName(k);
					if (!ctx.ExportBlendShape(name))
					{
						continue;
					}

					int vertexCount = smr.sharedMesh.vertexCount;
					Vector3[] vertices = new Vector3[vertexCount];
					smr.sharedMesh.GetBlendShapeFrameVertices(k, 0, vertices, null, null);


					ctx.OpenObject();
					ctx.Write("type", "blendshape");
					ctx.Write("name", ctx.blendshapeNames[name]);
					ctx.Write("skin", nodeId);
					ctx.OpenMemberArray("deltas");

					for (int deltaVertexIndex = 0; deltaVertexIndex < vertices.Length; deltaVertexIndex++)
					{
						// Deltas with squared length above 0.000001, that is length above 0.001,
						// are written as flat groups of vertex index, x, y and z.
						if (vertices[deltaVertexIndex].sqrMagnitude > 0.000001f)
						{
							ctx.Write(deltaVertexIndex);
							ctx.Write(vertices[deltaVertexIndex].x);
							ctx.Write(vertices[deltaVertexIndex].y);
							ctx.Write(vertices[deltaVertexIndex].z);
						}
					}

					ctx.CloseMemberArray();
					ctx.CloseObject();
				}
			}
		}

        /// <summary>
        /// Writes each material once, with its color when it has _Color and one file path for each
        /// configured map type that has a texture.
        /// </summary>
        private static void exportMaterial(SkinnedMeshRenderer smr, Material material, ExporterContext ctx, FigureConfiguarionData data)
		{
            if (ctx.nodeIds.ContainsKey(material)) return;

			int materialId;
			materialId = ++ctx.nodeIdTicket;
			ctx.nodeIds[material] = materialId;
			ctx.OpenObject();

			ctx.Write("id", materialId);
			ctx.Write("type", "material");
			ctx.Write("name", material.name);

            if (material.HasProperty("_Color"))
            {
                ctx.Write("color", material.color);
            }

			// Renderers whose names contain "_leye" or "_reye" always use the texture's own name.
			bool isAccessory = smr.name.ToLower().Contains("_leye") || smr.name.ToLower().Contains("_reye");

			//Exports all maps as their texture name, or as region group plus map type name when names are simplified
			foreach (MaterialMapTypeData materialMapData in data.SettingData.MaterialMapTypes)
			{
                if (material.HasProperty(materialMapData.Type) && material.GetTexture(materialMapData.Type) != null)
                {
					string file;
					// Simplified names join the region group of the enclosing CompoundItem with
					// the short name that SettingsData.MatTypeNameMap gives the property. Example:
					// group "X" and short name "Y" give texturePath/XY.png.
					if (!isAccessory && data.SettingData.SimplifyNames)
					{
						CompoundItem compoundItem = smr.gameObject.GetComponentInParent<CompoundItem>();
						string regionGroup = compoundItem.GetHELRegionGroup();
						string mapType = materialMapData.Type;
						file = ctx.texturePath + "/" + regionGroup + SettingsData.MatTypeNameMap[mapType] + ".png";
					}
					else
					{
						file = ctx.texturePath + "/" + material.GetTexture(materialMapData.Type).name + ".png";
					}

					ctx.Write(materialMapData.Type, file);
				}
			}

			ctx.CloseObject();
		}

		/// <summary>
		/// Reads a PNG from disk into a new texture, or returns null when no file exists at the
		/// path.
		/// </summary>
		private static Texture2D LoadPNG(string filePath)
		{

			Texture2D tex = null;
			byte[] fileData;

			if (System.IO.File.Exists(filePath))
			{
				fileData = System.IO.File.ReadAllBytes(filePath);
				tex = new Texture2D(2, 2);
				tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.
			}
			return tex;
		}

		/// <summary>
		/// Returns true only when bone is a proper ancestor of root. The first loop returns false
		/// as soon as root is found above bone.
		/// </summary>
		private static bool isAncestor(Transform root, Transform bone)
		{
			Transform rootParent = bone;
			while (rootParent != null)
			{
				if (rootParent.parent == root) return false;
				rootParent = rootParent.parent;
			}

			rootParent = root;
			while (rootParent != null)
			{
				if (rootParent.parent == bone) return true;
				rootParent = rootParent.parent;
			}

			return false;
		}

		/// <summary>
		/// Holds all state for one export: the output stream, ids, per-bone and per-blend-shape
		/// options keyed by name, saved ancestor transforms and the comma stack.
		/// </summary>
		private class ExporterContext
		{
			public StreamWriter streamWriter { get; internal set; }
			public string FbxFolderPath { get; internal set; }
			public string FbxName { get; internal set; }
			public string Jsonfilepath { get; internal set; }
			public string Fbxfilepath { get; internal set; }
			private bool shouldDeleteJsonFile = false;
			private string theExecutablePath;
			private System.Diagnostics.Process process;
			public string texturePath;
			public static string[] extensions = new[] { ".jpg", ".png" };

			/// <summary>
			/// Ids start at 1 because each is taken with a pre-increment; 0 is what resolveParent
			/// returns for no parent.
			/// </summary>
			public int nodeIdTicket = 0;
			/// <summary>
			/// Keyed by transform, renderer or material; an entry here means the object was already
			/// written.
			/// </summary>
			public Dictionary<UnityEngine.Object, int> nodeIds = new Dictionary<UnityEngine.Object, int>();
			public Dictionary<string, bool> deletes = new Dictionary<string, bool>();
			public Dictionary<string, bool> straighten = new Dictionary<string, bool>();
			public Dictionary<string, Quaternion> pose = new Dictionary<string, Quaternion>();
			public Dictionary<string, bool> blendShapes = new Dictionary<string, bool>();
			/// <summary>
			/// Keeps one counter per open array or object, counting the items written at that
			/// depth. A count above 0 means the next item needs a comma, and the depth sets the
			/// indent.
			/// </summary>
			public List<int> stack = new List<int>();

			public Dictionary<Transform, PosAndRot> zeroParents = new Dictionary<Transform, PosAndRot>();

			public Dictionary<string, string> blendshapeNames = new Dictionary<string, string>();
			public Dictionary<string, string> boneNames = new Dictionary<string, string>();
			public Dictionary<string, Vector3> bonePreRot = new Dictionary<string, Vector3>();

            public ExporterContext(string fbxFolderPath, string fbxName, string executablePath, bool stdOut = false, bool deleteJsonFile = true)
            {
                FbxFolderPath = fbxFolderPath;
                FbxName = fbxName;
                shouldDeleteJsonFile = deleteJsonFile;

                //The converter the .json data is fed to, to get .fbx data
                theExecutablePath = executablePath;
                // The base counter stands for the document level and must exist before the first
                // OpenArray reads the last entry.
                stack.Add(0);

                Directory.CreateDirectory(fbxFolderPath);
                // Example: folder "out" and name "fig" give out/fig.fbx and out/fig_tmp.json.
                Fbxfilepath = fbxFolderPath + "/" + fbxName + ".fbx";
                Jsonfilepath = fbxFolderPath + "/" + fbxName + "_tmp.json";

                // When stdOut is true, the JSON goes straight into the converter's standard input.
                // ExportFbx passes false.
                if (!stdOut)
                {
                    streamWriter = new StreamWriter(Jsonfilepath);
                }
                else
                {
                    process = new System.Diagnostics.Process();

                    // The converter is started with the FBX path as its argument and its standard
                    // input redirected, and that input stream then serves as the writer.
                    process.StartInfo.FileName = Paths.QuoteShellArg(executablePath);
                    process.StartInfo.Arguments = Paths.QuoteShellArg(Fbxfilepath);

                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardInput = true;
                    process.Start();

                    streamWriter = process.StandardInput;
                }
            }

			/// <summary>
			/// Runs the converter with the FBX path as argument and the JSON file as standard
			/// input, then waits for it to exit. The writer must already be closed so that the file
			/// is complete.
			/// </summary>
			public void End()
			{
				string cmdfile = "CMD.exe";

				// The converter reads the JSON through shell input redirection. Outside Windows
				// the same string, minus its leading "/C ", is passed to sh -c.
				string args = "/C " + Paths.QuoteShellArg(theExecutablePath) + " " + Paths.QuoteShellArg(Fbxfilepath) + " < " + Paths.QuoteShellArg(Jsonfilepath);

				Debug.LogError("args: " + args);
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				process.StartInfo.FileName = cmdfile;
				process.StartInfo.Arguments = args;
				// Where there is no CMD.exe (Linux, macOS) the same command line runs through sh.
				if (!OperatingSystem.IsWindows()) { process.StartInfo.FileName = "/bin/sh"; process.StartInfo.Arguments = ""; process.StartInfo.ArgumentList.Add("-c"); process.StartInfo.ArgumentList.Add(args.Substring(3)); }
				process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				process.StartInfo.CreateNoWindow = true;

				process.Start();

				process.WaitForExit();

                //this will delete the json when were done with it
                if (shouldDeleteJsonFile) {
                    File.Delete(Jsonfilepath);
                }
            }

            /// <summary>
            /// Saves, then zeroes, the local position and rotation of this transform and every
            /// ancestor above it. A transform that is already saved stops the walk, so the first
            /// saved values are the ones restored.
            /// </summary>
            public void ZeroParents(Transform transform)
            {
                if (transform == null || zeroParents.ContainsKey(transform))
                    return;

                //untransformed position and rotation
                zeroParents[transform] = new PosAndRot()
                {
                    t = transform.localPosition,
                    r = transform.localRotation
                };
                transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;

                ZeroParents(transform.parent);
            }

            /// <summary>
            /// Puts back every saved local position and rotation; the saved map is not cleared.
            /// </summary>
            public void UnZeroParents()
            {
                foreach (var kvp in zeroParents)
                {
                    kvp.Key.localPosition = kvp.Value.t;
                    kvp.Key.localRotation = kvp.Value.r;
                }
            }

            /// <summary>
            /// Like every opener, writes a comma first when its level already has an item, then
            /// pushes a fresh counter.
            /// </summary>
            public void OpenArray()
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                streamWriter.WriteLine("[");
                stack.Add(0);
            }

            /// <summary>
            /// Like every closer, pops the counter and counts the finished container as one item of
            /// the enclosing level.
            /// </summary>
            public void CloseArray()
            {
                stack.RemoveAt(stack.Count - 1);
                stack[stack.Count - 1]++;

                PrintIndent();
                streamWriter.WriteLine("]");
            }

            public void OpenObject()
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                streamWriter.WriteLine("{");
                stack.Add(0);
            }

            public void CloseObject()
            {
                stack.RemoveAt(stack.Count - 1);
                stack[stack.Count - 1]++;

                PrintIndent();
                streamWriter.WriteLine("}");
            }

            /// <summary>
            /// Writes one space per open level above the document level.
            /// </summary>
            public void PrintIndent()
            {
                string indent = "";
                for (int i = 1; i < stack.Count; i++) indent += " ";
                streamWriter.Write(indent);
            }

            /// <summary>
            /// Bare values go inside an open array on the current line, without indent or newline.
            /// Example: after an earlier item, writing 3 and then 0.5 adds ",3,0.5".
            /// </summary>
            public void Write(float value)
            {
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                // Numbers are written with invariant culture formatting.
                streamWriter.Write(value.ToString(CultureInfo.InvariantCulture));
                stack[stack.Count - 1]++;
            }

            public void Write(int value)
            {
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                streamWriter.Write("" + value);
                stack[stack.Count - 1]++;
            }

            /// <summary>
            /// The string is written between quotes exactly as given.
            /// </summary>
            public void Write(string key, string value)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                streamWriter.WriteLine("\"" + key + "\" : \"" + value + "\"");
                stack[stack.Count - 1]++;
            }

            /// <summary>
            /// The value is converted by concatenation, which formats with the current culture;
            /// ExportFbx switches that to invariant for the export.
            /// </summary>
            public void Write(string key, float value)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                streamWriter.WriteLine("\"" + key + "\" : " + value + "");
                stack[stack.Count - 1]++;
            }


            /// <summary>
            /// A keyed array is written on one line and counts as a single item of the current
            /// level.
            /// </summary>
            public void Write(string key, int[] values)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

                streamWriter.Write("\"" + key + "\" : [");


                for (int i = 0; i < values.Length; i++)
                {
                    string write = "";
                    if (i != 0) write += ",";

                    write += values[i];
                    streamWriter.Write(write);
                }
                streamWriter.WriteLine("]");
                stack[stack.Count - 1]++;
            }

            public void Write(string key, Vector2 value)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

                string write = "" + value.x + "," + value.y;
                streamWriter.WriteLine("\"" + key + "\" : [" + write + "]");

                stack[stack.Count - 1]++;
            }

            public void Write(string key, Vector3 value)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

                // Components are separated by commas, with a space before z. Example: (1, 2, 3)
                // becomes [1,2, 3].
                string write = "" + value.x + "," + value.y + ", " + value.z;
                streamWriter.WriteLine("\"" + key + "\" : [" + write + "]");

                stack[stack.Count - 1]++;
            }

            public void Write(string key, Color value)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

                string write = "" + value.r + "," + value.g + ", " + value.b + ", " + value.a;
                streamWriter.WriteLine("\"" + key + "\" : [" + write + "]");

                stack[stack.Count - 1]++;
            }


            /// <summary>
            /// Writes an unkeyed array inside an open member array, as used for each submesh's
            /// triangles.
            /// </summary>
            public void Write(int[] values)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

                streamWriter.Write("[");

                for (int i = 0; i < values.Length; i++)
                {
                    string write = "";
                    if (i != 0) write += ",";

                    write += values[i];
                    streamWriter.Write(write);
                }
                streamWriter.WriteLine("]");
                stack[stack.Count - 1]++;
            }

			public void Write(string key, float[] values)
			{
				PrintIndent();
				if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

				streamWriter.Write("\"" + key + "\" : [");

				for (int i = 0; i < values.Length; i++)
				{
					string write = "";
					if (i != 0) write += ",";

					write += values[i];
					streamWriter.Write(write);
				}
				streamWriter.WriteLine("]");
				stack[stack.Count - 1]++;
			}

			public void Write(string key, Vector2[] values)
			{
				PrintIndent();
				if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

				streamWriter.Write("\"" + key + "\" : [");

				for (int i = 0; i < values.Length; i++)
				{
					string write = "";
					if (i != 0) write += ",";
					write += values[i].x + "," + values[i].y;

					streamWriter.Write(write);
				}
				streamWriter.WriteLine("]");
				stack[stack.Count - 1]++;

			}

			/// <summary>
			/// The vectors are flattened: each one contributes its x, y and z in a row, so n
			/// vectors give 3n numbers.
			/// </summary>
			public void Write(string key, Vector3[] values)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");

                streamWriter.Write("\"" + key + "\" : [");

                for (int i = 0; i < values.Length; i++)
                {
                    string write = "";
                    if (i != 0) write += ",";
                    write += values[i].x + "," + values[i].y + "," + values[i].z;

                    streamWriter.Write(write);
                }
                streamWriter.WriteLine("]");
                stack[stack.Count - 1]++;
            }

            public void Write(string key, int value)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                streamWriter.WriteLine("\"" + key + "\" : " + value + "");
                stack[stack.Count - 1]++;
            }

            public void Write(string key, bool value)
            {
                PrintIndent();
                if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
                if (value) streamWriter.WriteLine("\"" + key + "\" : true");
                else streamWriter.WriteLine("\"" + key + "\" : false");
                stack[stack.Count - 1]++;
            }

			/// <summary>
			/// Opens a keyed array that the following bare values or unkeyed arrays fill; it must
			/// be paired with CloseMemberArray.
			/// </summary>
			public void OpenMemberArray( string key )
			{
				PrintIndent();
				if (stack[stack.Count - 1] > 0) streamWriter.Write(",");
				streamWriter.WriteLine("\"" + key + "\" : [");
				stack.Add(0);
			}

            public void CloseMemberArray()
            {
                stack.RemoveAt(stack.Count - 1);
                stack[stack.Count - 1]++;

                PrintIndent();
                streamWriter.WriteLine("]");
            }

            /// <summary>
            /// Walks up from the parent and returns the id of the first ancestor that has been
            /// written, or 0 when none has.
            /// </summary>
            public int resolveParent(Transform transform)
            {
                while (transform.parent != null)
                {
                    int val = 0;
                    if (nodeIds.TryGetValue(transform.parent, out val))
                        return val;
                    transform = transform.parent;
                }
                return 0;
            }

			/// <summary>
			/// Returns the nearest ancestor whose name is configured as kept. Ancestors with
			/// unknown names are passed over, like deleted ones.
			/// </summary>
			public Transform resolveParentTransform(Transform transform)
            {
                while (transform.parent != null)
                {
					if (deletes.ContainsKey(transform.parent.name) && !deletes[transform.parent.name]) {
						return transform.parent;
					}

					//Traverse up the tree until we find a bone to keep
					transform = transform.parent;
                }

                return null;
            }

			/// <summary>
			/// Returns true only for names that ExportFbx added from kept configuration items.
			/// </summary>
			public bool ExportBlendShape(string name)
            {
                return blendShapes.ContainsKey(name);
            }
        }

        /// <summary>
        /// Stores the saved local position t and rotation r of one ancestor zeroed by ZeroParents.
        /// </summary>
        private class PosAndRot
        {
            public Vector3 t;
            public Quaternion r;
        }
    }

}
