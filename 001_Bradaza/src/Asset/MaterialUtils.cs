/*
 * Turns serialized material and texture primitives into Unity objects.
 * ConvertPrimitiveMaterialToUnityMaterial picks a shader for the active render pipeline, then
 * copies texture, colour, float, matrix and vector properties onto a new Material, taking textures
 * from PoolTex2D or ReferencePool. ExtractPrimitiveMaterialTargetTextures queues a job that
 * completes after PoolTex2D fetches every texture id the material names, and conversion later
 * reads textures back from that pool by the same ids. The texture helpers copy GPU textures into
 * CPU-readable ones, rewrite their pixels, and build TextureItem components from stored texture
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelsaDex.Primitives;
using UnityEngine;
using UObject = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Bradaza.Serialization;
using Google.Protobuf.Collections;
using Bradaza.Core;
using Bradaza.Utils;
using Bradaza.Utils.ExtensionMethods;

namespace Bradaza.Asset {
	internal static class MaterialUtils {

		/// <summary>
		/// SetPropertyFromFloatList looks for these suffixes in a property key to send a two-value
		/// list to a texture's offset or scale instead of a colour.
		/// </summary>
		static readonly string offsetSuffix = ".offset";
		static readonly string scaleSuffix = ".scale";

		/// <summary>
		/// Maps a shader texture property name to a conversion that returns a new texture. For
		/// _MetallicGlossMap each pixel's alpha becomes the mean of its RGB, so (0.3, 0.6, 0.9)
		/// gives alpha 0.6.
		/// </summary>
		private static readonly Dictionary<string, Func<Texture2D, Texture2D>> channelsWithSpecialHandling = new Dictionary<string, Func<Texture2D, Texture2D>>() {
			{"_MetallicGlossMap", (texture) => {
				Texture2D newTexture = texture;
				Action<Color[]> action = (Color[] pixels) => {

					for (int i = 0; i < pixels.Length; i++) {
						// merge RGB channels into alpha channel
						pixels[i].a = (pixels[i].r + pixels[i].g + pixels[i].b) / 3.0f;
					}
				};
				return newTexture.ModifyTexturePixels(action);
			}},
		};

		/// <summary>
		/// Produces a modified copy and leaves the source untouched. The source is copied through
		/// the GPU into a readable ARGB32 texture, its pixels are pulled into an array, and that
		/// temporary copy is destroyed before the callback runs. The callback changes the array in
		/// place, and SetPixels plus Apply upload it to a fresh mipmapped texture, which the caller
		/// then owns.
		/// </summary>
		public static Texture2D ModifyTexturePixels(this Texture2D _tex, Action<Color[]> modification)
		{
			Texture2D readableCopy = GetReadableTexture(_tex, TextureFormat.ARGB32, true);
			Texture2D newTexture = new Texture2D(readableCopy.width, readableCopy.height, TextureFormat.ARGB32, true);
			Color[] pixels = readableCopy.GetPixels();
			UObject.Destroy(readableCopy);
			
			modification(pixels);
			
			newTexture.SetPixels(pixels);
			// Apply uploads the pixels to the GPU and rebuilds the mip chain; without it the
			// returned texture would not render with the new pixels.
			newTexture.Apply();
			return newTexture;
		}

		/// <summary>
		/// Copies any texture, including one not marked readable, into a new CPU-readable Texture2D
		/// of the same size. Blit draws it into a temporary render texture, and ReadPixels reads
		/// that back. The linear flag selects the colour space of both the render texture and the
		/// new texture.
		/// </summary>
		public static Texture2D GetReadableTexture(this Texture2D texture, TextureFormat format = TextureFormat.ARGB32, bool mipmap = true, bool linear = false)
		{
			RenderTexture temp = RenderTexture.GetTemporary (
				texture.width, 
				texture.height, 
				0, 
				RenderTextureFormat.ARGB32,
				linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB
			);

			Graphics.Blit (texture, temp);

			// ReadPixels reads from whichever render texture is active, so the current one is
			// saved here and restored after the read, which leaves the caller's rendering state as
			// it was.
			RenderTexture readable = RenderTexture.active;
			RenderTexture.active = temp;

			Texture2D applyTexture = new Texture2D(texture.width, texture.height, format, mipmap, linear);
			applyTexture.ReadPixels (new Rect (0, 0, temp.width, temp.height), 0, 0);
			applyTexture.Apply ();
			applyTexture.name = texture.name + ":Readable";
			RenderTexture.active = readable;
			// Temporary render textures come from a shared pool; releasing this one returns it for
			// reuse.
			RenderTexture.ReleaseTemporary (temp);
			
			Debug.LogError("GetReadableTexture: " + texture.name + " linear: "+linear);
			TextureUtilities.DebugTexture(applyTexture);
			return applyTexture;
		}

		/// <summary>
		/// Reads a readable texture from bytes
		/// currently unimplimented
		/// </summary>
		/// <param name="_byteArr"></param>
		/// <returns></returns>
		public static Texture2D GetTextureFromBytes(byte[] _byteArr) {
			Texture2D t = null;
			return t;
		}

		/// <summary>
		/// Return a byte array from a texture file
		/// Currently unimplmented
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static byte[] GetBytesFromTextureFile(string filePath) {
			byte[] fileBytes = null;

			return fileBytes;
		}

		/// <summary>
		/// Extract the byte array from a texture object
		/// currently unimplemented
		/// </summary>
		/// <param name="_tex"></param>
		/// <returns></returns>
		public static byte[] GetBytesFromTextureFile(Texture2D _tex) {
			byte[] bytes = null;
			return bytes;
		}

		public static void PrintEncodingType(Texture2D _tex) {
			Bradaza.Utils.ConsoleDebug.Log(_tex.format);
		}


		/// <summary>
		/// Wraps the item's texture in a container through ConvertFromTexture2D, then writes the
		/// item's location and channel onto the resulting TextureData. That TextureData must exist
		/// after conversion for these assignments to work.
		/// </summary>
		public static PrimitiveTextureContainer SerializeTextureItem(TextureItem _ti, bool asPNG = true, bool linear = false, bool normal = false, bool destroyOriginal = false) {
			var ptc = new PrimitiveTextureContainer();
			ptc.ConvertFromTexture2D(_ti.ItemTexture, _ti.BradazaGuid, asPNG, linear, normal, destroyOriginal);
			ptc.TextureData.TextureReference = _ti.Location;
			ptc.TextureData.Channel = _ti.Channel;
			return ptc;
		}

		/// <summary>
		/// Rebuilds a TextureItem on the given GameObject, or on a new one named after the
		/// primitive, and creates its texture from the stored width, height, format number and mip
		/// flag.
		/// </summary>
		public static TextureItem DeserializeTextureItem(PrimitiveTexture _pt, GameObject _go = null) {
			GameObject go;
			if (_go != null) {
				go = _go;
			} else {
				go = new GameObject(_pt.Name);
			}
			TextureItem ti = go.AddComponent<TextureItem>();

			ti.BradazaGuid = _pt.Id;
			ti.BradazaName = _pt.Name;
			ti.Channel = _pt.Channel;
			ti.Location = _pt.TextureReference;

			// The stored format is an integer cast directly to Unity's TextureFormat, so it must
			// be a value that this enum defines.
			TextureFormat texFormat = (TextureFormat)_pt.Format;

			Texture2D tex = new Texture2D(_pt.Width, _pt.Height, texFormat, _pt.MipMap);
			tex.name = $"DeserializedTexture:{_pt.Id}=>{_pt.Name}";
			ti.ItemTexture = tex;
			// The raw data must match the size that the format, dimensions and mip flag imply, or
			// LoadRawTextureData throws. In that case the bytes are retried as an encoded image
			// such as PNG, which LoadImage decodes and which can change the texture's size and
			// format.
			try {
				tex.LoadRawTextureData(_pt.RawData.ToByteArray());
			} catch (Exception e) {
				Debug.LogException(e);
				tex.LoadImage(_pt.RawData.ToByteArray());
			}
			tex.Apply();
			return ti;
		}

		/// <summary>
		/// Apply texture to the GameObject's assigned material
		/// </summary>
		/// <param name="value"></param>
		/// <param name="material"></param>
		public static void SetTextureProperties(PrimitiveTextureContainer value, Material material) {
			// The channel string serves both as a shader keyword to enable and as the name of the
			// texture property to fill. The texture is built from raw data, so the bytes must
			// exactly match the stored width, height, format and mip flag.
			string aai;
			aai = value.TextureData.Channel;
			material.EnableKeyword(value.TextureData.Channel);

            Texture2D tex = new Texture2D((int)value.TextureData.Width, (int)value.TextureData.Height, (TextureFormat)value.TextureData.Format, value.TextureData.MipMap);
			tex.LoadRawTextureData(value.TextureData.RawData.ToByteArray());
			tex.Apply();
			tex.name = value.primitiveName;

			material.SetTexture(aai, tex);
        }

		/// <summary>
		/// Apply textures to a Dictionary of materials
		/// </summary>
		/// <param name="dict"></param>
		/// <param name="material"></param>
		public static void SetTextureProperties(Dictionary<string, IPrimitive> dict, Material material) {
			// Every value must be a PrimitiveTextureContainer or the cast throws. Containers that
			// share a channel overwrite each other, and the last one enumerated wins.
			foreach (string key in dict.Keys) {
				PrimitiveTextureContainer ptc = (PrimitiveTextureContainer)dict[key];
				SetTextureProperties(ptc, material);
			}
		}
		/// <summary>
		/// The count is checked first, so any four-value list is set as a colour whatever the key.
		/// Otherwise a key containing .scale or .offset sets that texture's scale or offset from
		/// the first two values. For example, "_MainTex.scale" with [2, 2] tiles _MainTex twice on
		/// each axis. Other keys are ignored, and Replace strips every occurrence of the suffix to
		/// get the property name.
		/// </summary>
		public static void SetPropertyFromFloatList(string key, RepeatedField<float> list, Material material) {
			if (list.Count == 4) {
				material.SetColor(key, new Color(list[0], list[1], list[2], list[3]));
			} else {
				if (key.Contains(scaleSuffix)) {
					var channel = key.Replace(scaleSuffix, "");
					material.SetTextureScale(channel, new Vector2(list[0], list[1]));
				} else if (key.Contains(offsetSuffix)) {
					var channel = key.Replace(offsetSuffix, "");
					material.SetTextureOffset(channel, new Vector2(list[0], list[1]));
				}
			}
		}

		/// <summary>
		/// Builds a job whose result is the set of distinct, non-empty texture ids in the target's
		/// material, so two properties that point at one texture request it once. The job finishes
		/// after the PoolTex2D fetch, or at once when there is nothing to fetch. It is pushed onto
		/// the main queue before being returned.
		/// </summary>
		public static Job ExtractPrimitiveMaterialTargetTextures(PrimitiveMaterialTarget pmt, int parentJobId = -1) {
			var job = new ExtractPrimitiveMaterialTargetTexturesJob();
			job.parentId = parentJobId;
			job.name = "PrimitiveUtils.ExtractPrimitiveMaterialTargetTextures";
			job.functionNoOp = true;
			
			HashSet<string> textureIds = new HashSet<string>();
            PrimitiveMaterial mat = pmt.Material;

			foreach (var prop in mat.PropertyTextures) {
				string id = prop.Value.TextureId;
				if (!String.IsNullOrEmpty(id)) {
					textureIds.Add(id);
				}
			}

			job.result = textureIds;

			if (textureIds.Count > 0) {
				// The fetch is parented to this job's id and given the same id set as its result.
				var tmd = PoolTex2D.Instance.Fetch(textureIds.ToList(), job.id);
				
				tmd.result = textureIds;
				job.CompleteAfter(tmd);
			} else {
				// no dependencies
				job.CompleteWithSuccess();
			}

			MainQueue.Instance.Push(job);

			return job;
		}

		/// <summary>
		/// The shader is resolved in this order: "Standard" is mapped to the Bradaza equivalent,
		/// the pipeline-specific Bradaza variant is tried, then the resolved name, then a fallback
		/// chosen by pipeline and name. For example, under URP "Standard" becomes
		/// "Bradaza/EasyStandard" and "Bradaza/URP/EasyStandard" is tried first. If neither exists,
		/// "Universal Render Pipeline/Lit" is loaded. When textures is given, each assigned texture
		/// is added under its property name, so that dictionary must not already hold those names
		/// or Add throws.
		/// </summary>
		public static UnityEngine.Material ConvertPrimitiveMaterialToUnityMaterial(PrimitiveMaterial MaterialData, Dictionary<string, Texture2D> textures = null) {
			// Create a Unity Material and map properties to it

			var unityShaderName = MaterialData.NodeName;
			string shaderFallbackName = "Standard";
			// "Standard" is mapped to the Bradaza equivalent, but stays the last-resort fallback
			// name.
			if (unityShaderName.Equals(shaderFallbackName)) {
				unityShaderName = "Bradaza/EasyStandard";
			}
			Shader shader = null;
			if (FeatureDetection.ShouldReplaceShaderWithHDRP()) {
				// Under HDRP, Bradaza shaders are looked up under the HDRP prefix. The name is
				// switched only if that variant exists, so a shader with no HDRP variant keeps its
				// plain name.
				string newName = !unityShaderName.StartsWith("Bradaza/HDRP/", StringComparison.Ordinal) ? unityShaderName.Replace("Bradaza/", "Bradaza/HDRP/") : unityShaderName;
				shaderFallbackName = "HDRP/Lit";
				shader = Shader.Find(newName);
				if (shader) {
					unityShaderName = newName;
				}
			} else {
				// Outside HDRP, an HDRP-prefixed name is mapped back to the plain Bradaza shader.
				if (unityShaderName.StartsWith("Bradaza/HDRP/", StringComparison.Ordinal)) {
                    unityShaderName = unityShaderName.Replace("Bradaza/HDRP/", "Bradaza/");
				}
			}
			// Runs after the HDRP step and overwrites both the fallback name and the found shader
			// with the URP lookup.
			if (FeatureDetection.ShouldReplaceShaderWithURP()) {
				string newName = !unityShaderName.StartsWith("Bradaza/URP/", StringComparison.Ordinal) ? unityShaderName.Replace("Bradaza/", "Bradaza/URP/") : unityShaderName;
				shaderFallbackName = "Universal Render Pipeline/Lit";
				shader = Shader.Find(newName);
				if (shader) {
					unityShaderName = newName;
				}
			} else {
				if (unityShaderName.StartsWith("Bradaza/URP/", StringComparison.Ordinal)) {
                    unityShaderName = unityShaderName.Replace("Bradaza/URP/", "Bradaza/");
				}
			}

            // Reached when no pipeline variant was found or none applied; it tries the name as
            // resolved so far.
            if (shader == null) {
                shader = Shader.Find(unityShaderName);
            }

            if (shader == null) {
                
                // Shaders whose names contain "skin" fall back to the Bradaza skin shader instead
                // of the pipeline default.
                if (unityShaderName.GetLowerSlice(-1).FastContains("skin")) {
                    shaderFallbackName = "Bradaza/Skin";
                }
                
            }
            
			if (shader == null) {
				Debug.LogWarning("Missing shader for: " + MaterialData.NodeName + " falling back to " + shaderFallbackName);
                shader = Shader.Find(shaderFallbackName);
				if (shader == null) {
                    Debug.LogWarning("Fallback shader: '"+ shaderFallbackName +"' wasn't found, make sure you include a reference or bake it in");
				}
			}



			Material unityMaterial = new Material(shader);

            unityMaterial.name = MaterialData.Name;

			// For each property the shader has, the texture is taken from PoolTex2D, else from
			// ReferencePool, else left null. A null texture is still assigned, which clears the
			// slot. Texture ids on properties the shader lacks are handed back to PoolTex2D
			// through Release.
			foreach (var item in MaterialData.PropertyTextures) {
				var prop = item.Value;
				if (!unityMaterial.HasProperty(item.Key)) {
					if (!String.IsNullOrEmpty(prop.TextureId)) {
						PoolTex2D.Instance.Release(prop.TextureId);
					}
					continue;
				}

				if (!String.IsNullOrEmpty(prop.TextureId)) {
					Texture2D tex = null;
                    bool fetched = PoolTex2D.Instance.Get(prop.TextureId, out tex);
                    if (!fetched) {
                        fetched = ReferencePool.Get<Texture2D>(prop.TextureId, out tex);
						if (!fetched) {
							Debug.LogWarning("In material: " + unityMaterial.name + " asking for textureId: " + prop.TextureId +" but texture not found in pool");
							tex = null;
						}
					} else {
						if (tex == null) {
							Debug.LogWarning("In material: " + unityMaterial.name + " asking for textureId: " + prop.TextureId + " but texture was null in pool");
						}
					}

                    if (tex != null && tex.GetInstanceID() == 0) {
                        Debug.LogWarning("Texture has a bad instance id, assigning null, this is likely a bug in the ReferncePool Texture fetch");
                        tex = null;
                    }

					unityMaterial.SetTexture(item.Key, tex);
					// Offset and scale are applied only when present, so missing ones keep the
					// material's current values.
					if (prop.Offset != null) {
						unityMaterial.SetTextureOffset(item.Key, new Vector2(prop.Offset.X, prop.Offset.Y));
					}
					if (prop.Scale != null) {
						unityMaterial.SetTextureScale(item.Key, new Vector2(prop.Scale.X, prop.Scale.Y));
					}

					
					if(textures != null) {
						textures.Add(item.Key, tex);
					}
					
				}				
			}

			foreach (var item in MaterialData.PropertyColors) {
				if (!unityMaterial.HasProperty(item.Key)) {
					continue;
				}
				var cv = item.Value;
				Color col = new Color(cv.R, cv.G, cv.B, cv.A);
				unityMaterial.SetColor(item.Key, col);
			}

			foreach (var item in MaterialData.PropertyFloats) {
				if (!unityMaterial.HasProperty(item.Key)) {
					continue;
				}
				unityMaterial.SetFloat(item.Key, item.Value);
			}

			foreach (var item in MaterialData.PropertyMatrices) {
				if (!unityMaterial.HasProperty(item.Key)) {
					continue;
				}
				var m = item.Value;
				// Only 4x4 matrices are accepted, and Values must then hold at least 16 numbers.
				if (m.Rows != 4 || m.Cols != 4) {
					Debug.LogWarning("Unsupported matrix format");
					continue;
				}

				// Unity's Matrix4x4 constructor takes columns, so Values is read column-major. For
				// values 0 to 15, the value 1 lands at row 1, column 0, and the value 4 lands at
				// row 0, column 1.
				int n = 0;
				Matrix4x4 mat4 = new Matrix4x4(
					new Vector4(m.Values[n++], m.Values[n++], m.Values[n++], m.Values[n++]),
					new Vector4(m.Values[n++], m.Values[n++], m.Values[n++], m.Values[n++]),
					new Vector4(m.Values[n++], m.Values[n++], m.Values[n++], m.Values[n++]),
					new Vector4(m.Values[n++], m.Values[n++], m.Values[n++], m.Values[n++])
				);

				unityMaterial.SetMatrix(item.Key, mat4);
			}

			foreach (var item in MaterialData.PropetryVectors) {
				if (!unityMaterial.HasProperty(item.Key)) {
					continue;
				}
				var v4 = item.Value;
				Vector4 vec4 = new Vector4(v4.X, v4.Y, v4.Z, v4.W);
				unityMaterial.SetVector(item.Key, vec4);
			}

			// Tags and keywords are applied without checking the shader, unlike the property loops
			// above.
			foreach (var t in MaterialData.UnityTags) {
				unityMaterial.SetOverrideTag(t.Key, t.Value);
			}
			foreach (var k in MaterialData.UnityKeywords) {
				unityMaterial.EnableKeyword(k);
			}

			return unityMaterial;
		}

		public static PrimitiveMaterial ConvertUnityMaterialToPrimitiveMaterial(Material mat, SerializableDictionary<string, string> textureSlotToGuid = null,bool convertTexturesToSourcePNG = true) {
			throw new Exception("ConvertUnityMaterialToPrimitiveMaterial must not be called from non-editor");
		}
	}
}
