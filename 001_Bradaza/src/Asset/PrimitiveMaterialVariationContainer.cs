/*
 * Wraps a protobuf PrimitiveMaterialVariation as a Primitive, exposing its id and name. It reads
 * and writes the message either as a file named by id or as a byte array.
 */
using System;
using Google.Protobuf;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset {
	internal class PrimitiveMaterialVariationContainer : Primitive {
		
		/// <summary>
		/// Null after the parameterless constructor until a read or an assignment fills it, and the
		/// id and name accessors and the write methods all dereference it.
		/// </summary>
		public PrimitiveMaterialVariation primitiveMaterialVariation;
		
		public PrimitiveMaterialVariationContainer() {
		}

		public PrimitiveMaterialVariationContainer(PrimitiveMaterialVariation pmv) {
			primitiveMaterialVariation = pmv;
		}
		
		public override string primitiveID {
			get { return primitiveMaterialVariation.Id; }
		}

		public override string primitiveName {
			get { return primitiveMaterialVariation.Name; }
		}

		public override BradazaPrimitiveType primitiveType {
			get { return BradazaPrimitiveType.PrimMaterialVariation; }
		}

		public override void WriteToFile(string path) {
			using (var output = System.IO.File.Create(path + "/" + primitiveID)) {
				primitiveMaterialVariation.WriteTo(output);
			}
		}

		public override void ReadFromFile(string guid, string path) {
			using (var input = System.IO.File.OpenRead(path + "/" + guid)) {
				primitiveMaterialVariation = PrimitiveMaterialVariation.Parser.ParseFrom(input);
			}
		}

		/// <summary>
		/// Returns false and keeps the previous message when parsing fails.
		/// </summary>
		public override bool ReadFromBytes(byte[] data) {
			bool success = false;

			try {
				primitiveMaterialVariation = PrimitiveMaterialVariation.Parser.ParseFrom(data);
				success = true;
			} catch (Exception e) {
				Debug.LogException(e);
			}

			return success;
		}

		public override byte[] ProtobufToBytes() {
			return primitiveMaterialVariation.ToByteArray();
		}
	}
}
