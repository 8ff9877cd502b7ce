/*
 * Names the fields of a string-string-int triple GUID, Name and Slot, and converts other triple
 * shapes into this record.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bradaza.Serialization {
	[Serializable]
	internal class SubmeshMapRecord : TupletSSI {
// Methods

		public SubmeshMapRecord() { }

		public SubmeshMapRecord(string guid, string name, int slot){
			GUID = guid;
			Name = name;
			Slot = slot;
		}
// Properties

		public string GUID {
			get { return First; }
			set { First = value; }
		}
		public string Name {
			get { return Second; }
			set { Second = value; }
		}
		public int Slot {
			get { return Third; }
			set { Third = value; }
		}

		public static implicit operator SubmeshMapRecord(Tuplet<object, object, object> tuplet) {
			// Third must hold a boxed int, because any other type makes this unboxing cast throw
			// InvalidCastException.
			var slot = (int)tuplet.Third;
			SubmeshMapRecord rec = new SubmeshMapRecord(tuplet.First.ToString(), tuplet.Second.ToString(), slot);
			return rec;
		}

		public static implicit operator SubmeshMapRecord(Tuplet<string, string, string> tuplet) {
			// int.TryParse leaves slot at 0 when it fails, so a Third of "3" gives slot 3 and
			// "abc" gives slot 0.
			int slot = 0;
			int.TryParse(tuplet.Third, out slot);
			SubmeshMapRecord rec = new SubmeshMapRecord(tuplet.First.ToString(), tuplet.Second.ToString(), slot);
			return rec;
		}

		/// <summary>
		/// ------------ Tuplets Convert --------------
		/// </summary>

		public static SubmeshMapRecord Convert(Tuplet<string, string, int> tuplet) {
			// Returns a new record, so later edits to it leave the source tuplet unchanged.
			SubmeshMapRecord rec = new SubmeshMapRecord(tuplet.First.ToString(), tuplet.Second.ToString(), tuplet.Third);
			return rec;
		}
	}
}
