/*
 * Loads a rig record by guid and turns it into a tree of Unity GameObjects that carry BoneItem
 * components, with a RigItem on the root bone. The constructor chains three jobs: a record fetch,
 * a worker-thread job that unpacks the fetched PrimitiveRig and builds its RigTarget, and this
 * job, which runs Execute on the main thread after both have finished. Execute builds the bones
 * and attaches them to the RigItem and to the optional CompoundItem. It then fills the
 * bone-to-Mecanim maps, either from the rig's stored mapping or from GetLegacyMecanimMapping's
 * name tables. A failure in either earlier job sets loadError and completes this job with failure;
 * success stores a RigLoadResult for GetResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bradaza.Serialization;
using Bradaza.Utils;
using Google.Protobuf.Collections;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset
{
	/// <summary>
	/// Callers read the outcome through GetResult and GetError. result stays null until Execute
	/// succeeds, and loadError keeps its default value unless a dependency job fails.
	/// </summary>
	public class RigLoadJob : ApiJobWithResult<RigLoadJob.RigLoadResult, Loader.LoadError>
	{
		/// <summary>
		/// The guid names both the record to fetch and the key under which the rig is added to the
		/// compound item's Rigs.
		/// </summary>
		private readonly RigLoadOptions param;
		/// <summary>
		/// Set by the worker job before Execute runs. Execute and BuildBoneItem read it without a
		/// null check, so they rely on the DependsOn chain set up in the constructor.
		/// </summary>
		private PrimitiveRig primitiveRig;
		private RigTarget rigTarget;
		/// <summary>
		/// Built bones keyed by BradazaGuid. BuildBoneItem looks parents up here by the parent's
		/// bone id, so a parent is found only if it was built earlier in BoneList.
		/// </summary>
		private Dictionary<string, BoneItem> boneItems;
		/// <summary>
		/// Set by BuildBoneItem when a bone's id equals RootBone. Execute adds the RigItem to this
		/// bone's object, so a rig whose root bone is not in BoneList leaves this null.
		/// </summary>
		private BoneItem rootBoneItem;
		private Loader.LoadError loadError;
		private RigLoadResult result;

		internal RigLoadJob(RigLoadOptions param)
		{
			this.name = $"Rig.LoadJob:{param.guid}";
			this.param = param;
			this.boneItems = new Dictionary<string, BoneItem>();

			// Execute creates and destroys GameObjects, so this job is flagged to run on the main
			// thread.
			this.mainThread = true;
			this.function = Execute;

			// The fetch is tied to this job's id. Its result is read later from
			// fetchJob.primitives under the same guid.
			var fetchJob = RecordFetcher.Fetch(param.guid, true, false, true, this.id);
			fetchJob.OnJobFailed += job =>
			{
				this.loadError = Loader.LoadError.Failed;
				this.CompleteWithFailure();
			};

			// This step creates no Unity objects, so it is marked to run off the main thread.
			var rigTargetJob = new Job
			{
				parentId = this.id,
				name = "Rig:RigTargetJob:" + param.guid,
				mainThread = false,
				function = _ =>
				{
					// The cast assumes the primitive fetched for this guid is a
					// PrimitiveRigContainer; any other type throws InvalidCastException inside the
					// job.
					var primitiveRigContainer = (PrimitiveRigContainer) fetchJob.primitives[param.guid];
					this.primitiveRig = primitiveRigContainer.RigData;
					this.rigTarget = new RigTarget(primitiveRig);
					return true;
				}
			};
			rigTargetJob.OnJobFailed += job =>
			{
				this.loadError = Loader.LoadError.Failed;
				this.CompleteWithFailure();
			};
			// The order is rigTargetJob after fetchJob, then this job after rigTargetJob. Execute
			// therefore sees primitiveRig and rigTarget only after both are set. Only rigTargetJob
			// is pushed to the queue here.
			rigTargetJob.DependsOn(fetchJob);

			this.DependsOn(rigTargetJob);
			MainQueue.Instance.Push(rigTargetJob, null);
		}

		public override Loader.LoadError GetError()
		{
			return this.loadError;
		}

		public override RigLoadResult GetResult()
		{
			return this.result;
		}

		private bool? Execute(Job job)
		{
			// A throwaway template holding a BoneItem is cloned for every bone, so each clone
			// already has the component. The template is destroyed after the loop.
			var templateGO = new GameObject();
			templateGO.AddComponent<BoneItem>();
			// Bones are built in BoneList order. A bone whose parent appears later in the list
			// gets no parent and ends up at the scene root.
			foreach (var bone in this.primitiveRig.BoneList)
			{
				var boneItem = this.BuildBoneItem(bone, templateGO);
				this.boneItems[boneItem.BradazaGuid] = boneItem;
			}
			// Destroy is deferred and is only allowed in play mode. Outside play mode, in the
			// editor, DestroyImmediate is needed.
			if (Application.isPlaying)
				UnityEngine.Object.Destroy(templateGO);
			else
				UnityEngine.Object.DestroyImmediate(templateGO);

			// Adding RigItem to the root bone makes the root bone's GameObject the rig object. If
			// no root bone was found, rootBoneItem is null and this throws NullReferenceException.
			var rigItem = this.rootBoneItem.gameObject.AddComponent<RigItem>();
			rigItem.rigTarget = this.rigTarget;

			// Registers the rig in the compound item under the requested guid, not under the rig's
			// own Id.
			if (this.param.compoundItem != null) this.param.compoundItem.Rigs.Add(param.guid, rigItem, false);
			foreach (var kvp in this.boneItems)
			{
				var guid = kvp.Key;
				var boneItem = kvp.Value;

				// Every bone points back to the RigItem and is added to Skeleton under its guid.
				// Only the root bone is reparented under the compound item, and its child bones
				// move with it.
				boneItem.rigItem = rigItem;
				rigItem.Skeleton.Add(guid, boneItem, false);

				if (guid == primitiveRig.RootBone && this.param.compoundItem != null)
					boneItem.transform.parent = this.param.compoundItem.transform;
			}

			// Only rigs whose Id is one of these four keep their stored UnityBoneIdToMecanim. For
			// every other rig the stored map is cleared below, so the next check falls into the
			// legacy name-based branch.
			var legacyUnityRigs = new List<string>() {"ad564901-00eb-4668-a421-096737cece34", "e07d89ef-000a-49a1-8329-48737a218104", "3757d04f-c2f5-43fe-bdd7-9f1dc02e5682", "da617aa4-3890-4c34-87fb-4d923d0a5d57"};
			if (!legacyUnityRigs.Contains(primitiveRig.Id))
			{
				if (primitiveRig.UnityBoneIdToMecanim != null)
				{
					primitiveRig.UnityBoneIdToMecanim.Clear();
				}
			}

			// Legacy branch. Bones that GetLegacyMecanimMapping sets to null stay as keys in
			// boneIdToMecanimId but are left out of the reverse map.
			if (primitiveRig.UnityBoneIdToMecanim == null || primitiveRig.UnityBoneIdToMecanim.Count <= 0)
			{
				Debug.Log("Using legacy PrimitiveRig mecanim mapping, consider re-authoring your PrimitiveRig for rig: " + this.param.guid);
				var dict = this.GetLegacyMecanimMapping(this.boneItems);
				rigItem.boneIdToMecanimId = new SerializableDictionarySS();
				rigItem.mecanimIdToBoneId = new SerializableDictionarySS();

				foreach (var entry in dict)
				{
					rigItem.boneIdToMecanimId[entry.Key] = entry.Value;

					//possible for multiple keys to map to null
					if (entry.Value != null)
					{
						// If two bones carry the same Mecanim id, the later one in the iteration
						// wins in the reverse map.
						rigItem.mecanimIdToBoneId[entry.Value] = entry.Key;
					}
				}
			}
			else if (primitiveRig.UnityBoneIdToMecanim != null && primitiveRig.UnityBoneIdToMecanim.Count > 0)
			{
				rigItem.boneIdToMecanimId = new SerializableDictionarySS();
				rigItem.mecanimIdToBoneId = new SerializableDictionarySS();

				foreach (var entry in primitiveRig.UnityBoneIdToMecanim)
				{
					rigItem.boneIdToMecanimId[entry.Key] = entry.Value;

					//possible for multiple keys to map to null
					if (entry.Value != null)
					{
						rigItem.mecanimIdToBoneId[entry.Value] = entry.Key;
					}
				}
			}
			
			// Collects the ancestors of each mapped bone, keyed by transform name with the
			// ancestor's guid as value, so they can be added below as null-mapped entries.
			Dictionary<string, string> mecanimBonesFound =new Dictionary<string, string>();
			foreach (var mecanimIterKvp in rigItem.boneIdToMecanimId)
			{
				string boneId = mecanimIterKvp.Key;
				string mecanimId = mecanimIterKvp.Value;
				if (mecanimId == null)
				{
					//we by default add nulls, so skip further processing. 
					continue;
				}
				var boneKvp = rigItem.GetBoneItemByGuid(boneId);
				if (boneKvp == null)
				{
					Debug.LogWarning("BoneItem is null for: "+boneId);
					continue;
				}

				// The ancestor transforms between the bone and the rig root, as GetAllParentsUpTo
				// returns them with false.
				List<Transform> fkBoneList = boneKvp.transform.GetAllParentsUpTo(rigItem.transform, false);

				foreach (Transform fkItem in fkBoneList)
				{
					// Once an ancestor's name has already been collected, the walk for this bone
					// stops there.
					if (mecanimBonesFound.ContainsKey(fkItem.name))
					{
						//We already found this bone, thus there is already an upstream fk bone we can use
						break;
					}
					else
					{
						// Compares the transform name against the keys of boneIdToMecanimId. A
						// match skips only this ancestor; the walk goes on upward.
						if (rigItem.boneIdToMecanimId.ContainsKey(fkItem.name))
						{
							//We're already building a mecanim map for this bone, so skip it for now
							continue;
						}
						// Ancestors below the rig root are clones made by BuildBoneItem, so each
						// one carries a BoneItem.
						mecanimBonesFound[fkItem.name] = fkItem.GetComponent<BoneItem>().BradazaGuid;
					}
				}
			}
			// Collected ancestors that are not already keys are added with a null Mecanim id;
			// existing entries, including real mappings, are never overwritten. Example: if a hand
			// bone maps to LeftHand and its unmapped forearm parent was collected, the forearm's
			// guid is added with null.
			foreach (var orphanBone in mecanimBonesFound)
			{
				if (rigItem.boneIdToMecanimId.ContainsKey(orphanBone.Value))
				{
					continue;
				}

				rigItem.boneIdToMecanimId[orphanBone.Value] = null;
			}

			// Init runs only after both maps and the null-mapped ancestors are in place.
			rigItem.Init(this.primitiveRig.Id, primitiveRig.Name);

			result = new RigLoadResult
			{
				rigItem = rigItem,
				gameObject = rigItem.gameObject,
			};
			return true;
		}

		/// <summary>
		/// Clones the template for one bone, places it under its parent bone if that parent is
		/// already built, and names it after the bone. That name is what GetLegacyMecanimMapping
		/// and the ancestor pass in Execute match on later.
		/// </summary>
		protected BoneItem BuildBoneItem(PrimitiveBone pb, GameObject templateGO)
		{
			// Translation elements 0 to 2 are read as x, y, z, and rotation elements 0 to 3 as x,
			// y, z, w. Each is cast to float.
			var pos = new Vector3((float) pb.LocalTranslation[0], (float) pb.LocalTranslation[1], (float) pb.LocalTranslation[2]);
			var rot = new Quaternion((float) pb.LocalRotation[0], (float) pb.LocalRotation[1], (float) pb.LocalRotation[2], (float) pb.LocalRotation[3]);

			BoneItem parentBoneItem = null;
			GameObject boneItemGO = null;

			string parentBoneId = null;
			// BoneHierarchy maps a bone id to its parent's id. A bone with no entry, or whose
			// parent is not built yet, is instantiated without a parent.
			if (this.primitiveRig.BoneHierarchy.TryGetValue(pb.Id, out parentBoneId))
			{
				this.boneItems.TryGetValue(parentBoneId, out parentBoneItem);
			}
			
	
			
				var boneItemPosition = pos;

				if (parentBoneItem == null)
				{
					boneItemGO = UnityEngine.GameObject.Instantiate(templateGO, boneItemPosition, rot) as GameObject;
					// For a parentless clone, the hierarchy capacity is preset to the number of
					// hierarchy entries, so adding the child bones need not grow it.
					boneItemGO.transform.hierarchyCapacity = primitiveRig.BoneHierarchy.Count;
				}
				else
				{
					boneItemGO = UnityEngine.GameObject.Instantiate(templateGO, boneItemPosition, rot, parentBoneItem.transform) as GameObject;
				}

			

			// Instantiate treats its rotation argument as world space, so localRotation is set
			// again to make the rotation relative to the parent.
			boneItemGO.transform.localRotation = rot;

			var boneItem = boneItemGO.GetComponent<BoneItem>();
			boneItem.Init(pb.Id, pb.Name, this.primitiveRig.Id);
			boneItem.name = pb.Name;

			if (pb.Id == primitiveRig.RootBone)
			{
				this.rootBoneItem = boneItem;
				boneItem.name = boneItem.name;
			}

			return boneItem;
		}

		/// <summary>
		/// Builds a bone id to Mecanim name map from fixed tables for three bone naming schemes,
		/// chosen by marker bone names. Ignored bones map to null. If no scheme is recognized, both
		/// tables stay empty and an empty dictionary is returned.
		/// </summary>
		protected Dictionary<string, string> GetLegacyMecanimMapping(Dictionary<string, BoneItem> boneItems)
		{
			var boneIdToMecanimId = new Dictionary<string, string>();

			//Need to hardcode some overrides for apps.		

			var isTelravioRig = false;
			var isGen3Rig = false;
			var isArcadeRig = false;

			//Pickup the boneIds so we can reverse map based off the name
			var boneMap = new Dictionary<string, string>();

			// Maps lowercased name to id, so the lookups below are case-insensitive. If two bones
			// share a name, the last one seen keeps the entry.
			foreach (var kvp in boneItems)
			{
				boneMap[kvp.Value.name.ToLower()] = kvp.Key;
			}

			// The headend marker is checked first, so it takes precedence over the other two
			// markers.
			foreach (var kvp in boneItems)
			{
				var boneItem = kvp.Value;
				if (boneItem.name.ToLower().Equals("headend"))
				{
					isArcadeRig = true;
					break;
				}
			}

			if (isArcadeRig == false)
			{
				// Otherwise the first bone in iteration order named hip_end or abdomenlower
				// decides, and the loop stops there, so at most one of those two flags is set.
				foreach (var kvp in boneItems)
				{
					var boneItem = kvp.Value;
					if (boneItem.name.ToLower().Equals("hip_end"))
					{
						isTelravioRig = true;
						break;
					}

					if (boneItem.name.ToLower().Equals("abdomenlower"))
					{
						isGen3Rig = true;
						break;
					}
				}
			}

			var localBonesToIgnore = new List<string>();
			var mecanimToLocal = new Dictionary<string, string>();
			// Keys are Mecanim bone names and values are local bone names as authored; the case
			// does not matter because the names are lowercased before lookup.
			if (isGen3Rig)
			{
				Debug.Log("Using Hardcoded Gen3 Rig");
				localBonesToIgnore.Add("lShldrTwist");
				localBonesToIgnore.Add("rShldrTwist");
				localBonesToIgnore.Add("abdomenLower");
				localBonesToIgnore.Add("lForearmTwist");
				localBonesToIgnore.Add("rForearmTwist");
				localBonesToIgnore.Add("lCarpal1");
				localBonesToIgnore.Add("rCarpal1");
				localBonesToIgnore.Add("lCarpal2");
				localBonesToIgnore.Add("lCarpal3");
				localBonesToIgnore.Add("rCarpal2");
				localBonesToIgnore.Add("rCarpal3");
				localBonesToIgnore.Add("lCarpal4");
				localBonesToIgnore.Add("rCarpal4");
				localBonesToIgnore.Add("neckUpper");
				localBonesToIgnore.Add("pelvis");
				localBonesToIgnore.Add("lThighTwist");
				localBonesToIgnore.Add("rThighTwist");
				localBonesToIgnore.Add("lMetatarsals");
				localBonesToIgnore.Add("rMetatarsals");
				localBonesToIgnore.Add("chestUpper");


				mecanimToLocal["Hips"] = "hip";
				// abdomenLower is also on the ignore list. The ignore list is applied first, so
				// this bone ends up mapped to Spine rather than null.
				mecanimToLocal["Spine"] = "abdomenLower";
				mecanimToLocal["Chest"] = "abdomenUpper";
				mecanimToLocal["UpperChest"] = "chestLower";
				mecanimToLocal["Head"] = "head";
				mecanimToLocal["Jaw"] = "lowerJaw";
				mecanimToLocal["Neck"] = "neckLower";

				mecanimToLocal["Left Index Distal"] = "lIndex3";
				mecanimToLocal["Left Index Intermediate"] = "lIndex2";
				mecanimToLocal["Left Index Proximal"] = "lIndex1";
				mecanimToLocal["Left Little Distal"] = "lPinky3";
				mecanimToLocal["Left Little Intermediate"] = "lPinky2";
				mecanimToLocal["Left Little Proximal"] = "lPinky1";
				mecanimToLocal["Left Middle Distal"] = "lMid3";
				mecanimToLocal["Left Middle Intermediate"] = "lMid2";
				mecanimToLocal["Left Middle Proximal"] = "lMid1";
				mecanimToLocal["Left Ring Distal"] = "lRing3";
				mecanimToLocal["Left Ring Intermediate"] = "lRing2";
				mecanimToLocal["Left Ring Proximal"] = "lRing1";
				mecanimToLocal["Left Thumb Distal"] = "lThumb3";
				mecanimToLocal["Left Thumb Intermediate"] = "lThumb2";
				mecanimToLocal["Left Thumb Proximal"] = "lThumb1";

				mecanimToLocal["LeftEye"] = "lEye";
				mecanimToLocal["LeftFoot"] = "lFoot";
				mecanimToLocal["LeftHand"] = "lHand";
				mecanimToLocal["LeftLowerArm"] = "lForearmBend";
				mecanimToLocal["LeftLowerLeg"] = "lShin";
				mecanimToLocal["LeftShoulder"] = "lCollar";
				mecanimToLocal["LeftToes"] = "lBigToe";
				mecanimToLocal["LeftUpperArm"] = "lShldrBend";
				mecanimToLocal["LeftUpperLeg"] = "lThighBend";

				mecanimToLocal["Right Index Distal"] = "rIndex3";
				mecanimToLocal["Right Index Intermediate"] = "rIndex2";
				mecanimToLocal["Right Index Proximal"] = "rIndex1";
				mecanimToLocal["Right Little Distal"] = "rPinky3";
				mecanimToLocal["Right Little Intermediate"] = "rPinky2";
				mecanimToLocal["Right Little Proximal"] = "rPinky1";
				mecanimToLocal["Right Middle Distal"] = "rMid3";
				mecanimToLocal["Right Middle Intermediate"] = "rMid2";
				mecanimToLocal["Right Middle Proximal"] = "rMid1";
				mecanimToLocal["Right Ring Distal"] = "rRing3";
				mecanimToLocal["Right Ring Intermediate"] = "rRing2";
				mecanimToLocal["Right Ring Proximal"] = "rRing1";
				mecanimToLocal["Right Thumb Distal"] = "rThumb3";
				mecanimToLocal["Right Thumb Intermediate"] = "rThumb2";
				mecanimToLocal["Right Thumb Proximal"] = "rThumb1";


				mecanimToLocal["RightEye"] = "rEye";
				mecanimToLocal["RightFoot"] = "rFoot";
				mecanimToLocal["RightHand"] = "rHand";
				mecanimToLocal["RightLowerArm"] = "rForearmBend";
				mecanimToLocal["RightLowerLeg"] = "rShin";
				mecanimToLocal["RightShoulder"] = "rCollar";
				mecanimToLocal["RightToes"] = "rBigToe";
				mecanimToLocal["RightUpperArm"] = "rShldrBend";
				mecanimToLocal["RightUpperLeg"] = "rThighBend";
			}
			else if (isTelravioRig)
			{
				Debug.Log("Using Hardcoded Telravio Rig");
				// Telravio tables: these bones become null entries, and the mapping below uses the
				// suffixed _L and _R names.
				localBonesToIgnore.Add("Hip_End");
				localBonesToIgnore.Add("Breast_L");
				localBonesToIgnore.Add("BreastEnd_L");
				localBonesToIgnore.Add("Breast_R");
				localBonesToIgnore.Add("BreastEnd_R");
				localBonesToIgnore.Add("NeckB");
				localBonesToIgnore.Add("EditorEye_L");
				localBonesToIgnore.Add("EditorEye_R");
				localBonesToIgnore.Add("Jaw_Root");
				localBonesToIgnore.Add("Editor_Jaw");


				mecanimToLocal["Hips"] = "hip";
				mecanimToLocal["Spine"] = "SpineA";
				mecanimToLocal["Chest"] = "SpineB";
				mecanimToLocal["UpperChest"] = "SpineC";
				mecanimToLocal["Head"] = "Head";
				mecanimToLocal["Jaw"] = "Jaw";
				mecanimToLocal["Neck"] = "NeckA";

				mecanimToLocal["Left Index Distal"] = "FingerIndexC_L";
				mecanimToLocal["Left Index Intermediate"] = "FingerIndexB_L";
				mecanimToLocal["Left Index Proximal"] = "FingerIndexA_L";
				mecanimToLocal["Left Little Distal"] = "FingerPinkyC_L";
				mecanimToLocal["Left Little Intermediate"] = "FingerPinkyB_L";
				mecanimToLocal["Left Little Proximal"] = "FingerPinkyA_L";
				mecanimToLocal["Left Middle Distal"] = "FingerMiddleC_L";
				mecanimToLocal["Left Middle Intermediate"] = "FingerMiddleB_L";
				mecanimToLocal["Left Middle Proximal"] = "FingerMiddleA_L";
				mecanimToLocal["Left Ring Distal"] = "FingerRingC_L";
				mecanimToLocal["Left Ring Intermediate"] = "FingerRingB_L";
				mecanimToLocal["Left Ring Proximal"] = "FingerRingA_L";
				mecanimToLocal["Left Thumb Distal"] = "FingerThumbC_L";
				mecanimToLocal["Left Thumb Intermediate"] = "FingerThumbB_L";
				mecanimToLocal["Left Thumb Proximal"] = "FingerThumbA_L";

				mecanimToLocal["LeftEye"] = "Eye_L";
				mecanimToLocal["LeftFoot"] = "Foot_L";
				mecanimToLocal["LeftHand"] = "Hand_L";
				mecanimToLocal["LeftLowerArm"] = "Forearm_L";
				mecanimToLocal["LeftLowerLeg"] = "Knee_L";
				mecanimToLocal["LeftShoulder"] = "Clavicle_L";
				mecanimToLocal["LeftToes"] = "Toes_L";
				mecanimToLocal["LeftUpperArm"] = "Arm_L";
				mecanimToLocal["LeftUpperLeg"] = "Thigh_L";

				mecanimToLocal["Right Index Distal"] = "FingerIndexC_R";
				mecanimToLocal["Right Index Intermediate"] = "FingerIndexB_R";
				mecanimToLocal["Right Index Proximal"] = "FingerIndexA_R";
				mecanimToLocal["Right Little Distal"] = "FingerPinkyC_R";
				mecanimToLocal["Right Little Intermediate"] = "FingerPinkyB_R";
				mecanimToLocal["Right Little Proximal"] = "FingerPinkyA_R";
				mecanimToLocal["Right Middle Distal"] = "FingerMiddleC_R";
				mecanimToLocal["Right Middle Intermediate"] = "FingerMiddleB_R";
				mecanimToLocal["Right Middle Proximal"] = "FingerMiddleA_R";
				mecanimToLocal["Right Ring Distal"] = "FingerRingC_R";
				mecanimToLocal["Right Ring Intermediate"] = "FingerRingB_R";
				mecanimToLocal["Right Ring Proximal"] = "FingerRingA_R";
				mecanimToLocal["Right Thumb Distal"] = "FingerThumbC_R";
				mecanimToLocal["Right Thumb Intermediate"] = "FingerThumbB_R";
				mecanimToLocal["Right Thumb Proximal"] = "FingerThumbA_R";


				mecanimToLocal["RightEye"] = "Eye_R";
				mecanimToLocal["RightFoot"] = "Foot_R";
				mecanimToLocal["RightHand"] = "Hand_R";
				mecanimToLocal["RightLowerArm"] = "Forearm_R";
				mecanimToLocal["RightLowerLeg"] = "Knee_R";
				mecanimToLocal["RightShoulder"] = "Clavicle_R";
				mecanimToLocal["RightToes"] = "Toes_R";
				mecanimToLocal["RightUpperArm"] = "Arm_R";
				mecanimToLocal["RightUpperLeg"] = "Thigh_R";
			}
			else if (isArcadeRig)
			{
				Debug.Log("Using Hardcoded Arcade Rig");
				// The Arcade table ignores Jaw and gives no Jaw mapping, so that bone stays null.
				localBonesToIgnore.Add("NeckB");
				localBonesToIgnore.Add("Jaw");
				localBonesToIgnore.Add("EditorEye_L");
				localBonesToIgnore.Add("EditorEye_R");


				mecanimToLocal["Hips"] = "hip";
				mecanimToLocal["Spine"] = "SpineA";
				mecanimToLocal["Chest"] = "SpineB";
				mecanimToLocal["UpperChest"] = "SpineC";
				mecanimToLocal["Head"] = "Head";
				mecanimToLocal["Neck"] = "NeckA";

				mecanimToLocal["Left Index Distal"] = "FingerIndexC_L";
				mecanimToLocal["Left Index Intermediate"] = "FingerIndexB_L";
				mecanimToLocal["Left Index Proximal"] = "FingerIndexA_L";
				mecanimToLocal["Left Little Distal"] = "FingerPinkyC_L";
				mecanimToLocal["Left Little Intermediate"] = "FingerPinkyB_L";
				mecanimToLocal["Left Little Proximal"] = "FingerPinkyA_L";
				mecanimToLocal["Left Middle Distal"] = "FingerMiddleC_L";
				mecanimToLocal["Left Middle Intermediate"] = "FingerMiddleB_L";
				mecanimToLocal["Left Middle Proximal"] = "FingerMiddleA_L";
				mecanimToLocal["Left Ring Distal"] = "FingerRingC_L";
				mecanimToLocal["Left Ring Intermediate"] = "FingerRingB_L";
				mecanimToLocal["Left Ring Proximal"] = "FingerRingA_L";
				mecanimToLocal["Left Thumb Distal"] = "FingerThumbC_L";
				mecanimToLocal["Left Thumb Intermediate"] = "FingerThumbB_L";
				mecanimToLocal["Left Thumb Proximal"] = "FingerThumbA_L";

				mecanimToLocal["LeftEye"] = "Eye_L";
				mecanimToLocal["LeftFoot"] = "Foot_L";
				mecanimToLocal["LeftHand"] = "Hand_L";
				mecanimToLocal["LeftLowerArm"] = "Forearm_L";
				mecanimToLocal["LeftLowerLeg"] = "Knee_L";
				mecanimToLocal["LeftShoulder"] = "Clavicle_L";
				mecanimToLocal["LeftToes"] = "Toes_L";
				mecanimToLocal["LeftUpperArm"] = "Arm_L";
				mecanimToLocal["LeftUpperLeg"] = "Thigh_L";

				mecanimToLocal["Right Index Distal"] = "FingerIndexC_R";
				mecanimToLocal["Right Index Intermediate"] = "FingerIndexB_R";
				mecanimToLocal["Right Index Proximal"] = "FingerIndexA_R";
				mecanimToLocal["Right Little Distal"] = "FingerPinkyC_R";
				mecanimToLocal["Right Little Intermediate"] = "FingerPinkyB_R";
				mecanimToLocal["Right Little Proximal"] = "FingerPinkyA_R";
				mecanimToLocal["Right Middle Distal"] = "FingerMiddleC_R";
				mecanimToLocal["Right Middle Intermediate"] = "FingerMiddleB_R";
				mecanimToLocal["Right Middle Proximal"] = "FingerMiddleA_R";
				mecanimToLocal["Right Ring Distal"] = "FingerRingC_R";
				mecanimToLocal["Right Ring Intermediate"] = "FingerRingB_R";
				mecanimToLocal["Right Ring Proximal"] = "FingerRingA_R";
				mecanimToLocal["Right Thumb Distal"] = "FingerThumbC_R";
				mecanimToLocal["Right Thumb Intermediate"] = "FingerThumbB_R";
				mecanimToLocal["Right Thumb Proximal"] = "FingerThumbA_R";


				mecanimToLocal["RightEye"] = "Eye_R";
				mecanimToLocal["RightFoot"] = "Foot_R";
				mecanimToLocal["RightHand"] = "Hand_R";
				mecanimToLocal["RightLowerArm"] = "Forearm_R";
				mecanimToLocal["RightLowerLeg"] = "Knee_R";
				mecanimToLocal["RightShoulder"] = "Clavicle_R";
				mecanimToLocal["RightToes"] = "Toes_R";
				mecanimToLocal["RightUpperArm"] = "Arm_R";
				mecanimToLocal["RightUpperLeg"] = "Thigh_R";
			}

			// Each ignored bone found by name is set to null; a name not present in this rig is
			// only logged and skipped.
			foreach (var localBoneToIgnore in localBonesToIgnore)
			{
				var boneItemName = localBoneToIgnore.ToLower();


				if (!boneMap.ContainsKey(boneItemName))
				{
					Debug.Log("Failed to find bone: " + localBoneToIgnore + " in boneExtras map");
					continue;
				}

				var boneId = boneMap[boneItemName];

				boneIdToMecanimId[boneId] = null;
			}

			// Applied after the ignore list, so a mapping overwrites a null. A bone name that is
			// missing is logged as an error and skipped, leaving that Mecanim name unassigned. If
			// two Mecanim names point at the same bone, the later entry wins.
			foreach (var mtlKvp in mecanimToLocal)
			{
				var mecanimBoneItemName = mtlKvp.Value;

				var boneItemNameKey = mecanimBoneItemName.ToLower();
				if (!boneMap.ContainsKey(boneItemNameKey))
				{
					Debug.LogError("Failed to find bone: " + mecanimBoneItemName + " in mecanimToLocal map");

					continue;
				}

				var boneId = boneMap[boneItemNameKey];
				boneIdToMecanimId[boneId] = mtlKvp.Key;
			}

			return boneIdToMecanimId;
		}

		public class RigLoadOptions
		{
			public string guid;
			/// <summary>
			/// Optional. When set, the rig is added to its Rigs and the root bone is parented under
			/// its transform.
			/// </summary>
			public CompoundItem compoundItem;
		}

		/// <summary>
		/// Filled by Execute. gameObject is the root bone's object, the same one that holds
		/// rigItem.
		/// </summary>
		public class RigLoadResult
		{
			public RigItem rigItem;
			public GameObject gameObject;
		}
	}
}
