using System;
using UnityEngine;


namespace Bradaza.Utils {
	/// <summary>
	/// use this as a static in serialization.
	/// </summary>
	public interface IPoolSerialization {
		/// <summary>
		/// Callers need to handle whatever comes back when no asset exists at the path. This
		/// interface does not fix that result.
		/// </summary>
		UnityEngine.Object LoadAssetAtPath(string path, Type type);
		void CreateAsset(UnityEngine.Object asset, string path);
		bool IsValidFolder(string path);
		bool Contains(UnityEngine.Object obj);
		bool IsPersistent(UnityEngine.Object obj);
	}
}
