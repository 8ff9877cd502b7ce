using System.Collections.Generic;
using System;
using UnityEngine;
using WelsaDex;
using Google.Protobuf.Collections;
using Bradaza.Asset;
using Bradaza.Utils;

namespace Bradaza.Serialization
{
	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySS : SerializableDictionary<string, string>
	{
		/// <summary>
		/// This is a public field of the concrete type, so Unity serializes it. The override below
		/// routes every base-class call through this field.
		/// </summary>
		public TupletsSS __tuplets = null;
		public SerializableDictionarySS() { }

		public SerializableDictionarySS(Dictionary<string, string> input)
		{
			foreach (var kvp in input)
			{
				// Keys from a Dictionary are already unique, so the plain Add is enough here. A
				// null input throws when the loop reads it.
				_tuplets.Add(kvp.Key, kvp.Value);
			}
		}

		public SerializableDictionarySS(MapField<string, string> input)
		{
			foreach (var kvp in input)
			{
				// MapField keys are unique as well, so no replace step is needed.
				_tuplets.Add(kvp.Key, kvp.Value);
			}
		}

		public override Tuplets<string, string> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsSS();
					// This uses the same UniqueByPair setting as the lazily created base table, so
					// behaviour matches whichever accessor creates it.
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			// Assigning any Tuplets<string, string> that is not a TupletsSS throws
			// InvalidCastException. The same rule holds for every typed setter below.
			set => __tuplets = (TupletsSS)value;
		}
	}

	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySI : SerializableDictionary<string, int>
	{
		public TupletsSI __tuplets = null;

		public SerializableDictionarySI() { }


		public override Tuplets<string, int> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsSI();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsSI)value;
		}


		public override void Upsert(object a, object b)
		{
			// The value is unboxed directly, so b must be a boxed int. A boxed long or a numeric
			// string throws InvalidCastException.
			this[(string)a] = (int)b;
		}
	}



	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionaryIS : SerializableDictionary<int, string>
	{
		public TupletsIS __tuplets = null;

		public SerializableDictionaryIS() { }


		public override Tuplets<int, string> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsIS();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsIS)value;
		}
	}



	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionaryII : SerializableDictionary<int, int>
	{
		public TupletsII __tuplets = null;

		public SerializableDictionaryII() { }


		public SerializableDictionaryII(Dictionary<int, int> input)
		{
			foreach (var kvp in input)
			{
				_tuplets.Add(kvp.Key, kvp.Value);
			}
		}

		public SerializableDictionaryII(MapField<int, int> input)
		{
			foreach (var kvp in input)
			{
				_tuplets.Add(kvp.Key, kvp.Value);
			}
		}



		public override Tuplets<int, int> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsII();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsII)value;
		}


		public void Upsert(string a, string b)
		{
			// int.Parse throws FormatException on non-numeric text and OverflowException outside
			// the int range. For example, "12" and "34" store 34 under key 12.
			int ai = int.Parse(a);
			int bi = int.Parse(b);
			this[ai] = bi;
		}

		public override void Upsert(object a, object b)
		{
			// Going through ToString accepts both boxed ints and numeric strings. A null argument
			// throws before parsing.
			int ai = int.Parse(a.ToString());
			int bi = int.Parse(b.ToString());
			this[ai] = bi;
		}

	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySMat : SerializableDictionary<string, Material>
	{
		public TupletsSMat __tuplets = null;

		public SerializableDictionarySMat() { }

		public override Tuplets<string, Material> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsSMat();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsSMat)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySTex : SerializableDictionary<string, Texture2D>
	{
		public TupletsSTex __tuplets = null;

		public SerializableDictionarySTex() { }
		public override Tuplets<string, Texture2D> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsSTex();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsSTex)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySB : SerializableDictionary<string, bool>
	{
		public TupletsSB __tuplets = null;
		public SerializableDictionarySB() { }

		public override Tuplets<string, bool> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsSB();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsSB)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySTransform : SerializableDictionary<string, Transform>
	{
		public TupletsSTransform __tuplets = null;

		public SerializableDictionarySTransform() { }


		public override Tuplets<string, Transform> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsSTransform();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsSTransform)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySV3 : SerializableDictionary<string, Vector3>
	{
		public TupletsSV3 __tuplets = null;

		public SerializableDictionarySV3() { }

		public override Tuplets<string, Vector3> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsSV3();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsSV3)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionaryIColor : SerializableDictionary<int, Color>
	{
		public TupletsIColor __tuplets = null;
		public SerializableDictionaryIColor() { }

		public override Tuplets<int, Color> _tuplets
		{
			get
			{
				if (__tuplets == null)
				{
					__tuplets = new TupletsIColor();
					__tuplets.UniqueByPair = false;
				}

				return __tuplets;
			}
			set => __tuplets = (TupletsIColor)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class TupletsSMeshItem : Tuplets<string, MeshItem>
	{
		public TupletsSMeshItem() { }
	}

	[Serializable]
	public class TupletsSRigItem : Tuplets<string, RigItem>
	{
		public TupletsSRigItem() { }
	}
	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySMeshItem : SerializableDictionary<string, MeshItem>
	{
		/// <summary>
		/// This field is created at construction, not lazily, and UniqueByPair is not set here, so
		/// it keeps whatever Tuplets defaults to. The getter does no null check, so assigning null
		/// makes later calls throw.
		/// </summary>
		public TupletsSMeshItem
			__tuplets = new TupletsSMeshItem();

		public SerializableDictionarySMeshItem() { }

		public override Tuplets<string, MeshItem> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSMeshItem)value;
		}
	}
	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySRigItem : SerializableDictionary<string, RigItem>
	{
		/// <summary>
		/// Created at construction, like the MeshItem table, with the same UniqueByPair default.
		/// </summary>
		public TupletsSRigItem
			__tuplets = new TupletsSRigItem();

		public SerializableDictionarySRigItem() { }

		public override Tuplets<string, RigItem> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSRigItem)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class TupletsSDecalItem : Tuplets<string, DecalItem>
	{
		public TupletsSDecalItem() { }
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySDecalItem : SerializableDictionary<string, DecalItem>
	{
		public TupletsSDecalItem
			__tuplets = new TupletsSDecalItem();

		public SerializableDictionarySDecalItem() { }

		public override Tuplets<string, DecalItem> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSDecalItem)value;

		}
	}

	[Serializable]
	public class TupletsSBradazaTransform : Tuplets<string, BradazaTransform>
	{
		public TupletsSBradazaTransform() { }
	}

	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySBradazaTransform : SerializableDictionary<string, BradazaTransform>
	{
		public TupletsSBradazaTransform
			__tuplets = new TupletsSBradazaTransform();

		public SerializableDictionarySBradazaTransform() { }

		public override Tuplets<string, BradazaTransform> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSBradazaTransform)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class TupletsSMorphableItem : Tuplets<string, MorphableItem>
	{
		public TupletsSMorphableItem() { }
	}

	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySMorphableItem : SerializableDictionary<string, MorphableItem>
	{
		public TupletsSMorphableItem
			__tuplets = new TupletsSMorphableItem();

		public SerializableDictionarySMorphableItem() { }

		public override Tuplets<string, MorphableItem> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSMorphableItem)value;
		}
	}

	//using a class not a struct so we can use shared null for set
	[Serializable]
	internal class TupletsSPrimitiveMorphableContainer : Tuplets<string, PrimitiveMorphableContainer>
	{
		public TupletsSPrimitiveMorphableContainer() { }
	}


	[Serializable]
	public class TupletsSMorphableItemChildData : Tuplets<string, MorphableItemChildData>
	{
		public TupletsSMorphableItemChildData() { }
	}

	//using a class not a struct so we can use shared null for set
	[Serializable]
	internal class SerializableDictionarySPrimitiveMorphableContainer : SerializableDictionary<string, PrimitiveMorphableContainer>
	{
		public TupletsSPrimitiveMorphableContainer
			__tuplets = new TupletsSPrimitiveMorphableContainer();

		public SerializableDictionarySPrimitiveMorphableContainer() { }

		public override Tuplets<string, PrimitiveMorphableContainer> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSPrimitiveMorphableContainer)value;
		}
	}


	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySMorphableItemChildData : SerializableDictionary<string, MorphableItemChildData>
	{
		public TupletsSMorphableItemChildData
			__tuplets = new TupletsSMorphableItemChildData();

		public SerializableDictionarySMorphableItemChildData() { }

		public override Tuplets<string, MorphableItemChildData> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSMorphableItemChildData)value;
		}
	}


	[Serializable]
	public class TupletsSDecal : Tuplets<string, DecalLoadJob.DecalLoadResult>
	{
		public TupletsSDecal() { }
	}

	//using a class not a struct so we can use shared null for set
	[Serializable]
	public class SerializableDictionarySDecal : SerializableDictionary<string, DecalLoadJob.DecalLoadResult>
	{
		public TupletsSDecal
			__tuplets = new TupletsSDecal();

		public SerializableDictionarySDecal() { }

		public override Tuplets<string, DecalLoadJob.DecalLoadResult> _tuplets
		{
			get => __tuplets;

			set => __tuplets = (TupletsSDecal)value;
		}
	}
}
