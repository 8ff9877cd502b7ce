/*
 * Emulates an IDictionary on top of a Tuplets list of key/value entries so the pairs can live in a
 * Unity-serialized field. Every operation goes through the _tuplets property, which subclasses
 * override to supply a concrete Tuplets type and which otherwise lazily creates a generic one.
 * Lookups, inserts and removals call Tuplets methods keyed on First (the key) or Second (the
 * value). Enumeration walks the entries by slot index through the nested enumerator.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Bradaza.Serialization
{
    //using a class not a struct so we can use shared null for set
    [Serializable]
    public class SerializableDictionary<A, B> : ISerializationCallbackReceiver, ISerializableDictionary,
    IDictionary<A, B>, ICollection<KeyValuePair<A, B>>, IEnumerable<KeyValuePair<A, B>>
    {
        /// <summary>
        /// Backing store used only when a subclass does not override _tuplets; it stays null until
        /// the first access.
        /// </summary>
        private Tuplets<A, B> __tuplets = null;

        public SerializableDictionary() { }

        public virtual Tuplets<A, B> _tuplets
        {
            get
            {
                // Lazy creation means callers never receive null; the new list has UniqueByPair
                // turned off, and the warning marks that this generic path was taken.
                if (__tuplets == null)
                {
                    __tuplets = new Tuplets<A, B>();
                    __tuplets.UniqueByPair = false;
                    Debug.LogWarning("Created non unique");
                }

                return __tuplets;
            }
            set => __tuplets = value;
        }

        public Type GetKeyType() => typeof(A);

        public Type GetValType() => typeof(B);

        public int Count => _tuplets.Count;

        public void Clear() => _tuplets.Clear();

        /// <summary>
        /// Asks the tuplets to build their First and Second collections on every read, then returns
        /// First; Values does the same and returns Second.
        /// </summary>
        public ICollection<A> Keys
        {
            get
            {
                Debug.LogWarning("Using _tuplets.BuildFirstSecond directly, TODO: refactor!");
                _tuplets.BuildFirstSecond();
                return _tuplets.First;
            }
        }

        public ICollection<B> Values
        {
            get
            {
                Debug.LogWarning("Using _tuplets.BuildFirstSecond directly, TODO: refactor!");
                _tuplets.BuildFirstSecond();
                return _tuplets.Second;
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Writes pairs in enumeration order starting at index; an array that is too short throws
        /// from the array write itself, after the earlier elements are already filled.
        /// </summary>
        public void CopyTo(KeyValuePair<A, B>[] pairs, int index)
        {
            foreach (KeyValuePair<A, B> pair in this)
            {
                pairs[index++] = pair;
            }
        }

        /// <summary>
        /// True only when the key exists and its stored value equals pair.Value under the default
        /// comparer, e.g. {a:1} contains (a,1) but not (a,2).
        /// </summary>
        public bool Contains(KeyValuePair<A, B> pair) => TryGetValue(pair.Key, out B stored) && EqualityComparer<B>.Default.Equals(stored, pair.Value);

        /// <summary>
        /// Removes any entry with this key before adding, so adding (a,2) to {a:1} leaves {a:2}
        /// rather than two entries or an exception.
        /// </summary>
        public void Add(KeyValuePair<A, B> pair)
        {
            var contained = Contains(pair);
            _tuplets.RemoveByFirst(pair.Key);
            _tuplets.Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// Removes only when both key and value match; (a,2) against {a:1} leaves the entry in
        /// place and returns false.
        /// </summary>
        public bool Remove(KeyValuePair<A, B> pair)
        {
            var contained = Contains(pair);
            if (contained)
                _tuplets.RemoveByFirst(pair.Key);

            //will return false if contained is false - .NET
            return contained;
        }

        public bool ContainsKey(A a) => _tuplets.GetSlotFromFirst(a) >= 0;

        public bool ContainsValue(B b) => _tuplets.GetSlotFromSecond(b) >= 0;

        /// <summary>
        /// Hands a new tuplet to Tuplets.Upsert; unlike Dictionary.Add, no duplicate-key check
        /// happens here.
        /// </summary>
        public void Add(A a, B b)
        {
            Tuplet<A, B> newTuplet = new Tuplet<A, B>();
            newTuplet.First = a;
            newTuplet.Second = b;
            _tuplets.Upsert(newTuplet);
        }

        /// <summary>
        /// The slot is read before removal so the return value reports whether the key existed.
        /// </summary>
        public bool Remove(A a)
        {
            int slot = _tuplets.GetSlotFromFirst(a);
            _tuplets.RemoveByFirst(a);
            return slot >= 0;
        }

        public Tuplet<A, B> GetFromSlot(int slot)
        {
            Tuplet<A, B> tuplet = _tuplets.GetFromSlot(slot);
            return tuplet;
        }

        public B GetSecondFromSlot(int slot)
        {
            return _tuplets.GetFromSlot(slot).Second;
        }

        /// <summary>
        /// A null tuplet from GetFromFirst means the key is absent; b is then default(B), e.g. 0
        /// for int or null for string.
        /// </summary>
        public bool TryGetValue(A a, out B b
        )
        {
            bool result = false;


            Tuplet<A, B> t = _tuplets.GetFromFirst(a);
            b = default(B);

            if (t != null)
            {
                b = t.Second;
                result = true;
            }



            return result;
        }

        //required for ISerializationCallbackReceiver
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }

        #region accessors
        /// <summary>
        /// Unlike TryGetValue, the getter does not check for null, so reading a key with no tuplet
        /// throws NullReferenceException. The setter reuses the existing tuplet when there is one
        /// and passes it to Upsert either way.
        /// </summary>
        public B this[A key]
        {
            get
            {
                return _tuplets.GetFromFirst(key).Second;
            }

            set
            {
                var tup = _tuplets.GetFromFirst(key);
                if (tup == null)
                {
                    tup = new Tuplet<A, B>();
                }
                tup.First = key;
                tup.Second = value;
                _tuplets.Upsert(tup);
            }
        }

        /// <summary>
        /// In the absence of existing generics in BoJson - we use this 
        /// object based index to upsert value into the dictionary - note that one can cast 
        /// a generic collection to this type for insertion
        /// </summary>
        public virtual void Upsert(object a, object b)
        {
            // Throws InvalidCastException when a or b is not of type A or B;
            // SerializableDictionaryII overrides this to parse both values through ToString.
            this[(A)a] = (B)b;
        }

        public void RemoveKey(object key)
        {
            A keyA = (A)key;
            _tuplets.RemoveByFirst(keyA);
        }
        #endregion


        /// <summary>
        /// Returns the nested enumerator class directly; both interface forms of GetEnumerator
        /// route here.
        /// </summary>
        public SerializableDictionaryEnumerator GetEnumerator() => new SerializableDictionaryEnumerator(this);

        #region IEnumerable<KeyValuePair<TKey, TValue>> Members  

        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();


        IEnumerator<KeyValuePair<A, B>>
           IEnumerable<KeyValuePair<A, B>>.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// OnBeforeSerialize is empty, so this returns the tuplets' own enumerator unchanged.
        /// </summary>
        public System.Collections.IEnumerator GetEnumeratorGeneric()
        {
            //order the output with seriaalizable callback receiver
            this.OnBeforeSerialize();

            var r = _tuplets.GetEnumeratorGeneric();
            return r;
        }
        #endregion

        /// <summary>
        /// Walks slots 0 to Count-1 through GetFromSlot and copies each tuplet into a KeyValuePair.
        /// Count is read on every MoveNext, so entries added or removed during a walk change where
        /// it stops.
        /// </summary>
        public class SerializableDictionaryEnumerator : IEnumerator<KeyValuePair<A, B>>
        {
            private SerializableDictionary<A, B> _sd;
            private int index = -1;
            public SerializableDictionaryEnumerator(SerializableDictionary<A, B> sd)
            {
                _sd = sd;
            }

            private KeyValuePair<A, B> _Current = new KeyValuePair<A, B>();
            public KeyValuePair<A, B> Current => _Current;

            public bool MoveNext()
            {
                // With Count 3, the first three calls move index to 0, 1 and 2 and return true;
                // the fourth finds 2 < 2 false and returns false.
                if (index < _sd.Count - 1)
                {
                    index++;

                    Tuplet<A, B> tup = _sd.GetFromSlot(index);

                    _Current = new KeyValuePair<A, B>(tup.First, tup.Second);



                    return true;
                }
                else
                    return false;
            }

            void ValidateIndex()
            {
                if (index < 0 || index >= _sd.Count)
                    throw new System.InvalidOperationException("Enumerator is before or after the collection.");
            }

            public void Reset()
            {
                // Returns to the position before slot 0, so the next MoveNext yields slot 0 again.
                index = -1;
                _Current = new KeyValuePair<A, B>();
            }    // IEnumerator
            object System.Collections.IEnumerator.Current => Current;

            public void Dispose() { }
        }
    }
}
