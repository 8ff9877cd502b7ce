using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;

namespace CollapsibleUI
{
    /// <summary>
    /// The category and item browser of the edit screen. ApplyCategorySetup takes catalogue paths of
    /// the form "Top/Category/SubCategory/item" (BaseFigure.CatalogData, e.g.
    /// "Appearance/Hair/Hair/None" or "Wardrobe/Clothing/Tops/&lt;guid&gt;") and builds one button per
    /// category, one per sub-category of the open category, and one ItemSelection card per item of the
    /// open sub-category. Picking a card hands the item to FigureCheck (download first if needed, then
    /// UpdateFigureWithItem with the item it replaces), records it for undo and raises the selection
    /// events; the colour helper of the selected item is shown under it.
    /// </summary>
    public class SelectionPanelManager : MonoBehaviour
    {
        /// <summary>Category buttons go here (a CategorySelection marks the open one).</summary>
        public CategorySelection CategoryParent;
        /// <summary>Sub-category buttons of the open category go here.</summary>
        public CategorySelection SubCategoryParent;
        /// <summary>Item cards of the open sub-category go here.</summary>
        public Transform ItemParent;
        /// <summary>A Button with at least two children: 0 the label/icon Image, 1 the selected marker.
        /// Built in code when unset.</summary>
        public GameObject CategoryButtonPrefab;
        /// <summary>A Button with an ItemSelection. Built in code when unset.</summary>
        public GameObject ItemPrefab;
        /// <summary>Weight of the selected morph (face and body shapes); hidden for other items.</summary>
        public Slider MorphSlider;

        public Action<string, Action<Sprite>> GetItemIcon;
        public Action<string, Action<Sprite>> GetCategoryIcon;

        public delegate void ItemSelected(bool isManual, string id);
        /// <summary>isManual is true when the user picked the item, false when the selection was set from
        /// code (SetSelectionFromGuid).</summary>
        public event ItemSelected OnItemSelected;
        public delegate void ItemSelectedSimple(string id);
        public event ItemSelectedSimple OnItemSelectedSimple;

        public class SubCategoryEntry
        {
            public string Category;
            public string Name;
            public string Path;
            public BradazaImplementationEnums.SubCategories SubCategory;
            public List<string> Ids = new List<string>();
            public GameObject Button;
        }

        // Category name -> its sub-categories, in the order of the paths.
        readonly Dictionary<string, List<SubCategoryEntry>> categories = new Dictionary<string, List<SubCategoryEntry>>();
        readonly Dictionary<string, GameObject> categoryButtons = new Dictionary<string, GameObject>();
        readonly Dictionary<string, ItemSelection> cards = new Dictionary<string, ItemSelection>();

        public string OpenCategory { get; private set; }
        public SubCategoryEntry OpenSubCategory { get; private set; }
        /// <summary>Id of the item on the avatar in the open sub-category ("None" for none).</summary>
        public string SelectedId { get; private set; }

        string pendingId;
        UIHelperBase helper;
        bool listening;

        public void ApplyCategorySetup(List<string> paths)
        {
            Listen();
            foreach (var path in paths)
            {
                var segments = path.Split('/');
                if (segments.Length < 2)
                {
                    continue;
                }
                // "Top/Category/Sub/item": the top segment only groups; shorter paths have no top.
                string item = segments[segments.Length - 1];
                string subName = segments[segments.Length - 2];
                string category = segments.Length > 3 ? segments[segments.Length - 3] : subName;
                string subPath = path.Substring(0, path.Length - item.Length);

                if (!categories.TryGetValue(category, out var subs))
                {
                    subs = new List<SubCategoryEntry>();
                    categories[category] = subs;
                    categoryButtons[category] = MakeButton(CategoryParent != null ? CategoryParent.transform : transform, category, () => ShowCategory(category, true));
                    var icon = categoryButtons[category].transform.GetChild(0).GetComponent<Image>();
                    if (GetCategoryIcon != null && icon != null)
                    {
                        GetCategoryIcon(category, s => { if (icon != null) icon.sprite = s; });
                    }
                }
                var sub = subs.FirstOrDefault(a => a.Path == subPath);
                if (sub == null)
                {
                    sub = new SubCategoryEntry { Category = category, Name = subName, Path = subPath, SubCategory = SubCategoryOfPath(subPath) };
                    subs.Add(sub);
                }
                if (!sub.Ids.Contains(item))
                {
                    sub.Ids.Add(item);
                }
            }

            if (categories.Count > 0)
            {
                ShowCategory(categories.Keys.First());
            }
        }

        public void CleanUpCategorySetup()
        {
            CloseHelper();
            ClearItems();
            foreach (var subs in categories.Values)
            {
                foreach (var sub in subs)
                {
                    if (sub.Button != null) Destroy(sub.Button);
                }
            }
            foreach (var button in categoryButtons.Values)
            {
                Destroy(button);
            }
            categories.Clear();
            categoryButtons.Clear();
            OpenCategory = null;
            OpenSubCategory = null;
            SelectedId = null;
            pendingId = null;
        }

        /// <summary>
        /// The ids of the sub-category holding id (id itself included). An id in no sub-category
        /// gives a list of just that id.
        /// </summary>
        public List<string> GetSiblingsOfId(string id)
        {
            var sub = FindSubCategoryOfItem(id);
            return sub != null ? new List<string>(sub.Ids) : new List<string> { id };
        }

        /// <summary>
        /// Opens the sub-category of an item (isItem) or the category/sub-category of that name
        /// (e.g. "Physique", "Eye Style", "Tops", "Hair"). With an item, its card is marked selected and
        /// OnItemSelected(false, id) is raised; the avatar is not changed. False when nothing matches.
        /// </summary>
        public bool SetSelectionFromGuid(string id, bool isItem)
        {
            if (isItem)
            {
                var sub = FindSubCategoryOfItem(id);
                if (sub == null || id == "None")
                {
                    return false;
                }
                ShowSubCategory(sub);
                SelectedId = id;
                RefreshCards();
                RaiseSelected(false, id);
                return true;
            }

            foreach (var subs in categories.Values)
            {
                var sub = subs.FirstOrDefault(a => a.Name == id);
                if (sub != null)
                {
                    ShowSubCategory(sub);
                    return true;
                }
            }
            if (categories.ContainsKey(id))
            {
                ShowCategory(id);
                return true;
            }
            return false;
        }

        void ShowCategory(string category, bool focus = false)
        {
            OpenCategory = category;
            if (CategoryParent != null)
            {
                CategoryParent.SelectedElement(categoryButtons[category]);
            }
            foreach (var pair in categories)
            {
                foreach (var sub in pair.Value)
                {
                    if (pair.Key == category && sub.Button == null)
                    {
                        var entry = sub;
                        sub.Button = MakeButton(SubCategoryParent != null ? SubCategoryParent.transform : transform, sub.Name, () => ShowSubCategory(entry, true));
                    }
                    else if (pair.Key != category && sub.Button != null)
                    {
                        Destroy(sub.Button);
                        sub.Button = null;
                    }
                }
            }
            ShowSubCategory(categories[category][0], focus);
        }

        /// <summary>focus: the camera turns to the sub-category's part of the body (a user's click).</summary>
        void ShowSubCategory(SubCategoryEntry sub, bool focus = false)
        {
            if (OpenCategory != sub.Category)
            {
                ShowCategory(sub.Category);
                if (OpenSubCategory == sub)
                {
                    return;
                }
            }
            if (SubCategoryParent != null && sub.Button != null)
            {
                SubCategoryParent.SelectedElement(sub.Button);
            }
            CloseHelper();
            ClearItems();
            OpenSubCategory = sub;
            pendingId = null;

            var figureCheck = FigureCheck._instance;
            SelectedId = figureCheck != null && BradazaAppManager.GetCurrentAvatarItem() != null ? figureCheck.IsIdSelectedFromList(sub.Ids) : "None";

            foreach (var id in sub.Ids)
            {
                var cardObject = Instantiate(ItemPrefab != null ? ItemPrefab : MakeItemPrefab(), ItemParent != null ? ItemParent : transform);
                cardObject.SetActive(true);
                var card = cardObject.GetComponent<ItemSelection>();
                card.name = id;
                card.isDownloaded = figureCheck == null || figureCheck.IsDownloaded(id);
                if (BaseFigure._instance != null && id != "None" && BradazaAssetCart.Instance != null)
                {
                    if (BaseFigure._instance.IsItemPremium(id))
                        card.SetPremium(BaseFigure._instance.GetAssetPrice(id));
                    else if (BaseFigure._instance.IsItOwned(id))
                        card.SetOwned();
                }
                string cardId = id;
                card.GetComponent<Button>().onClick.AddListener(() => ItemClicked(cardId));
                if (GetItemIcon != null)
                {
                    GetItemIcon(IconId(sub, id), s => { if (card != null) card.SetIcon(s); });
                }
                cards[id] = card;
            }
            RefreshCards();
            if (focus && figureCheck != null && sub.Ids.Count > 0 && BaseFigure._instance != null)
            {
                figureCheck.FocusCamera(sub.Ids);
            }
            ShowHelpers();
        }

        void ItemClicked(string id)
        {
            var figureCheck = FigureCheck._instance;
            if (figureCheck == null)
            {
                // No figure to dress (a browser without the edit screen): only the selection moves.
                SelectedId = id;
                RefreshCards();
                RaiseSelected(true, id);
                return;
            }
            if (!figureCheck.IsDownloaded(id))
            {
                // The pick is finished when the download is done (DownloadDone below).
                pendingId = id;
                if (!figureCheck.IsDownloading(id))
                {
                    figureCheck.DownloadItem(id);
                }
                cards[id].SetSelectionState(ItemSelection.ItemSelectionState.Downloading);
                return;
            }
            SelectItem(id);
        }

        void SelectItem(string id)
        {
            string previous = SelectedId ?? "None";
            if (id == previous && id != "None" && FigureCheck.CanDeselectItem(id))
            {
                // Picking the worn item again takes it off.
                id = "None";
            }
            if (id != previous)
            {
                FigureCheck._instance.UpdateFigureWithItem(id, previous);
            }
            SelectedId = id;
            RefreshCards();
            UndoRedoControl.AddToUndoList(new SelectionItemObject(id, BradazaImplementationEnums.GetCategoryTypeFromSubType(OpenSubCategory.SubCategory), OpenSubCategory.SubCategory));
            RaiseSelected(true, id);
            ShowHelpers();
        }

        void RaiseSelected(bool isManual, string id)
        {
            if (OnItemSelected != null) OnItemSelected(isManual, id);
            if (OnItemSelectedSimple != null) OnItemSelectedSimple(id);
        }

        void RefreshCards()
        {
            foreach (var pair in cards)
            {
                if (pair.Value == null) continue;
                if (FigureCheck._instance != null && FigureCheck._instance.IsDownloading(pair.Key))
                    pair.Value.SetSelectionState(ItemSelection.ItemSelectionState.Downloading);
                else
                    pair.Value.SetSelectionState(pair.Key == SelectedId ? ItemSelection.ItemSelectionState.Selected : ItemSelection.ItemSelectionState.NotSelected);
            }
        }

        /// <summary>
        /// The colour helper of the selected item (the skin for Physique, the eyes for Eye Style) and the
        /// morph slider for a worn morph.
        /// </summary>
        void ShowHelpers()
        {
            CloseHelper();
            var sub = OpenSubCategory;
            if (sub == null || SelectedId == null || FigureCheck._instance == null || BradazaAppManager.GetCurrentAvatarItem() == null)
            {
                if (MorphSlider != null) MorphSlider.gameObject.SetActive(false);
                return;
            }
            bool morph = BradazaImplementationEnums.GetSubCategoryDriveType(sub.SubCategory) == BradazaImplementationEnums.SubCategoryDriveType.Morph && SelectedId != "None";
            if (MorphSlider != null)
            {
                MorphSlider.onValueChanged.RemoveAllListeners();
                MorphSlider.gameObject.SetActive(morph);
                if (morph)
                {
                    string morphId = SelectedId;
                    MorphSlider.value = 1f;
                    MorphSlider.onValueChanged.AddListener(v => BradazaAppManager.SetMorphValue(morphId, v));
                }
            }

            string colorId = SelectedId;
            if (sub.SubCategory == BradazaImplementationEnums.SubCategories.Physique)
                colorId = SelectedId == "None" ? "None_Physique" : SelectedId;
            else if (SelectedId == "None" && sub.SubCategory != BradazaImplementationEnums.SubCategories.EyeColor)
                return;
            helper = UIColorHelper.Create(colorId);
            if (helper != null && !helper.Show(HelperBasePrefabs._instance))
            {
                helper = null;
            }
        }

        void CloseHelper()
        {
            if (helper != null)
            {
                helper.Close();
                helper = null;
            }
        }

        void ClearItems()
        {
            foreach (var card in cards.Values)
            {
                if (card != null) Destroy(card.gameObject);
            }
            cards.Clear();
        }

        void Listen()
        {
            if (listening || FigureCheck._instance == null)
            {
                return;
            }
            listening = true;
            FigureCheck._instance.OnDoneDownload.AddListener(DownloadDone);
            FigureCheck._instance.OnItemPurchased.AddListener(id => { if (cards.TryGetValue(id, out var card) && card != null) card.UpdateToOwned(); });
            // Colours can be read and set only once the item is on the avatar.
            FigureCheck._instance.OnItemAdded.AddListener(ShowHelpers);
        }

        void DownloadDone(string id)
        {
            if (cards.TryGetValue(id, out var card) && card != null)
            {
                card.isDownloaded = true;
                card.DownloadDone();
            }
            if (pendingId == id)
            {
                pendingId = null;
                SelectItem(id);
            }
            else
            {
                RefreshCards();
            }
        }

        SubCategoryEntry FindSubCategoryOfItem(string id)
        {
            foreach (var subs in categories.Values)
            {
                var sub = subs.FirstOrDefault(a => a.Ids.Contains(id));
                if (sub != null) return sub;
            }
            return null;
        }

        /// <summary>
        /// "None" has an icon per sub-category: "None_&lt;SubCategory&gt;" (CollapsibleUIBridge adds the
        /// gender letter).
        /// </summary>
        static string IconId(SubCategoryEntry sub, string id)
        {
            if (id != "None") return id;
            return "None_" + (sub.SubCategory != BradazaImplementationEnums.SubCategories.Unknown ? sub.SubCategory.ToString() : sub.Name.Replace(" ", ""));
        }

        static BradazaImplementationEnums.SubCategories SubCategoryOfPath(string subPath)
        {
            if (BaseFigure._instance != null)
            {
                foreach (BradazaImplementationEnums.SubCategories s in Enum.GetValues(typeof(BradazaImplementationEnums.SubCategories)))
                {
                    if (BaseFigure._instance.GetPathfromCat(s) == subPath) return s;
                }
            }
            var name = subPath.TrimEnd('/');
            name = name.Substring(name.LastIndexOf('/') + 1).Replace(" ", "");
            return Enum.TryParse(name, out BradazaImplementationEnums.SubCategories found) ? found : BradazaImplementationEnums.SubCategories.Unknown;
        }

        GameObject MakeButton(Transform parent, string label, UnityEngine.Events.UnityAction clicked)
        {
            GameObject go;
            if (CategoryButtonPrefab != null)
            {
                go = Instantiate(CategoryButtonPrefab, parent);
            }
            else
            {
                go = new GameObject(label, typeof(RectTransform), typeof(Image), typeof(Button));
                go.transform.SetParent(parent, false);
                new GameObject("Icon", typeof(RectTransform), typeof(Image)).transform.SetParent(go.transform, false);
                var marker = new GameObject("Selected", typeof(RectTransform));
                marker.transform.SetParent(go.transform, false);
                marker.SetActive(false);
            }
            go.name = label;
            go.GetComponent<Button>().onClick.AddListener(clicked);
            return go;
        }

        GameObject itemTemplate;

        /// <summary>An inactive card template with the parts ItemSelection switches.</summary>
        GameObject MakeItemPrefab()
        {
            if (itemTemplate != null) return itemTemplate;
            itemTemplate = new GameObject("ItemTemplate", typeof(RectTransform), typeof(Image), typeof(Button));
            itemTemplate.SetActive(false);
            itemTemplate.transform.SetParent(transform, false);
            var card = itemTemplate.AddComponent<ItemSelection>();
            GameObject Part(string n)
            {
                var part = new GameObject(n, typeof(RectTransform));
                part.transform.SetParent(itemTemplate.transform, false);
                part.SetActive(false);
                return part;
            }
            card.Selection = Part("Selection");
            card.NeedsDownload = Part("NeedsDownload");
            card.Downloading = Part("Downloading");
            card.PremiumIcons = new GameObject[0];
            card.IsOwnedIcons = new GameObject[0];
            var icon = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            icon.transform.SetParent(itemTemplate.transform, false);
            card.IconSlot = icon.GetComponent<Image>();
            card.Price = Part("Price").AddComponent<TMPro.TextMeshProUGUI>();
            return itemTemplate;
        }
    }
}
