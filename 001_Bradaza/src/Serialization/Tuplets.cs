/*
 * Stores pairs and triples as an ordered list of tuplets whose index is the slot, with one
 * dictionary per position that maps each key back to its slot for fast lookup. The saved state is
 * a set of parallel lists, one per position. OnBeforeSerialize flattens Items into those lists,
 * and OnAfterDeserialize rebuilds Items from them and then calls Reindex. Any change that shifts
 * slots must be followed by a reindex, or the lookups point at the wrong entries. TupletList and
 * TupletListSSI add append-only Add and lookups that return a caller-chosen record type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bradaza.Serialization {
	/// <summary>
	/// A mutable three-value holder whose fields are serialized directly; First, Second and Third
	/// only forward to item1 to item3, and the serialization callbacks only log.
	/// </summary>
	[Serializable]
	public class Tuplet<T1, T2, T3> :
		ISerializationCallbackReceiver,
		ITuplet3<T1, T2, T3> {
// Fields

		[SerializeField] // Serialized by Path in .scene
		public T1 item1;
		[SerializeField] // Serialized by Path in .scene
		public T2 item2;
		[SerializeField] // Serialized by Path in .scene
		public T3 item3;

		public T1 First { get { return item1; } set { item1 = value; } }
		public T2 Second { get { return item2; } set { item2 = value; } }
		public T3 Third { get { return item3; } set { item3 = value; } }

		public static Tuplet<T1, T2, T3> Create(T1 a, T2 b, T3 c) {
			Tuplet<T1,T2,T3> t = new Tuplet<T1,T2,T3>();
			t.item1 = a;
			t.item2 = b;
			t.item3 = c;
			return t;
		}

		/// <summary>
		/// Builds a tuplet from untyped values. For each position whose type is int, the value's
		/// text is parsed: "42" becomes 42, empty text becomes 0, and text such as "x" logs a
		/// warning and becomes 0. Positions of any other type are cast directly and throw
		/// InvalidCastException on a type mismatch.
		/// </summary>
		public static Tuplet<T1, T2, T3> Create(object a, object b, object c) {
			Tuplet<T1,T2,T3> t = new Tuplet<T1,T2,T3>();
			if (typeof(T1) == typeof(int)) {
				int i = 0;
				if (a.ToString().Length > 0 && !int.TryParse(a.ToString(), out i)) {
					UnityEngine.Debug.LogWarning("Failed to parse Tuplet a: " + a);
					i = 0;
				}
				// ChangeType returns the parsed int as an object, which can then be cast to T1,
				// known here to be int.
				t.item1 = (T1) Convert.ChangeType(i, typeof(int));
			} else {
				t.item1 = (T1) a;
			}
			if (typeof(T2) == typeof(int)) {
				int i = 0;
				if (b.ToString().Length > 0 && !int.TryParse(b.ToString(), out i)) {
					UnityEngine.Debug.LogWarning("Failed to parse Tuplet b: " + b);
					i = 0;
				}
				t.item2 = (T2) Convert.ChangeType(i, typeof(int));;
			} else {
				t.item2 = (T2) b;
			}
			if (typeof(T3) == typeof(int)) {
				int i = 0;
				if (c.ToString().Length > 0 && !int.TryParse(c.ToString(), out i)) {
					UnityEngine.Debug.LogWarning("Failed to parse Tuplet c: " + c);
					i = 0;
				}
				t.item3 = (T3) Convert.ChangeType(i, typeof(int));;
			} else {
				t.item3 = (T3) c;
			}
			return t;
		}

		/// <summary>
		/// Unlike the object overload of Create, this does plain casts with no parsing, so a string
		/// passed for an int position throws InvalidCastException.
		/// </summary>
		public virtual void Set(object a, object b, object c) {
			item1 = (T1)a;
			item2 = (T2)b;
			item3 = (T3)c;
		}

		/// <summary>
		/// Casts each untyped item to this tuplet's types, throwing InvalidCastException on a wrong
		/// type; the casts make the typed Create overload apply, so no text is parsed.
		/// </summary>
		public static implicit operator Tuplet<T1, T2, T3>(Tuplet<object, object, object> orig) {
			Tuplet<T1, T2, T3> casted = Tuplet<T1,T2,T3>.Create((T1)orig.item1, (T2)orig.item2, (T3)orig.item3);
			return casted;
		}

		public void OnAfterDeserialize() {
			Debug.Log("OnAfter T3");
		}

		public void OnBeforeSerialize() {
			Debug.Log("OnBefore T3");
		}
	}

	/// <summary>
	/// Two-value counterpart of the triple, with no serialization callbacks.
	/// </summary>
	[Serializable]
	public class Tuplet<T1, T2> : ITuplet2<T1,T2> {
// Fields

		[SerializeField] // Serialized by Path in .scene
		public T1 item1;
		[SerializeField] // Serialized by Path in .scene
		public T2 item2;

		// ITuplet2

		public T1 First { get { return item1; } set { item1 = value; } }
		public T2 Second { get { return item2; } set { item2 = value; } }

		public static Tuplet<T1,T2> Create(T1 a, T2 b){
			Tuplet<T1,T2> t = new Tuplet<T1,T2>();
			t.item1 = a;
			t.item2 = b;
			return t;
		}
	}

	/// <summary>
	/// Adds a record type A to a triple list, where A implements ITuplet3 over the same three
	/// types, so lookups can return A instead of the raw tuplet.
	/// </summary>
	[Serializable]
	public class TupletList<A,B,C,D> :
		Tuplets<B,C,D>
		where A : ITuplet3<B,C,D> {
//Methods

		public TupletList() {
		}

		/// <summary>
		/// Upserting at slot Count removes nothing and inserts at the end, so this always appends,
		/// even for a key already present. Reindex then points any repeated key at the new slot,
		/// and the method always returns true.
		/// </summary>
		public bool Add(ITuplet3<B,C,D> entry) {
			UpsertBySlot(Items.Count, entry.First, entry.Second, entry.Third);
			return true;
		}

		/// <summary>
		/// Hides the base lookup and copies the found triple into a new A created through
		/// Activator, which needs a parameterless constructor; the copy is detached from the stored
		/// triple.
		/// </summary>
		public new A GetFromFirst(B b) {
			var tuplet = base.GetFromFirst(b);
			A a = Activator.CreateInstance<A>();
			(a as ITuplet3<B,C,D>).First = tuplet.First;
			(a as ITuplet3<B,C,D>).Second = tuplet.Second;
			(a as ITuplet3<B,C,D>).Third = tuplet.Third;
			return a;
		}
	}
	/// <summary>
	/// Same idea as TupletList, but it calls the TupletsSSI lookups with B and C passed as text and
	/// D passed as an int.
	/// </summary>
	[Serializable]
	internal class TupletListSSI<A,B,C,D> :
		TupletsSSI
		where A : ITuplet3<B,C,D> {
//Methods

		public TupletListSSI() {
		}

		public bool Add(ITuplet3<B,C,D> entry) {
			UpsertBySlot(Items.Count, entry.First, entry.Second, entry.Third);
			return true;
		}

		/// <summary>
		/// Keys are matched by their ToString text, so a B whose text differs from the stored
		/// string is not found; the result is filled through Set.
		/// </summary>
		public new A GetFromFirst(B b) {
			var tuplet = base.GetFromFirst(b.ToString());
			A a = Activator.CreateInstance<A>();
			(a as ITuplet3<B,C,D>).Set(tuplet.First, tuplet.Second, tuplet.Third);
			return a;
		}

		public new A GetFromSecond(C c) {
			var tuplet = base.GetFromSecond(c.ToString());
			A a = Activator.CreateInstance<A>();
			(a as ITuplet3<B,C,D>).Set(tuplet.First, tuplet.Second, tuplet.Third);
			return a;
		}

		public new A GetFromThird(D d) {
			// A D whose text is not a whole number parses as 0: "7" looks up third value 7, and
			// "seven" looks up third value 0.
			int slot = 0;
			int.TryParse(d.ToString(), out slot);
			var tuplet = base.GetFromThird(slot);
			A a = Activator.CreateInstance<A>();
			(a as ITuplet3<B,C,D>).Set(tuplet.First, tuplet.Second, tuplet.Third);
			return a;
		}
	}
	/// <summary>
	/// Pair list with a lookup on each position; the public First and Second lists hold the
	/// flattened copy written by BuildFirstSecond.
	/// </summary>
	[Serializable]
	public class Tuplets<A,B> :
		ISerializationCallbackReceiver,
		IEnumerable,
		ITuplets2,
		ITuplets2T<A,B> {
// Fields

		public List<Tuplet<A,B>> Items = new List<Tuplet<A,B>>();
		[SerializeField] // Serialized by Path in .scene
		public List<A> First = new List<A>();
		[SerializeField] // Serialized by Path in .scene
		public List<B> Second = new List<B>();
		// These fields are to separate guid submeshes from an object that share the same name and material.  e.g. Outlines
		public bool UniqueByPair = true;

		// These are optimization lookups to find an object record quick.  They are populated in
		// OnAfterDeserialize and maintained when the object is in Edit mode.
		protected Dictionary<A, int> _lookupA = new Dictionary<A, int>();
		/// <summary>
		/// Each lookup holds the last slot where a non-null key appears, because Reindex walks
		/// slots upward and overwrites earlier ones.
		/// </summary>
		protected Dictionary<B, int> _lookupB = new Dictionary<B, int>();
// Methods

		public Tuplet<A, B> GetFromFirst(A a) {
			int slot = -1;
			if (!_lookupA.TryGetValue(a, out slot)) { // GUID has never been registered.
				return null;
			}
			// GetFromSlot returns null for a slot at or past Count.
			return GetFromSlot(slot);
		}

		public Tuplet<A, B> GetFromSecond(B b) {
			int slot = -1;
			if (!_lookupB.TryGetValue(b, out slot)) {
				return null;
			}
			return GetFromSlot(slot);
		}

		public Tuplet<A, B> GetFromSlot(int slot) {
			// Any other slot returns the stored tuplet itself, so edits to it change the list
			// entry.
			if (slot >= Items.Count) {
				return null;
			}
			return Items[slot];
		}

		/// <summary>
		/// Replaces an entry in place when the new pair matches an existing one, and appends it
		/// otherwise. Without UniqueByPair, the slot found for First decides alone; with it, both
		/// keys must land on the same slot. Example: with Items [(g1,n1)], upserting (g1,n1)
		/// rewrites slot 0. Upserting (g1,n2) finds g1 at slot 0 but n2 nowhere, so it appends at
		/// slot 1, and the lookup for g1 moves to 1.
		/// </summary>
		public void Upsert(Tuplet<A,B> tuplet) {
				int slot_by_a = -1;
				int slot_by_b = -1;

				// A Dictionary cannot take a null key, so a null First is matched by scanning
				// Items for the first entry whose First is null.
				if (tuplet.First != null) {
					if (!_lookupA.TryGetValue(tuplet.First, out slot_by_a)) slot_by_a = -1; // GUID has never been registered.
				} else {
					for (int i = 0; i < Items.Count; i++) {
						if (Items[i].First == null) {
							slot_by_a = i;
							break;
						}
					}
				}

				if (!UniqueByPair) {
					if (slot_by_a >= 0) {
						UpsertBySlot(slot_by_a, tuplet);
					} else {
						Add(tuplet);
					}
					return;
				}

				// Checking the entry found by First lets a pair match even when the Second lookup
				// points elsewhere, as it does when the same name sits in several slots.
				if (slot_by_a >= 0 && Items.Count > slot_by_a && EqualityComparer<B>.Default.Equals(Items[slot_by_a].Second, tuplet.Second)) {
					slot_by_b = slot_by_a;
				}

				if (slot_by_b < 0) {
					// Null Second is handled the same way as null First above.
					if (tuplet.Second != null) {
						if (!_lookupB.TryGetValue(tuplet.Second, out slot_by_b)) slot_by_b = -1; // Name has never been registered.
					} else {
						for (int i = 0; i < Items.Count; i++) {
							if (Items[i].Second == null) {
								slot_by_b = i;
								break;
							}
						}
					}
				}

				// The -1 test stops a match when neither key was found and both slots are -1.
				if (slot_by_a != -1 && slot_by_a == slot_by_b) {
					UpsertBySlot(slot_by_a, tuplet);
					// Already registered.
				} else {
					Add(tuplet);
				}
		}

		// Looks up a slot
		public int GetSlotFromFirst(A a) {
			// Returns -1 rather than throwing for a key that was never indexed.
			int slot = -1;
			if (_lookupA.TryGetValue(a, out slot)) {
				return slot;
			}
			return -1;
		}
		
		// Looks up a slot
		public int GetSlotFromSecond(B b) {
			int slot = -1;
			if (_lookupB.TryGetValue(b, out slot)) {
				return slot;
			}
			return -1;
		}

		public void Clear() {
			// Items is emptied and the lookups are rebuilt, so both end up empty.
			Items.Clear();
			Reindex();
		}

		/// <summary>
		/// Unity calls this before writing the object, so the parallel lists are refreshed from
		/// Items on every save.
		/// </summary>
		public void OnBeforeSerialize() {
			BuildFirstSecond();
		}

		/// <summary>
		/// Copies entries in slot order, so First[i] and Second[i] come from Items[i] and slots
		/// survive a save and load.
		/// </summary>
		public void BuildFirstSecond() {
			First.Clear();
			Second.Clear();
			for (int i = 0; i < Items.Count; i++) {
				var entry = Items[i];
				First.Add(entry.First);
				Second.Add(entry.Second);
			}
		}

		/// <summary>
		/// Rebuilds Items first and calls Reindex last, because the lookups are built from Items.
		/// </summary>
		public void OnAfterDeserialize() {
			Items.Clear();
			for (int i = 0; i < First.Count; i++) {
				// If Second is shorter than First, it is padded with default(B) and a warning is
				// logged. For example, three firsts and two seconds give a third pair with a
				// default second.
				if (i > Second.Count - 1) {
					Second.Add(default(B));
					Debug.LogWarning("Tuplet Second is out of sync, i: " + i + " type A: " + typeof(A) + " type B: " + typeof(B));
				}
				Tuplet<A,B> tuplet = Tuplet<A,B>.Create(First[i], Second[i]);
				Items.Add(tuplet);
			}
			Reindex();
		}

		/// <summary>
		/// Rebuilds both lookups from scratch in slot order, skipping null entries and null keys.
		/// </summary>
		public void Reindex() {
			_lookupA.Clear();
			_lookupB.Clear();
			for (int i = 0; i < Items.Count; i++) {
				Tuplet<A,B> entry = Items[i];
				if (entry == null) {
					continue;
				}
				if (entry.First != null) {
					_lookupA[entry.First] = i;
				}
				if (entry.Second != null) {
					_lookupB[entry.Second] = i;
				}
			}
		}

		/// <summary>
		/// Must run right after the tuplet is appended, since it records Count-1 as the slot
		/// without a rebuild; a repeated key moves to the new slot.
		/// </summary>
		public void ReindexAdd(Tuplet<A,B> tuplet) {
			if (tuplet.First != null) {
				_lookupA[tuplet.First] = Items.Count - 1;
			}
			if (tuplet.Second != null) {
				_lookupB[tuplet.Second] = Items.Count - 1;
			}
		}

		// ==========  Tuplets         ==========

		public int Count {
			get { return Items.Count; }
		}

		/// <summary>
		/// Removes the old entry without reindexing, inserts the new one at the same index, and
		/// reindexes once. A slot equal to Count removes nothing and appends; a slot past Count
		/// makes List.Insert throw ArgumentOutOfRangeException.
		/// </summary>
		public virtual void UpsertBySlot(int slot, object a, object b) {
			RemoveBySlot(slot, false);
			Items.Insert(slot, Tuplet<A,B>.Create((A)a, (B)b));
			Reindex();
		}

		public virtual void UpsertBySlot(int slot, A a, B b) {
			RemoveBySlot(slot, false);
			Items.Insert(slot, Tuplet<A,B>.Create(a, b));
			Reindex();
		}

		public virtual void UpsertBySlot(int slot, Tuplet<A,B> tuplet) {
			RemoveBySlot(slot, false);
			Items.Insert(slot, tuplet);
			Reindex();
		}

		/// <summary>
		/// Casts rather than parses, so the values must already be of types A and B.
		/// </summary>
		public virtual void Add(object a, object b) {
			var t = Tuplet<A,B>.Create((A)a, (B)b);
			Items.Add(t);
			ReindexAdd(t);
		}

		public virtual void Add(Tuplet<A,B> tuplet) {
			Items.Add(tuplet);
			ReindexAdd(tuplet);
		}

		// Remove item by slot.
		public virtual void RemoveBySlot(int slot, bool reindex = true) {
			// Removing shifts every later entry down one slot, so skip the reindex only when the
			// caller reindexes right after, as UpsertBySlot does. A slot at or past Count is
			// ignored.
			if (slot < Items.Count) {
				Items.RemoveAt(slot);
				if (reindex) {
					Reindex();
				}
			}
		}

		// Remove item by First key.
		public virtual void RemoveByFirst(A a) {
			// A key with no slot is ignored.
			int slot = GetSlotFromFirst(a);
			if (slot >= 0) {
				RemoveBySlot(slot);
			}
		}

		// Remove item by Second key.
		public virtual void RemoveBySecond(B b) {
			int slot = GetSlotFromSecond(b);
			if (slot >= 0) {
				RemoveBySlot(slot);
			}
		}

		/// <summary>
		/// Copies the items into an object-typed pair for callers that know only ITuplets2; a
		/// missing slot gives null.
		/// </summary>
		public Tuplet<object,object> GetFromSlotGeneric(int slot) {
			var tuplet = GetFromSlot(slot);
			if (tuplet == null) {
				return null;
			}
			Tuplet<object, object> returnTuplet = Tuplet<object,object>.Create(
					(object) tuplet.item1, 
					(object) tuplet.item2);
			return returnTuplet;
		}
		
		/// <summary>
		/// The enumerator checks Count on every step, so adds or removes during a loop change which
		/// slots later steps visit.
		/// </summary>
		public virtual IEnumerator GetEnumerator() {
			return new TupletsEnumerator(this);
		}

		public IEnumerator GetEnumeratorGeneric() {
			return new TupletsEnumeratorGeneric(this);
		}

		class TupletsEnumeratorGeneric : IEnumerator {
			private ITuplets2 _tuplets2;
			private int _enumeratorIndex = -1;
			public TupletsEnumeratorGeneric(ITuplets2 tuplets2) { _tuplets2 = tuplets2; }
			public void Reset() { _enumeratorIndex = -1; }
			public object Current {
				get { return _tuplets2.GetFromSlotGeneric(_enumeratorIndex); }
			}

			public bool MoveNext() {
				_enumeratorIndex++;
				return _enumeratorIndex < _tuplets2.Count;
			}
		}
		class TupletsEnumerator : IEnumerator {
			private ITuplets2T<A,B> _tuplets2;
			private int _enumeratorIndex = -1;
			public TupletsEnumerator(ITuplets2T<A,B> tuplets2) { _tuplets2 = tuplets2; }
			public void Reset() { _enumeratorIndex = -1; }
			public object Current {
				get { return _tuplets2.GetFromSlot(_enumeratorIndex); }
			}

			public bool MoveNext() {
				_enumeratorIndex++;
				return _enumeratorIndex < _tuplets2.Count;
			}
		}
	}

	/// <summary>
	/// Triple list with a lookup per position. Items and the lookups are NonSerialized, and they
	/// are rebuilt from the three parallel lists after loading.
	/// </summary>
	[Serializable]
	public class Tuplets<A,B,C> :
		ISerializationCallbackReceiver,
		IEnumerable,
		ITuplets3,
		ITuplets3T<A,B,C> {
// Fields

		[NonSerialized]
		public List<Tuplet<A,B,C>> Items = new List<Tuplet<A,B,C>>();
		[SerializeField] // Serialized by Path in .scene
		protected List<A> First = new List<A>();
		[SerializeField] // Serialized by Path in .scene
		protected List<B> Second = new List<B>();
		[SerializeField] // Serialized by Path in .scene
		protected List<C> Third = new List<C>();
		// These are optimization lookups to find an object record quick.  They are populated in
		// OnAfterDeserialize and maintained when the object is in Edit mode.
		[NonSerialized]
		protected Dictionary<A, int> _lookupA = new Dictionary<A, int>();
		[NonSerialized]
		protected Dictionary<B, int> _lookupB = new Dictionary<B, int>();
		[NonSerialized]
		protected Dictionary<C, int> _lookupC = new Dictionary<C, int>();
		/// <summary>
		/// These fields record the generic arguments so callers that hold only the untyped
		/// interface can ask for them.
		/// </summary>
		[SerializeField]
		public Type FirstType = typeof(A);
		[SerializeField]
		public Type SecondType = typeof(B);
		[SerializeField]
		public Type ThirdType = typeof(C);
// Methods

		public Type GetFirstType() {
			return FirstType;
		}

		public Type GetSecondType() {
			return SecondType;
		}

		public Type GetThirdType() {
			return ThirdType;
		}

		public int GetSlotFromFirst(A a) {
			int slot;
			if (!_lookupA.TryGetValue(a, out slot)) { // GUID has never been registered.
				slot = -1;
			}
			return slot;
		}

		public int GetSlotFromSecond(B b) {
			int slot;
			if (!_lookupB.TryGetValue(b, out slot)) {
				slot = -1;
			}
			return slot;
		}

		public int GetSlotFromThird(C c) {
			int slot;
			if (!_lookupC.TryGetValue(c, out slot)) {
				slot = -1;
			}
			return slot;
		}

		public Tuplet<A, B, C> GetFromFirst(A a) {
			int slot = -1;
			if (!_lookupA.TryGetValue(a, out slot)) { // GUID has never been registered.
				return null;
			}
			return GetFromSlot(slot);
		}
		public Tuplet<A, B, C> GetFromSecond(B b) {
			int slot = -1;
			if (!_lookupB.TryGetValue(b, out slot)) {
				return null;
			}
			return GetFromSlot(slot);
		}
		public Tuplet<A, B, C> GetFromThird(C c) {
			int slot = -1;
			if (!_lookupC.TryGetValue(c, out slot)) {
				return null;
			}
			return GetFromSlot(slot);
		}

		public virtual bool ContainsFirst(A a) {
			return _lookupA.ContainsKey(a);
		}
		public virtual bool ContainsSecond(B b) {
			return _lookupB.ContainsKey(b);
		}
		public virtual bool ContainsThird(C c) {
			return _lookupC.ContainsKey(c);
		}

		public virtual Tuplet<A, B, C> GetFromSlot(int slot) {
			if (slot >= Items.Count) {
				return null;
			}
			return Items[slot];
		}

		/// <summary>
		/// Rewrites in place only when all three keys are indexed at one slot, and appends
		/// otherwise. With (g1,n1,0) at slot 0, upserting (g1,n1,0) rewrites slot 0, but (g1,n1,1)
		/// appends at slot 1.
		/// </summary>
		public void Upsert(Tuplet<A,B,C> tuplet) {
				int slot_by_a = -1;
				int slot_by_b = -1;
				int slot_by_c = -1;

				if (!_lookupA.TryGetValue(tuplet.First, out slot_by_a)) slot_by_a = -1; // GUID has never been registered.
				if (!_lookupB.TryGetValue(tuplet.Second, out slot_by_b)) slot_by_b = -1; // Name has never been registered.
				if (!_lookupC.TryGetValue(tuplet.Third, out slot_by_c)) slot_by_c = -1;

				if (slot_by_a != -1 && slot_by_a == slot_by_b && slot_by_a == slot_by_c) {
					UpsertBySlot(slot_by_a, tuplet);
					// Already registered.
				} else {
					Add(tuplet);
				}
		}

		public void Clear() {
			// Items is emptied and the lookups are rebuilt, so both end up empty.
			Items.Clear();
			Reindex();
		}

		/// <summary>
		/// Flattens Items in slot order, so index i in each list describes Items[i].
		/// </summary>
		public void OnBeforeSerialize() {
			First.Clear();
			Second.Clear();
			Third.Clear();
			for (int i = 0; i < Items.Count; i++) {
				var entry = Items[i];
				First.Add(entry.First);
				Second.Add(entry.Second);
				Third.Add(entry.Third);
			}
		}

		/// <summary>
		/// Reads Second and Third at each index of First, so the three lists are expected to have
		/// the same length.
		/// </summary>
		public void OnAfterDeserialize() {
			Items.Clear();
			for (int i = 0; i < First.Count; i++) {
				Tuplet<A, B, C> tuplet = Tuplet<A,B,C>.Create(First[i], Second[i], Third[i]);
				Items.Add(tuplet);
			}
			Reindex();
		}

		/// <summary>
		/// Unlike the pair version, this does not skip null entries, so every slot must hold a
		/// tuplet; for a key found in several slots, the highest slot wins.
		/// </summary>
		public void Reindex() {
			_lookupA.Clear();
			_lookupB.Clear();
			_lookupC.Clear();
			for (int i = 0; i < Items.Count; i++) {
				Tuplet<A,B,C> entry = Items[i];
				if (entry.First != null) {
					_lookupA[entry.First] = i;
				}
				if (entry.Second != null) {
					_lookupB[entry.Second] = i;
				}
				if (entry.Third != null) {
					_lookupC[entry.Third] = i;
				}
			}
		}

		// ==========  Tuplets         ==========

		public int Count {
			get { return Items.Count; }
		}

		/// <summary>
		/// This overload goes through the parsing Create, so text such as "5" is accepted for an
		/// int position.
		/// </summary>
		public virtual void UpsertBySlot(int slot, object a, object b, object c) {
			RemoveBySlot(slot, false);
			Items.Insert(slot, Tuplet<A,B,C>.Create(a, b, c));
			Reindex();
		}

		public virtual void UpsertBySlot(int slot, A a, B b, C c) {
			RemoveBySlot(slot, false);
			Items.Insert(slot, Tuplet<A,B,C>.Create(a, b, c));
			Reindex();
		}

		public virtual void UpsertBySlot(int slot, Tuplet<A,B,C> tuplet) {
			RemoveBySlot(slot, false);
			Items.Insert(slot, tuplet);
			Reindex();
		}

		/// <summary>
		/// Appends and then rebuilds every lookup, whereas the pair list only records the new slot.
		/// </summary>
		public virtual void Add(object a, object b, object c) {
			Items.Add(Tuplet<A,B,C>.Create(a, b, c));
			Reindex();
		}

		public virtual void Add(Tuplet<A,B,C> tuplet) {
			Items.Add(tuplet);
			Reindex();
		}

		// Remove item by slot.
		public virtual void RemoveBySlot(int slot, bool reindex = true) {
			// Removing shifts later slots down, so pass reindex false only when the caller
			// reindexes right away.
			if (slot < Items.Count) {
				Items.RemoveAt(slot);
				if (reindex) {
					Reindex();
				}
			}
		}

		// Remove item by First key.
		public virtual bool RemoveFromFirst(A a) {
			// Returns false and changes nothing for an unknown key; otherwise it removes that slot
			// and reindexes, so later entries move down one slot.
			int slot = -1;
			if (!_lookupA.TryGetValue(a, out slot)) { // GUID has never been registered.
				return false;
			}
			RemoveBySlot(slot);
			return true;
		}

		// Remove item by Second key.
		public virtual bool RemoveFromSecond(B b) {
			int slot = -1;
			if (!_lookupB.TryGetValue(b, out slot)) {
				return false;
			}
			RemoveBySlot(slot);
			return true;
		}

		// Remove item by Third key.
		public virtual bool RemoveFromThird(C c) {
			int slot = -1;
			if (!_lookupC.TryGetValue(c, out slot)) {
				return false;
			}
			RemoveBySlot(slot);
			return true;
		}

		/// <summary>
		/// Copies the three items into an untyped tuplet for callers that know only ITuplets3; a
		/// missing slot gives null.
		/// </summary>
		public Tuplet<object,object,object> GetFromSlotGeneric(int slot) {
			var tuplet = GetFromSlot(slot);
			if (tuplet == null) {
				return null;
			}
			Tuplet<object, object, object> returnTuplet = Tuplet<object,object,object>.Create(
					(object) tuplet.item1, 
					(object) tuplet.item2, 
					(object) tuplet.item3);
			return returnTuplet;
		}
		
		public virtual IEnumerator GetEnumerator() {
			return new TupletsEnumerator(this);
		}

		public IEnumerator GetEnumeratorGeneric() {
			return new TupletsEnumeratorGeneric(this);
		}

		class TupletsEnumeratorGeneric : IEnumerator {
			private ITuplets3 _tuplet3;
			private int _enumeratorIndex = -1;
			public TupletsEnumeratorGeneric(ITuplets3 tuplet3) { _tuplet3 = tuplet3; }
			public void Reset() { _enumeratorIndex = -1; }
			public object Current {
				get { return _tuplet3.GetFromSlotGeneric(_enumeratorIndex); }
			}

			public bool MoveNext() {
				_enumeratorIndex++;
				return _enumeratorIndex < _tuplet3.Count;
			}
		}
		/// <summary>
		/// Current reads GetFromSlot at the current index, so it has meaning only after MoveNext
		/// has returned true.
		/// </summary>
		class TupletsEnumerator : IEnumerator {
			private ITuplets3T<A,B,C> _tuplet3;
			private int _enumeratorIndex = -1;
			public TupletsEnumerator(ITuplets3T<A,B,C> tuplet3) { _tuplet3 = tuplet3; }
			public void Reset() { _enumeratorIndex = -1; }
			public object Current {
				get { return _tuplet3.GetFromSlot(_enumeratorIndex); }
			}

			public bool MoveNext() {
				_enumeratorIndex++;
				return _enumeratorIndex < _tuplet3.Count;
			}
		}
	}
}
