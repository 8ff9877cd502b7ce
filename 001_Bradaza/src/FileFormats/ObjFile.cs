/*
 * Converts between Wavefront OBJ text and Unity meshes. Import reads the file twice: the first
 * pass collects positions (scaled, optionally mirrored on X, with optional r g b), UVs and normals
 * into ObjData. The second turns each face's 1-based or negative indices into 0-based ones and
 * hands them to ObjData.AddFace, which welds near-equal source values on its first call and emits
 * one output vertex per distinct position/normal/UV combination, filed under the current usemtl
 * material. The mesh is then built from those lists, with optional winding reversal, one submesh
 * per material and an optional rescale. Export writes a scene mesh back as OBJ lines.
 */
using System		;
using System.Linq	;
using System.IO		;
using System.Globalization;

using System.Text.RegularExpressions;

using System.Collections.Generic;

using UnityEngine;

namespace Bradaza.FileFormats
{
	public class ObjFile
	{
		/// <summary>
		/// Holds what Import reads: the source attribute lists in file order, welded copies with
		/// maps from source index to welded index, and the output per-vertex lists and triangles
		/// that AddFace builds. Import sets the three weld flags before the first AddFace, since
		/// Weld runs once on that call and reads them then.
		/// </summary>
		public class ObjData
		{
			public Mesh mesh;

			//date from the obj file
			public List<string>		materials	= new List<string>();
			
			/// <summary>
			/// Filled by Import's first pass in file order; face indices, once made 0-based, index
			/// these lists directly. colorsSrc gets an entry only for v lines that carry colors, so
			/// it can be shorter than verticesSrc.
			/// </summary>
			public List<Vector3>	verticesSrc	= new List<Vector3>();
			public List<Vector3>	normalsSrc	= new List<Vector3>();
			public List<Vector2>	uvsSrc		= new List<Vector2>();
			public List<Color>		colorsSrc	= new List<Color>();

			/// <summary>
			/// Each flag picks whether AddFace reads through the welded list and its map or uses
			/// the source index as is.
			/// </summary>
			public bool weldVertices	= true	;	
			public bool weldNormals		= true	;
			public bool weldUVs			= true	;

			/// <summary>
			/// Set by Weld so AddFace runs it only once; each map below goes from a source index to
			/// the index of its kept value in the matching welded list.
			/// </summary>
			protected bool _welded				=	false				;	
			public List<Vector3>					verticesWelded			=	new List<Vector3>()					;
			protected Dictionary<int, int>			mapWeldVertSrcToDst		=	new Dictionary<int, int>()			;

			public List<Vector3>					normalsWelded			=	new List<Vector3>()					;
			protected Dictionary<int, int>			mapWeldNormalSrcToDst	=	new Dictionary<int, int>()			;

			public List<Vector2>					uvsWelded				=	new List<Vector2>()					;			
			protected Dictionary<int, int>			mapWeldUVSrcToDst		=	new Dictionary<int, int>()			;

			//the result file
			public List<Vector3> vertices	= new List<Vector3>();
			/// <summary>
			/// The output lists grow together in AddFace, one entry per distinct corner key, so
			/// vertices, uvs and colors (when present) share indices; normals gets an entry only
			/// for corners that name a normal. tris holds every triangle regardless of material.
			/// </summary>
			public List<Vector3> normals	= new List<Vector3>();
			public List<Vector2> uvs		= new List<Vector2>();
			public List<int> tris			= new List<int>();
			public List<Color> colors		= new List<Color>();

			//mapping functions
			protected Dictionary<string, int> mapSrcKeyToDstVert	= new Dictionary<string, int>();
			protected Dictionary<int, int> mapDstVertToSrcVert		= new Dictionary<int, int>();

			/// <summary>
			/// Keyed by a material's position in submeshes; each list holds that material's
			/// triangles as indices into vertices, three per triangle.
			/// </summary>
			public Dictionary<int, List<int>> submeshToTris	= new Dictionary<int, List<int>>();
			public List<string> submeshes					= new List<string>();


			/// <summary>
			/// Reduces each enabled source list to distinct values by comparing every value with
			/// all those kept so far (quadratic in count) and merging when their distance is under
			/// the tolerance; the first value seen is the one kept. Example: positions A, B, A'
			/// with A' within 0.00001 of A give welded [A, B] and a map of 0 to 0, 1 to 1, 2 to 0.
			/// </summary>
			public void Weld()
			{
				_welded = true;

				// Clearing first makes a repeated call rebuild from scratch rather than append to
				// old results.
				verticesWelded.Clear();
				normalsWelded.Clear();
				uvsWelded.Clear();

				mapWeldVertSrcToDst.Clear();
				mapWeldNormalSrcToDst.Clear();
				mapWeldUVSrcToDst.Clear();

				// Compared against Euclidean distance, in the same units as the values; for
				// positions these already include Import's scale.
				float tolerance = 0.00001f;

				//verts
				if (weldVertices)
				{
					for (int i = 0; i < verticesSrc.Count; i++)
					{
						var v = verticesSrc[i];

						bool weldFound = false;
						for (int j = 0; j < verticesWelded.Count; j++)
						{
							var r = verticesWelded[j];
							var mag = (v - r).magnitude;
							if (mag < tolerance)
							{
								weldFound = true;
								mapWeldVertSrcToDst[i] = j;
								break;
							}
						}

						if (!weldFound)
						{
							mapWeldVertSrcToDst[i] = verticesWelded.Count;
							verticesWelded.Add(v);
						}

					}
				}
				
				//Normals
				if (weldNormals)
				{
					for (int i = 0; i < normalsSrc.Count; i++)
					{
						var v = normalsSrc[i];

						bool weldFound = false;
						for (int j = 0; j < normalsWelded.Count; j++)
						{
							var r = normalsWelded[j];
							var mag = (v - r).magnitude;
							if (mag < tolerance)
							{
								weldFound = true;
								mapWeldNormalSrcToDst[i] = j;
								break;
							}
						}

						if (!weldFound)
						{
							mapWeldNormalSrcToDst[i] = normalsWelded.Count;
							normalsWelded.Add(v);
						}
						
					}
				}

				//UVs
				if (weldUVs)
				{
					for (int i = 0; i < uvsSrc.Count; i++)
					{
						var v = uvsSrc[i];

						bool weldFound = false;
						for (int j = 0; j < uvsWelded.Count; j++)
						{
							var r = uvsWelded[j];
							var mag = (v - r).magnitude;
							if (mag < tolerance)
							{
								weldFound = true;
								mapWeldUVSrcToDst[i] = j;
								break;
							}
						}

						if (!weldFound)
						{
							mapWeldUVSrcToDst[i] = uvsWelded.Count;
							uvsWelded.Add(v);
						}
						
					}
				}

				Debug.Log("weld result => verts: " + verticesSrc.Count + " => " + verticesWelded.Count
					+ " norms: " + normalsSrc.Count + " => " + normalsWelded.Count
					+ " uvs: " + uvsSrc.Count + " => " + uvsWelded.Count);
			}

			//Add faces using old vertices
			public void AddFace(string materialName, List<int> vertexIndices, List<int> normalIndices, List<int> uvIndices)
			{
				//Weld;
				if (!_welded) Weld();

				
				//A material it should use it to create a submesh for it.
				//Also used to bin faces by material.
				if (string.IsNullOrEmpty(materialName))
				{
					// Faces met before any usemtl line arrive with a null name and all share this
					// submesh.
					materialName = "_default_";
				}

				int forceMaterialId_If_NotFound = -1;
				// A new name takes the next submesh index and an empty triangle list; a known name
				// is found by a linear search of submeshes.
				if (!submeshes.Contains(materialName))
				{
					forceMaterialId_If_NotFound = submeshes.Count;

					submeshes.Add(materialName);
					submeshToTris[forceMaterialId_If_NotFound] = new List<int>();
				}
				else
				{
					for (int i = 0; i < submeshes.Count; ++i)
					{
						if (submeshes[i] == materialName)
						{
							forceMaterialId_If_NotFound = i;
						}
					}
				}
				if (forceMaterialId_If_NotFound < 0)
				{
					Debug.LogError("Failed to locate mat: " + materialName);
					throw new UnityException("Invalid material reference");
				}




				//Weld or dont
				//trace old and new to make sure welding works how we think
				int[] vTriangles = new int[vertexIndices.Count];
				// Each corner index is mapped to its welded index when welding is on; int.MinValue
				// marks a normal or UV the face did not give and skips the map. An index with no
				// map entry throws, and Import logs that with the failing line.
				for (int i = 0; i < vertexIndices.Count; i++)
				{
					int fpVertSrc = vertexIndices[i];
					int fpNormSrc = normalIndices[i];
					int fpUVsSrc = uvIndices[i];

					if (weldVertices)
					{
						fpVertSrc = mapWeldVertSrcToDst[fpVertSrc];
					}
					if (weldNormals && fpNormSrc != int.MinValue)
					{
						fpNormSrc = mapWeldNormalSrcToDst[fpNormSrc];
					}
					if (weldUVs && fpUVsSrc != int.MinValue)
					{
						fpUVsSrc = mapWeldUVSrcToDst[fpUVsSrc];
					}

					// Corners with the same welded position, normal and UV share one output
					// vertex, while a different normal or UV at the same position makes a new one.
					// Example: welded position 3 with normal 0 and no UV gives the key
					// v3n0u-2147483648.
					string vertKey = "v" + fpVertSrc + "n" + fpNormSrc + "u" + fpUVsSrc;
					int mappedVert = -1;
					if (!mapSrcKeyToDstVert.TryGetValue(vertKey, out mappedVert))
					{
						mappedVert = vertices.Count;
						if (weldVertices)
							vertices.Add(fpVertSrc < 0 ? Vector3.zero : verticesWelded[fpVertSrc]);
						else
							vertices.Add(fpVertSrc < 0 ? Vector3.zero : verticesSrc[fpVertSrc]);
						
						// A corner with no normal adds nothing here, so normals can end up shorter
						// than vertices.
						if (fpNormSrc != int.MinValue)
						{
							if (weldNormals)
								normals.Add(fpNormSrc < 0 ? Vector3.zero : normalsWelded[fpNormSrc]);
							else
								normals.Add(fpNormSrc < 0 ? Vector3.zero : normalsSrc[fpNormSrc]);
						}

						// A missing UV index is negative and becomes Vector2.zero, which keeps uvs
						// as long as vertices.
						if (weldUVs)
							uvs.Add(fpUVsSrc < 0 ? Vector2.zero : uvsWelded[fpUVsSrc]);
						else
							uvs.Add(fpUVsSrc < 0 ? Vector2.zero : uvsSrc[fpUVsSrc]);
						
						// Colors follow the raw position index, one per output vertex.
						if (colorsSrc.Count > 0)
							colors.Add(vertexIndices[i] < 0 || vertexIndices[i] >= colorsSrc.Count ? Color.white : colorsSrc[vertexIndices[i]]);

						mapSrcKeyToDstVert[vertKey] = mappedVert;
					}

					mapDstVertToSrcVert[mappedVert] = fpVertSrc;

					vTriangles[i] = mappedVert;
				}

				// A triangle is stored as given and a quad 0,1,2,3 is split into triangles 0,1,2
				// and 2,3,0, in both tris and the material's list. Faces with any other corner
				// count add their vertices but no triangles.
				if (vertexIndices.Count == 3)
				{
					tris.Add(vTriangles[0]);
					tris.Add(vTriangles[1]);
					tris.Add(vTriangles[2]);

					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[0]);
					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[1]);
					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[2]);

				}
				else if (vertexIndices.Count == 4)
				{
					tris.Add(vTriangles[0]);
					tris.Add(vTriangles[1]);
					tris.Add(vTriangles[2]);
					tris.Add(vTriangles[2]);
					tris.Add(vTriangles[3]);
					tris.Add(vTriangles[0]);

					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[0]);
					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[1]);
					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[2]);
					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[2]);
					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[3]);
					submeshToTris[forceMaterialId_If_NotFound].Add(vTriangles[0]);
				}
			}

		}

		//=========================
		// OBJ Import
		//========================
		public static ObjData Import(
			string path
			, float scale = 1.0f
			, bool flipX = true
			, bool flipFace = true
			, bool useCorrectMethod = false
			, bool processSubmeshes = true
			, bool weldVertices = true
			, bool weldNormals = true
			, bool weldUVs = true
			, bool autoScale = true
			)
		{
			if (useCorrectMethod == true)
            {
				Debug.LogWarning("useCorrectMethod is obsolete, behaviour will be on by default");
				useCorrectMethod = false;
			}

			ObjData OBJData = new ObjData();
			OBJData.weldVertices	= weldVertices;
			OBJData.weldNormals		= weldNormals;
			OBJData.weldUVs			= weldUVs;

			Mesh mesh = new Mesh();

			// The whole file is held in memory and walked twice, first for attribute values and
			// then for faces, so positive face indices may refer to values listed later in the
			// file.
			string[] data = File.ReadAllLines(path);

			//our raw obj data
			List<Vector3> vertsOBJ	= new List<Vector3>();
			List<Vector2> uvsOBJ	= new List<Vector2>();
			List<Vector3> normOBJ	= new List<Vector3>();
			List<int> trisOBJ		= new List<int>();
			List<Color> colorsOBJ	= new List<Color>();
			List<string> facesOBJ	= new List<string>();

			float x;
			float y;
			float z;

			float r;
			float g;
			float b;

			float u;
			float v;

			int lineNum = 0;

			Dictionary<string, List<int>> submeshMap = new Dictionary<string, List<int>>();
			Regex spaceCleaner = new Regex(@"\s+");

			string useMat = null;

			foreach (string line in data)
			{
				// Lines are normalised so the token checks stay simple: lower case, nan read as
				// 0.0, the Unicode minus sign turned into a hyphen, and whitespace runs collapsed
				// to single spaces and trimmed. A blank line leaves one empty token and matches no
				// case.
				string lineClean = line.ToLower().Replace("nan", "0.0");
				lineClean = lineClean.Replace("−", "-");
				lineClean = spaceCleaner.Replace(lineClean, " ");
				lineClean = lineClean.Trim(' ');

				string[] tokens = lineClean.Split(' ');
				if (tokens.Length < 1)
				{
					continue;
				}

				// Scale and the X mirror apply to positions; normals below are mirrored but not
				// scaled, and UVs get neither.
				if (tokens[0] == "v") // Vertex
				{
					// float.Parse uses the invariant culture, so a dot is always read as the
					// decimal separator.
					x = float.Parse(tokens[1], CultureInfo.InvariantCulture) * scale;
					y = float.Parse(tokens[2], CultureInfo.InvariantCulture) * scale;
					z = float.Parse(tokens[3], CultureInfo.InvariantCulture) * scale;

					if (flipX)
					{
						x *= -1;
					}

					Vector3 vert = new Vector3(x, y, z);
					OBJData.verticesSrc.Add(vert);

					vertsOBJ.Add(vert);

					//Check if we have colors too
					//they are added  as decimals 0 - 1.0
					bool hasColors = (tokens.Count() > 6);
					// Only r, g and b are read after the position; a lone fourth value past z
					// (such as w) is skipped.
					if (hasColors)
					{
						r = float.Parse(tokens[4], CultureInfo.InvariantCulture);
						g = float.Parse(tokens[5], CultureInfo.InvariantCulture);
						b = float.Parse(tokens[6], CultureInfo.InvariantCulture);

						Color color = new Color(r,g,b);
						OBJData.colorsSrc.Add(color);

						colorsOBJ.Add(color);
					}
				}
				else if (tokens[0] == "vt") // UV
				{
					// Only u and v are read; any third texture coordinate is ignored.
					u = float.Parse(tokens[1], CultureInfo.InvariantCulture);
					v = float.Parse(tokens[2], CultureInfo.InvariantCulture);

					Vector2 uv = new Vector2(u, v);
					OBJData.uvsSrc.Add(uv);

					uvsOBJ.Add(uv);
				}
				else if (tokens[0] == "vn") // Normals
				{
					x = float.Parse(tokens[1], CultureInfo.InvariantCulture);
					y = float.Parse(tokens[2], CultureInfo.InvariantCulture);
					z = float.Parse(tokens[3], CultureInfo.InvariantCulture);

					if (flipX)
					{
						x *= -1;
					}

					Vector3 norm = new Vector3(x, y, z);
					OBJData.normalsSrc.Add(norm);

					normOBJ.Add(norm);
				}
			}

			//get faces
			//Key thing being that we have to count vertex references if we don't have normals
			//and also handle forward and back slashes
			int vertsSoFar = 0;
			// These counters rise only as v, vn and vt lines are passed in this second walk, so a
			// negative index resolves against the values seen before the face. Example: after
			// eight v lines, index -1 gives 8 - 1 + 1 = 8, then 7 after the shift to 0-based, the
			// last vertex.
			int normsSoFar = 0;
			int uvsSoFar = 0;
			foreach (string line in data)
			{
				// Any parse or lookup failure on a line is logged with that line and rethrown,
				// which ends the import.
				try
				{
					string lineClean = line.ToLower().Replace("nan", "0.0");
					lineClean = lineClean.Replace("−", "-");
					lineClean = spaceCleaner.Replace(lineClean, " ");
					lineClean = lineClean.Trim(' ');

					string[] tokens = lineClean.Split(' ');
					if (tokens.Length < 1)
					{
						continue;
					}
					
					if (tokens[0] == "f")
					{

						List<int> vertexIndices		= new List<int>();
						List<int> normalIndices		= new List<int>();
						List<int> uvIndices			= new List<int>();

						for (int i = 1; i < tokens.Length; ++i)
						{
							//pre-set face components to int.min in case they don't exist
							int fpVert = int.MinValue;
							int fpNorm = int.MinValue;
							int fpUV = int.MinValue;

							// Corner forms: 7//3 gives position and normal, 7/2 gives position and
							// UV, 7/2/3 gives all three, and a bare 7 gives the position only.
							string[] pieces = tokens[i].Split('/');
							
							//forward backs only
							if (tokens[i].Contains("//"))
							{
								fpVert = int.Parse(pieces[0]);
								fpNorm = int.Parse(pieces[2]);
							}
							//case and back slashes can have 1 or 2
							else if (tokens[i].Contains("/"))
							{
								fpVert = int.Parse(pieces[0]);
								fpUV = int.Parse(pieces[1]);

								//has norm
								if (pieces.Length > 2)
								{
									fpNorm = int.Parse(pieces[2]);
								}
							}
							//faces can also just be a reference
							else
							{
								fpVert = int.Parse(tokens[i]);
							}

							//verts 
							if (fpVert != int.MinValue)
							{
								// Positive indices are 1-based, so after the decrement both kinds
								// are 0-based; 1 becomes 0.
								if (fpVert < 0)
								{
									fpVert = vertsSoFar + fpVert + 1;
								}

								//regardless of direciton offset by 1
								//edits should not be made directly to src ary after this
								//unless you make another copy for now, tho this editability would be nice for the future
								//and need to know verts in proper raw order any way
								fpVert--;
							}
							//normals
							if (fpNorm != int.MinValue)
							{
								if (fpNorm < 0)
								{
									fpNorm = normsSoFar + fpNorm + 1;
								}

								fpNorm--;
							}
							//UVs
							if (fpUV != int.MinValue)
							{
								if (fpUV < 0)
								{
									fpUV = uvsSoFar + fpUV + 1;
								}

								fpUV--;
							}

							vertexIndices.Add(fpVert);
							normalIndices.Add(fpNorm);
							uvIndices.Add(fpUV);
						}

						// useMat is the name from the last usemtl line above this face, so each
						// face takes the material in effect at its place in the file.
						OBJData.AddFace(useMat, vertexIndices, normalIndices, uvIndices);
					}
					else if (tokens[0] == "usemtl")
					{
						//Bin faces by material so we can create separate submeshes for it
						useMat = spaceCleaner.Replace(line, " ").Trim(' ').Split(' ')[1];
						// The name above is cut from the raw line rather than lineClean, so it
						// keeps its letter case; only the first word after usemtl is used.
						if (!submeshMap.ContainsKey(useMat))
						{
							submeshMap.Add(useMat, new List<int>());
						}
					}
					else if (tokens[0] == "v")
					{
						vertsSoFar++;
					}
					else if (tokens[0] == "vn")
					{
						normsSoFar++;
					}
					else if (tokens[0] == "vt")
					{
						uvsSoFar++;
					}

					// Counts lines handled without error, so in the log below it is the zero-based
					// index of the failing line.
					lineNum++;

				}
				catch (System.Exception ex)
				{
					Debug.Log("Caught exception on line: " + lineNum + " for file: " + path + " line: " + line);
					Debug.LogException(ex);
					throw ex;
				}			
			}
			
			Debug.Log("Verts: " + vertsOBJ.Count + " normals: " + normOBJ.Count + " uvs: " + uvsOBJ.Count + " triangles: " + trisOBJ.Count + " polys: " + trisOBJ.Count / 3 + " faces: " + facesOBJ.Count + " file: " + path);

			// More normals than positions means some positions are used with several normals, as
			// at hard edges.
			if (normOBJ.Count > vertsOBJ.Count)
			{
				Debug.LogWarning("You have hard edges/split normals for your normals, you probably want to make them soft edged in maya"
					+ ", file: " + path
					);
			}
			
			//=================
			// Corrected Import
			//=================
			if (useCorrectMethod && normOBJ.Count != vertsOBJ.Count && normOBJ.Count > 0)
			{
				//need to find all duplicate positions, since we don't have an auto correlation function type thing
				//hardcoding scalar threshold for now must be under 0.0000001f (which is 1E-07)

				//if the exporter uses soft vertices for normals you will disagree with this position and normal mapping
				//export with soft vertices

				float nTol = 1E-07f;
				trisOBJ.Clear();

				//Welded OBJ Data
				Dictionary<int, List<int>> normVertMap		= new Dictionary<int,  List<int>>();
				List<Vector3> vertsWeldedOBJ				= new List<Vector3>();
				List<Vector3> normWeldedOBJ					= new List<Vector3>();
				List<Color> colorsWeldedOBJ					= new List<Color>();
				Dictionary<int, int> mapVertSrcToWeldedDST	= new Dictionary<int, int>();
				Dictionary<int, int> mapWeldedDSTToVertSrc	= new Dictionary<int, int>();
				Dictionary<int, int> mapNormSrcToWeldedDST	= new Dictionary<int, int>();
				List<Vector3> normOptimizedOBJ				= new List<Vector3>();

				Debug.Log("Welded normals count: " + normOptimizedOBJ.Count);

				//need to process Tris

				//In this OBJ, have one verts and normal
				//And more than 3 tris refer to them
				for (int i = 0; i < facesOBJ.Count; ++i)
				{
					string[] plist = facesOBJ[i].Split(' ');
					List<int> fPoints = new List<int>();
					for(int p = 1; p < plist.Length; ++p)
					{
						string[] pdata = plist[p].Split('/');
						int fpVert	= -99999;
						int fpUV	= -99999;
						int fpNorm	= -99999;

						if (pdata.Count() > 0)
						{
							fpVert = int.Parse(pdata[0]);
						}
						if (pdata.Count() > 1 && !string.IsNullOrEmpty(pdata[1]))
						{
							fpUV = int.Parse(pdata[1]);
						}
						if (pdata.Count() > 2 && !string.IsNullOrEmpty(pdata[2]))
						{
							fpNorm = int.Parse(pdata[2]);
						}
						
						if (fpVert < 0)
						{
							fpVert = vertsOBJ.Count + (fpVert+1);
						}
						if (fpNorm < 0)
						{
							fpNorm = normOBJ.Count + (fpNorm+1);
						}
						if (fpUV < 0)
						{
							fpUV = uvsOBJ.Count + (fpUV+1);
						}
						fpVert--;
						fpUV--;
						fpNorm--;


						//add the vertex index
						//only add vert/norm pairs once, otherwise we get 4 tris from a quad

						int wFPVert = fpVert;

						Vector3 pos = vertsOBJ[fpVert];
						Vector3 n = normOBJ[fpNorm];
						Debug.DrawRay(pos, n * 0.0125f, Color.green, 5.0f);

						bool hasProcessed = false;
						bool isWelded = false;
						List<int> normList = null;
						if (hasProcessed = normVertMap.TryGetValue(fpVert, out normList))
						{
							//so now we have a list of the vertex's normals
							//compare this normal to the normals associated with this vertex
							for (int w = 0; w < normList.Count; ++w)
							{
								int normIndex	= normList[w];
								Vector3 nA		= normOBJ[normIndex];
								Vector3 nB		= normOBJ[fpNorm];
								float mag		= ( nA - nB ).magnitude;
								if (mag < nTol)
								{
									isWelded = true;
								}
							}
						}


						if (!hasProcessed)
						{
							vertsWeldedOBJ.Add(vertsOBJ[fpVert]);
							wFPVert = vertsWeldedOBJ.Count - 1;
							
							mapVertSrcToWeldedDST[fpVert]	= wFPVert;
							mapWeldedDSTToVertSrc[wFPVert]	= fpVert;

							normWeldedOBJ.Add(normOBJ[fpNorm]);
							mapNormSrcToWeldedDST[fpNorm]	= wFPVert;
						}
						else
						{
							//only duplicate verts if our normal is different
							//when welding we compare to the normal (normList) associated with the vertex
							if (!isWelded)
							{
							vertsWeldedOBJ.Add(vertsOBJ[fpVert]);
							wFPVert = vertsWeldedOBJ.Count - 1;
							mapWeldedDSTToVertSrc[wFPVert]	= fpVert;

							normWeldedOBJ.Add(normOBJ[fpNorm]);
							mapNormSrcToWeldedDST[fpNorm]	= wFPVert;
							}
						}
						
						if (!hasProcessed)
						{
							normVertMap[fpVert] = new List<int>();
						}

						if (!isWelded)
						{
							normVertMap[fpVert].Add(fpNorm);
						}

						fPoints.Add(wFPVert);
					}

					trisOBJ.AddRange(fPoints);
				}

				Debug.Log("Correct verts: " + vertsWeldedOBJ.Count()
						+ " norms: " + normWeldedOBJ.Count()
						+ " uvs: " + uvsOBJ.Count()
						+ " tris: " + trisOBJ.Count()
						);

				mesh.vertices	= vertsWeldedOBJ.ToArray();
				mesh.normals	= normWeldedOBJ.ToArray();

				if (colorsOBJ.Count() > 0)
				{
					//we have colors so lastly weld them 
					//must remap the color and assign it to the correct mesh verts
					//remap color from vert-> vert_welded -> colors_welded

					for (int i = 0; i < mapWeldedDSTToVertSrc.Count(); ++i)
					{
						colorsWeldedOBJ.Add(new Color(0,0,0) );
					}
					foreach (var kvp in mapWeldedDSTToVertSrc)
					{
						colorsWeldedOBJ[kvp.Key] = colorsOBJ[kvp.Value];
					}

					mesh.colors = colorsWeldedOBJ.ToArray();
				}

				normOBJ = normWeldedOBJ;

				if (uvsOBJ.Count == vertsWeldedOBJ.Count)
				{
					mesh.uv = uvsOBJ.ToArray();
				}
				else
				{
					Debug.LogWarning("UV count: " + uvsOBJ.Count + " does not match vertices count: " + vertsWeldedOBJ.Count);
				}

				if (flipFace)
				{
					for (int i = 0; i < trisOBJ.Count; i += 3)
					{
						//flip order of triangles here
						var tA = trisOBJ[i+0];
						var tB = trisOBJ[i+1];
						var tC = trisOBJ[i+2];

						trisOBJ[i+0] = tC;
						trisOBJ[i+1] = tB;
						trisOBJ[i+2] = tA;
					}
				}
				mesh.triangles = trisOBJ.ToArray();

				Debug.LogError("correct method");
			}
			else
			{
				//=======================
				//the standard method
				//======================

				Debug.LogError("no correct method");
				// Vertices are assigned before triangles, since Unity rejects triangle indices
				// beyond the current vertex count.
				mesh.vertices	= OBJData.vertices	.ToArray();
				mesh.normals	= OBJData.normals	.ToArray();				
				mesh.uv			= OBJData.uvs		.ToArray();
				// Colors are the per-corner list built in AddFace, so they line up with vertices.
				mesh.colors		= OBJData.colors.ToArray();

				// trisOBJ now refers to OBJData.tris itself, so the flip below also changes the
				// list kept in OBJData.
				trisOBJ = OBJData.tris;
				if (flipFace)
				{
					// Reverses each triangle's winding by swapping its first and third index, so
					// 0,1,2 becomes 2,1,0.
					for (int i = 0; i < trisOBJ.Count; i += 3)
					{
						//flip order of triangles here
						var tA = trisOBJ[i+0];
						var tB = trisOBJ[i+1];
						var tC = trisOBJ[i+2];

						trisOBJ[i+0] = tC;
						trisOBJ[i+1] = tB;
						trisOBJ[i+2] = tA;
					}
				}
				mesh.triangles = trisOBJ.ToArray();
			}

			//Process submeshing and additional vert info
			var vertsTest = mesh.vertices;

			// Every vertex starts unbound with a reference count of zero; submesh triangles below
			// take vertices out of the unbound set and raise their count.
			HashSet<int> unboundVerts				= new HashSet<int>();
			Dictionary<int, int> mapVertSubmeshInfo	= new Dictionary<int, int>();
			Dictionary<int, int> submeshInfo		= new Dictionary<int, int>();
			for (int i = 0; i < vertsTest.Count(); ++i)
			{
				unboundVerts.Add(i);
				mapVertSubmeshInfo[i] = 0;
			}

			// When processSubmeshes is false or no face was added, the mesh keeps the single
			// triangle list set above and every vertex stays counted as unbound.
			if (processSubmeshes && OBJData.submeshes.Count > 0)
			{
				int submeshIndex = 0;

				// Each material's list becomes its own submesh in the order the dictionary yields
				// them, and OBJData.materials gets the names in that same order, so materials[i]
				// names submesh i.
				mesh.subMeshCount = OBJData.submeshes.Count;
				foreach (var kvp in OBJData.submeshToTris)
				{
					int materialIndex = kvp.Key;
					List<int> submeshTris = kvp.Value;

					//we know we have at least 1 material on the OBJ with a list of objects
					string matName = OBJData.submeshes[materialIndex];

					//since we use this list for submeshing it is the right way for this submesh
					//in CW order
					//but since our mesh is set to CCW order flip it here
					if (flipFace)
					{
						// The per-material lists are separate from tris, so they need their own
						// flip to match the winding set above.
						for (int i = 0; i < submeshTris.Count; i+=3)
						{
							//flip order of triangles here
							var tA = submeshTris[i+0];
							var tB = submeshTris[i+1];
							var tC = submeshTris[i+2];

							submeshTris[i+0] = tC;
							submeshTris[i+1] = tB;
							submeshTris[i+2] = tA;
						}
					}

					mesh.SetTriangles(submeshTris.ToArray(), submeshIndex);
					Debug.Log("Submesh: " + matName + " => " + (submeshTris.Count / 3) + " polys");

					submeshIndex++;
					OBJData.materials.Add(matName);

					//check submeshining data
					for (int i = 0; i < submeshTris.Count; ++i)
					{
						int vi = submeshTris[i];
						// Counts triangle corners, not submeshes: a vertex used by three triangles
						// ends with 3.
						mapVertSubmeshInfo[vi] = mapVertSubmeshInfo[vi] + 1;

						if (unboundVerts.Contains(vi))
						{
							unboundVerts.Remove(vi);
						}
					}
				}
			}

			Debug.Log("Obj: " + path 
				+ " verts: " + mesh.vertices.Length
				+ " normals: " + mesh.normals.Length
				+ " uvs: " + mesh.uv.Length
				+ " triangles: " + mesh.triangles.Length / 3
				+ " submeshes: " + mesh.subMeshCount
				+ " Unbound Verts: " + unboundVerts.Count
				+ " colors: " + mesh.colors.Length
				);
			
			// Builds a histogram of those counts; a Vert Stats line of "0 => 5" means five
			// vertices used by no submesh triangle.
			for (int i = 0; i < mapVertSubmeshInfo.Count; ++i)
			{
				int idx = mapVertSubmeshInfo[i];
				if (!submeshInfo.ContainsKey(idx))
				{
					submeshInfo.Add(idx, 0);
				}
				submeshInfo[idx]++;
			}

			foreach (var kvp in submeshInfo)
			{
				Debug.Log("Vert Stats: " + kvp.Key + " => " + kvp.Value);
			}

			// Only the X extent is checked: above 10 every position is multiplied by 0.01, below
			// 0.1 by 100, otherwise nothing changes. Example: extents.x of 50 becomes 0.5.
			if (autoScale)
			{
				mesh.RecalculateBounds();

				//check if we need to scale the whole thing if bounds are way too big or small
				var bnds = mesh.bounds;
				var meshScalar = 1.0f;
				if (bnds.extents.x > 10.0f)
				{
					meshScalar = 0.01f;
				}
				else if (bnds.extents.x < 0.1f)
				{
					meshScalar = 100.0f;
				}

				if (!Mathf.Approximately(meshScalar, 1.0f))
				{
					var bVerts = mesh.vertices;
					for (int i = 0; i < bVerts.Length; ++i)
					{
						bVerts[i] *= meshScalar;
					}

					mesh.vertices = bVerts;
					mesh.RecalculateBounds();
				}
			}

			// Tangents come last so they use the final, possibly rescaled, positions together with
			// the normals and UVs.
			mesh.RecalculateTangents();

			OBJData.mesh = mesh;

			return OBJData;
		}

		/// <summary>
		/// Writes the first skinned or plain mesh found under the object as OBJ text, preferring a
		/// SkinnedMeshRenderer. With bakeMesh the skinned mesh's current pose is captured into a
		/// new Mesh, otherwise its shared mesh is written; an object with neither component throws.
		/// </summary>
		public static void Export(string path, GameObject go, bool invertX = true, bool flipFace = true, bool bakeMesh = true)
		{
			var skMesh = go.GetComponentInChildren<SkinnedMeshRenderer>();
			var mmesh = go.GetComponentInChildren<MeshFilter>();

			if (skMesh == null && mmesh == null)
			{
				throw new UnityException("No mesh found in GameObject");
			}

			Mesh mesh = null;
			if (skMesh != null)
			{
				if (bakeMesh)
				{
					mesh = new Mesh();
					skMesh.BakeMesh(mesh);
				}
				else
				{
					mesh = skMesh.sharedMesh;
				}
			}
			else
			{
				mesh = mmesh.sharedMesh;
			}

			var vertsData = mesh.vertices;
			var uvsData = mesh.uv;
			var trisData = mesh.triangles;
			var normalsData = mesh.normals;
			var colorsData = mesh.colors;

			int submeshCount = mesh.subMeshCount;
			Debug.Log("Submesh Count: " + submeshCount);

			// Seven decimal places in the invariant culture, so the file always uses a dot and
			// Import's invariant parsing reads it back.
			string format = "F7";
			List<string> objData = new List<string>();

			objData.Add("# Generated from Bradaza.Unity for mesh: " + go.name);
			objData.Add("");

			int i = 0;

			for (i = 0; i < vertsData.Length; i++)
			{
				var v = vertsData[i];
				// Mirroring X on positions and normals undoes Import's default flipX, so a mesh
				// imported and exported with default flags keeps its orientation.
				if (invertX)
				{
					v.x = -1 * v.x;
				}

				var line = "v " + v.x.ToString(format, CultureInfo.InvariantCulture) + " " + v.y.ToString(format, CultureInfo.InvariantCulture) + " " + v.z.ToString(format, CultureInfo.InvariantCulture);
				objData.Add(line);
			}

			for (i = 0; i < normalsData.Length; i++)
			{
				var v = normalsData[i];
				if (invertX)
				{
					v.x = -1 * v.x;
				}

				var line = "vn " + v.x.ToString(format, CultureInfo.InvariantCulture) + " " + v.y.ToString(format, CultureInfo.InvariantCulture) + " " + v.z.ToString(format, CultureInfo.InvariantCulture);
				objData.Add(line);
			}

			for (i = 0; i < uvsData.Length; i++)
			{
				var v = uvsData[i];

				var line = "vt " + v.x.ToString(format, CultureInfo.InvariantCulture) + " " + v.y.ToString(format, CultureInfo.InvariantCulture);
				objData.Add(line);
			}

			int polyCount = trisData.Length / 3;

			int count = 0;

			// Each submesh starts with an s line numbered from 1, followed by its triangles. Every
			// corner writes the same index for position, UV and normal, since a Unity mesh stores
			// all attributes per vertex, shifted to 1-based. Example: triangle 0,1,2 with normals,
			// UVs and flipFace gives f 3/3/3 2/2/2 1/1/1.
			for (i = 0; i < submeshCount; ++i)
			{
				objData.Add("s " + (i + 1));

				var subTrisData = mesh.GetTriangles(i);
				for (int j = 0; j < subTrisData.Length; j += 3)
				{
					count++;
					int a = subTrisData[j];
					int b = subTrisData[j + 1];
					int c = subTrisData[j + 2];

					// Reversing the order here matches Import's flipFace, so the two together keep
					// the original winding.
					if (flipFace)
					{
						a = subTrisData[j + 2];
						b = subTrisData[j + 1];
						c = subTrisData[j];
					}

					var cv = (vertsData[a] + vertsData[b] + vertsData[c]) / 3.0f;

					string line = "";
					// The face form follows which attribute lists were written, so no corner
					// refers to a UV or normal list that is absent from the file.
					if (normalsData.Length > 0 && uvsData.Length > 0)
					{
						line = "f " + (a + 1) + "/" + (a + 1) + "/" + (a + 1)
						+ " " + (b + 1) + "/" + (b + 1) + "/" + (b + 1)
						+ " " + (c + 1) + "/" + (c + 1) + "/" + (c + 1);
					}
					else if (normalsData.Length > 0)
					{
						line = "f " + (a + 1) + "//" + (a + 1)
						+ " " + (b + 1) + "//" + (b + 1)
						+ " " + (c + 1) + "//" + (c + 1);
					}
					else if (uvsData.Length > 0)
					{
						line = "f " + (a + 1) + "/" + (a + 1)
						+ " " + (b + 1) + "/" + (b + 1)
						+ " " + (c + 1) + "/" + (c + 1);
					}
					else
					{
						line = "f " + (a + 1)
						+ " " + (b + 1)
						+ " " + (c + 1);
					}
					objData.Add(line);
				}
			}

			// polyCount comes from the combined triangle array and count from the per-submesh
			// walk, so the log shows whether the two agree.
			Debug.Log("PolyCount: " + polyCount + " => " + count);

			File.WriteAllLines(path, objData.ToArray());
		}
	}
}
