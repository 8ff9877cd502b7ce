using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>
    /// This is a helper class/library that is built into the AvatarItem-- it helps Bradaza
    /// keep track of which assets are currently applied 
    /// </summary>
    public class DecalManager : AvatarManagerBase
    {
        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="avatarItem"></param>
        internal DecalManager(AvatarItem avatarItem) : base(avatarItem)
        {

        }
        #endregion

        #region Public API Methods
        /// <summary>
        /// This method will remove a DecalItem from an BradazaMeshItem AND
        /// removes it from the AvatarItem
        /// 
        /// Why is this important?  Because when a DecalItem replaces an existing one,
        /// Bradaza will just *replace* the texture (if previous decal was detail or under),
        /// or for OVER decal - will recompose the texture, but *not* remove previous one.
        /// 
        /// This keeps track of decals and cleans them up when removed.
        /// 
        /// This method will destroy the first DecalItem script with the specified GUID
        /// </summary>
        /// <param name="guid"></param>
        public virtual void RemoveDecalItem(string guid)
        {
            // Only the first match is destroyed. Destroy is deferred until the end of the frame,
            // so the component is still found by searches within the same frame.
            List<DecalItem> decals = GetAllDecalItems();
			foreach (var d in decals)
			{
				if (d.BradazaGuid == guid)
				{
					GameObject.Destroy(d);
					break;
				}
            }
        }

        /// <summary>
        /// This method will remove all decals from the AvatarItem
        /// </summary>
        public virtual void RemoveAllDecalItems()
        {
            // Destroy is deferred, so the list stays valid however it is walked. The reverse order
            // has no effect on the result.
            List<DecalItem> decals = GetAllDecalItems();
            // need to count backwards because if we destroy the object,
            // we lose the connection!
            for (int i = decals.Count - 1; i > -1; i--)
            {
                GameObject.Destroy(decals[i]);
            }
        }

        /// <summary>
		/// Returns a DecalItem by GUID in an AvatarItem
		/// 
		/// Returns null if not found.
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public DecalItem GetDecalItem(string guid)
        {
			List<DecalItem> decals = GetAllDecalItems();
			foreach (var d in decals)
			{
				if (d.BradazaGuid == guid)
					return d;
			}

			return null;
        }

		/// <summary>
		/// Returns all DecalItems in the AvatarItem
		/// </summary>
		/// <returns></returns>
		public virtual List<DecalItem> GetAllDecalItems()
        {
            // This includes inactive-free children only. GetComponentsInChildren without an
            // argument skips inactive objects.
            return avatarItem.GetComponentsInChildren<DecalItem>().ToList();
		}
        #endregion
    }
}
