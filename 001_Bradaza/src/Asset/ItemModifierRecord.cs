/*
 * Serializable base for modifier records that name the modified item's guid and its compound's
 * instance id.
 */
using System;

namespace Bradaza.Asset
{
	[Serializable]
	public abstract class ItemModifierRecord
	{
		public string ModifiedItemGuid;
		public string ModifiedCompoundItemInstanceId;
	}
}
