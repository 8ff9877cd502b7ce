/*
 * Wraps a protobuf PrimitiveMaterial as a Primitive, taking its id and name from the message. It
 * writes to and reads from files and byte arrays, and hands its data to MaterialUtils to build a
 * Unity Material. GetDependentTextureIds lists the texture ids that the material will ask the
 * texture pool for.
 */
using System;
using System.Collections.Generic;
using Bradaza.Utils;
using Google.Protobuf;
using WelsaDex.Primitives;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Bradaza.Asset {
	internal class PrimitiveMaterialContainer : Primitive {
		/// <summary>
		/// Starts as an empty message so the accessors work before any data is loaded; setting
		/// MaterialData replaces the whole message.
		/// </summary>
		PrimitiveMaterial primitiveMaterial = new PrimitiveMaterial();
		
		public PrimitiveMaterialContainer() {
		}
		
		public override string primitiveID {
			get { return primitiveMaterial.Id; }
		}

		public override string primitiveName {
			get { return primitiveMaterial.Name; }
		}

		public override BradazaPrimitiveType primitiveType {
			get { return BradazaPrimitiveType.PrimMaterial; }
		}

		public PrimitiveMaterial MaterialData {
			get { return primitiveMaterial; }
			set { primitiveMaterial = value; }
		}
		
		/// <summary>
		/// Each file is named by its primitive id inside the given folder, and ReadFromFile mirrors
		/// this by taking the guid as the file name.
		/// </summary>
		public override void WriteToFile(string path) {
			using (var output = System.IO.File.Create(path + "/" + primitiveID)) {
				MaterialData.WriteTo(output);
			}
		}

		public override void ReadFromFile(string guid, string path) {
			using (var input = System.IO.File.OpenRead(path + "/" + guid)) {
				MaterialData = PrimitiveMaterial.Parser.ParseFrom(input);
			}
		}

		/// <summary>
		/// On a parse failure the exception is logged, false is returned, and the previous
		/// MaterialData is kept.
		/// </summary>
		public override bool ReadFromBytes(byte[] data) {
			bool success = false;

			try {
				MaterialData = PrimitiveMaterial.Parser.ParseFrom(data);
				success = true;
			} catch (Exception e) {
				Debug.LogException(e);
			}

			return success;
		}

		public override byte[] ProtobufToBytes() {
			return primitiveMaterial.ToByteArray();
		}

		/// <summary>
		/// Null entries and empty ids are skipped, and the set drops repeats when several
		/// properties share one texture.
		/// </summary>
		public HashSet<string> GetDependentTextureIds() {
			var hs = new HashSet<string>();
			foreach (var t in MaterialData.PropertyTextures) {
				if (t.Value != null && !String.IsNullOrEmpty(t.Value.TextureId)) {
					hs.Add(t.Value.TextureId);
				}
			}

			return hs;
		}

        
        public Material CreateMaterial(Dictionary<string, Texture2D> textures = null) {
			return MaterialUtils.ConvertPrimitiveMaterialToUnityMaterial(MaterialData, textures);
		}

		/// <summary>
		/// Only colour entries already present in the message are refreshed from the Unity
		/// material. Colours the shader has but the message lacks are not added, and entries the
		/// shader lacks are logged and left as they were.
		/// </summary>
		public void LoadUnityMaterialFromBasePrimitiveMaterial(Material mat) {
			// copy name over
			primitiveMaterial.Name = mat.name;

			Shader shader = mat.shader;

			foreach (var c in primitiveMaterial.PropertyColors) {
				if (!mat.HasProperty(c.Key)) {
					Debug.LogWarning("Missing color property: " + c.Key + " in shader: " + shader.name);
					continue;
				}

				Color col = mat.GetColor(c.Key);

				c.Value.R = col.r;
				c.Value.G = col.g;
				c.Value.B = col.b;
				c.Value.A = col.a;

				primitiveMaterial.PropertyColors[c.Key] = c.Value;
			}
		}
	}
}
