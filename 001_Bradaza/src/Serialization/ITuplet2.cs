/*
 * Read-only pair contract: First and Second have getters only.
 */
using UnityEngine;

namespace Bradaza.Serialization {
	public interface ITuplet2<T1,T2> {
	
		T1 First { get; }
		T2 Second { get; }

	}
}
