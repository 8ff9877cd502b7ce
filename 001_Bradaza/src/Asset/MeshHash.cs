/*
 * GetHash takes a primitive mesh and five attribute flags and returns a uint; as written it
 * returns 0 for every input.
 */
using System.Security.Cryptography;
using WelsaDex.Primitives;
using UnityEngine;
using Google.Protobuf;
using Bradaza.Utils;
using Color = UnityEngine.Color;

namespace Bradaza.Asset {
	class MeshHash {
		public static uint GetHash(PrimitiveMesh primitiveMesh, bool hashVerts, bool hashNorms, bool hashUVs, bool hashTangents, bool hashColors) {
			return 0;
		}
	}
}
