/*
 * Triple contract with settable typed properties, while Set takes all three as object.
 */
using UnityEngine;
using System;

namespace Bradaza.Serialization {
	public interface ITuplet3<T1, T2, T3> {
	
		T1 First { get; set; }
		T2 Second { get; set; }
		T3 Third { get; set; }

		void Set(System.Object a, System.Object b, System.Object c);

	}
}
