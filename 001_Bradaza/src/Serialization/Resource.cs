/*
 * Provides three small string-keyed map classes that store their keys and values in two parallel
 * lists, a shape that Unity's serializer can save where a Dictionary is not serialized. Each class
 * keeps Keys[i] paired with Values[i]. Add appends to both lists only when the key is new, and
 * Remove deletes the same index from both. Lookups find a key's index with a linear search and
 * read the value at that index. Duplicate adds and missing keys are reported with
 * Debug.LogWarning, and each Get then returns a fallback value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Serialization
{
    [Serializable]
    internal class PrimitiveDict
    {
        /// <summary>
        /// Add and Remove keep the value for Keys[i] at Values[i]. Both lists are public, so any
        /// direct edit must keep them aligned and of equal length.
        /// </summary>
        public List<string> Keys;
        public List<Asset.IPrimitive> Values;
        
        public PrimitiveDict()
        {
            Keys = new List<string>();
            Values = new List<Asset.IPrimitive>();
        }

        public int Count
        {
            get { return Keys.Count; }
        }

        public void Add(string _gid, Asset.IPrimitive _prim)
        {
            if (!Keys.Contains(_gid))
            {
                Keys.Add(_gid);
                Values.Add(_prim);
            }
            else
            {
                Debug.LogWarning("Attempting to add a key that already exists in Item Dict: " + _gid.ToString());
            }
        }

        public void Remove(string _gid)
        {
            if (Keys.Contains(_gid))
            {
                // The index is taken before removing so the matching value can be removed at the
                // same position. Keys.Remove drops that same first occurrence.
                int index = Keys.IndexOf(_gid);
                Keys.Remove(_gid);
                Values.RemoveAt(index);
            }
            else
            {
                Debug.LogWarning("Attempting to remove a key that doesn't exist in Item Dict: " + _gid.ToString());
            }
        }

        public bool ContainsKey(string _gid)
        {
            if(Keys.Contains(_gid))
                return true;
            return false;
        }

        public bool ContainsValue(Asset.IPrimitive _val)
        {
            if (Values.Contains(_val))
                return true;
            return false;
        }

        public Asset.IPrimitive Get(string _gid)
        {
            if (!Keys.Contains(_gid))
            {
                Debug.LogWarning("Attempting to get a value whose key doesn't exist in Item Dict: " + _gid.ToString());
                // A missing key yields null after the warning, so callers must check the result
                // before using it.
                return null;
            }
            else
                return Values[Keys.IndexOf(_gid)];
        }

        public T Get<T>(string _gid)
        {
            if (!Keys.Contains(_gid))
            {
                Debug.LogWarning("Attempting to get a value whose key doesn't exist in Item Dict: " + _gid.ToString());
                return default;
            }
            else
                return (T)Convert.ChangeType(Values[Keys.IndexOf(_gid)], typeof(T));
            
        }
        
        public void Clear()
        {
            // Replaces both lists with new instances instead of emptying them, so any reference
            // held to the old lists keeps the old contents.
            Keys = new List<string>();
            Values = new List<Asset.IPrimitive>();
        }
    }

    [Serializable]
    internal class StringIntDict
    {
        public List<string> Keys;
        public List<int> Values;
        
        public StringIntDict()
        {
            Keys = new List<string>();
            Values = new List<int>();
        }

        public int Count
        {
            get { return Keys.Count; }
        }

        public void Add(string _str, int _int)
        {
            if (!Keys.Contains(_str))
            {
                Keys.Add(_str);
                Values.Add(_int);
            }
            else
            {
                Debug.LogWarning("Attempting to add a key that already exists in Item Dict: " + _str.ToString());
            }
        }

        public void Remove(string _str)
        {
            if (Keys.Contains(_str))
            {
                int index = Keys.IndexOf(_str);
                Keys.Remove(_str);
                Values.RemoveAt(index);
            }
            else
            {
                Debug.LogWarning("Attempting to remove a key that doesn't exist in Item Dict: " + _str.ToString());
            }
        }

        public bool ContainsKey(string _str)
        {
            if(Keys.Contains(_str))
                return true;
            return false;
        }

        public bool ContainsValue(int _val)
        {
            if (Values.Contains(_val))
                return true;
            return false;
        }

        public int Get(string _str)
        {
            if (!Keys.Contains(_str))
            {
                Debug.LogWarning("Attempting to get a value whose key doesn't exist in Item Dict: " + _str.ToString());
                // int.MaxValue marks a missing key, so it cannot be told apart from a stored value
                // of int.MaxValue.
                return int.MaxValue;
            }
            else
                return Values[Keys.IndexOf(_str)];
        }


        public void Clear()
        {
            Keys = new List<string>();
            Values = new List<int>();
        }
    }

    [Serializable]
    internal class StringStringDict
    {
        [SerializeField]
        public List<string> Keys;
        [SerializeField]
        public List<string> Values;

        public StringStringDict()
        {
            Keys = new List<string>();
            Values = new List<string>();
        }

        [SerializeField]
        public int Count
        {
            get { return Keys.Count; }
        }

        public void Add(string _key, string _val)
        {
            // The key and the value both pass through BradazaUtils.Scrub before they are stored,
            // and the duplicate check compares the scrubbed key. A null or empty key goes to the
            // warning branch instead.
            if (!string.IsNullOrEmpty(_key) && !string.IsNullOrEmpty(_key) && !Keys.Contains(Utils.BradazaUtils.Scrub(_key)))
            {
                Keys.Add(Utils.BradazaUtils.Scrub(_key));
                Values.Add(Utils.BradazaUtils.Scrub(_val));
            }
            else
            {
                Debug.LogWarning("Attempting to add a key that already exists in Item Dict: " + _key.ToString());
            }
        }

        public void Remove(string _key)
        {
            // Remove, ContainsKey and Get compare the key exactly as given, so they only match a
            // key passed in its scrubbed form.
            if (Keys.Contains(_key))
            {
                int index = Keys.IndexOf(_key);
                Keys.Remove(_key);
                Values.RemoveAt(index);
            }
            else
            {
                Debug.LogWarning("Attempting to remove a key that doesn't exist in Item Dict: " + _key.ToString());
            }
        }

        public bool ContainsKey(string _key)
        {
            return Keys.Contains(_key);
        }

        public bool ContainsValue(string _val)
        {
            if (Values.Contains(_val))
                return true;
            return false;
        }

        public string Get(string _key)
        {
            if (!Keys.Contains(_key))
            {
                Debug.LogWarning("Attempting to get a value whose key doesn't exist in Item Dict: " + _key.ToString());
                // String.Empty marks a missing key here, as it also does in GetKeyByValue.
                return String.Empty;
            }
            else
                return Values[Keys.IndexOf(_key)];
        }

        public string GetKeyByValue(string _val)
        {
            // Reverse lookup by linear search. When several keys share a value, the key that comes
            // earliest in Keys is returned.
            if (!Values.Contains(_val))
            {
                Debug.LogWarning("Attempting to get a key whose value doesn't exist in Item Dict: " + _val.ToString());
                return String.Empty;
            }
            else
                return Keys[Values.IndexOf(_val)];
        }

        public void Clear()
        {
            Keys = new List<string>();
            Values = new List<string>();
        }
    }
}
