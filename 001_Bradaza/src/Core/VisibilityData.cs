/*
 * Plain serializable record for one visibility entry: an id, a visible flag, a mask texture with
 * its guid, and the compound, mesh, submesh and schematic fields with a tag.
 */
using WelsaDex.Primitives;
using System;
using UnityEngine;

namespace Bradaza.Core
{
	[Serializable]
	public class VisibilityData
	{
		public string Id;
		public bool Visible = false;
		public string MaskTextureGuid;
		public Texture MaskTexture = null;

		public string CompoundGuid;

		public string MeshGuid;

		public string SubmeshGuid;

		public SchematicType SchematicType;

		public SchematicSubType SchematicSubType;

		public string Tag;
	}
}
