/*
 * Typed form of the slot-addressed pair collection; GetFromSlot returns Tuplet<A, B> instead of
 * object pairs.
 */
using UnityEngine;
using System.Collections;

namespace Bradaza.Serialization {
	public interface ITuplets2T<A, B> {

		int Count { get; }

		void UpsertBySlot( int slot, A a, B b );

		void RemoveBySlot( int slot, bool reindex=true );

		Tuplet<A, B> GetFromSlot(int slot);

		IEnumerator GetEnumerator();

	}
}
