/*
 * Decimates the mesh items under an avatar through queued jobs. Apply adds or reuses a Decimation
 * component on each MeshItem whose game object name isn't skipped, and starts its job. A
 * completion job depends on all of those decimation jobs and then updates morphables and AI
 * culling. The returned result job depends on the completion job, and both are pushed to the main
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using WelsaDex.Primitives;
using Bradaza.Core;
using Bradaza.Asset;

namespace Bradaza.Core{
	class DecimateAvatar : MonoBehaviour{
		/// <summary>
		/// skippedGO is matched against lowercased game object names, so only lowercase entries can
		/// match. Saved options load before maxCost is applied, so a non-negative maxCost overrides
		/// the saved cost, and -1 keeps it.
		/// </summary>
		public static Job Apply(Bradaza.Asset.AvatarItem avatar, List<string> skippedGO, bool load = true, float maxCost = (-1f), int parentJobId = (-1)){
			var result = new Job();
			result.parentId = parentJobId;
			result.mainThread = true;
			List<Bradaza.Asset.MeshItem> handledMeshitem = new List<Bradaza.Asset.MeshItem>();
			var decimationComplete = new Job();
			decimationComplete.parentId = result.id;
			decimationComplete.mainThread = true;
			// This runs once every decimation job has finished, and only for the mesh at index 0
			// of the base figure.
			decimationComplete.function += (Job a) => {				
				var mi = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);			
		        Decimation.UpdateMorphablesAndAICulling(true, true,mi,result,decimationComplete.id);
		        return true;
		    };
			MeshItem[] componentsInChildren = ((Component)avatar).gameObject.GetComponentsInChildren<MeshItem>();
			for (int i = 0; i < componentsInChildren.Length; i++){
				MeshItem meshItem = componentsInChildren[i];
				if ((skippedGO != null) && skippedGO.Contains(((UnityEngine.Object)((Component)meshItem).gameObject).name.ToLower())) continue;

				if (handledMeshitem.Contains(meshItem)) continue;
				
				Decimation decimation = ((Component)meshItem).gameObject.GetComponent<Decimation>();
				if ((UnityEngine.Object)decimation == (UnityEngine.Object)null){
					decimation = ((Component)meshItem).gameObject.AddComponent<Decimation>();
					decimation.m_revertOnDestroy = false;
				}
				if (load) decimation.FromSavedOptions();
				if (maxCost >= 0f) decimation.MaxCost = maxCost;
				// Each decimation job takes the completion job's id as its parent, and DependsOn
				// makes the completion job wait for it.
				var decimateJob = decimation.Apply(false, false,decimationComplete.id);
				decimationComplete.DependsOn(decimateJob);
			}
			// The completion job is queued before the result job, which waits on it.
			MainQueue.Instance.Push(decimationComplete, null);
			result.DependsOn(decimationComplete);
			MainQueue.Instance.Push(result, null);
			return result;
		}
	}
}
