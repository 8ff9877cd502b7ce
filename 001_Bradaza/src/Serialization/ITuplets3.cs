/*
 * Untyped collection of triples addressed by slot; GetFirstType, GetSecondType and GetThirdType
 * tell callers the element types that the object parameters hide.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Bradaza.Serialization {

	public interface ITuplets3 {

		int Count { get; }

		void UpsertBySlot( int slot, object a, object b, object c );

		void RemoveBySlot( int slot, bool reindex=true );

		Tuplet<object, object, object> GetFromSlotGeneric(int slot);

		IEnumerator GetEnumeratorGeneric();

		Type GetFirstType();
		Type GetSecondType();
		Type GetThirdType();
	}
}
