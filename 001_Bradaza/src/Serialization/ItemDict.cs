/*
 * Stores items under string keys in two parallel lists that Unity serializes, with a key-to-index
 * map kept alongside them for lookup. Add appends to both lists and records the new slot. Remove
 * and Pop delete from both lists and, by default, rebuild the whole map because every later slot
 * shifts down by one. The map is not serialized, so OnAfterDeserialize rebuilds it and the count
 * from the lists. Add, Remove, Pop, Clear and RebuildIndexes run under a lock, but the lookups do
 * not take it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bradaza.Asset;

namespace Bradaza.Serialization
{
	[Serializable]
	public class ItemDict : ISerializationCallbackReceiver
	{

		[SerializeField]
		public List<string> Keys;
		[SerializeField]
		public List<ItemBase> Values;

		[NonSerialized]
		[SerializeField]
		internal Dictionary<string, int> _KeysToSlot = new Dictionary<string, int>();
		[NonSerialized]
		private System.Object _lock = new System.Object();


		/// <summary>
		/// Cached Keys.Count, refreshed after every change and after deserialization.
		/// </summary>
		private int _count = 0;

		public ItemDict()
		{
			Keys = new List<string>();
			Values = new List<ItemBase>();
		}

		#region Operator Overrides

		public int Count
		{
			get{ return _count; }
		}

		public ItemBase this[string _gid]
		{
			get
			{
				return Get(_gid);
			}
			set
			{
				// Assigning through the indexer replaces the item of an existing key instead of
				// warning.
				this.Add(_gid, value, true);
			}
		}

		#endregion


		/// <summary>
		/// A duplicate key with replace false logs a warning and keeps the old item, while
		/// replacing keeps the key's slot.
		/// </summary>
		public void Add(string _gid, ItemBase _item, bool replace = false)
		{
			if (string.IsNullOrEmpty(_gid))
			{
				Debug.LogWarning("Can't add item gid is null or empty" + (_gid != null ? "empty": "null") );
				return;
			}
			if (_item == null)
			{
				Debug.LogWarning("Can't add item item is null for gid: "+_gid );
				return;
			}

			lock(_lock){
				int slot = -1;
				if (!_KeysToSlot.TryGetValue(_gid, out slot)){
					Keys.Add(_gid);
					Values.Add(_item);
					// The pair goes at the end, so with three keys already stored the new slot is
					// 2.
					slot = Keys.Count-1;
					_KeysToSlot[_gid] = slot;
				} else
				{
					if (replace){
						Values[slot] = _item;
					}
					else{
						Debug.LogWarning("Attempting to add a key that already exists in Item Dict: "+_gid);
					}
				}
				_count = Keys.Count;
			}
		}

		/// <summary>
		/// With refreshIndexes false, keys after the removed slot keep stale indexes until
		/// RebuildIndexes runs.
		/// </summary>
		public void Remove(string _gid, bool refreshIndexes = true)
		{
			int slot = -1;
			lock(_lock){
				if (_KeysToSlot.TryGetValue(_gid, out slot))
				{
					// Removing slot 1 of keys a, b, c moves c from slot 2 to slot 1, which the
					// rebuild records.
					Keys.RemoveAt(slot);
					Values.RemoveAt(slot);
					_KeysToSlot.Remove(_gid);
					if (refreshIndexes)
					{
						UpdateRefreshKeysToSlotAfterSlot(slot);
					}
				} else
				{
					Debug.LogWarning("Attempting to remove a key that doesn't exist in Item Dict: "+_gid);
				}
				_count = Keys.Count;
			}
		}

		protected void UpdateRefreshKeysToSlotAfterSlot(int slot)
		{
			RebuildIndexes();
		}

		public bool ContainsKey(string _gid)
		{
			return _KeysToSlot.ContainsKey(_gid);
		}

		public bool ContainsValue(ItemBase _val)
		{
			return Values.Contains(_val);
		}

		public ItemBase Get(string _gid)
		{
			return Get<ItemBase>(_gid);
		}

		public T Get<T>(string _gid, bool warnIfMissing = false) where T : ItemBase
		{
			int slot = -1;
			bool success = _KeysToSlot.TryGetValue(_gid, out slot);
			if (!success)
			{
				if (warnIfMissing)
				{
					Debug.LogWarning("Attempting to get a value whose key doesn't exist in Item Dict: "+_gid);
				}
				return null;
			}
			// Also returns null when the stored item is not a T.
			return Values[slot] as T;
		}

		public T Pop<T>(string _gid, bool refreshIndexes = true)  where T : ItemBase
		{
			T item;
			lock(_lock){
				int slot = -1;
				bool success = _KeysToSlot.TryGetValue(_gid, out slot);
				if (!success)
				{
					Debug.LogWarning("Attempting to get a value whose key doesn't exist in Item Dict: "+_gid);
					return null;
				}
				// The pair is removed even when the cast yields null.
				item = Values[slot] as T;
				_KeysToSlot.Remove(_gid);
				Keys.RemoveAt(slot);
				Values.RemoveAt(slot);
				_count = Keys.Count;

				if (refreshIndexes)
				{
					UpdateRefreshKeysToSlotAfterSlot(slot);
				}
			}
			return item;
		}

		public int GetIndex(string _gid)
		{
			int slot = -1;
			bool success = _KeysToSlot.TryGetValue(_gid, out slot);
			if (success)
			{
				return slot;
			}
			return -1;
		}

		public T GetItemAtIndex<T>(int _indx) where T : ItemBase
		{
			// An index outside 0 to Count-1 yields null rather than throwing.
			if (_indx < 0 || this.Values.Count - 1 < _indx)
			{
				return null;
			}
			return Values[_indx] as T;
		}

		public void Clear()
		{
			lock(_lock){
				// New lists are created, so references held to the old Keys or Values keep their
				// contents.
				Keys = new List<string>();
				Values = new List<ItemBase>();
				_KeysToSlot.Clear();
				_count = Keys.Count;
			}
		}

		public void RebuildIndexes()
		{
			lock(_lock){
				_KeysToSlot.Clear();
				int i = 0;
				string key;
				// If Keys holds a key twice, its later index wins.
				while (i < Keys.Count)
				{
					key = Keys[i];
					_KeysToSlot[key] = i;
					i++;
				}
			}
		}

		/// <summary>
		/// Pairs in slot order, read while iterating, so the dictionary must not change meanwhile.
		/// </summary>
		public IEnumerator<KeyValuePair<string, ItemBase>> GetEnumerator()
		{
			for (int i = 0; i < Keys.Count; i++)
			{
				yield return new KeyValuePair<string, ItemBase>(Keys[i], Values[i]);
			}
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			RebuildIndexes();
			_count = Keys.Count;
		}
	}
}
