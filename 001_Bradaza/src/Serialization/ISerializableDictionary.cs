/*
 * Untyped dictionary contract: keys and values pass as object, and GetKeyType and GetValType
 * report the real types.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Bradaza.Serialization {

	public interface ISerializableDictionary {

		int Count { get; }

		void Upsert(System.Object a, System.Object b);

		void RemoveKey(System.Object a);

		IEnumerator GetEnumeratorGeneric();

		Type GetKeyType();

		Type GetValType();

	}
}
