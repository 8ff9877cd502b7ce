/*
 * Finds the AvatarItem on its own GameObject at Start, then registers each CompoundItem in its
 * hierarchy with that avatar's CompoundManager.
 */
using System;
using UnityEngine;

namespace Bradaza.Legacy {
[Obsolete]
public class AvatarHammer : MonoBehaviour {

	public Bradaza.Asset.AvatarItem ai;

	Bradaza.Serialization.ItemDict contentlist {
		get {
			return ai.CompoundManager.ContentList;
		}
	}

	void Start() {
		FindAvatar();
	}

	
	public void FindAvatar() {
		ai = gameObject.GetComponent<Bradaza.Asset.AvatarItem>();
		if (ai == null) {
				Debug.LogWarning("NO AvatarItem FOUND, THIS HAMMER WON'T WORK");
		}
	}

	
	/// <summary>
	/// If FindAvatar left ai null, each add throws, and the error is only logged before moving to
	/// the next item.
	/// </summary>
	public void GatherCompoundItems(int parentJobId = -1) {
		foreach(var item in gameObject.GetComponentsInChildren<Asset.CompoundItem>()) {
			try {
				ai.CompoundManager.AddCompoundItem(item, parentJobId);
			} catch (Exception e) {
				Debug.Log(e.ToString());
			}
		}
	}
}

}
