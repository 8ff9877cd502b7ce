/*
 * Computes morphed rig data and Mecanim humanoid descriptions for Bradaza rigs.
 * CalculateMorphedRig blends weighted rig targets into new local bone positions and
 * translation-only bindposes, both indexed in the origin rig's BoneList order.
 * GenerateMCSToHumanDescripton turns a RigItem's bone-to-Mecanim mappings, optionally posed by a
 * T-pose, into a HumanDescription for a humanoid avatar.
 */
using Bradaza.Asset;
using Bradaza.Utils;
using Google.Protobuf;
using WelsaDex.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bradaza
{

	public class RigManager
	{
		/// <summary>
		/// Output of CalculateMorphedRig; the arrays it fills, localPositions and bindposes, follow
		/// originRig.BoneList order.
		/// </summary>
		public class MorphedRig
		{
			public Vector3[] localPositions;
			public Vector3[] localOffsets;
			public Vector3[] worldOffsets;
			public Quaternion[] localRotations;
			public Matrix4x4[] bindposes;
			public bool mustUpdateBindpose = false;
		}

		/// <summary>
		/// Per bone, how far each target index moves it and the sum over all targets. This is used
		/// to share the bone's final offset among the targets that move it.
		/// </summary>
		protected class BoneShiftWeight
		{
			public string id = "";
			public float totalDistance = 0;
			public Dictionary<int, float> targetDistance = new Dictionary<int, float>();
		}
		protected class BoneTarget
		{
			public string guid = "";
			public Vector3 offset = Vector3.zero;
		}

		/// <summary>
		/// Weights pair with targets by index. primaryRefMap stays the unmorphed reference, while
		/// primaryMap, built from the same rig, receives the offsets. Each WorldDelta value is used
		/// as the position a bone is lerped toward from its reference local position.
		/// </summary>
		internal static MorphedRig CalculateMorphedRig(PrimitiveRig originRig, PrimitiveRigTarget[] targets, float[] weights, bool blendshapeCoupledToJCT = false)
		{
			if (targets.Length != weights.Length)
			{
				throw new Exception("targets and weights must have identical lengths");
			}

			int baseBoneCount = originRig.BoneList.Count;
			int targetCount = targets.Length;
			BradazaTransformGraph primaryRefMap = BradazaTransform.BuildHierarchyMapFromRig(originRig);
			BradazaTransformGraph primaryMap = BradazaTransform.BuildHierarchyMapFromRig(originRig); //so we can make changes to this one instead of modifying graph

			Dictionary<string, BoneTarget> targetValues = new Dictionary<string, BoneTarget>();
			foreach (BradazaTransform a in primaryMap)
			{
				BoneTarget newTarget = new BoneTarget();
				newTarget.offset = Vector3.zero;
				targetValues[a.id] = newTarget;
			}
			float weightSum = 0;
			for (int i = 0; i < weights.Length; i++)
			{
				weightSum += weights[i];
			}
			MorphedRig resultingRig = new MorphedRig();

			Dictionary<string, BoneShiftWeight> shiftSumPerTarget = new Dictionary<string, BoneShiftWeight>();
			// The first pass measures how far each target would move each bone. Uncoupled, the
			// lerp amount is w * w / weightSum, so weights [1, 1] give 0.5 each. Coupled, the
			// amount is w itself.
			for (int i = 0; i < targetCount; i++)
			{
				float w = weights[i];
				float ratio = w * (w / weightSum);
				if(blendshapeCoupledToJCT)
				{
					ratio = w;
				}
				foreach (KeyValuePair<string, PrimitiveVector3> kvp in targets[i].WorldDelta)
				{
					string id = kvp.Key;
					Vector3 vec = new Vector3(kvp.Value.X, kvp.Value.Y, kvp.Value.Z);
					Vector3 naive = primaryRefMap[id].localPosition;
					vec = Vector3.LerpUnclamped(naive, vec, ratio);
					float dist = (vec - naive).magnitude;
					BoneShiftWeight bw;
					if(!shiftSumPerTarget.TryGetValue(id, out bw) )
					{
						bw = new BoneShiftWeight();
						bw.id = id;
						bw.totalDistance = 0;
						shiftSumPerTarget[id] = bw;
					}
					
					bw.totalDistance += dist;
					bw.targetDistance[i] = dist;
					shiftSumPerTarget[id] = bw;
				}
			}
			// The second pass scales each target by its share of the bone's total distance times
			// its weight. Example: weights [1, 1], a bone at (0,0,0) and target values (2,0,0) and
			// (0,0,0) give distances 1 and 0. The offset becomes (-2,0,0), and the bone ends at
			// (2,0,0).
			for (int i = 0; i < targetCount; i++)
			{
				float w = weights[i];
				foreach (KeyValuePair<string, PrimitiveVector3> kvp in targets[i].WorldDelta)
				{
					string id = kvp.Key;
					Vector3 vec = new Vector3(kvp.Value.X, kvp.Value.Y, kvp.Value.Z);
					if (!targetValues.TryGetValue(id, out BoneTarget t))
					{
						t = new BoneTarget();
						targetValues[id] = t;
					}
					BoneShiftWeight bw = shiftSumPerTarget[id];
					float ratio = 0;
					// If no target moves the bone, ratio stays 0 and the division by zero is
					// avoided.
					if(bw.totalDistance > 0)
					{
						ratio = bw.targetDistance[i] / bw.totalDistance;
					}
					ratio *= w;
					// primaryMap has not been modified yet, so this offset is measured from the
					// reference position.
					t.offset += primaryMap[id].localPosition - Vector3.LerpUnclamped(primaryMap[id].localPosition, vec, ratio);
				}
			}

			Matrix4x4[] bindPoses = new Matrix4x4[baseBoneCount];
			resultingRig.localPositions = new Vector3[baseBoneCount];
			resultingRig.worldOffsets = new Vector3[baseBoneCount];
			resultingRig.localOffsets = new Vector3[baseBoneCount];
			
			// When the weights sum to zero or less, the offsets above are discarded and the
			// unmorphed positions are returned.
			if (weightSum <= Mathf.Epsilon)
			{
				for (int i = 0; i < baseBoneCount; i++)
				{

					string guid = originRig.BoneList[i].Id;
					resultingRig.localPositions[i] = primaryRefMap[guid].localPosition;
					bindPoses[i] = Matrix4x4.identity;
					BradazaTransform worldSpaceLocal = primaryRefMap[guid];
					//generate local->bone space matrix
					bindPoses[i][12] = -1 * worldSpaceLocal.position.x;
					bindPoses[i][13] = -1 * worldSpaceLocal.position.y;
					bindPoses[i][14] = -1 * worldSpaceLocal.position.z;

				}
				resultingRig.mustUpdateBindpose = true;
				resultingRig.bindposes = bindPoses;
				return resultingRig;
			}
			for (int i = 0; i < baseBoneCount; i++)
			{

				string guid = originRig.BoneList[i].Id;
				if (targetValues.TryGetValue(guid, out BoneTarget bt))
				{
					primaryMap[guid].localPosition -= bt.offset;
				}
				resultingRig.localPositions[i] = primaryMap[guid].localPosition;
			}
			for (int i = 0; i < baseBoneCount; i++)
			{
				string guid = originRig.BoneList[i].Id;
				BradazaTransform modifiedBase = primaryMap[guid];
				bindPoses[i] = Matrix4x4.identity;
				// Uncoupled, bindposes keep the reference positions and only localPositions
				// change; coupled, they follow the morphed positions.
				if (blendshapeCoupledToJCT == false)
				{
					modifiedBase = primaryRefMap[guid];
				}
				resultingRig.mustUpdateBindpose = true;
				//generate local->bone space matrix
				bindPoses[i][12] = -1 * modifiedBase.position.x;
				bindPoses[i][13] = -1 * modifiedBase.position.y;
				bindPoses[i][14] = -1 * modifiedBase.position.z;

			}
			resultingRig.bindposes = bindPoses;
			return resultingRig;
		}

		/// <summary>
		/// smr.rootBone must have a parent, which becomes the first skeleton entry. With no Mecanim
		/// mappings, this logs an error and returns a description whose human and skeleton arrays
		/// are null.
		/// </summary>
		internal static HumanDescription GenerateMCSToHumanDescripton(SkinnedMeshRenderer smr, RigItem rigItem = null, Transform[] bones = null, PoseTarget tPose = null)
		{

			if (tPose == null)
			{
				Debug.LogWarning("You are not using a tpose when generating descriptor for SMR: " + smr.name + ", animations will be off the further the base pose is from true t pose");
			}
			Transform root = smr.rootBone;
			Vector3 rootZeroedLocalPos = new Vector3();
			if(rigItem != null)
			{
				rootZeroedLocalPos = rigItem.GetRootBonePosition();
			}
			int pos = 0;
			string[] bestGuessBones = HumanTrait.BoneName;
			SkeletonBone[] skeletonBones = null;
			HumanBone[] genericBones = null;
			
			if (rigItem != null && rigItem.boneIdToMecanimId != null && rigItem.boneIdToMecanimId.Count > 0)
			{
				int requiredBoneCount = 0;
				// Mappings whose value is empty or "None" still get a skeleton entry but no
				// HumanBone slot.
				foreach (KeyValuePair<string, string> boneMecanimIDPair in rigItem.boneIdToMecanimId)
				{
					if (!string.IsNullOrEmpty(boneMecanimIDPair.Value) && boneMecanimIDPair.Value != "None")
						requiredBoneCount++;
				}

				// One slot is taken by the root's parent below. The loop then adds one entry per
				// mapping, so the array holds BoneCount + 1 entries.
				skeletonBones = new SkeletonBone[rigItem.BoneCount + 1];
				genericBones = new HumanBone[requiredBoneCount];
				int ptr = 0;

				Transform rootTransInSMR = root.parent;
				SkeletonBone sbRoot = new SkeletonBone();
				sbRoot.name = rootTransInSMR.name;
				sbRoot.position = rootTransInSMR.localPosition;
				sbRoot.rotation = rootTransInSMR.localRotation;
				sbRoot.scale = rootTransInSMR.localScale;
				skeletonBones[ptr++] = sbRoot;

				foreach (KeyValuePair<string, string> boneMecanimIDPair in rigItem.boneIdToMecanimId)
				{
					string boneGUID = boneMecanimIDPair.Key;

					Transform currTrans = rigItem.GetBoneItemByGuid(boneGUID).transform;
					if (currTrans == null)
					{
						Debug.LogError("Bone: " + boneGUID + " is not found on Rig, your authored RigItem is messed up");
						throw new UnityException("Failed to locate bone, aborting GenerateMCSToHumanDescripton");
					}
					SkeletonBone cSkeletonBone = new SkeletonBone();
					cSkeletonBone.name = currTrans.name;
					cSkeletonBone.position = currTrans.localPosition;
					cSkeletonBone.rotation = currTrans.localRotation;
					cSkeletonBone.scale = currTrans.localScale;

					// With a T-pose, each mapped bone takes the pose's local rotation, or identity
					// if the pose lacks that bone. The root bone's position is replaced by the
					// rig's stored root position unless that position is zero.
					if (tPose != null)
					{
						
						PoseBoneTarget tpoBone = tPose.GetBoneTargetById(boneGUID);
						if (tpoBone != null)
						{
							cSkeletonBone.rotation = tpoBone.localRotation;
						}
						else
						{
							cSkeletonBone.rotation = Quaternion.identity;
						}
						if (cSkeletonBone.name == smr.rootBone.name && rootZeroedLocalPos.magnitude > Mathf.Epsilon)
						{
							cSkeletonBone.position = rootZeroedLocalPos;
						}
					}
					skeletonBones[ptr++] = cSkeletonBone;
				}
				// Slots left over go to Skeleton bones whose transform name is not yet listed.
				if(ptr < skeletonBones.Length)
				{
					foreach(string boneId in rigItem.Skeleton.Keys)
					{
						ItemBase checkItem = rigItem.Skeleton[boneId];
						Transform checkTrans = checkItem.transform;
						bool found = false;
						for (int i = 0; i < skeletonBones.Length; i++)
						{
							if(checkTrans.name == skeletonBones[i].name)
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							SkeletonBone cSkeletonBone = new SkeletonBone();
							cSkeletonBone.name = checkTrans.name;
							cSkeletonBone.position = checkTrans.localPosition;
							cSkeletonBone.rotation = checkTrans.localRotation;
							cSkeletonBone.scale = checkTrans.localScale;
							skeletonBones[ptr++] = cSkeletonBone;
						}
					}
				}

				pos = 0;
				// HumanBones follow the order of HumanTrait.BoneName and include only names the
				// rig maps.
				for (int i = 0; i < bestGuessBones.Length; i++)
				{
					string currBone = bestGuessBones[i];
					BoneItem boneRef = rigItem.GetBoneItemByMecanimName(currBone);
					if (boneRef == null)
					{
						continue;
					}
					HumanBone humanBone = new HumanBone();
					humanBone.humanName = bestGuessBones[i];
					humanBone.boneName = boneRef.name;
					humanBone.limit.useDefaultValues = true;
					genericBones[pos] = humanBone;
					pos++;



				}
			}
			else
			{
				Debug.LogError("No mecanim mappings found, you probably need to destroy and recreate your avatar");
			}

			// Fixed settings: twist 0.5 on all four limb segments, 0.05 stretch for arms and legs,
			// zero feet spacing and no translation degrees of freedom.
			HumanDescription mcsToHumanDesc = new HumanDescription
			{
				human = genericBones,
				skeleton = skeletonBones,
				upperArmTwist = 0.5f,
				lowerArmTwist = 0.5f,
				upperLegTwist = 0.5f,
				lowerLegTwist = 0.5f,
				armStretch = 0.05f,
				legStretch = 0.05f,
				feetSpacing = 0.0f,
				hasTranslationDoF = false

			};
			return mcsToHumanDesc;
		}

	}
}
