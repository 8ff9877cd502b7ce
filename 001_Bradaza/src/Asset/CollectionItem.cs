#pragma warning restore CS0618 // Type or member is obsolete
using Bradaza;
using System;
using Bradaza.Serialization;
using Bradaza.Utils;
using Bradaza.Utils.ExtensionMethods;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>
    /// Asset that can contain itemIds to retrieve from the backend
    /// </summary>
    public class CollectionItem : ItemBase
    {
        /// <summary>
        /// Mapping of alias to itemId for loading items that this collection contains
        /// </summary>
        [SerializeField]
        public ItemDict Collection = new ItemDict();
    }
}
