/*
 * Declares concrete [Serializable] subclasses of the generic Tuplets types, each fixing its type
 * arguments and adding only a public parameterless constructor. Fields can then be declared with a
 * closed, non-generic type. The two-argument ones are the storage types that the dictionary
 * classes in SerializableDictionaries.cs create in their _tuplets getters and cast to in their
 * setters.
 */
using System;
using Bradaza.Asset;
using UnityEngine;
using WelsaDex;
using Google.Protobuf.Collections;

namespace Bradaza.Serialization
{
	/// <summary>
	/// SerializableDictionarySS
	/// </summary>
	[Serializable]
	public class TupletsSS : Tuplets<string, string>
	{
		public TupletsSS() { }
	}

	/// <summary>
	/// SerializableDictionaryII  -  important to note that unity won't let us serialize a dictionary
	/// so we've made our own dictionary-like thing with tuplets.
	/// </summary>
	[Serializable]
	public class TupletsII : Tuplets<int, int>
	{
		/// <summary>
		/// Used by SerializableDictionaryII, whose string and object Upsert overloads parse both
		/// parts with int.Parse before storing here, so text that is not an integer throws.
		/// </summary>
		public TupletsII() { }
	}

	/// <summary>
	/// SerializableDictionarySI
	/// </summary>
	[Serializable]
	public class TupletsSI : Tuplets<string, int>
	{
		public TupletsSI() { }
	}

	/// <summary>
	/// SerializableDictionaryIS
	/// </summary>
	[Serializable]
	public class TupletsIS : Tuplets<int, string>
	{
		public TupletsIS() { }
	}

	/// <summary>
	/// SerializableDictionarySMat
	/// </summary>
	[Serializable]
	public class TupletsSMat : Tuplets<string, Material>
	{
		public TupletsSMat() { }
	}

	/// <summary>
	/// SerializableDictionarySB
	/// </summary>
	[Serializable]
	public class TupletsSB : Tuplets<string, bool>
	{
		public TupletsSB() { }
	}

	/// <summary>
	/// SerializableDictionarySTex
	/// </summary>
	[Serializable]
	public class TupletsSTex : Tuplets<string, Texture2D>
	{
		public TupletsSTex() { }
	}

	/// <summary>
	/// SerializableDictionarySTransform
	/// </summary>
	[Serializable]
	public class TupletsSTransform : Tuplets<string, Transform>
	{
		public TupletsSTransform() { }
	}

	/// <summary>
	/// SerializableDictionarySV3
	/// </summary>
	[Serializable]
	public class TupletsSV3 : Tuplets<string, Vector3>
	{
		public TupletsSV3() { }
	}

	/// <summary>
	/// SerializableDictionaryIColor
	/// </summary>
	[Serializable]
	public class TupletsIColor : Tuplets<int, Color>
	{
		public TupletsIColor() { }
	}


	/// <summary>
	/// Three-argument variants; matching entry types such as TupletSSS and TupletSSB in
	/// TupletsSS.cs carry a First, Second and Third part.
	/// </summary>
	[Serializable]
	public class TupletsSSS : Tuplets<string, string, string>
	{
		public TupletsSSS() { }
	}

	[Serializable]
	public class TupletsSSI : Tuplets<string, string, int>
	{
		public TupletsSSI() { }
	}

	[Serializable]
	public class TupletsSSB : Tuplets<string, string, bool>
	{
		public TupletsSSB() { }
	}

	[Serializable]
	public class TupletsISS : Tuplets<int, string, string>
	{
		public TupletsISS() { }
	}

	[Serializable]
	public class TupletsIII : Tuplets<int, int, int>
	{
		public TupletsIII() { }
	}


	[Serializable]
	public class TupletsSSObj : Tuplets<string, string, object>
	{
		public TupletsSSObj() { }
	}

	[Serializable]
	public class TupletsSSTex : Tuplets<string, string, Texture2D>
	{
		public TupletsSSTex() { }
	}

	[Serializable]
	public class TupletsMeshItemMeshI : Tuplets<MeshItem, Mesh, int>
	{
		public TupletsMeshItemMeshI() { }
	}


	[Serializable]
	public class TupletsMeshItemRendererI : Tuplets<MeshItem, Renderer, int>
	{
		public TupletsMeshItemRendererI() { }
	}
}
