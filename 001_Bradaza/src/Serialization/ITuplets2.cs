/*
 * Untyped collection of pairs addressed by slot; items come back as Tuplet<object, object> rather
 * than as typed values.
 */
using UnityEngine;
using System.Collections;

namespace Bradaza.Serialization {
	public interface ITuplets2 {

		int Count { get; }

		void UpsertBySlot( int slot, object a, object b );

		void RemoveBySlot( int slot, bool reindex=true );

		Tuplet<object, object> GetFromSlotGeneric(int slot);

		IEnumerator GetEnumeratorGeneric();

 
	}
}
