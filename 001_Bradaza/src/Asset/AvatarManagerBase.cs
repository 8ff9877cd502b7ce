#pragma warning restore CS0618 // Type or member is obsolete
using System;
using UnityEngine;

using Bradaza.Serialization;
using WelsaDex.Primitives;

namespace Bradaza.Asset
{
    /// <summary>
    /// Base class for all the Avatar managers i.e. this exists so each manager has a reference to it's parent AvatarItem
    /// </summary>
    public class AvatarManagerBase
    {
        protected AvatarItem avatarItem;

        /// <summary>
        /// Each manager keeps the AvatarItem that owns it.
        /// </summary>
        internal AvatarManagerBase(AvatarItem avatarItem)
        {
            this.avatarItem = avatarItem;
        }
    }
}
