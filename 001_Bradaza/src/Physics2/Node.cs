/*
 * Holds one point's mass, positions, rotations and forces as a serializable struct; being a value
 * type, it is copied on assignment, so edits to a copy must be written back.
 */
using System;
using UnityEngine;

namespace Bradaza.Physics2 {
	[Serializable()]
	public struct Node {
		public int index;
		public int indexParent;
		public float mass;
		public float kinematic;
		public float innert;
		public Vector3 positionPrev;
		public Vector3 positionCur;
		public Vector3 positionNext;
		public Vector3 positionUntouched;
		public Vector3 positionLocalIdeal;
		public Vector3 positionLocal;
		public Quaternion rotationLocal;
		public Quaternion rotation;
		public Vector3 forceExternal;
		public Vector3 force;
	}
}
