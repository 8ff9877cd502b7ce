/*
 * Non-generic string-keyed subclasses of the serializable dictionary holding materials, booleans
 * or integers; MeshItem keeps its clean materials and per-submesh decal flags in the first two.
 */
using System;
using UnityEngine;



using Google.Protobuf;
using Bradaza.Serialization;
using Bradaza.Utils;
using Bradaza.Core;


namespace Bradaza.Serialization
{
	[System.Serializable]
	public class SerializableDictionarySMat : SerializableDictionary<string, Material>
	{
	}

	[System.Serializable]
	public class SerializableDictionarySB : SerializableDictionary<string, bool>
	{
	}

	[System.Serializable]
	public class SerializableDictionarySI : SerializableDictionary<string, int>
	{
	}
}
