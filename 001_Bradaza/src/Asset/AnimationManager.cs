/*
 * Drives an avatar's Unity Animator. It builds a Mecanim human Avatar from the rig's bones and a
 * T-pose, and it clamps muscles of the current human pose to ranges given by enabled morphs. The
 * T-pose comes from a cached PoseItem, from a PoseItem component on the rig, or from an asset
 * search followed by a pose load run as jobs on MainQueue. Both avatar generation and pausing save
 * each layer's state in the shared _animatorStateInfos list, detach the controller and later
 * replay those states, so a pause should be resumed before an avatar is generated.
 */
using System;
using System.Collections.Generic;

using Google.Protobuf.WellKnownTypes;
using WelsaDex.Primitives;

using UnityEngine;
using UnityEngine.Experimental.U2D;


namespace Bradaza.Asset {
	public class AnimationManager: AvatarManagerBase {
		/// <summary>
		/// Filled only by AvatarAnimator; the other methods look the Animator up again themselves.
		/// </summary>
		private Animator _avatarAnimator;

		internal AnimationManager(AvatarItem avatarItem) : base(avatarItem) {

		}

		public Animator AvatarAnimator {
			get {
				// Looks up the Animator on the avatar and adds one when none exists, then keeps it
				// for later reads.
				if (_avatarAnimator == null) {
					_avatarAnimator = avatarItem.GetComponent<Animator>();
					if (_avatarAnimator == null)
						_avatarAnimator = avatarItem.gameObject.AddComponent<Animator>();
				}
				return _avatarAnimator;
			}
		}

		/// <summary>
		/// Reused between ForceMuscles calls and rebuilt whenever the Animator's avatar differs
		/// from _av, the avatar it was built for.
		/// </summary>
		HumanPoseHandler _humanPoseHandler	= null;
		Avatar _av 							= null;
		HumanPose _hp						= new HumanPose();

		/// <summary>
		/// Maps each muscle index to every restriction on it, rebuilt from scratch on each
		/// ForceMuscles call.
		/// </summary>
		Dictionary<int, List<MuscleRestriction>> _muscleRestrictions 	= new Dictionary<int, List<MuscleRestriction>>();

		/// <summary>
		/// Clamps each restricted muscle of the current pose. Restrictions come from enabled morphs
		/// whose Value is above Mathf.Epsilon, and Value is divided by 100 to give a weight, so
		/// Value 60 gives 0.6. Returns early, leaving the pose untouched, when there is no
		/// Animator, no avatar or no restriction.
		/// </summary>
		internal void ForceMuscles() {

			Animator anim = avatarItem.GetComponent<Animator>();
			if (anim == null) {
				return;
			}

			Avatar av = anim.avatar;
			if (av == null) {
				return;
			}

			_muscleRestrictions.Clear();

			MorphableItem[] morphableItems = avatarItem.GetComponents<MorphableItem>();
			if (morphableItems != null && morphableItems.Length > 0) {
				foreach (MorphableItem morph in morphableItems) {

					if (!morph.enabled)
						continue;

					if (morph.Value <= Mathf.Epsilon)
						continue;

					if (morph.muscleRanges != null && morph.muscleRanges.Length > 0) {
						for (int i = 0; i < morph.muscleRanges.Length; i++) {
							var muscle = morph.muscleRanges[i];
							if (!_muscleRestrictions.ContainsKey(muscle.unityIndex)) {
								_muscleRestrictions.Add(muscle.unityIndex, new List<MuscleRestriction>());
							}
							_muscleRestrictions[muscle.unityIndex].Add(new MuscleRestriction {
								index		= muscle.unityIndex,
								guid 		= morph.BradazaGuid,
								weight		= morph.Value/100f,
								minRange 	= muscle.minRange,
								maxRange 	= muscle.maxRange
							});
						}
					}
				}
			}

			if (_muscleRestrictions.Count <= 0)
				return;

			// A new handler is needed after the avatar is replaced, for example after
			// GenerateHumanAvatarInternal assigns a freshly built one.
			if (_humanPoseHandler == null || _av == null || _av != av) {
				_humanPoseHandler = new HumanPoseHandler(av, avatarItem.transform);
			}

			_av = av;

			// Get a humanpose snapshot
			_humanPoseHandler.GetHumanPose(ref _hp);
			float[] muscles = _hp.muscles;

			foreach (var kvp in _muscleRestrictions) {
				var muscleIndex			= kvp.Key;
				var restrictions		= kvp.Value;
				float totalWeightChange = 0;
				// Starts from the muscle's default range scaled by 1/100 and pulls it toward each
				// restriction's range in list order, so the result depends on the order of the
				// morph components.
				var minRange 			= HumanTrait.GetMuscleDefaultMin(muscleIndex) / 100f;
				var maxRange 			= HumanTrait.GetMuscleDefaultMax(muscleIndex) / 100f;
				float newMinRange		= minRange;
				float newMaxRange		= maxRange;

				foreach (var restriction in restrictions) {
					// The sum is positive because only morphs above Epsilon add restrictions, so
					// the division below is never by zero.
					totalWeightChange += restriction.weight;
				}

				foreach (var restriction in restrictions) {

					// Each weight is scaled by its share of the total. One restriction of weight
					// 0.6 lerps 60% of the way; two of 0.5 each lerp 25% each, the second starting
					// from where the first left the range.
					var weight2 = restriction.weight * (restriction.weight/totalWeightChange);

					newMinRange = Mathf.Lerp(newMinRange, restriction.minRange, weight2);
					newMaxRange = Mathf.Lerp(newMaxRange, restriction.maxRange, weight2);
				}
				var newVal = muscles[muscleIndex];

				// Only values outside the blended range move; a value inside it is kept.
				if (newVal < newMinRange)
					newVal = newMinRange;
				else if (newVal > newMaxRange)
					newVal = newMaxRange;

				muscles[muscleIndex] = newVal;
			}

			_hp.muscles = muscles;
			_humanPoseHandler.SetHumanPose(ref _hp);

		}


		/// <summary>
		/// _animatorStateInfos is shared with GenerateHumanAvatarInternal, which clears and refills
		/// it.
		/// </summary>
		Animator _animator 						= null;
		RuntimeAnimatorController _rac			= null;
		List<AnimatorStateInfo> _animatorStateInfos 	= new List<AnimatorStateInfo>();
		/// <summary>
		/// Records every layer's current state and detaches the controller, returning true only
		/// when that was done. Returns false when the Animator is missing, inactive or has no
		/// controller.
		/// </summary>
		internal bool PauseAnimationResetToDefault() {

			_animator = avatarItem.GetComponent<Animator>();
			if (_animator == null) {
				return false;
			}

			if (!_animator.isActiveAndEnabled)
				return false;

			if (_animator.runtimeAnimatorController == null) {
				return false;
			}

			_animatorStateInfos.Clear();

			_rac = _animator.runtimeAnimatorController;

			if (_rac != null) {

				for (int i = 0; i < _animator.layerCount; i++) {
					_animatorStateInfos.Add(_animator.GetCurrentAnimatorStateInfo(i));
				}

				_animator.runtimeAnimatorController = null;
			}

			return true;
		}

		/// <summary>
		/// Reattaches the controller saved by the last pause and replays each saved layer state at
		/// its recorded normalized time.
		/// </summary>
		internal void ResumeAnimationFromDefault() {

			if (_animator == null)
			{
				return;
			}

			_animator.runtimeAnimatorController = _rac;
			for (int i = 0; i < _animatorStateInfos.Count; i++) {
				var ai = _animatorStateInfos[i];
				// The list index equals the layer index because the pause added one entry per
				// layer in order.
				_animator.Play(ai.shortNameHash, i, ai.normalizedTime);
			}
			_animator.Update(0); // apply immediately
		}

		public delegate void PostGenerateHumanAvatar(bool succcess);

		/// <summary>
		/// A destroying avatar only reports false, and a cached T-pose builds at once. Otherwise
		/// the T-pose is loaded without being activated, and the avatar is built when that job
		/// ends.
		/// </summary>
		public void GenerateHumanAvatar(PostGenerateHumanAvatar callback = null)
		{
			if (avatarItem.IsDestroying()) {
				if (callback != null) {
					callback(false);
				}
				return;
			}

			if (_tPoseItem != null) {
				GenerateHumanAvatarInternal(avatarItem, _tPoseItem);
				if (callback != null) {
					callback(true);
				}
				return;
			}

			var job = LoadTPose(false);
			job.mainThread = true;
			// OnJobFinally runs whether or not the load succeeded, so the build may run with
			// _tPoseItem still null, which only logs a warning, and the callback still reports
			// true.
			job.OnJobFinally += (a) => {
				Debug.Log("GenerateHumanAvatar LoadTPose Complete");
				GenerateHumanAvatarInternal(avatarItem, _tPoseItem);
				if (callback != null) {
					callback(true);
				}
			};
		}

		/// <summary>
		/// Replaces the human avatar with one built from the base figure's first mesh, its bones,
		/// the rig and the T-pose target, keeping the running animation across the swap.
		/// </summary>
		private void GenerateHumanAvatarInternal(AvatarItem avatarItem, PoseItem tPose = null)
		{
			if (tPose == null) {
				Debug.LogWarning("Your tPose is null, this is likely a bug or you haven't authored a PoseItem of type TPose");
			}
			GameObject target 					= avatarItem.gameObject;
			MeshItem baseMesh 					= avatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);
			SkinnedMeshRenderer smr 			= baseMesh.GetComponent<SkinnedMeshRenderer>();
			Transform[] bones					= smr.bones;
			Animator animator 					= target.GetComponent<Animator>();
			RuntimeAnimatorController orig_rac 	= null;

			if (animator != null) {
				// store current states, then clear it as it will be reapplied at the end anyway
				_animatorStateInfos.Clear();
				orig_rac = animator.runtimeAnimatorController;

				if (orig_rac != null) {
					for (int i = 0; i < animator.layerCount; i++) {
						_animatorStateInfos.Add(animator.GetCurrentAnimatorStateInfo(i));
					}
				}
			} else {
				_animatorStateInfos.Clear();
			}

			if (animator != null) {
				if (animator.avatar != null) {
					// The old avatar is destroyed and the controller detached until the new avatar
					// is in place.
					UnityEngine.Object.DestroyImmediate(animator.avatar);
					animator.avatar = null;
				}
				animator.runtimeAnimatorController = null;
			}

			PoseTarget pt = null;
			if (tPose != null) {
				pt = tPose.PoseDataTarget;
			}

			HumanDescription hd = RigManager.GenerateMCSToHumanDescripton(smr, avatarItem.BodyManager.GetRigItem(), bones, pt);
			if (animator == null) { animator = target.GetComponent<Animator>(); }
			if (animator == null) {animator = target.AddComponent<Animator>();}

			// AvatarBuilder reads the hierarchy under the GameObject it is given, so the
			// FigureItem is moved under an empty temporary host for the build and returned to its
			// old parent t afterward.
			var generatorHost = new GameObject();
			var fItem = smr.GetComponentInParent<FigureItem>();
			var t = fItem.transform.parent;
			fItem.transform.parent = generatorHost.transform;

			var human = AvatarBuilder.BuildHumanAvatar(generatorHost, hd);
			human.name = "Bradaza Generated HD";
			// An invalid result is logged and not assigned, leaving the Animator with no avatar
			// because the old one was already destroyed.
			if (!human.isValid) {
				Debug.LogError("Unable to generate new human avatar, can't inject");
			} else {
				animator.avatar = human;
			}

			fItem.transform.parent = t;

			if (generatorHost != null) {
				// Destroy only works in play mode; in edit mode DestroyImmediate is required.
				if (Application.isPlaying) {
					GameObject.Destroy(generatorHost);
				} else {
					GameObject.DestroyImmediate(generatorHost);
				}
			}

			if (animator != null) {
				if (orig_rac != null) {
					animator.runtimeAnimatorController = orig_rac;
				}

				// The list is empty when there was no controller, so nothing is replayed then.
				for (int i = 0; i < _animatorStateInfos.Count; i++) {
					var ai = _animatorStateInfos[i];
					animator.Play(ai.shortNameHash, i, ai.normalizedTime);
				}
			}

			// The avatar changed, so ForceMuscles builds a new pose handler and reapplies the
			// morph clamps.
			ForceMuscles();
		}



		[SerializeField]
		PoseItem _tPoseItem	= null;
		/// <summary>
		/// Holds the T-pose that ReloadTPose just destroyed; LoadTPose skips it because in play
		/// mode Destroy leaves the component in place until the frame ends.
		/// </summary>
		PoseItem _discardedTPoseItem = null;
		internal class GetTPoseJob: Job {
			public PoseItem poseItem = null;
		}

		internal Job SetInTPose(int parentJobId = -1) {
			return LoadTPose(true, parentJobId);
		}

		/// <summary>
		/// RestoreStateOnDestroy is cleared before the cached T-pose is destroyed, then a fresh one
		/// is found or loaded and activated.
		/// </summary>
		internal Job ReloadTPose(bool activate = true, int parentJobId = -1) {
			if (_tPoseItem != null) {
				_tPoseItem.RestoreStateOnDestroy = false;
				_discardedTPoseItem = _tPoseItem;
				GameObject.Destroy(_tPoseItem);
			}
			_tPoseItem = null;
			return SetInTPose(parentJobId);
		}

		/// <summary>
		/// Returns an already successful job when a T-pose PoseItem is on the rig. Otherwise it
		/// queues an asset search for this rig's poses, which fails the job on search or load
		/// failure and succeeds with a null poseItem when nothing matches.
		/// </summary>
		internal GetTPoseJob LoadTPose(bool activate = true, int parentJobId = -1) {
			var job = new GetTPoseJob();
			job.parentId = parentJobId;
			job.name = "AvatarItem.GetTPose:" + avatarItem.BradazaGuid;
			job.functionNoOp = true;


			if (_tPoseItem == null) {
				var items = avatarItem.BodyManager.GetRigItem().gameObject.GetComponents<PoseItem>();
				// Walks backward without stopping, so among several T-pose components the lowest
				// index wins: for [A, B], B is set at i=1, then A at i=0.
				for (var i = items.Length-1; i >= 0; i--) {
					var poseItem = items[i];
					if (ReferenceEquals(poseItem, _discardedTPoseItem)) {
						continue;
					}
					if (poseItem.PoseDataTarget == null) {
						Debug.LogWarning("PoseDataTarget is null, cleaning it up");
						if (Application.isPlaying) {
							GameObject.Destroy(poseItem);
						} else {
							GameObject.DestroyImmediate(poseItem);
						}
						continue;
					}
					if (poseItem.PoseDataTarget.poseType == PoseType.PoseT) {
						_tPoseItem = poseItem;
					}
				}
			}
			if (_tPoseItem != null) {
				job.poseItem = _tPoseItem;

				if (activate) {
					_tPoseItem.Activate();
				}
				// This early return skips the push to MainQueue.
				job.CompleteWithSuccess();
				return job;
			}


			var request = new AssetUtility.SearchAssetRequest();
			request.types.Add(SchematicType.PoseItem);
			request.rigGuids.Add(avatarItem.BodyManager.GetRigItem().BradazaGuid);
			request.fetchPrimitives = true;

			var searchJob = AssetUtility.SearchAssets(request, job.id);
			searchJob.OnJobDoneMain += delegate(Job doneJob)
			{
				if (doneJob.wasSuccess != true)
				{
					job.CompleteWithFailure();
					return;
				}
				var searchResultCount = searchJob.result.assetInfos.Count;
				// Only the first T-pose container is loaded; the return below skips the rest and
				// the not-found warning.
				foreach (var kvp in searchJob.result.primitives) {
					var container = kvp.Value as PrimitivePoseContainer;
					if (container.PoseData.PoseType == PoseType.PoseT) {
						var options = new PoseLoadJob.PoseLoadOptions {
							container 	= container,
							avatarItem	= avatarItem,
							activate	= activate
						};

						var loadJob = Loader.LoadPose(options, searchJob.id);
						loadJob.OnJobDoneMain += delegate(Job loadDoneJob) {
							if (loadDoneJob.wasSuccess != true) {
								job.CompleteWithFailure();
								return;
							}
							var result = ((PoseLoadJob)loadDoneJob).GetResult();
							job.poseItem = result.poseItem;

							// Cached so later GenerateHumanAvatar calls skip the search.
							this._tPoseItem = result.poseItem;

							job.CompleteWithSuccess();
						};
						return;
					}
				}

				var rig = avatarItem.BodyManager.GetRigItem();
				Debug.LogWarning("No TPose found, make sure one is authored and type is of PoseType.PoseT and is compatible with this rig: "+rig.BradazaGuid + " => "+rig.BradazaName);

				job.CompleteWithSuccess();
			};
			MainQueue.Instance.Push(job);
			return job;
		}

		/// <summary>
		/// Destroys the first PoseItem under the avatar whose guid matches and returns true, or
		/// returns false when none matches.
		/// </summary>
		internal bool RemovePose(string guid) {
			var poses = avatarItem.GetComponentsInChildren<PoseItem>();
			PoseItem p = null;
			foreach (var pose in poses) {
				if (pose.BradazaGuid == guid) {
					p = pose;
					break;
				}
			}

			if (p != null) {
				if (Application.isPlaying) {
					UnityEngine.GameObject.Destroy(p);
				} else {
					UnityEngine.GameObject.DestroyImmediate(p);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// One morph's limits on one muscle, with weight equal to the morph Value divided by 100.
		/// </summary>
		struct MuscleRestriction {
			public int index;
			public string guid;
			public float weight;
			public float minRange;
			public float maxRange;
		}
	}
}
