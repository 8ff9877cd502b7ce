/*
 * Serializable struct pairing start and end indices with rest, minimum and maximum distances.
 */
using System;
using UnityEngine;

namespace Bradaza.Physics2 {
	[Serializable()]
	public struct SpringLink {
		public float distanceRest;
		public float distanceMax;
		public float distanceMin;
		public int start;
		public int end;
	}


}
