/*
 * Keeps string keys mapped to (string, int) pairs in two parallel lists that can be serialized,
 * where Keys[i] owns Values[i]. Add, Remove and Get find a key by linear search and then act on
 * the same index in both lists, so the two lists must always change together. A duplicate add, a
 * missing remove or a missing get logs a warning instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Bradaza.Serialization {
	[Serializable]
	internal class StringStringIntDict {
		public List<string> Keys;
		public List<KeyValuePair<string,int>> Values;

		public StringStringIntDict() {
			Keys = new List<string>();
			Values = new List<KeyValuePair<string, int>>();
		}

		public int Count { get { return Keys.Count; } }

		public void Add(string key, KeyValuePair<string, int> value) {
			if (!Keys.Contains(key)) {
				Keys.Add(key);
				Values.Add(value);

			} else {
				Debug.LogWarning("Attempting to add a key that already exists in Item Dict: " + key);
			}
		}

		public void Remove(string _str) {
			if (Keys.Contains(_str)) {
				int idx = Keys.IndexOf(_str);
				Keys.Remove(_str);

				Values.RemoveAt(idx);
			} else {
				Debug.LogWarning("Attempting to remove a key that doesn't exist in Item Dict: " + _str);
			}
		}

		public bool ContainsKey(string _str) {
			if (Keys.Contains(_str)) {
				return true;
			}

			return false;
		}

		public bool ContainsValue(string _val) {
			if (Values.Exists(x => x.Key == _val)) {
				return true;
			}

			return false;
		}

		public bool ContainsValue(int _val) {
			if (Values.Exists(x => x.Value == _val)) {
				return true;
			}

			return false;
		}

		public KeyValuePair<string, int> Get(string _str) {
			if (!Keys.Contains(_str)) {
				Debug.LogWarning("Attempting to get a value whose key doesn't exist in Item Dict: " + _str);
				// A missing key yields a pair whose int is int.MaxValue, so callers can spot a
				// miss without catching an exception.
				return new KeyValuePair<string, int>(string.Empty, int.MaxValue);
			} else {
				return Values[Keys.IndexOf(_str)];
			}
		}

		public void Clear() {
			Keys = new List<string>();
			Values = new List<KeyValuePair<string, int>>();
		}
	}
}
