/*
 * Compares, links and stores rig data for the Bradaza asset layer. RigUtils.CompareRigs matches
 * the bones of two RigItems by GUID first and by name second. Its CompareRigsResult then drives
 * TransferRigData, which either copies rig_a's identity onto identical rigs or relinks the matched
 * bones and flags the extra ones as supplemental, and in both cases rebuilds the destination
 * Skeleton. RigTarget keeps a transform graph built from a rig, optionally with one target
 * applied. WeightsLoadJob waits on a record fetch and hands back the fetched weights container,
 * and PrimitiveSchematicContainer wraps one protobuf schematic message for file and byte round
 * trips.
 */
using Bradaza;
using Bradaza.Asset;
using WelsaDex.Primitives;
using Google.Protobuf;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Asset {
	/// <summary>
	/// Snapshot of a rig's transform graph. Each constructor picks a BuildHierarchyMapFromRig
	/// overload by its inputs: the bare rig, a rig with a target, or an existing RigTarget or graph
	/// as the base. The first three constructors also copy the rig id, while the graph-only one
	/// leaves rigId unassigned.
	/// </summary>
	[Serializable]
	public class RigTarget
	{
		public string rigId;
		/// <summary>
		/// SerializeField lets Unity serialize this internal field together with the public rigId.
		/// </summary>
		[SerializeField]
		internal Utils.BradazaTransformGraph graph;

		internal RigTarget(PrimitiveRig primitiveRig)
		{
			this.graph = Utils.BradazaTransform.BuildHierarchyMapFromRig(primitiveRig);
			this.rigId = primitiveRig.Id;
		}

		internal RigTarget(PrimitiveRig rig, PrimitiveRigTarget rigTarget)
		{
			this.graph = Utils.BradazaTransform.BuildHierarchyMapFromRig(rig, rigTarget);
			this.rigId = rig.Id;
		}

		internal RigTarget(RigTarget rigTargetBase, PrimitiveRigTarget rigTarget)
		{
			this.graph = Utils.BradazaTransform.BuildHierarchyMapFromRig(rigTargetBase, rigTarget);
			this.rigId = rigTargetBase.rigId;
		}

		internal RigTarget(Utils.BradazaTransformGraph sourceGraph, PrimitiveRigTarget rigTarget)
		{
			this.graph = Utils.BradazaTransform.BuildHierarchyMapFromRig(sourceGraph, rigTarget);
		}
	}

	[ExecuteInEditMode]
	public static class RigUtils
	{
		/// <summary>
		/// Here src means rig_a and dst means rig_b of CompareRigs. NotInDst holds rig_a bones with
		/// no match in rig_b, NotInSrc holds rig_b bones with no match in rig_a, and InSrc holds
		/// the rig_b bones that matched a rig_a bone.
		/// </summary>
		public struct CompareRigsResult
		{
			public bool IdenticalByName;
			public bool IdenticalByID;

			public bool CompatibleRootByName;
			public bool CompatibleRootByID;

			public List<BoneItem> NotInSrc;
			public List<BoneItem> NotInDst;
			public List<BoneItem> InSrc;

			public BoneItem RootBoneSrc;
			public BoneItem RootBoneDst;

			/// <summary>
			/// Sum of world-space distances between each rig_a bone and its match. Two matches 0.1
			/// and 0.25 apart give 0.35.
			/// </summary>
			public float Drift;

			public bool IsSupplemental
			{
				get
				{
					return InSrc.Count > 0 && NotInSrc.Count > 0;
				}
			}

			/// <summary>
			/// Only the root is checked: rig_b must contain rig_a's root bone by GUID or by name,
			/// whatever happens to the other bones.
			/// </summary>
			public bool IsCompatible
			{
				get
				{
					return CompatibleRootByName || CompatibleRootByID;
				}

			}

			public bool IsIdentical
			{
				get
				{
					return IdenticalByName || IdenticalByID;
				}
			}

			public void Debug()
			{
				UnityEngine.Debug.Log("Identical: " + IsIdentical + " Compatible: " + IsCompatible + " Supplemental: " + IsSupplemental
							 + " Drift: " + Drift + " In Src: " + InSrc.Count + " Supplemental Count: " + NotInSrc.Count);
				if (IsSupplemental)
				{
					foreach (var s in NotInSrc)
					{
						UnityEngine.Debug.Log(s.BradazaName);
					}
				}
			}
		}

		/// <summary>
		/// The identical flags start true and are cleared by any bone, in either walk, that lacks a
		/// counterpart under that key. IdenticalByID therefore needs every GUID on both sides to
		/// match. Drift accumulates only during the first walk.
		/// </summary>
		public static CompareRigsResult CompareRigs(RigItem rig_a, RigItem rig_b)
		{
			var result = new CompareRigsResult();
			result.IdenticalByName = true;
			result.IdenticalByID = true;


			result.CompatibleRootByName = true;
			result.CompatibleRootByID = true;

			result.NotInSrc = new List<BoneItem>();
			result.NotInDst = new List<BoneItem>();
			result.InSrc = new List<BoneItem>();

			foreach (BoneItem bone in rig_a.Skeleton.Values)
			{
				var destBoneByID = rig_b.GetBoneItemByGuid(bone.BradazaGuid);
				var destBoneByName = rig_b.GetBoneItemByName(bone.BradazaName);
				if (destBoneByID == null)
				{
					result.IdenticalByID = false;
				}
				if (destBoneByName == null)
				{
					result.IdenticalByName = false;
				}
				if (destBoneByID == null && destBoneByName == null)
				{
					result.NotInDst.Add(bone);
					continue;
				}

				// A GUID match wins over a name match when both exist.
				BoneItem foundBone = destBoneByID != null ? destBoneByID : destBoneByName;
				result.InSrc.Add(foundBone);

				result.Drift += (bone.transform.position - foundBone.transform.position).magnitude;
			}

			foreach (BoneItem bone in rig_b.Skeleton.Values)
			{
				var alreadyFoundByID = rig_a.GetBoneItemByGuid(bone.BradazaGuid);
				var alreadyFoundByName = rig_a.GetBoneItemByName(bone.BradazaName);
				if (alreadyFoundByID == null)
				{
					result.IdenticalByID = false;
				}
				if (alreadyFoundByName == null)
				{
					result.IdenticalByName = false;
				}

				// The second walk only collects rig_b-only bones and adds nothing to InSrc or
				// Drift.
				if (alreadyFoundByID == null && alreadyFoundByName == null)
				{
					result.NotInSrc.Add(bone);
				}
			}

			// RootBoneGO must carry a BoneItem, or the GUID and name reads below throw.
			result.RootBoneSrc = rig_a.RootBoneGO.GetComponent<BoneItem>();
			result.RootBoneDst = rig_b.RootBoneGO.GetComponent<BoneItem>();
			// rootNameCheck holds the GUID lookup and rootIdCheck the name lookup; each is
			// assigned to the flag that matches its actual lookup.
			var rootNameCheck = rig_b.GetBoneItemByGuid(result.RootBoneSrc.BradazaGuid);
			var rootIdCheck = rig_b.GetBoneItemByName(result.RootBoneSrc.BradazaName);
			result.CompatibleRootByID = rootNameCheck != null;
			result.CompatibleRootByName = rootIdCheck != null;

			return result;
		}

		/// <summary>
		/// Gives rig_b rig_a's rig GUID, then copies each bone's GUID and parentRig, pairing bones
		/// by name only. A bone with no name match keeps its old GUID and only logs a warning.
		/// </summary>
		public static void DuplicateRigInfo(RigItem rig_a, RigItem rig_b)
		{
			rig_b.BradazaGuid = rig_a.BradazaGuid;
			foreach (BoneItem bone in rig_a.Skeleton.Values)
			{
				var match = rig_b.GetBoneItemByName(bone.BradazaName);
				if (match == null)
				{
					Debug.LogWarning("Unable to locate matching bone in rig b for bone a: " + bone.name);
					continue;
				}
				rig_b.GetBoneItemByName(bone.BradazaName).BradazaGuid = bone.BradazaGuid;
				// An empty source parentRig falls back to rig_b's GUID, which was already set to
				// rig_a's GUID above.
				rig_b.GetBoneItemByName(bone.BradazaName).parentRig = string.IsNullOrEmpty(bone.parentRig) ? rig_b.BradazaGuid : bone.parentRig;
			}
			// The Skeleton is regathered only after all GUIDs are rewritten, so it is rebuilt from
			// bones that already carry their new values.
			rig_b.Skeleton.Clear();
			rig_b.GatherBones();
		}
		/// <summary>
		/// Method to duplicate/overlay rigs
		/// </summary>
		public static bool TransferRigData(RigItem rig_a, RigItem rig_b, CompareRigsResult comparison)
		{
			// Expects a comparison from CompareRigs(rig_a, rig_b). Incompatible roots return with
			// no change, and identical rigs take the DuplicateRigInfo path without setting
			// SourceRigId.
			if (!comparison.IsCompatible)
			{
				Debug.LogWarning("Rigs are not compatible, skipping transfer");
				return false;
			}
			if (comparison.IsIdentical)
			{
				DuplicateRigInfo(rig_a, rig_b);
				return true;
			}
			// On partial overlap, rig_b keeps its own rig GUID and records rig_a's as its source,
			// while its matched bones adopt rig_a's bone GUIDs.
			rig_b.SourceRigId = rig_a.BradazaGuid;
			//enumerate if bone by guid exists in rig_a, otherwise transfer by name
			foreach (var bone in comparison.InSrc)
			{
				// For a bone matched by GUID this rewrite leaves the value unchanged; it only
				// matters for bones matched by name.
				var bone_by_Guid = rig_a.GetBoneItemByGuid(bone.BradazaGuid);

				if (bone_by_Guid == null)
					bone_by_Guid = rig_a.GetBoneItemByName(bone.BradazaName);

				// Returning false here leaves the bones handled so far already rewritten and the
				// Skeleton not rebuilt.
				if (bone_by_Guid == null)
				{
					Debug.LogError("Can't locate a bone that is supposed to be here: " + bone.BradazaName + " from source rig");
					return false;
				}
				bone.BradazaGuid = bone_by_Guid.BradazaGuid;

			}
			foreach (var bone in comparison.NotInSrc)
			{
				bone.IsSupplemental = true;
			}

			rig_b.Skeleton.Clear();
			rig_b.GatherBones();
			return true;

		}

		public static void TriggerRigDiscovery()
		{
			// FindObjectsOfType returns only active objects, so inactive MeshItems are skipped.
			var meshItems = GameObject.FindObjectsOfType<MeshItem>();
			foreach (var meshItem in meshItems) meshItem.DiscoverRig();
		}

		/// <summary>
		/// Returns the indices into _smr.bones that no vertex weight above float.Epsilon
		/// references, and logs each one. For example, three bones with every weight on indices 0
		/// and 2 return [1]. Only the four-weight boneWeights of sharedMesh are read.
		/// </summary>
		public static List<int> CheckForNullInfluence(SkinnedMeshRenderer _smr)
		{
			//lets determine if any bone influences are null in our SMR
			bool[] hasInfluence = new bool[_smr.bones.Length];
			for (int k = 0; k < hasInfluence.Length; k++)
			{
				hasInfluence[k] = false;
			}

			Mesh m = _smr.sharedMesh;
			foreach (var vert in m.boneWeights)
			{
				if (vert.weight0 > float.Epsilon)
					hasInfluence[vert.boneIndex0] = true;
				if (vert.weight1 > float.Epsilon)
					hasInfluence[vert.boneIndex1] = true;
				if (vert.weight2 > float.Epsilon)
					hasInfluence[vert.boneIndex2] = true;
				if (vert.weight3 > float.Epsilon)
					hasInfluence[vert.boneIndex3] = true;
			}
			List<int> noWeights = new List<int>();
			for (int k = 0; k < hasInfluence.Length; k++)
			{
				if (!hasInfluence[k])
				{
					Debug.Log("Bone Index: " + k + " has no weights: " + _smr.bones[k].name);
					noWeights.Add(k);
				}
			}
			return noWeights;
		}

		/// <summary>
		/// A count of zero or less returns an empty list; otherwise the names run Morph_0, Morph_1
		/// and so on, each with a fresh GUID.
		/// </summary>
		internal static List<PrimitiveMorphableContainer> GenMorphableDummies(int _num)
		{
			var list = new List<PrimitiveMorphableContainer>();
			for (int i = 0; i < _num; i++)
			{
				var prim = new PrimitiveMorphableContainer();
				prim.Info.Id = Utils.BradazaUtils.GenerateGuid();
				prim.Info.Name = "Morph_" + i.ToString();
				list.Add(prim);
			}
			return list;
		}

		private static System.Collections.IEnumerator Wait(int x)
		{
			yield return new WaitForSeconds(x);
		}

	}

	/// <summary>
	/// The constructor does the work: it starts a record fetch for the GUID, hooks its outcomes and
	/// declares the dependency. Execute only reports true on the main thread.
	/// </summary>
	internal class WeightsLoadJob : ApiJobWithResult<PrimitiveWeightsContainer, Loader.LoadError>
	{
		public string guid;
		Loader.LoadError loadError;
		PrimitiveWeightsContainer result;

		internal WeightsLoadJob(string guid)
		{
			name = string.Format("Weights.LoadJob:{0}", guid);

			this.guid = guid;
			mainThread = true;
			function = Execute;

			var fetchJob = RecordFetcher.Fetch(guid, true, false, true, -1);
			fetchJob.OnJobFailed += job =>
			{
				loadError = Loader.LoadError.Failed;
				CompleteWithFailure();
			};

			// A finished fetch that reports failure also fails this job, but only the OnJobFailed
			// path sets loadError to Failed.
			fetchJob.OnJobDone += job =>
			{
				if (true != job.wasSuccess)
				{
					Debug.LogError("Failed to fetch weight data, bad guid? Aborting.");
					CompleteWithFailure();
					return;
				}

				// The primitive stored under this GUID is cast directly, so a record of another
				// primitive type throws here.
				result = (PrimitiveWeightsContainer)fetchJob.primitives[guid];

				CompleteWithSuccess();
			};

			DependsOn(fetchJob);
		}

		public override Loader.LoadError GetError()
		{
			return loadError;
		}

		public override PrimitiveWeightsContainer GetResult()
		{
			return result;
		}

		bool? Execute(Job job)
		{
			return true;
		}
	}


	/// <summary>
	/// Id and name come straight from the wrapped message, and the type is always PrimSchematic.
	/// </summary>
	internal class PrimitiveSchematicContainer : Primitive
	{
		WelsaDex.Primitives.PrimitiveSchematic primitiveSchematic = new WelsaDex.Primitives.PrimitiveSchematic();

		public override string primitiveID
		{
			get
			{
				return primitiveSchematic.Id;
			}
		}

		public override string primitiveName
		{
			get
			{
				return primitiveSchematic.Name;
			}
		}

		public override WelsaDex.Primitives.BradazaPrimitiveType primitiveType
		{
			get
			{
				return WelsaDex.Primitives.BradazaPrimitiveType.PrimSchematic;
			}
		}

		public WelsaDex.Primitives.SchematicType schematicType
		{
			get
			{
				return primitiveSchematic.SchematicForType;
			}
		}

		public float LinearScale
		{
			get
			{
				return primitiveSchematic.LinearUnit;
			}
			set
			{
				primitiveSchematic.LinearUnit = value;
			}
		}

		public WelsaDex.Primitives.PrimitiveSchematic SchematicData
		{
			get
			{
				return primitiveSchematic;
			}
			set
			{
				primitiveSchematic = value;
			}
		}

		public PrimitiveSchematicContainer()
		{

		}

		/// <summary>
		/// The file is named by the schematic's Id inside the given folder, and File.Create
		/// overwrites any existing file. ReadFromFile loads it back from the same folder and id.
		/// </summary>
		public override void WriteToFile(string path)
		{
			using (var file = System.IO.File.Create(path + "/" + primitiveID))
			{
				SchematicData.WriteTo(file);
			}
			return;
		}

		public override void ReadFromFile(string guid, string path)
		{
			using (var file = System.IO.File.OpenRead(path + "/" + guid))
			{
				SchematicData = WelsaDex.Primitives.PrimitiveSchematic.Parser.ParseFrom(file);
			}
			return;
		}

		/// <summary>
		/// Parsing finishes before the assignment, so a bad buffer logs, returns false and keeps
		/// the previous SchematicData. ReadFromFile has no such catch and lets errors propagate.
		/// </summary>
		public override bool ReadFromBytes(byte[] data)
		{
			bool success = false;
			try
			{
				SchematicData = WelsaDex.Primitives.PrimitiveSchematic.Parser.ParseFrom(data);
				success = true;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return success;
		}

		public override byte[] ProtobufToBytes()
		{
			return primitiveSchematic.ToByteArray();
		}

	}
}
