/*
 * Connects a collapsible customization UI to the avatar framework. UI code calls it to ask about
 * categories, download state and current colors, and to add or swap items. It also forwards the
 * framework's static "download finished" and "item added" callbacks to its own UnityEvents. All
 * color reads and writes go through one stored color interface picked by SetStoredInterface, so
 * that method must run for an item before the color methods act on it; until then they do nothing
 * or return zero or clear values. The id "None" stands for an empty slot, and in color calls it
 * sends work to EyeOverride instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using BradazaImplementationFramework;
using Bradaza.Asset;
using Bradaza.Serialization;
using Object = UnityEngine.Object;

namespace CollapsibleUI
{
    [Serializable] public class DownloadDone : UnityEvent<string> { };
    [Serializable] public class ItemAdded : UnityEvent {}
    [Serializable] public class ItemPurchased : UnityEvent<string> { }
    public class FigureCheck : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start rather than Awake, so code that reads it during another object's Awake
        /// still sees null.
        /// </summary>
        public static FigureCheck _instance;
        public DownloadDone OnDoneDownload;
        public ItemAdded OnItemAdded;
        public ItemPurchased OnItemPurchased;
        /// <summary>
        /// Lists are stored by reference. For grouped categories the same list object sits under
        /// every sibling id, so padding it in ApplySavedColorsIfAble grows the entry for all of
        /// those ids at once.
        /// </summary>
        public Dictionary<string, List<Color>> SavedColors = new Dictionary<string, List<Color>>();
        public GameObject NoClickPanel;
        public UNOui_Animate Loading;
        /// <summary>
        /// skinIndex and isSkin only have meaning for the interface picked by the last
        /// SetStoredInterface call.
        /// </summary>
        private int skinIndex = 0;
        private bool isSkin = false;
        private Bradaza.Asset.IColorInterface storedInterface;

        void Awake()
        {
            // These fresh instances replace any serialized ones, so listeners have to be added
            // from code after Awake.
            OnDoneDownload = new DownloadDone();
            OnItemAdded = new ItemAdded();
            OnItemPurchased = new ItemPurchased();
        }

        void Start()
        {
            _instance = this;
            // These handlers are removed again in OnDestroy, so the static framework events do
            // not keep a destroyed instance referenced.
            BradazaImplementationFramework.BradazaAppManager.OnItemDoneDownloading += ItemDoneDownloading;
            BradazaImplementationFramework.BradazaAppManager.OnItemAddedToFigure += ItemAdded;
        }

        void OnDestroy()
        {
            BradazaImplementationFramework.BradazaAppManager.OnItemDoneDownloading -= ItemDoneDownloading;
            BradazaImplementationFramework.BradazaAppManager.OnItemAddedToFigure -= ItemAdded;
        }

        public void SetSavedColors(string id, List<Color> colors)
        {
            BradazaImplementationFramework.BradazaImplementationEnums.SubCategories category = BaseFigure._instance.GetGuidSubCat(id);

            // Hair, facial hair, eyebrows and physique share one color set across siblings: the
            // list goes under every id that CollapsibleUIBridge returns as a sibling. Every other
            // category stores the list under id alone.
            if (category == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Hair ||
                category == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.FacialHair ||
                category == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Eyebrows ||
                category == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Physique)
            {
                List<string> siblingsList = CollapsibleUIBridge._instance.GetSiblingsFromId(id);
                foreach (var item in siblingsList)
                {
                    SavedColors[item] = colors;
                }
            }
            else
            {
                SavedColors[id] = colors;
            }
        }

        /// <summary>
        /// Eye color and skin color can never be deselected. Two specific full-body tattoo ids
        /// listed below are also locked. Everything else returns true.
        /// </summary>
        public static bool CanDeselectItem(string name)
        {
            if (BaseFigure._instance.GetGuidSubCat(name) == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.EyeColor ||
                BaseFigure._instance.GetGuidSubCat(name) == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.SkinColor)
            {
                return false;
            }
            if (BaseFigure._instance.GetGuidSubCat(name) == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.FullBodyTattoos
                && name == "7b9e35a5-c2e0-411b-9b6a-397bab144d1d")
            {
                return false;
            }
            if (BaseFigure._instance.GetGuidSubCat(name) == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.FullBodyTattoos 
                && name == "e5f2c960-baa7-4c33-b5c1-00f957201793")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handler for the framework's OnItemAddedToFigure. OnItemAdded fires only on success, but
        /// the blocking panel, loading animation and avatar position are reset whether or not the
        /// add worked.
        /// </summary>
        void ItemAdded(bool success)
        {
            if (success)
            {
                if (OnItemAdded is not null)
                {
                    OnItemAdded.Invoke();
                }
            }
            NoClickPanel.gameObject.SetActive(false);
            Loading.Off();
            ResetAvatarPosition();
        }

        public void UpdateItemToOwned(string itemId)
        {
            if (OnItemPurchased is not null)
            {
                OnItemPurchased.Invoke(itemId);
            }
        }

        void ItemDoneDownloading(string id)
        {
            // The figure records the download before listeners hear of it, so their follow-up
            // queries see the updated state.
            BaseFigure._instance.SetItemDownload(id);
            if (OnDoneDownload is not null)
            {
                OnDoneDownload.Invoke(id);
            }
        }

        public bool IsDownloaded(string guid)
        {
            // An empty slot has nothing to fetch, so it always counts as downloaded.
            if (guid == "None")
            {
                return true;
            }
            return BaseFigure._instance.IsItemDownloaded(guid);
        }

        public string IsIdSelectedFromList(List<string> ids)
        {
            // The category comes from the first id, or from the second when the first is the
            // "None" placeholder. For example, ["None", "abc"] uses the category of "abc". An
            // empty list, a list holding only "None", or an Unknown category all return "None".
            if (ids.Count > 0)
            {
                BradazaImplementationFramework.BradazaImplementationEnums.SubCategories category;
                
                if (ids[0] != "None")
                {
                    category = BaseFigure._instance.GetGuidSubCat(ids[0]);
                }
                else if (ids.Count > 1)
                {
                    category = BaseFigure._instance.GetGuidSubCat(ids[1]);
                }
                else
                {
                    category = BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Unknown;
                }

                if (category != BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Unknown)
                {
                    return BradazaImplementationFramework.BradazaAppManager.CheckIfAvatarHasAnyItemsAlready_NoneReturn(ids, category);
                }
            }
            return "None";
        }

        /// <summary>
        /// index is the color slot. For skin, the material comes from skinIndex and MaterialIndex
        /// is ignored. Otherwise MaterialIndex, default -1, is passed on unchanged. If no interface
        /// is stored, the call does nothing, even for "None".
        /// </summary>
        public void SetColorsWithId(string id, int index, Color color, int MaterialIndex = -1)
        {
            
            if(storedInterface is not null)
            {
                if(id == "None" )
                {
                    EyeOverride._instance.ApplyColor(color, index);
                }
                else
                {
                    if (isSkin)
                    {
                        storedInterface.ApplyColor(color, index, skinIndex);
                    }
                    else
                    {
                        storedInterface.ApplyColor(color, index, MaterialIndex);
                    }
                    // Decal items get Sync(true) after each color change.
                    DecalItem different = storedInterface as Bradaza.Asset.DecalItem;
                    if(different != null)
                    {
                        different.Sync(true);
                    }
                }
             
            }
        }

        public void SetStoredInterface(string Id)
        {
            // Physique, skin color and the "None_Physique" id all color the base body, using the
            // skin material index that the framework reports for the id. Any other id uses the
            // framework's current color item for it.
            if(BaseFigure._instance.GetGuidSubCat(Id) == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Physique ||
                BaseFigure._instance.GetGuidSubCat(Id) == BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.SkinColor || 
                    Id == "None_Physique")
            {
                storedInterface = BradazaImplementationFramework.BradazaAppManager.GetCurrentAvatarItem().BodyManager.BaseFigure;
                isSkin = true;
                skinIndex = BradazaImplementationFramework.BradazaAppManager.GetMaterialIndexOfSkin(Id);
            }
            else
            {
                isSkin = false;
                storedInterface = BradazaImplementationFramework.BradazaAppManager.GetCurrentColorItem(Id);
            }
        }

        /// <summary>
        /// Replays cached colors for Id, if any. A list shorter than count is padded in place with
        /// Color.clear. For example, 2 saved colors with count 4 gain two clears, and the stored
        /// list stays at length 4 afterwards. On the non-skin path, materialSlotIndex must hold the
        /// keys 0 to count-1.
        /// </summary>
        public void ApplySavedColorsIfAble(string Id,int count, Dictionary<int, UIColorItemMaterialIndex> materialSlotIndex = null)
        {
            if (SavedColors.ContainsKey(Id))
            {
                List<Color> oldColors = SavedColors[Id];

                if (oldColors is not null && oldColors.Count < count)
                {
                    var difference = count - oldColors.Count;
                    for (int i = 0; i < difference; i++)
                    {
                        oldColors.Add(Color.clear);
                    }
                }

                if (oldColors is not null)
                {
                    // "None" goes to the eye override whether or not an interface is stored.
                    if (Id == "None")
                    {
                        for (int i=0;i<count;i++)
                        {
                            EyeOverride._instance.ApplyColor(oldColors[i], i);
                        }
                        
                    }
                    else if (storedInterface is not null)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if(isSkin)
                            {
                                storedInterface.ApplyColor(oldColors[i], i, skinIndex);
                            }
                            else
                            {
                                storedInterface.ApplyColor(oldColors[i], materialSlotIndex[i].SlotIndex, materialSlotIndex[i].MaterialIndex);
                            }
                        }
                        DecalItem different = storedInterface as Bradaza.Asset.DecalItem;
                        if (different != null)
                        {
                            different.Sync(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// item1 holds the number of color options and item2 the palette lists for the material.
        /// With no stored interface, item1 is 0 and item2 is never set.
        /// </summary>
        public Tuplet<int, List<List<Color>>> GetColorSetsForItem(int materialIndex)
        {
            Tuplet<int, List<List<Color>>> tuplet = new Tuplet<int, List<List<Color>>>();
            tuplet.item1 = 0;
            if (storedInterface == null)
            {
                return tuplet;
            }
            var maxColorOptions = storedInterface.GetColorOptionCount(materialIndex);
            var colorOptions = storedInterface.GetColorPaletteOptions(materialIndex);
            tuplet.item1 = maxColorOptions;
            tuplet.item2 = colorOptions;
            return tuplet;
        }

        public int GetColorInterfaceMaterialCount()
        {
            if (storedInterface == null)
            {
                return 0;
            }
            return storedInterface.GetMaterialCount();
        }

        /// <summary>
        /// Gives one entry per slot, with Color.clear where the interface returns no color. On the
        /// "None" path the result is whatever EyeOverride.GetColors yields, so its length need not
        /// equal count. With no stored interface, the result is count clears, even for "None".
        /// </summary>
        public List<Color> GetCurrentColorsWithId(string id,int count, Dictionary<int, UIColorItemMaterialIndex> materialSlotIndex)
        {
            if (storedInterface is not null)
            {
                List<Color> returnColors = new List<Color>();
                if(id == "None")
                {
                    returnColors.AddRange(EyeOverride._instance.GetColors());
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        Color? temp;
                        if (isSkin)
                        {
                            temp = storedInterface.GetColor(i,skinIndex);
                        }
                        else
                        {
                            temp = storedInterface.GetColor(materialSlotIndex[i].SlotIndex, materialSlotIndex[i].MaterialIndex);
                        }
                        if (temp.HasValue)
                        {
                            returnColors.Add(temp.Value);
                        }
                        else
                        {
                            returnColors.Add(Color.clear);
                        }
                    }
                }
                return returnColors;
            }
            else
            {
                List<Color> returnColors = new List<Color>();
                for(int i=0;i<count;i++)
                {
                    returnColors.Add(Color.clear);
                }
                return returnColors;
            }
        }

        /// <summary>
        /// Only queues the download. Completion arrives later through ItemDoneDownloading.
        /// </summary>
        public void DownloadItem(string id)
        {
            BradazaAppManager.AddToDownloadQueue(id);
        }

        public void UpdateFigureWithItem(string id, string previousID)
        {
            AddItemToAvatar(id, previousID);
        }

        public bool IsDownloading(string id)
        {
            return BradazaImplementationFramework.BradazaAppManager.IsOnDownloadQueue(id);
        }

        /// <summary>
        /// Picks the category the same way as IsIdSelectedFromList but has no empty check, so ids
        /// must hold at least one element. An Unknown category is still passed to the camera.
        /// </summary>
        public void FocusCamera(List<string> ids)
        {
            BradazaImplementationFramework.BradazaImplementationEnums.SubCategories category;
            if (ids[0] != "None")
            {
                category = BaseFigure._instance.GetGuidSubCat(ids[0]);
            }
            else if (ids.Count > 1)
            {
                category = BaseFigure._instance.GetGuidSubCat(ids[1]);
            }
            else
            {
                category = BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Unknown;
            }
            BaseFigure._instance.FocusCameraOnFeature(category);
        }

        //Eviction Stuff Below
        bool IsCategoryThatEvicts(string id)
        {
            // An empty slot never evicts. Otherwise only the Clothing and Hair drive types count.
            if(id == "None")
            {
                return false;
            }
            BradazaImplementationFramework.BradazaImplementationEnums.SubCategories categoryType = BaseFigure._instance.GetGuidSubCat(id);
            BradazaImplementationFramework.BradazaImplementationEnums.SubCategoryDriveType driveType = BradazaImplementationFramework.BradazaImplementationEnums.GetSubCategoryDriveType(categoryType);
            if (driveType == BradazaImplementationFramework.BradazaImplementationEnums.SubCategoryDriveType.Clothing || driveType == BradazaImplementationFramework.BradazaImplementationEnums.SubCategoryDriveType.Hair)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocks input and shows loading first. The category comes from the new id, or from the
        /// previous one when the new id is "None", so a removal still knows its slot. The previous
        /// item is removed before the new one is added, inside the removal callback. When an add is
        /// requested, the panel stays up until ItemAdded clears it. For example, id "None" with
        /// previousID "X" removes X, and the callback then unblocks; both "None" unblocks at once.
        /// </summary>
        public void AddItemToAvatar(string id, string previousID)
        {
            NoClickPanel.gameObject.SetActive(true);
            Loading.On();

            BradazaImplementationFramework.BradazaImplementationEnums.SubCategories cat = BradazaImplementationFramework.BradazaImplementationEnums.SubCategories.Unknown;
            if (id != "None")
            {
                cat = BaseFigure._instance.GetGuidSubCat(id);
            }
            else if (previousID != "None")
            {
                cat = BaseFigure._instance.GetGuidSubCat(previousID);
            }

            if(previousID != "None")
            {
                BradazaImplementationFramework.BradazaAppManager.RemoveItemFromAvatar(previousID, cat, () =>
                {
                    if (id != "None")
                    {
                        BradazaImplementationFramework.BradazaAppManager.AddItemToAvatar(id, cat);
                    }
                    else
                    {
                        NoClickPanel.gameObject.SetActive(false);
                        Loading.Off();
                        ResetAvatarPosition();
                    }
                });
            }
            else if(id != "None")
            {
                BradazaImplementationFramework.BradazaAppManager.AddItemToAvatar(id, cat);
            }
            else
            {
                NoClickPanel.gameObject.SetActive(false);
                Loading.Off();
                ResetAvatarPosition();
            }
        }

        void ResetAvatarPosition()
        {
            // The avatar is moved back to the origin, then raised on y by the framework's current
            // height offset.
            BradazaImplementationFramework.BradazaAppManager.GetCurrentAvatarItemGameObject().transform.localPosition = Vector3.zero;
            float newOffset = BradazaImplementationFramework.BradazaAppManager.GetHeightOffset();
            BradazaImplementationFramework.BradazaAppManager.GetCurrentAvatarItemGameObject().transform.localPosition = new Vector3(0, newOffset, 0);
        }
    }
}
