/*
 * Typed triple collection; GetEnumerator is the non-generic IEnumerator, so foreach over it yields
 * object items that need a cast.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Bradaza.Serialization {

	public interface ITuplets3T<A, B, C> {

		int Count { get; }

		void UpsertBySlot( int slot, A a, B b, C c );

		void RemoveBySlot( int slot, bool reindex=true );

		Tuplet<A, B, C> GetFromSlot(int slot);

		IEnumerator GetEnumerator();

		Type GetFirstType();
		Type GetSecondType();
		Type GetThirdType();
	}
}
