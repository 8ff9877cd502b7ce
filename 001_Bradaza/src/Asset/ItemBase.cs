/*
 * Base component for every asset item. It holds a serialized display name, a content guid and an
 * instance id that is created on first read. It keeps a list of tracked ids that are handed back
 * to ReferencePool when the object is destroyed. It also finds the enclosing CompoundItem,
 * AvatarItem and RigItem by walking up the transform hierarchy.
 */
using System;
using System.Collections.Generic;
using Bradaza.Utils;
using UnityEngine;
using WelsaDex.Primitives;

namespace Bradaza.Asset
{
	//// LOGIC FUNCTIONS ////

	[Serializable]
	[ExecuteInEditMode]
	public class ItemBase : MonoBehaviour, IBradazaBaseInterface
	{
		#region variables
		[SerializeField]
		private string _bradazaName;
		[SerializeField]
		private string _bradazaGuid = null;
		[SerializeField]
		private string _bradazaInstanceId = null;

		private bool _isPlaying = false;

		[SerializeField]
		public List<ItemModifierRecord> Modifiers = null;

		protected List<string> _trackingIds = null;
		#endregion

		//// PUBLIC PROPERTIES ////
		public virtual BradazaPrimitiveType PrimitiveType { get { return BradazaPrimitiveType.PrimUnknown; } }
		public virtual SchematicType SchematicType { get { return SchematicType.Unknown; } }

		public string BradazaGuid
		{
			get
			{
				return _bradazaGuid;
			}
			set
			{
				_bradazaGuid = value;
			}
		}

		public string BradazaName
		{
			get
			{
				return _bradazaName;
			}
			set
			{
				_bradazaName = value;
			}
		}
		public string BradazaInstanceId
		{
			get
			{
				// Reading the id creates one whenever the stored value is null or empty, so the
				// getter never returns an empty id. Setting it to empty makes the next read
				// produce a new one.
				if (string.IsNullOrEmpty(_bradazaInstanceId))
				{
					_bradazaInstanceId = BradazaUtils.GenerateBradazaInstanceId();
				}
				return _bradazaInstanceId;
			}
			set
			{
				_bradazaInstanceId = value;
			}
		}

		/// <summary>
		/// Duplicates are skipped, so one call to UntrackIds releases each id only once.
		/// </summary>
		protected void TrackId(string id)
		{
			if (_trackingIds == null)
			{
				_trackingIds = new List<string>();
			}
			if (!_trackingIds.Contains(id))
			{
				_trackingIds.Add(id);
			}
		}

		protected void UntrackIds()
		{
			if (_trackingIds != null)
			{
				foreach (var id in _trackingIds)
				{
					ReferencePool.Release(id);
				}
			}
		}

		//// INITIALIZATION FUNCTIONS ////
		internal virtual string Init()
		{
			// Both guid-producing overloads replace any existing guid with a new one and return
			// it.
			this.BradazaGuid = Guid.NewGuid().ToString();
			return this.BradazaGuid;
		}
		internal virtual string Init(string _name = "")
		{
			this.BradazaGuid = Guid.NewGuid().ToString();
			// An empty or omitted name leaves the current BradazaName as it was.
			if (!string.IsNullOrEmpty(_name))
				BradazaName = _name;
			return this.BradazaGuid;
		}
		internal virtual void Init(string _guid, string _name = "")
		{
			this.BradazaGuid = _guid;
			if (!string.IsNullOrEmpty(_name))
				BradazaName = _name;
		}

		internal void SetMcsName(string s)
		{
			if (!string.IsNullOrEmpty(s))
				BradazaName = BradazaUtils.Scrub(s);
		}

		private void Awake()
		{
			_isPlaying = Application.isPlaying;
		}
		private void OnDestroy()
        {
            // Ids are released only while a ReferencePool singleton exists.
            if (Singleton<ReferencePool>.Exists())
            {
				UntrackIds();
			}
		}
		public virtual CompoundItem FindParentCompound()
		{
			if (gameObject == null)
			{
				Debug.LogWarning("GameObject is destroyed, but you're asking for parent compound");
				return null;
			}

			CompoundItem compound = null;
			GameObject g = gameObject;
			// The search starts on this object, so an item that is itself a CompoundItem returns
			// itself.
			compound = g.GetComponent<CompoundItem>();
			while (compound == null)
			{
				// Reaching the root of the hierarchy without finding a CompoundItem ends the
				// search with null.
				if(g == null || g.transform == null || g.transform.parent == null)
                {
					Debug.LogWarning("Unable to locate compound item");
					return null;
                }
				try
				{
					g = g.transform.parent.gameObject;
				}
				catch(Exception e)
                {
					Debug.LogWarning("Something bad happening looking for a parent CompoundItem.\n" + e.ToString());
					return null;
                }
				compound = g.GetComponent<CompoundItem>();
				if (compound != null) return compound;
			}
			return compound;
		}
		public virtual AvatarItem FindAvatarItem()
		{
			// GetComponentInParent also checks this object, not only its ancestors.
			AvatarItem avatar = GetComponentInParent<AvatarItem>();
			return avatar;
		}
		public virtual RigItem FindRigItem()
		{
			AvatarItem avatar = FindAvatarItem();
			if (avatar != null)
			{
				return avatar.BodyManager.GetRigItem();
			}
			return null;
		}
	} //end class
} //end namespace
