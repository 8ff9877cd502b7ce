/*
 * Unity component that holds a loaded material variation: its container, a map from submesh id to
 * material, and a map from submesh id to target index. Init copies the id and name from the
 * container before calling the base initializer. Enabling the component asks the MeshItem on the
 * same GameObject to sync its variations.
 */
using System;
using Bradaza.Core;
using Bradaza.Serialization;
using Bradaza.Utils;
using WelsaDex.Primitives;
using UnityEngine;

using UObject = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace Bradaza.Asset {
	public class MaterialVariationItem : ItemBase {
		
		[ProtoSerializable] internal PrimitiveMaterialVariationContainer MaterialVariationData;
		internal SerializableDictionarySMat MaterialVariationMaterials = new SerializableDictionarySMat();
		internal SerializableDictionarySI MaterialVariationTargetMap = new SerializableDictionarySI();

		protected MeshItem _meshItem;
		/// <summary>
		/// Looks up the sibling MeshItem on first use and caches it. If the GameObject has none the
		/// field stays null, and each later access retries the lookup.
		/// </summary>
		protected MeshItem meshItem
		{
			get
			{
				if (_meshItem == null)
				{
					_meshItem = GetComponent<MeshItem>();
				}

				return _meshItem;
			}
		}
		
		
		/// <summary>
		/// When MaterialVariationData is null, the existing BradazaGuid and BradazaName go to the
		/// base unchanged. The return value is the guid in use after the copy.
		/// </summary>
		internal override string Init() {
			if (MaterialVariationData == null) {
                Debug.LogWarning("MaterialVariationData is null");
            } else {
                Debug.Log("ID: " + MaterialVariationData.primitiveID);
                Debug.Log("Name: " + MaterialVariationData.primitiveName);
                Debug.Log($"Targets: {MaterialVariationData.primitiveMaterialVariation.MaterialTargets.Count}");
            }

            if (MaterialVariationData != null)
            {
	            BradazaGuid = MaterialVariationData.primitiveID;
	            BradazaName = MaterialVariationData.primitiveName;
            }
            

			base.Init(BradazaGuid, BradazaName);
			return BradazaGuid;
		}

		internal override void Init(string _guid, string _name = "") {
			BradazaGuid = _guid;
			BradazaName = _name;
            base.Init(BradazaGuid, BradazaName);
		}

		/// <summary>
		/// Copies only the name and id; unlike Init, it does not call the base initializer.
		/// </summary>
		internal void LoadFromPrimtiveDecal(PrimitiveMaterialVariation pvd) {
            BradazaName = pvd.Name;
            BradazaGuid = pvd.Id;
		}

		private void OnEnable()
		{
			if (meshItem != null)
			{
				meshItem.SyncMaterialVariations();
			}
		}
	}
}
