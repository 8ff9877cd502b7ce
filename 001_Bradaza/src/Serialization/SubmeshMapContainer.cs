/*
 * Finds submesh records by GUID, name or slot number through the three lookups of its base, and
 * turns each stored triple into a SubmeshMapRecord. Its enumerator walks slots from 0 up to Count
 * and builds a new record for each one. Edits to a yielded record therefore never reach the stored
 * triple.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Bradaza.Serialization {
	[Serializable]
	internal class SubmeshMapContainer : TupletListSSI<SubmeshMapRecord, string, string, int> {
// Methods

		public SubmeshMapContainer() : base() {
		}

		public bool HasGUID(string guid) {
			return _lookupA.ContainsKey(guid);
		}

		public bool HasName(string name) {
			return _lookupB.ContainsKey(name);
		}

		public bool HasSlot(int slot) {
			return _lookupC.ContainsKey(slot);
		}

		public SubmeshMapRecord FromGUID(string guid) {
			return GetFromFirst(guid);
		}

		public SubmeshMapRecord FromName(string name) {
			return GetFromSecond(name);
		}

		public SubmeshMapRecord FromSlot(int slot) {
			return GetFromThird(slot);
		}

// Slot Specific methods
		public SubmeshMapRecord GetFromSlotSpecific(int slot) {
			// A slot at or past Count gives null rather than an exception, and the enumerator's
			// Current reads each index through this method.
			if (slot >= Items.Count) {
				return null;
			}
			var _tuplet = Items[slot];
			return SubmeshMapRecord.Convert(_tuplet);
		}

		public override TupletsEnumerator GetEnumerator() {
			return new TupletsEnumerator(this);
		}

		internal class TupletsEnumerator : IEnumerator {
			private SubmeshMapContainer _tuplets;
			private int _enumeratorIndex = -1;
			public TupletsEnumerator(SubmeshMapContainer tuplets) { _tuplets = tuplets; }
			public void Reset() { _enumeratorIndex = -1; }
			public SubmeshMapRecord Current {
				get { return _tuplets.GetFromSlotSpecific(_enumeratorIndex); }
			}
			object IEnumerator.Current { get { return Current; } }

			public bool MoveNext() {
				_enumeratorIndex++;
				return _enumeratorIndex < _tuplets.Count;
			}
		}
	}
}
