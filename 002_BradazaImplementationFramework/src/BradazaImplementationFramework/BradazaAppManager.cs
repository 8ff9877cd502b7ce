/*
 * Connects a Unity avatar-editor front end to the Bradaza asset library. It syncs and downloads
 * catalog assets while reporting staged progress, keeps the app and user avatar lists, runs login
 * and account jobs, and loads, dresses, poses and saves the single avatar being edited. Most
 * operations start a library job, attach handlers, and pass results back to the main thread
 * through Dispatcher.InvokeAsync or main-thread jobs; callers then hear about them through static
 * events or their own callbacks. Static state is shared across calls: the two avatar dictionaries,
 * CurrentAvatarItem, the icon cache, item names and prices. The search methods fill this state and
 * the UI helpers read it, so GetAssetName only resolves ids that a GetItemGUIDSInSubCategory
 * search has already returned. Startup goes through UpdateAppWithLatestData, which chains asset
 * sync, a morph download and the avatar-list fetch, and item adds are chained so that each one
 * waits for the previous add.
 */
using System;
using Bradaza;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System.Text;
using Bradaza.Asset;
using System.IO;
using Bradaza.Net;
using DG.Tweening;
using Bradaza.Utils;
using WelsaDex.Primitives;
using SimpleJSON;
using UnityEngine.SceneManagement;

namespace BradazaImplementationFramework
{
	/// <summary>
	/// Every field and method here is static, so the avatar lists, caches, download queue and
	/// current avatar are one shared set for the whole process.
	/// </summary>
	public class BradazaAppManager
	{
		/// <summary>
		/// Decal subcategories map to catalog region paths used by SearchForDecals. A subcategory
		/// missing here gets no decal results.
		/// </summary>
		static BradazaAppManager(){
			decalRegions.Add (BradazaImplementationEnums.SubCategories.Tattoos, new List<string>{"Makeup/Face/Tattoo"});
			decalRegions.Add (BradazaImplementationEnums.SubCategories.Fullface, new List<string>{"Makeup/Face/FullFace"});
			decalRegions.Add (BradazaImplementationEnums.SubCategories.Scars, new List<string>{"Makeup/Face/Scars"});
			decalRegions.Add (BradazaImplementationEnums.SubCategories.Nailpolish, new List<string>{"Makeup/Hands/Fingers/Nailpolish"});
			decalRegions.Add (BradazaImplementationEnums.SubCategories.Marks, new List<string>{"Makeup/Face/Marks"});
			decalRegions.Add (BradazaImplementationEnums.SubCategories.EyeLiner, new List<string>{"Makeup/Face/Eyes/EyeLiner"});
			decalRegions.Add (BradazaImplementationEnums.SubCategories.EyeShadow, new List<string>{"Makeup/Face/Eyes/EyeShadow"});
			decalRegions.Add (BradazaImplementationEnums.SubCategories.Blush,new List<string>{ "Makeup/Face/Cheeks/Blush" });
			// Each subcategory holds a single path, but GetItemGUIDSInSubCategory passes the whole
			// list to SearchForDecals, so more paths can be added to any entry.
			decalRegions.Add (BradazaImplementationEnums.SubCategories.Lips, new List<string>{ "Makeup/Face/Lips" });
		}

		public delegate void DownloadingAppAvatarsDone(List<CatalogEntry> appAvatars);
		/// <summary>
		/// Raised with a new List built from the app dictionary's values, so handlers can keep or
		/// change it without touching the cache. It fires at once from cache or after a fresh
		/// search.
		/// </summary>
		public static event DownloadingAppAvatarsDone OnDownloadingAppAvatarsDone;

		public delegate void DownloadingUserAvatarsDone(List<CatalogEntry> userAvatars);
		/// <summary>
		/// Raised the same way as the app event, with a fresh list built from the user dictionary's
		/// values.
		/// </summary>
		public static event DownloadingUserAvatarsDone OnDownloadingUserAvatarsDone;

		public delegate void LoggedIn (string message, bool success);
		/// <summary>
		/// Login does not raise this event; it reports through its Complete callback instead.
		/// </summary>
		public static event LoggedIn OnLoggedIn;

		public delegate void ForgotPasswordEmailSent (string message, bool success);
		/// <summary>
		/// The one-argument ForgotPassword raises this with an empty message. Success is true only
		/// when the job's error is Auth.AuthError.None.
		/// </summary>
		public static event ForgotPasswordEmailSent OnForgotPasswordEmailSent;

		public delegate void AccountCreated(string message, bool success);
		public static event AccountCreated OnAccountCreated;

		public delegate void AvatarCreatedForEditing(string message, bool success, GameObject Avatar);
		/// <summary>
		/// Raised with success after AddAnimatorController finishes setting up an avatar.
		/// EditAvatar(string) raises it with false and a null avatar when the guid is in neither
		/// list.
		/// </summary>
		public static event AvatarCreatedForEditing OnAvatarCreatedForEditing;

		public delegate void AvatarLoadedForEditing(GameObject Avatar);
		public static event AvatarLoadedForEditing OnAvatarLoadedForEditing;

		public delegate void BradazaPostInitialize();
		public static event BradazaPostInitialize OnBradazaPostInitialize;

		public delegate void DataStoreUpdated();
		/// <summary>
		/// Raised on the main thread after UpdateDataStore dispatches it.
		/// </summary>
		public static event DataStoreUpdated OnDataStoreUpdated;

		public delegate void ItemAddedToFugure(bool success);
		/// <summary>
		/// Raised by ItemAdded for every add outcome. For decals it comes one short wait later,
		/// after the base mesh marks its decals dirty.
		/// </summary>
		public static event ItemAddedToFugure OnItemAddedToFigure;

		public delegate void ItemDoneDownloading(string guid);
		/// <summary>
		/// Raised once for each finished download started by AddToDownloadQueue, with the
		/// downloaded guid.
		/// </summary>
		public static event ItemDoneDownloading OnItemDoneDownloading;

		public delegate void WebContentFetchProgress (int current, int total);
		/// <summary>
		/// Carries the running count and total of closet asset lookups from DownloadCloset.
		/// </summary>
		public static event WebContentFetchProgress OnWebContentFetchProgress;

		public static bool IsDevelopmentEnviornment = false;

		public static readonly ulong ArtTestingAppId = 0UL;
		public static readonly ulong VRChatAppId = 0UL;
		public static readonly ulong PlanCAppId = 0UL;

		public static readonly string ArtTestingSecretKey = "YOUR_ART_TESTING_SECRET_KEY";
		public static readonly string VRChatSecretKey = "YOUR_VRCHAT_SECRET_KEY";
		public static readonly string PlanCSecretKey = "YOUR_PLANC_SECRET_KEY";
		public static ulong CurrentAppId { get; set; }

		public struct RemoteAPISettings
		{
			public string url;
			public ulong appId;
			public string secret;
			public string oauth_url;
			public string sessionId;
			public int logLevel;
		}

		/// <summary>
		/// SyncAssets reads the persisted "IsDownloadAll" PlayerPrefs key, not this field, and
		/// SetToDownloadAll writes only that key.
		/// </summary>
		public static bool isDownloadAll = false;

		/// <summary>
		/// Only Login assigns this, and only to true when the login job reports no error.
		/// </summary>
		public static bool IsLoggedIn = false;
		public static bool DoShopping = false;

		/// <summary>
		/// SaveCurrentAvatar reads this to choose a 1024-pixel thumbnail and to look for a prepared
		/// image in the BaseImages folder.
		/// </summary>
		public static bool IsBaseAccount { get; private set; }

		/// <summary>
		/// Both dictionaries are keyed by avatar guid. Because they are sorted, the lists from
		/// Values or Keys come out in guid order. Add throws if a guid is inserted twice.
		/// </summary>
		private static SortedDictionary <string, CatalogEntry> appAvatars = new SortedDictionary<string, CatalogEntry> ();
		private static SortedDictionary <string, CatalogEntry> userAvatars = new SortedDictionary<string, CatalogEntry> ();

		private static Dictionary <string, CatalogEntry> figureItemAssetInfos = new Dictionary<string, CatalogEntry> ();
		private static Dictionary <string, CatalogEntry> avatarItemAssetInfos = new Dictionary<string, CatalogEntry> ();
		private static Dictionary <string, CatalogEntry> morphItemAssetInfos = new Dictionary<string, CatalogEntry> ();
		private static Dictionary <string, CatalogEntry> decalItemAssetInfos = new Dictionary<string, CatalogEntry> ();

		/// <summary>
		/// Local mirror of the library's selected avatar, updated by SetSelectedAvatarId and, when
		/// the lookup succeeds, by GetAvatarLists.
		/// </summary>
		public static string BradazaSelectedAvatarId = "";

		/// <summary>
		/// Maps an item id to its sprite and is shared by both GetIcon overloads and
		/// AsyncIconRequest. Entries are added or overwritten but never removed.
		/// </summary>
		private static Dictionary<string, Sprite> TempIconCaching = new Dictionary<string, Sprite>();
		/// <summary>
		/// Filled by the subcategory searches with each result's raw name and read by GetAssetName.
		/// </summary>
		private static Dictionary<string, string> ItemNames = new Dictionary<string, string>();

		/// <summary>
		/// The avatar being edited. SetCurrentAvatarItem sets it and SaveCurrentAvatar clears it
		/// after a successful save; many methods below dereference it without a null check, so they
		/// need an avatar loaded first.
		/// </summary>
		private static AvatarItem CurrentAvatarItem;

		/// <summary>
		/// Counters for DownloadCloset's progress. They are changed under _downloadCounterLock
		/// because asset-info callbacks may arrive off the main thread.
		/// </summary>
		private static int itemsToFetch = 0;
		private static int itemsCounter = 0;
		protected static object _downloadCounterLock = new object();

		/// <summary>
		/// Guids whose download was started by AddToDownloadQueue and has not yet finished.
		/// Duplicates are allowed.
		/// </summary>
		public static List<string> downloadQueue = new List<string> ();

		public static string UserHandle = "";
		public static string UserEmail = "";
		public static string BaseAvatarEmail = "";
		public static string BaseURL = "";

		/// <summary>
		/// A value of 1 marks an asset whose catalog name starts with "p__". Entries are only ever
		/// set, never cleared.
		/// </summary>
		public static Dictionary<string,int> AssetPriceDictionary = new Dictionary<string, int> ();

		protected static object _lastAddJobLock = new object();
		/// <summary>
		/// The most recent AddItemToAvatarReal job, guarded by _lastAddJobLock. Each new add job
		/// waits for this one to finish, which makes adds run one after another.
		/// </summary>
		protected static Job _lastAddJob = null;

		public static bool IsUsingDevEnviorment(){
			return IsDevelopmentEnviornment;
		}

		#region Clothing / Region Management
		/// <summary>
		/// Region names used to search clothing and hair by subcategory and to map a region list
		/// back to a subcategory. Mustaches and Beards share "FACIAL HAIR", and Headwear and Hair
		/// share "HEAD"; GetClothingHairGuids separates them by name.
		/// </summary>
		public static Dictionary<BradazaImplementationEnums.SubCategories, List<string>> clothingRegions = new Dictionary<BradazaImplementationEnums.SubCategories, List<string>> {
			{BradazaImplementationEnums.SubCategories.Footwear,new List<string>{ "LEFT FOOT", "RIGHT FOOT" }},
			{BradazaImplementationEnums.SubCategories.Arms, new List<string>{ "LEFT UPPER ARM", "RIGHT UPPER ARM", "RIGHT ELBOW", "LEFT ELBOW", "RIGHT UPPER FOREARM", "LEFT UPPER FOREARM", "RIGHT LOWER FOREARM", "LEFT LOWER FOREARM", "RIGHT HAND", "LEFT HAND" }},
			{BradazaImplementationEnums.SubCategories.Tops, new List<string> { "LEFT SHOULDER", "RIGHT SHOULDER" }},
			{BradazaImplementationEnums.SubCategories.Bottoms, new List<string> { "LEFT UPPER THIGH", "LEFT LOWER THIGH", "RIGHT UPPER THIGH", "RIGHT LOWER THIGH" }},
			{BradazaImplementationEnums.SubCategories.Mustaches, new List<string> {"FACIAL HAIR"}},
			{BradazaImplementationEnums.SubCategories.Beards, new List<string> {"FACIAL HAIR"}},
			{BradazaImplementationEnums.SubCategories.Headwear, new List<string> { "HEAD"}},
			{BradazaImplementationEnums.SubCategories.Facewear, new List<string> { "FACEWEAR"}},
			{BradazaImplementationEnums.SubCategories.Hair, new List<string> { "HEAD"}},
			{BradazaImplementationEnums.SubCategories.Accessories,new List<string> { "ACCESSORY" }},
			{BradazaImplementationEnums.SubCategories.LipPiercings,new List<string> { "BRADAZA/SMT/LIPPIERCING" }},
			{BradazaImplementationEnums.SubCategories.CheekPiercings,new List<string> { "BRADAZA/SMT/CHEEKPIERCING" }},
			{BradazaImplementationEnums.SubCategories.NosePiercings,new List<string> { "BRADAZA/SMT/NOSEPIERCING" }},
			{BradazaImplementationEnums.SubCategories.EyebrowPiercings,new List<string> { "BRADAZA/SMT/EYEBROWPIERCING" }},
			{BradazaImplementationEnums.SubCategories.Eyebrows,new List<string> { "EYEBROWS" }},
		};

		/// <summary>
		/// Filled by the static constructor with catalog paths for decal searches.
		/// </summary>
		public static Dictionary<BradazaImplementationEnums.SubCategories, List<string>> decalRegions = new Dictionary<BradazaImplementationEnums.SubCategories, List<string>> ();

		/// <summary>
		/// Sprites created on first access by the icon properties below and reused after that.
		/// </summary>
		static Sprite m_noneIcon;
		static Sprite m_eyeColorIcon;
		static Sprite m_randomizeIcon;

		/// <summary>
		/// Returns the first subcategory, in dictionary enumeration order, whose region list
		/// contains every given region. ["LEFT FOOT"] gives Footwear. ["FACIAL HAIR"] matches both
		/// Mustaches and Beards, so whichever is enumerated first wins. An empty list matches the
		/// first entry enumerated.
		/// </summary>
		public static BradazaImplementationEnums.SubCategories FindSubcategoryFromRegionList(List<string> regions){
			foreach (KeyValuePair<BradazaImplementationEnums.SubCategories,List<string>> kvp in clothingRegions) {
				// Stays true only if every requested region is in this entry's list. The inner
				// loop does not stop early, it only clears the flag.
				bool breakSearch = true;
				foreach (string s in regions) {
					if (!kvp.Value.Contains (s)) {
						breakSearch = false;
					}
				}
				if (breakSearch) {
					return kvp.Key;
				}
			}
			return BradazaImplementationEnums.SubCategories.Unknown;
		}

		/// <summary>
		/// Loaded once from the Resources asset "null_icon" as a full-size sprite with a centered
		/// pivot at 100 pixels per unit. Unity's null check means a destroyed sprite is recreated
		/// on the next access.
		/// </summary>
		public static Sprite NoneIcon{
			get {
				if (m_noneIcon == null){
					Texture noneIcon = Resources.Load ("null_icon",typeof(Texture)) as Texture;
					m_noneIcon = Sprite.Create (noneIcon as Texture2D, new Rect (0, 0, noneIcon.width, noneIcon.height), new Vector2 (0.5f, 0.5f), 100f);
				}
				return m_noneIcon;
			}
		}
		public static Sprite EyeIcon{
			get {
				if (m_eyeColorIcon == null){
					Texture noneIcon = Resources.Load ("eye_icon",typeof(Texture)) as Texture;
					m_eyeColorIcon = Sprite.Create (noneIcon as Texture2D, new Rect (0, 0, noneIcon.width, noneIcon.height), new Vector2 (0.5f, 0.5f), 100f);
				}
				return m_eyeColorIcon;
			}
		}

		/// <summary>
		/// Unlike the other two icons, this one checks for a missing resource. It logs a warning
		/// and returns null, then tries the load again on the next access.
		/// </summary>
		public static Sprite RandomizeIcon{
			get {
				if (m_randomizeIcon == null){
					Texture noneIcon = Resources.Load ("random_icon",typeof(Texture)) as Texture;
					if (noneIcon != null){
						m_randomizeIcon = Sprite.Create (noneIcon as Texture2D, new Rect (0, 0, noneIcon.width, noneIcon.height), new Vector2 (0.5f, 0.5f), 100f);
					}else{
						Debug.LogWarning ("Unable to locate random_icon from your resources folder");
					}

				}
				return m_randomizeIcon;
			}
		}

		/// <summary>
		/// Updates the local mirror at once, before the returned library job has finished.
		/// </summary>
		public static Avatars.AvatarSelectionJob SetSelectedAvatarId(string guid){
			BradazaSelectedAvatarId = guid;
			return Bradaza.Asset.Avatars.SetSelectedAvatarId (guid);
		}

		/// <summary>
		/// Needs a loaded CurrentAvatarItem. CallBack runs on the main thread once the morph job
		/// ends, whether or not the job succeeded.
		/// </summary>
		public static void SetMorphValue(string guid, float value, Action CallBack = null){
			var morph = CurrentAvatarItem.MorphableManager.SetMorph (guid, value);
			morph.OnJobFinally += (args) => {
				Dispatcher.InvokeAsync(() => {
					if (CallBack != null){
						CallBack();
					}
				});
			};
		}

		#region Asset Loading

		public static void CleanUserAvatars(){
			userAvatars.Clear ();
		}

		/// <summary>
		/// Looks in the app list first and then the user list. A guid in neither list reports
		/// progress 1 with done true straight away. The job handlers call callBack directly,
		/// without going through Dispatcher.
		/// </summary>
		public static void DownloadAllAssetsForAvatar(string avatarGuid, Action<float,bool> callBack){
			SortedDictionary<string, CatalogEntry> appOrUserAvatars = null;

			if (appAvatars.ContainsKey (avatarGuid)) {
				appOrUserAvatars = appAvatars;
			} else if (userAvatars.ContainsKey (avatarGuid)) {
				appOrUserAvatars = userAvatars;
			}
		
			if(appOrUserAvatars != null) {
				var downloadAsset = Catalog.DownloadAllAssetsForAvatar(appOrUserAvatars[avatarGuid]);
				downloadAsset.OnJobProgress += (a) => {
					callBack(a.progress,false);
				};
				downloadAsset.OnJobSuccess += (a) => {
					callBack(a.progress,true);
				};
			}else{
				callBack(1f,true);
			}
		}

		/// <summary>
		/// Searches currentDirectory for files that match the pattern, then each parent directory
		/// in turn up to the root. It returns the first match found, or null. For example, "*.json"
		/// from a/b/c returns a/b/c's first match if there is one, otherwise a/b's, and so on.
		/// </summary>
		protected static string FindFileInParentDirectory(string currentDirectory, string match) {
			var files = Directory.GetFiles(currentDirectory, match);
			if(files.Length > 0) {
				return files[0];
			}
		
			var parent = Directory.GetParent(currentDirectory);
			if(parent != null) {
				return FindFileInParentDirectory(parent.FullName, match);
			}
			return null;
		}

		public static void LoadBackgroundScenes(){
			// Additive loading keeps the scenes that are already loaded.
			SceneManager.LoadScene ("ReadyRoom_Art", LoadSceneMode.Additive);
		}

		/// <summary>
		/// Resets both counters, then asks for asset info for every closet guid. Progress is
		/// reported through OnItemFetchedFromCloset. An empty closet sends no progress events.
		/// </summary>
		public static void DownloadCloset(){
			List<string> guids = Shop.GetClosetGuidsUpdated ();
			List<string> collections = new List<string> ();

			itemsToFetch = guids.Count;
			itemsCounter = 0;

			for(int i = 0; i < guids.Count; i++){
				Shop.GetAssetInfo (guids [i], OnItemFetchedFromCloset);
			}
		}

		private static void OnItemFetchedFromCloset(AssetInfo asset){
			// A null asset is not counted, so that lookup never moves the progress forward.
			if (asset != null) {
				lock (_downloadCounterLock) {
					itemsCounter++;
					// Copies the count while holding the lock, so the dispatched update shows this
					// callback's number even if more callbacks arrive before it runs.
					int current = itemsCounter;
					Dispatcher.InvokeAsync (() => {
						WebFetchDownloadUpdate (current, itemsToFetch);
					});


					// Once the count reaches the total it resets to zero. The inner lock works
					// because the thread already holds this monitor and C# locks are reentrant.
					if (itemsToFetch == itemsCounter) {
						lock (_downloadCounterLock) {
							itemsCounter = 0;
						}
					}
				}
			}
		}



		private static void WebFetchDownloadUpdate(int current, int total){
			if (OnWebContentFetchProgress != null) {
				OnWebContentFetchProgress (current, total);
			}
		}

		/// <summary>
		/// Stored as 1 or 0 and saved at once. SyncAssets reads it back on the next sync.
		/// </summary>
		public static void SetToDownloadAll(bool inMode){
			PlayerPrefs.SetInt ("IsDownloadAll", inMode ? 1 : 0);
			PlayerPrefs.Save ();
		}

		public static void TriggerAssetSync(bool installUpdated, bool installMissing) {
		}

		//==========================
		//App Loading
		//==========================
		private static void SyncAssets(Action<float,bool> Progress)
		{
			bool dlAll = false;

			if (!PlayerPrefs.HasKey ("IsDownloadAll")) {
				SetToDownloadAll (false);
			} else {
				if (PlayerPrefs.GetInt ("IsDownloadAll") == 1) {
					dlAll = true;
				}
			}

			Debug.LogWarning ("downloadall: "+dlAll);

			if (dlAll) {
				Debug.LogWarning("Config option states to install everything, doing so...");
			}

			var syncJob = Catalog.SyncAssets(dlAll);
			syncJob.OnJobProgress += a =>
			{
				var current = a.stepsCurrent;
				var total = a.stepsTotal;
				Dispatcher.InvokeAsync(() =>
					{
						// Sync steps fill the first 45% of the bar. For example, 9 of 20 steps
						// gives (9/20)*0.45 = 0.2025.
						Progress(((float)current / (float)total) * 0.45f,false);
					});
			};

			// PostSync runs on the main thread whether the sync succeeded or failed, so startup
			// always moves on to the morph stage.
			syncJob.OnJobFinally += a => {
					Dispatcher.InvokeAsync(() => {
						PostSync(Progress);
					});
				};
		}

		public static void ClearCache(){
		}

		//==========================
		//App Loading
		//==========================
		public static Job GetAvatarLists(Action<float, bool> Progress, bool refresh = false)
		{
			Debug.Log ("GetAvataraList, refresh: " + refresh);
			Job job = new Job ();
			job.name = "GetAvatarLists";
			job.functionNoOp = true;

			appAvatars.Clear();
			userAvatars.Clear();

			Catalog.SearchCatalogJob searchJob = Catalog.GetAvatars(Catalog.AvatarRequest.All);
			searchJob.mainThread = true;
			searchJob.OnJobFinally += (a) =>
			{
				if (a.wasSuccess != true) {
					Debug.LogError ("Failed to search avatars");
					job.CompleteWithFailure ();
					// On failure the progress callback still gets done = true at 0.98, so a
					// loading screen waiting for completion is not left hanging.
					Progress(0.98f,true);
					return;
				}

				var result = ((ApiJobWithResult<List<CatalogEntry>, Catalog.CatalogError>)searchJob).GetResult();
				for (int i = 0; i < result.Count; i++)
				{
					var entry = result[i];
					if (entry.IsAppAvatar)
					{
						// Entries are split by IsAppAvatar. Add throws if the search returns the
						// same guid twice.
						appAvatars.Add(entry.Guid, entry);
					}
					else
					{
						userAvatars.Add(entry.Guid, entry);
					}
				}

				// The stored selection is copied only when the lookup succeeds. Otherwise
				// BradazaSelectedAvatarId keeps its earlier value.
				Avatars.AvatarSelectionJob selectJob = Bradaza.Asset.Avatars.GetSelectedAvatarId (false);
				selectJob.mainThread = true;
				selectJob.OnJobFinally += (__) => {
					if (selectJob.wasSuccess == true) {
						BradazaSelectedAvatarId = selectJob.avatarId;
					}
					Progress(0.99f,true);
					job.CompleteWithSuccess ();
				};

			};

			MainQueue.Instance.Push (job);
			return job;
		}

		private static void GetMorphs(Action<float,bool> Progress){
			float downloadFloat = 0.45f;
			bool dlAll = false;

			if (!PlayerPrefs.HasKey ("IsDownloadAll")) {
				SetToDownloadAll (false);
			} else {
				if (PlayerPrefs.GetInt ("IsDownloadAll") == 1) {
					dlAll = true;
				}
			}

			if (dlAll) {
				downloadFloat = 0.05f;
			}

			var downloadMorphs = Catalog.DownloadAllAssetsOfType(SchematicType.MorphableItem);
			downloadMorphs.OnJobProgress += a =>
			{
				Progress(0.45f + a.progress * downloadFloat,false);
			};
			downloadMorphs.OnJobFinally += _ => PostSync(Progress);
		}

		/// <summary>
		/// Second stage of startup. It downloads morphable items limited to the "BRADAZA/MPT" list
		/// and maps their progress onto the 0.45 to 0.9 part of the bar.
		/// </summary>
		private static void PostSync(Action<float,bool> Progress){
			float percentOfBarToFill = 0.45f;
			float maxFillAmount = 0.9f;
			var downloadGuids = new List<string>{
				"e5f2c960-baa7-4c33-b5c1-00f957201793",
				"7b9e35a5-c2e0-411b-9b6a-397bab144d1d",

			};

			var downloadMorphs = Catalog.DownloadAllAssetsOfType(SchematicType.MorphableItem,new List<string>(){"BRADAZA/MPT"});

			downloadMorphs .OnJobProgress += a => {
				// Lerp from 0.45 to 0.9: a job progress of 0.5 gives 0.675, and a progress of 1
				// gives 0.9.
				float newVal = Mathf.Lerp (percentOfBarToFill, maxFillAmount, a.progress);
				Progress (newVal, false);
			};

			// This runs whether the morph download succeeds or fails, so the progress callback
			// always gets its final true from GetAvatarLists.
			downloadMorphs.OnJobFinally += _ => GetAvatarLists(Progress, true);
		}

		private static void GetEverything(Action<float,bool> Progress){
			var downloadCompounds = Catalog.DownloadAllAssetsOfType(SchematicType.ClothItem);
			downloadCompounds.OnJobProgress += a =>
			{
				Progress(0.5f + a.progress * 0.1f,false);
			};
			downloadCompounds.OnJobSuccess += _ =>
			{
				var downloadDecals = Catalog.DownloadAllAssetsOfType(SchematicType.DecalItem);
				downloadDecals.OnJobProgress += a =>
				{
					Progress(0.6f + a.progress * 0.1f,false);
				};
				downloadDecals.OnJobSuccess += _2 =>
				{
					var downloadFigures = Catalog.DownloadAllAssetsOfType(SchematicType.FigureItem);
					downloadFigures.OnJobProgress += a =>
					{
						Progress(0.7f + a.progress * 0.1f,false);
					};
					downloadFigures.OnJobSuccess += _3 =>
					{
						var downloadHair = Catalog.DownloadAllAssetsOfType(SchematicType.HairItem);
						downloadHair.OnJobProgress += a =>
						{
							Progress(0.8f + a.progress * 0.1f,false);
						};
						downloadFigures.OnJobSuccess += _4 => GetAvatarLists(Progress, true);
					};
				};
			};
		}

		/// <summary>
		/// Entry point for the startup chain: SyncAssets, then PostSync, then GetAvatarLists.
		/// Progress gets done = true only from GetAvatarLists, at 0.99 on success or 0.98 on
		/// failure.
		/// </summary>
		public static void UpdateAppWithLatestData (Action<float,bool> Progress) {
			SyncAssets(Progress);
		}
		#endregion
		#region Account Management


		/// <summary>
		/// UserEmail is set right away, before the job ends, even if the login fails. When the job
		/// finishes, UserHandle is taken from the job result whatever the error, IsLoggedIn is set
		/// only on Auth.AuthError.None, and Complete runs on the main thread with the error.
		/// </summary>
		public static void Login (string username, string password, Action<Auth.AuthError> Complete) {
			var lj = Auth.LoginWithBradazaId(username, password);
			lj.OnJobFinally +=  (_) => {
				Dispatcher.InvokeAsync(() => {
					UserHandle = lj.GetResult();
					if(lj.GetError() == Auth.AuthError.None) {
						IsLoggedIn = true;
					}
					if (Complete != null){
						Complete(lj.GetError());
					}

				});
			};
			UserEmail = username;
		}

		/// <summary>
		/// Reports success when status_code is zero, with the localized success message, and the
		/// localized error message otherwise. Both go through LoginCallback on the main thread.
		/// </summary>
		private static void OnLoginWithMorphID(bool success, string handle, int status_code) {
			if (status_code == 0) {
				if (UserEmail == BaseAvatarEmail) {
					IsBaseAccount = true;
				} else {
					IsBaseAccount = true;
				}
				UserHandle = handle;
				Dispatcher.InvokeAsync(() => {
					LoginCallback (AppLocalizationManager.LocalContainer.Success, success);
				});
			} else {
				Dispatcher.InvokeAsync(() => {
					LoginCallback (AppLocalizationManager.LocalContainer.Error, success);
				});
			}
		}

		private static void LoginCallback (string message, bool success) {
			if (OnLoggedIn != null) {
				OnLoggedIn (message, success);
			}
		}

		/// <summary>
		/// This overload raises OnForgotPasswordEmailSent directly in the job's finally handler,
		/// without using Dispatcher.
		/// </summary>
		public static void ForgotPassword(string email){
			var job = Bradaza.Auth.ForgotPasswordForBradazaId (email);

			job.OnJobFinally += (_) => {
				if (OnForgotPasswordEmailSent != null){
					var was = job.GetError() == Auth.AuthError.None;
					OnForgotPasswordEmailSent(string.Empty,was);
				}
			};
		}

		/// <summary>
		/// Complete is always invoked on the main thread with the job's error.
		/// </summary>
		public static void ForgotPassword(string email, Action<Auth.AuthError> Complete){
			var job = Bradaza.Auth.ForgotPasswordForBradazaId (email);
			job.OnJobFinally += (_) => {
				Dispatcher.InvokeAsync (() => {
					Complete(job.GetError() );
				});
			};
		}

		private static void ForgotPasswordAsyncCallBack(string message, bool success) {
			if (OnForgotPasswordEmailSent != null) {
				OnForgotPasswordEmailSent (message, success);
			}
		}

		[Obsolete("Deprecated")]
		public static void CreateAccount (string email, string username, string password) {
		}

		/// <summary>
		/// Registers an account against the given remote and remote id. A null Complete is allowed,
		/// and a given one runs on the main thread.
		/// </summary>
		public static void CreateAccountRemote(string remote, string remoteId, string handle, string password, Action<Bradaza.Auth.AuthError> Complete){
			var rj = Auth.RegisterRemote (remote, remoteId, handle, password);
			rj.OnJobFinally += (_) => {
				Dispatcher.InvokeAsync (() => {
					if (Complete != null) {
						Complete(rj.GetError ());
					}
				});
			};
		}

		/// <summary>
		/// Same flow as CreateAccountRemote, using "email" as the remote and the email address as
		/// the remote id.
		/// </summary>
		public static void CreateAccount(string email, string username, string password, Action<Auth.AuthError> Complete){
			string remote = "email";
			var rj = Auth.RegisterRemote (remote, email, username, password);
			rj.OnJobFinally += (_) => {
				Dispatcher.InvokeAsync (() => {
					if (Complete != null) {
						Complete(rj.GetError ());
					}
				});
			};
		}

		[Obsolete("Deprecated")]
		private static void AccountCreatedAsyncCallBack (string message, bool success) {
			if (OnAccountCreated != null) {
				OnAccountCreated (message, success);
			}
		}
		#endregion

		#region Data Store
		//========================
		//Data store
		//========================
		public static void UpdateDataStore () {
			Dispatcher.InvokeAsync (() => {         // Make sure the invoke happens on the main thread
				DataStorUpdateDone ();
			});
		}

		private static void DataStorUpdateDone () {
			if (OnDataStoreUpdated != null) {
				OnDataStoreUpdated ();
			}
		}
		#endregion

		#region Avatar Management

		private static CatalogEntry FindAvatar(string _guid){
			if (userAvatars.ContainsKey (_guid)) {
				return userAvatars[_guid];
			}
			return null;
		}

		/// <summary>
		/// Saves the avatar and, on success, makes it the selected avatar. Done(true) runs once the
		/// selection job ends, whether or not the selection worked. A failed save retries with
		/// tries + 1 and gives up with Done(false) when tries passes 3. Starting from 0, that is
		/// four attempts in all: 0, 1, 2, 3, then 4 &gt; 3 stops.
		/// </summary>
		private static void SaveAvatarData(AvatarItem ai, int tries, Action<bool> Done){
			var saveJob = ai.SaveAvatar();
			saveJob.mainThread = true;
			saveJob.OnJobSuccess += (_) => {
				var r = SetSelectedAvatarId(ai.BradazaGuid);
				r.OnJobFinally += (__) => {
					if (Done != null){
						Dispatcher.InvokeAsync(()=>{
							Done(true);
						});
					}
				};
			};
			saveJob.OnJobFailed += (_) => {
				Debug.LogError("Unable to save definition");
				tries++;
				if (tries > 3){
					if (Done != null){
						Dispatcher.InvokeAsync(()=>{
							Done(false);
						});
					}
				}else{
					SaveAvatarData(ai,tries,Done);
				}
			};
		}

		/// <summary>
		/// An avatar whose guid belongs to the app list is given a new guid, so saving never writes
		/// over an app avatar. A new guid gets a fresh user entry. Either way, the entry is
		/// refreshed from the item before the save.
		/// </summary>
		public static void AddAvatar(AvatarItem ai, Action<bool> Done) {
			//Checking to see if user created an aavatar in the appAvatars list
			if (appAvatars.ContainsKey (ai.BradazaGuid)) {
				Debug.LogWarning ("Attempting to save a user avatar with an app avatar guid, generating a new one");
				ai.BradazaGuid = Catalog.GenerateBradazaGuid ();
			}

			if (!userAvatars.ContainsKey (ai.BradazaGuid)) {
				CatalogEntry newEntry = Catalog.CreateNewAvatarEntry (ai);
				userAvatars.Add (newEntry.Guid, newEntry);
			}

			Catalog.UpdateCatalogEntryFromAvatarItem (userAvatars [ai.BradazaGuid], ai);
			SaveAvatarData (ai, 0, Done);
		}

		/// <summary>
		/// With no current avatar this returns without calling Done. Otherwise it gives the avatar
		/// the given animator controller, or the male or female snapshot pose, resets its transform
		/// and the camera, and captures the thumbnail after a 0.01 s wait.
		/// </summary>
		public static void SaveCurrentAvatar(bool destroyAfter, Action Done, RuntimeAnimatorController controller = null, GameObject ThumbnailPreviewRoom = null){
			if (CurrentAvatarItem != null) {
				Animator cAnimator = CurrentAvatarItem.GetComponent<Animator> ();
				if (controller != null) {
					cAnimator.runtimeAnimatorController = controller;
				} else {
					if (IsMale ()) {
						cAnimator.runtimeAnimatorController = BradazaImplementationDesktopUIControl.uiControl.maleSnapShotPose;
					} else {
						cAnimator.runtimeAnimatorController = BradazaImplementationDesktopUIControl.uiControl.femaleSnapShotPose;
					}
				}
				CurrentAvatarItem.transform.localEulerAngles = new Vector3 (0, 0, 0);
				CurrentAvatarItem.transform.localPosition = new Vector3 (0, 0, 0);
				VRSingleton<CameraManager>.Instance.ResetCamera(true);

				WaitControl.WaitFor (0.01f, new WaitControl.Done (() => {
					int textureHeight = 512;

					Texture2D thumbnail = null;

					// base images
					if (IsBaseAccount == true){
						textureHeight = 1024;
						string baseImageFolderName = "BaseImages";
						//Check our list first then build a path
						if(Directory.Exists(Application.dataPath +"/"+ baseImageFolderName)){
							byte[] baseImages = null;

							if(File.Exists(Application.dataPath +"/"+ baseImageFolderName+"/" + CurrentAvatarItem.BradazaName + ".png")){
								baseImages = File.ReadAllBytes (Application.dataPath +"/"+baseImageFolderName+ "/" + CurrentAvatarItem.BradazaName+ ".png");

							}else if (File.Exists(Application.dataPath +"/"+ baseImageFolderName+"/" + CurrentAvatarItem.BradazaName + ".jpg")){
								baseImages = File.ReadAllBytes (Application.dataPath +"/" +baseImageFolderName+ "/" + CurrentAvatarItem.BradazaName+ ".jpg");
							}

							if (baseImages != null) {
								thumbnail = new Texture2D (4, 4);
								thumbnail.LoadImage (baseImages);
							}

						}
					}

					// Rendered from the avatar at 512 pixels high, or 1024 for base accounts, when
					// no prepared image was loaded.
					if (thumbnail == null){
						thumbnail = PreviewObjectFactory.CreateTextureFromGameObject(CurrentAvatarItem.gameObject,0.1f,textureHeight,ThumbnailPreviewRoom);
					}

					CurrentAvatarItem.Thumbnail = thumbnail;
					AddAvatar(CurrentAvatarItem,(bool result) => {
						// Only a successful save continues. It refreshes the catalog and the
						// avatar search, then after a 0.25 s wait destroys the avatar object,
						// clears CurrentAvatarItem and calls Done.
						if(result){
							var refreshCatalog = Catalog.Refresh ();
							refreshCatalog.OnJobSuccess += (_) => {
								var avatarJob = Catalog.GetAvatars (Catalog.AvatarRequest.All);
								avatarJob.OnJobSuccess += (job) => {
									Dispatcher.InvokeAsync (()=>{
										WaitControl.WaitFor (0.25f, new WaitControl.Done (() => {
											UnityEngine.Object.Destroy(CurrentAvatarItem.gameObject);
											CurrentAvatarItem = null;
											Done();
										}));
									});
								};
							};
						}
					});
				}));
			}
		}

		/// <summary>
		/// Uses the cached user list unless it is empty or download is true. From cache the event
		/// fires right away on the caller's thread; after a fresh search it fires on the main
		/// thread.
		/// </summary>
		public static void CallForUserAvatars(bool download){
			if (userAvatars.Count < 1 || download == true) {
				userAvatars.Clear ();
				Catalog.SearchCatalogJob avatarJob = Catalog.GetAvatars (Catalog.AvatarRequest.User);
				avatarJob.OnJobSuccess += PersonalAvatarListReceived;
			} else {
				if (OnDownloadingUserAvatarsDone != null) {
					OnDownloadingUserAvatarsDone (userAvatars.Values.ToList ());
				}
			}
		}

		/// <summary>
		/// Add throws if a guid is already in the dictionary. CallForUserAvatars clears the
		/// dictionary before searching, so a single search result is safe.
		/// </summary>
		private static void PersonalAvatarListReceived(Job job){
			Catalog.SearchCatalogJob s = job as Catalog.SearchCatalogJob;
			List<CatalogEntry> entryList = s.GetResult ();
			foreach(CatalogEntry vi in entryList){
				userAvatars.Add (vi.Guid, vi);
			}
			Dispatcher.InvokeAsync (DownloadingUserAvatarsDoneAsyncly);
		}

		private static void DownloadingUserAvatarsDoneAsyncly(){
			if (OnDownloadingUserAvatarsDone != null) {
				OnDownloadingUserAvatarsDone (userAvatars.Values.ToList ());
			}
		}

		/// <summary>
		/// Same caching rule as CallForUserAvatars, applied to the app avatar list.
		/// </summary>
		public static void CallForAppAvatars(bool download){
			if (appAvatars.Count < 1 || download == true) {
				appAvatars.Clear ();
				Catalog.SearchCatalogJob avatarJob = Catalog.GetAvatars (Catalog.AvatarRequest.App);
				avatarJob.OnJobSuccess += AppAvatarListReceived;
			} else {
				if (OnDownloadingAppAvatarsDone != null) {
					OnDownloadingAppAvatarsDone (appAvatars.Values.ToList ());
				}
			}
		}

		public static string GetGenderOfAvatarInfo(CatalogEntry ai){
			return "Male";
		}

		/// <summary>
		/// Returns the live dictionary, not a copy, so a caller's changes alter this manager's
		/// state.
		/// </summary>
		public static SortedDictionary<string,CatalogEntry> GetAppAvatars(){
			return appAvatars;
		}

		public static SortedDictionary<string, CatalogEntry> GetUserAvatars(){
			return userAvatars;
		}

		/// <summary>
		/// Guids come back in sorted key order.
		/// </summary>
		public static List<string> GetUserAvatarGuids(){
			return userAvatars.Select(a => a.Key).ToList();
		}
		public static List<string> GetAppAvatarGuids(){
			return appAvatars.Select(a => a.Key).ToList();
		}
		/// <summary>
		/// Checks the app list before the user list and returns null when the guid is in neither.
		/// </summary>
		public static Texture2D GetAvatarImage(string guid){
			if (appAvatars.ContainsKey (guid)) {
				return appAvatars [guid].Thumbnail;
			}else if (userAvatars.ContainsKey (guid)) {
				return userAvatars [guid].Thumbnail;
			}
			return null;
		}

		private static void AppAvatarListReceived(Job job){
			Catalog.SearchCatalogJob s = job as Catalog.SearchCatalogJob;
			List<CatalogEntry> entryList = s.GetResult ();
			foreach(CatalogEntry vi in entryList){
				appAvatars.Add (vi.Guid, vi);
			}
			Dispatcher.InvokeAsync (DownloadingAppAvatarsDoneAsyncly);
		}

		private static void DownloadingAppAvatarsDoneAsyncly(){
			if (OnDownloadingAppAvatarsDone != null) {
				OnDownloadingAppAvatarsDone (appAvatars.Values.ToList());
			}
		}

		private static string GetAssetNameCleanedUp(string name){
			StringBuilder stringBuilder = new StringBuilder (name);
			stringBuilder.Replace ("_F_", string.Empty);
			stringBuilder.Replace ("_M_", string.Empty);
			stringBuilder.Replace("Morph", string.Empty);
			stringBuilder.Replace("_", string.Empty);
			stringBuilder.Replace ("_ST_C", string.Empty);
			stringBuilder.Replace ("Headwear", string.Empty);
			stringBuilder.Replace("Head", string.Empty);
			stringBuilder.Replace("Hair", string.Empty);
			stringBuilder.Replace("Headgear", string.Empty);
			stringBuilder.Replace("Gear", string.Empty);
			stringBuilder.Replace("Beard", string.Empty);
			stringBuilder.Replace("Tops", string.Empty);
			stringBuilder.Replace("Top", string.Empty);
			stringBuilder.Replace("Arms", string.Empty);
			stringBuilder.Replace("Armwear", string.Empty);
			stringBuilder.Replace("Bottoms", string.Empty);
			stringBuilder.Replace("Pants", string.Empty);
			stringBuilder.Replace("Shorts", string.Empty);
			stringBuilder.Replace("Boots", string.Empty);
			stringBuilder.Replace("Footwear", string.Empty);
			return stringBuilder.ToString ();
		}

		/// <summary>
		/// Checks the user list before the app list and falls back to "Unknown Name".
		/// </summary>
		public static string GetAvatarName(string guid){
			string No = "Unknown Name";
			if (userAvatars.ContainsKey (guid)) {
				No = userAvatars [guid].Name;
			}else if(appAvatars.ContainsKey(guid)){
				No = appAvatars [guid].Name;
			}
			return No;
		}

		/// <summary>
		/// Only user avatars are deleted from the catalog. The local Remove is a harmless no-op for
		/// unknown guids.
		/// </summary>
		public static void DeleteAvatar(string guid){
			if (userAvatars.ContainsKey (guid)) {
				Catalog.DeleteAvatar(guid);
			}
			userAvatars.Remove (guid);
		}

		/// <summary>
		/// Loads the entry as an existing avatar, keeping its guid and name. A failed load reports
		/// nothing.
		/// </summary>
		public static void EditAvatar(CatalogEntry info, Action<GameObject> Done = null){
			AvatarLoadJob j = Loader.LoadAvatar(info);
			bool newAvatar = false;
			j.OnJobFinally += (args) => {
				if (j.wasSuccess == true) {
					Dispatcher.InvokeAsync (() => {
						AvatarCreateForEditingDone(j.GetResult(), newAvatar, false, Done);
					});
				}
			};
		}

		/// <summary>
		/// An app avatar is loaded as a new avatar. AvatarCreateForEditingDone then gives it a
		/// fresh guid and the localized new-avatar name, so saving it creates a user copy.
		/// </summary>
		public static void EditAvatar(string guid, Action<GameObject> Done = null){
			if (userAvatars.ContainsKey (guid) || appAvatars.ContainsKey (guid)) {
				AvatarLoadJob j = Loader.LoadAvatar(guid);
				bool newAvatar = appAvatars.ContainsKey (guid);
				j.OnJobFinally += (args) => {
					if (j.wasSuccess == true) {
						Dispatcher.InvokeAsync(()=>{
							AvatarCreateForEditingDone(j.GetResult(), newAvatar, false, Done);
						});
					}
				};
			} else {
				if (OnAvatarCreatedForEditing != null) {
					OnAvatarCreatedForEditing ("Error Creating Avatar, not contained by app avatar or user avatar list", false, null);
				}
			}
		}

		/// <summary>
		/// A new avatar gets a new guid and the localized default name. A duplicate gets only a new
		/// guid and keeps its name. Setup continues after a 0.01 s DOTween delayed call.
		/// </summary>
		private static void AvatarCreateForEditingDone(AvatarItem avatarItemNew, bool newAvatar = false, bool duplicate = false, Action<GameObject> Done = null) {
			if (newAvatar == true) {
				avatarItemNew.BradazaGuid = Catalog.GenerateBradazaGuid ();
				avatarItemNew.BradazaName = AppLocalizationManager.LocalContainer.NewAvatar;
			} else if (duplicate == true) {
				avatarItemNew.BradazaGuid = Catalog.GenerateBradazaGuid ();
			}

			DOVirtual.DelayedCall (0.01f, delegate() {
				AddAnimatorController (avatarItemNew, Done);
			});
		}

		/// <summary>
		/// Puts the current avatar at the origin, then finds the first cloth item covering either
		/// foot. It scans that item's shared mesh for its lowest vertex and returns the absolute
		/// height. For example, a sole vertex at y = -0.03 gives 0.03, which raises the avatar so
		/// the footwear rests on the floor. With no footwear it returns 0.
		/// </summary>
		public static float GetHeightOffset(){
			GetCurrentAvatarItemGameObject ().transform.localPosition = Vector3.zero;
			ClothItem[] c = GetCurrentAvatarItemGameObject ().GetComponentsInChildren<ClothItem>();
			SkinnedMeshRenderer footRenderer = null;
			foreach (ClothItem co in c) {
				if (co.HELRegions.Contains ("LEFT FOOT") || co.HELRegions.Contains ("RIGHT FOOT")) {
					footRenderer = co.GetComponentInChildren<SkinnedMeshRenderer> ();
					break;
				}
			}

			if (footRenderer == null) {
				return 0f;
			}

			// A new GameObject sits at the world origin with unit scale and no parent, so
			// TransformPoint below returns the vertex unchanged.
			GameObject tempGameObjectForMesh = new GameObject ();
			tempGameObjectForMesh.AddComponent<MeshFilter> ().mesh = footRenderer.sharedMesh;

			Vector3[] vertices = tempGameObjectForMesh.GetComponent<MeshFilter> ().mesh.vertices;

			Vector3 lowest = vertices[0];
			Vector3 currentVert;

		
			for (int i = 0; i < vertices.Length; ++i) {
				currentVert = vertices[i];
				if (currentVert.y < lowest.y) {
					lowest = currentVert;
				}
			}

			var globalLowest = tempGameObjectForMesh.transform.TransformPoint(lowest).y;
			UnityEngine.Object.Destroy (tempGameObjectForMesh);
			return Math.Abs(globalLowest);
		}

		/// <summary>
		/// Makes the avatar current before building its humanoid rig, so code that runs after it
		/// sees the right CurrentAvatarItem.
		/// </summary>
		private static void AddAnimatorController(AvatarItem itemCreated, Action<GameObject> Done = null) {
			GameObject avatar = itemCreated.gameObject;

			SetCurrentAvatarItem(avatar);

			avatar.GetComponent<AvatarItem>().AnimationManager.GenerateHumanAvatar(delegate(bool success)
			{
				Animator animator = avatar.GetComponent<Animator>();
				// A base figure name containing "_M_" or " M " selects the male idle controller.
				// Any other name selects the female one.
				if (avatar.GetComponent<AvatarItem>().BodyManager.BaseFigure.BradazaName.Contains("_M_") || avatar.GetComponent<AvatarItem>().BodyManager.BaseFigure.BradazaName.Contains(" M ")){
					animator.runtimeAnimatorController = AnimationPoseControl.MaleIdleAnimationController;
				}else{
					animator.runtimeAnimatorController = AnimationPoseControl.FemaleIdleAnimationController;
				}

				animator.applyRootMotion = true;

				foreach (MeshItem meshItem in avatar.gameObject.GetComponentsInChildren<MeshItem>())
				{
					meshItem.RecalculateBoundsNextFrame(false);
				}
				// Done and both events run before the final height adjustment, so handlers see the
				// avatar at the origin. Only afterwards is it lifted by GetHeightOffset.
				if (Done != null) {
					Done (avatar);
				}

				if(OnAvatarCreatedForEditing != null){
					OnAvatarCreatedForEditing("Avatar Created Successfully",true, avatar);
				}
				if (OnAvatarLoadedForEditing != null) {
					OnAvatarLoadedForEditing (avatar);
				}

				avatar.transform.localPosition = new Vector3(0,0,0);
				float offset = GetHeightOffset ();
				avatar.transform.localPosition = new Vector3(0, offset, 0);
			});
		}

		/// <summary>
		/// Needs a current avatar. It turns the spinner back to a 180-degree yaw and zeroes its
		/// first child. The controller is swapped only when the current controller's name lacks
		/// "Idle", so an idle controller is left running.
		/// </summary>
		public static void ResetAnimation(){
			Animator animator = CurrentAvatarItem.GetComponent<Animator>();


			BradazaImplementationDesktopUIControl.uiControl.AvatarSpinner.transform.localEulerAngles = new Vector3 (0, 180, 0);
			BradazaImplementationDesktopUIControl.uiControl.AvatarSpinner.transform.GetChild(0).localEulerAngles = new Vector3 (0, 0, 0);
			BradazaImplementationDesktopUIControl.uiControl.AvatarSpinner.transform.GetChild(0).localPosition = new Vector3 (0, 0, 0);
			if (!animator.runtimeAnimatorController.name.Contains("Idle")) {
				if (CurrentAvatarItem.GetComponent<AvatarItem> ().BodyManager.BaseFigure.BradazaName.Contains ("_M_") || CurrentAvatarItem.GetComponent<AvatarItem> ().BodyManager.BaseFigure.BradazaName.Contains (" M ")) {
					animator.runtimeAnimatorController = AnimationPoseControl.MaleIdleAnimationController;
				} else {
					animator.runtimeAnimatorController = AnimationPoseControl.FemaleIdleAnimationController;
				}
			}
		}
			
		public static void SetCurrentAvatarName(string name){
			if (CurrentAvatarItem != null && ((AvatarItem)CurrentAvatarItem).BradazaName != name) {
				((AvatarItem)CurrentAvatarItem).BradazaName = name;
			}
		}

		/// <summary>
		/// Applies the eye override every time, and adds Blink and CloseMouth only when they are
		/// missing, so calling this again on the same avatar does not stack components.
		/// </summary>
		public static void SetCurrentAvatarItem(GameObject avatar){
			EyeOverride._instance.SetEyesToOverrideMaterial (avatar); 
			if (avatar.GetComponent<Blink> () == null) {
				avatar.AddComponent<Blink> ();
			}
			if (avatar.GetComponent<CloseMouth> () == null) {
				avatar.AddComponent<CloseMouth> ();
			}

			CurrentAvatarItem = avatar.GetComponent<AvatarItem> ();
		}

		public static GameObject GetCurrentAvatarItemGameObject(){
			// The gameObject check relies on Unity's overloaded null test, which also catches a
			// destroyed avatar.
			if (CurrentAvatarItem == null || CurrentAvatarItem.gameObject == null) {
				return null;
			}
			return CurrentAvatarItem.gameObject;
		}

		public static AvatarItem GetCurrentAvatarItem(){
			return CurrentAvatarItem;
		}

		public static string GetCurretnAvatarItemName(){
			return CurrentAvatarItem.BradazaName;
		}

		/// <summary>
		/// Only a base figure name containing "_M_" counts as male; every other name returns
		/// "Female".
		/// </summary>
		public static string GetGenderOfCurrentFigure(){
			if (CurrentAvatarItem.BodyManager.BaseFigure.BradazaName.Contains ("_M_")) {
				return "Male";
			}
			return "Female";
		}

		/// <summary>
		/// The drive type comes from subCat, or from the UI's current subcategory when subCat is
		/// Unknown. Morph removal calls Done after its job ends. Clothing and hair are removed
		/// synchronously and decals by destroying every matching DecalItem component; both then
		/// dispatch Done. Other types, and a missing avatar, call Done synchronously.
		/// </summary>
		public static void RemoveItemFromAvatar(string guid, BradazaImplementationEnums.SubCategories subCat = BradazaImplementationEnums.SubCategories.Unknown, Action Done = null){
			if (CurrentAvatarItem != null) {
				BradazaImplementationEnums.SubCategoryDriveType sd;
				if (subCat == BradazaImplementationEnums.SubCategories.Unknown) {
					sd = BradazaImplementationEnums.GetSubCategoryDriveType (DesktopUISelectionControl.currentSubCatType);
				} else {
					sd = BradazaImplementationEnums.GetSubCategoryDriveType (subCat);
				}

				if (sd == BradazaImplementationEnums.SubCategoryDriveType.Morph) {
					var removeMorph = CurrentAvatarItem.MorphableManager.RemoveMorph (guid);
					removeMorph.OnJobFinally += (args) => {
						if (Done != null) {
							Dispatcher.InvokeAsync (() => {
								Done ();
							});
						}
					};
				} else if (sd == BradazaImplementationEnums.SubCategoryDriveType.Clothing || sd == BradazaImplementationEnums.SubCategoryDriveType.Hair) {
					CurrentAvatarItem.CompoundManager.RemoveCompoundItem(guid);
					if (Done != null) {
						Dispatcher.InvokeAsync (() => {
							Done ();
						});
					}
				} else if (sd == BradazaImplementationEnums.SubCategoryDriveType.Decal) {
					DecalItem[] DecalArray = CurrentAvatarItem.gameObject.GetComponentsInChildren<DecalItem> ();
					for (int i = 0; i < DecalArray.Length; i++) {
						if (DecalArray [i].BradazaGuid == guid) {
							UnityEngine.Object.Destroy (DecalArray [i]);
						}
					}
					if (Done != null) {
						Dispatcher.InvokeAsync (() => {
							Done ();
						});
					}
				} else {
					if (Done != null) {
						Done ();
					}
				}
			} else {
				if (Done != null) {
					Done ();
				}
			}
		}

		/// <summary>
		/// Returns the index of the first material whose name contains "skin", in the first
		/// base-figure renderer whose name contains "skin" and has such a material. Both tests
		/// ignore case. The fallback 0 is also a valid index, so callers cannot tell "not found"
		/// from the first slot.
		/// </summary>
		public static int GetMaterialIndexOfSkin(string id){
			FigureItem f = GetCurrentAvatarItem ().BodyManager.BaseFigure;
			SkinnedMeshRenderer[] mats = f.GetComponentsInChildren<SkinnedMeshRenderer> ();
			foreach (SkinnedMeshRenderer s in mats) {
				if (s.name.ToLower().Contains ("skin")) {
					var sharedMat = s.sharedMaterials;
					for (int i = 0; i < sharedMat.Length; i++) {
						if (sharedMat [i].name.ToLower().Contains ("skin")) {
							return i;
						}
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Lookup order: an equipped compound item, which returns its first MeshItem; then a decal
		/// on the avatar with this guid; then the eye item when the guid is "None". Anything else
		/// returns null.
		/// </summary>
		public static IColorInterface GetCurrentColorItem(string guid){
			CompoundItem c = CurrentAvatarItem.CompoundManager.GetCompoundItem (guid);
			if (c != null) {
				MeshItem m = c.GetComponentInChildren<MeshItem> ();
				return m;
			}

			DecalItem[] dList = CurrentAvatarItem.GetComponentsInChildren<DecalItem> ();
			foreach (DecalItem d in dList) {
				if (d.BradazaGuid == guid) {
					Debug.Log ("Found decal item on figure: " + guid);
					return d;
				}
			}

			if (guid == "None") {
				return EyeOverride._instance.currentFigureEyeItem;
			}
			return null;
		}

		/// <summary>
		/// Looks up the asset's schematic type and maps it to a drive type, then queues the add
		/// through AddItemToAvatarReal. A type not in the map stays Unknown, which leaves the
		/// choice to subType or the UI's current subcategory. Only the first search result is used.
		/// Lookup failures and empty results report failure through ItemAdded.
		/// </summary>
		public static void AddItemToAvatar(string guid, BradazaImplementationEnums.SubCategories subType = BradazaImplementationEnums.SubCategories.Unknown){
			Catalog.SearchCatalogJob assetJob = Bradaza.Catalog.FindAssetByGuid (guid);

			Dictionary<SchematicType,BradazaImplementationEnums.SubCategoryDriveType> map = new Dictionary<SchematicType,BradazaImplementationEnums.SubCategoryDriveType> ();
			map[SchematicType.ClothItem] = BradazaImplementationEnums.SubCategoryDriveType.Clothing;
			map[SchematicType.HairItem] = BradazaImplementationEnums.SubCategoryDriveType.Hair;
			map[SchematicType.DecalItem] = BradazaImplementationEnums.SubCategoryDriveType.Decal;
			map[SchematicType.MorphableItem] = BradazaImplementationEnums.SubCategoryDriveType.Morph;
			map[SchematicType.FigureItem] = BradazaImplementationEnums.SubCategoryDriveType.Figure;
			map[SchematicType.CollectionItem] = BradazaImplementationEnums.SubCategoryDriveType.Collection;


			assetJob.OnJobDoneMain += (Job a) => {
				if (a.wasSuccess != true) {
					Debug.LogWarning ("Failed to locate asset: " + guid);
					ItemAdded (false);
				} else {
					if (assetJob.GetResult ().Count < 1) {
						ItemAdded (false);
						return;
					} else {
						CatalogEntry firstEntry = assetJob.GetResult () [0];
						BradazaImplementationEnums.SubCategoryDriveType driveType = BradazaImplementationEnums.SubCategoryDriveType.Unknown;
						if (map.ContainsKey (firstEntry.SchematicType)) {
							driveType = map[firstEntry.SchematicType];
						}
						AddItemToAvatarReal (guid, subType,driveType);
					}
				}

			};
		}

		/// <summary>
		/// Queues one add as a MainQueue job. The job always completes with success; the item's
		/// real outcome goes out through OnItemAddedToFigure. With no current avatar, or the guid
		/// "None", it completes without raising that event.
		/// </summary>
		public static Job AddItemToAvatarReal(string guid, BradazaImplementationEnums.SubCategories subType = BradazaImplementationEnums.SubCategories.Unknown, BradazaImplementationEnums.SubCategoryDriveType driveType = BradazaImplementationEnums.SubCategoryDriveType.Unknown){
			Job job = new Job ();
			job.name = "AddItemToAvatarReal:"+guid;
			job.function = _ => {
				if (CurrentAvatarItem != null && guid != "None") {
					// An explicit drive type wins. Otherwise subType decides, and with neither,
					// the subcategory selected in the UI decides.
					if (driveType == BradazaImplementationEnums.SubCategoryDriveType.Unknown) {
						if (subType != BradazaImplementationEnums.SubCategories.Unknown) {
							driveType = BradazaImplementationEnums.GetSubCategoryDriveType (subType);
						} else {
							driveType = BradazaImplementationEnums.GetSubCategoryDriveType (DesktopUISelectionControl.currentSubCatType);
						}
					}

					if (driveType == BradazaImplementationEnums.SubCategoryDriveType.Clothing || driveType == BradazaImplementationEnums.SubCategoryDriveType.Hair) {
						// Random eye movement is paused while the item loads. ItemAdded resumes
						// it, so every path that pauses here also reaches ItemAdded.
						BradazaRandomEyesControl.Pause();
						ClothLoadJob clothJob = Loader.LoadCloth(new ClothLoadJob.ClothLoadOptions{ avatarItem = CurrentAvatarItem, guid = guid});
						clothJob.mainThread = true;
						clothJob.OnJobFinally += (args) => {
							ItemAdded(args.wasSuccess == true);
							job.CompleteWithSuccess();
						};
					} else if (driveType == BradazaImplementationEnums.SubCategoryDriveType.Morph) {
						BradazaRandomEyesControl.Pause();

						var setMorph = CurrentAvatarItem.MorphableManager.SetMorph (guid, 1f, false, null);
						setMorph.mainThread = true;
						setMorph.OnJobPostFinally += (args) => {
							if (args.wasSuccess == true) {
								Dispatcher.InvokeAsync (() => {
									ItemAdded (true);
								});
							} else {
								Dispatcher.InvokeAsync (() => {
									ItemAdded (false);
								});
							}
							job.CompleteWithSuccess();
						};
					} else if (driveType == BradazaImplementationEnums.SubCategoryDriveType.Figure) {
						var s = CurrentAvatarItem.BodyManager.BaseFigure.Swap(guid);
						s.OnJobDoneMain += (__) => {
							ItemAdded (s.wasSuccess == true);
							job.CompleteWithSuccess();
						};
					} else if (driveType == BradazaImplementationEnums.SubCategoryDriveType.Decal) {
						// Decals are placed on the base figure's first mesh, with autoEvict set on
						// the load options.
						var BradazaImplementation = (CurrentAvatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem> (0));
						DecalLoadJob test = Loader.LoadDecal(new DecalLoadJob.DecalLoadOptions(){ meshItem = BradazaImplementation, autoEvict = true, guid = guid});
						test.OnJobFinally += (args) => {
							if (args == null || args.wasSuccess == false) {
								Dispatcher.InvokeAsync(()=>{
									ItemAdded (false, true);
								});
							} else {
								Dispatcher.InvokeAsync(()=>{
									ItemAdded (true, true);
								});
							}
							job.CompleteWithSuccess();
						};
					} else if (driveType == BradazaImplementationEnums.SubCategoryDriveType.Collection) {
						BradazaRandomEyesControl.Pause();
						CollectionLoadJob collectionJob = Loader.LoadCollection(new CollectionLoadJob.CollectionLoadOptions(){ avatarItem = CurrentAvatarItem, guid = guid});
						collectionJob.OnJobFinally += (args) => {
							if (args == null || args.wasSuccess == false) {
								Dispatcher.InvokeAsync(()=>{
									ItemAdded (false, false);
								});
							} else {
								Dispatcher.InvokeAsync(()=>{
									ItemAdded (true, false);
								});
							}
							job.CompleteWithSuccess();
						};
					} else if(EyeColorControl.GetEyeRecordGuids().Contains(guid)){
						job.CompleteWithSuccess();
						ItemAdded(true);
					} else if(AnimationPoseControl.isValidAnimationPose(guid)){
						// A pose name swaps the animator controller directly. Success depends on
						// whether a controller was found for that name.
						CurrentAvatarItem.GetComponent<Animator>().runtimeAnimatorController = AnimationPoseControl.GetAnimationPoseFromName(guid);
						if(CurrentAvatarItem.GetComponent<Animator>().runtimeAnimatorController != null){
							job.CompleteWithSuccess();
							ItemAdded(true);
						}else{
							job.CompleteWithSuccess();
							ItemAdded(false);
						}
					}else{
						job.CompleteWithSuccess();
						ItemAdded(false);
					}
				} else {
					job.CompleteWithSuccess();
				}
				return null;

			};
			// Clears the chain's tail only if it is still this job. A later add that already
			// replaced it stays as the tail.
			job.OnJobFinally += _ => {
				lock(_lastAddJobLock) {
					if(_lastAddJob != null && _lastAddJob == job) {
						_lastAddJob = null;
					}
				}
			};
			// If an earlier add is still pending, this job is frozen and thawed when that one
			// finishes. For adds A, B and C in quick succession, B waits for A and C waits for B.
			// The lock keeps the tail swap atomic.
			lock(_lastAddJobLock) {
				if(_lastAddJob != null) {
					job.Freeze();
					_lastAddJob.OnJobFinally += __ => {
						job.Thaw();
					};
				}
				_lastAddJob = job;
			}

			MainQueue.Instance.Push(job);
			return job;
		}

		/// <summary>
		/// Resumes the random eyes paused by AddItemToAvatarReal. For decals it waits briefly, then
		/// marks the base mesh's decals dirty before raising the event.
		/// </summary>
		private static void ItemAdded(bool success, bool syncDecal = false){
			BradazaRandomEyesControl.Play ();
			if (syncDecal == true) {
				WaitControl.WaitFor (0.001f, new WaitControl.Done (() => {
					var mesh = CurrentAvatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem> (0);
					mesh.MarkDecalsDirty ();
					if (OnItemAddedToFigure != null) {
						OnItemAddedToFigure (success);
					}
				}));
			}else{
				if (OnItemAddedToFigure != null) {
					OnItemAddedToFigure (success);
				}
			}
		}

		public static bool IsMale(){
			bool isMale = true;
			if (CurrentAvatarItem.BodyManager.BaseFigure.BradazaName.Contains("_F_")) {isMale = false;}
			return isMale;
		}

		/// <summary>
		/// Calls callBack on the main thread with whatever Shop returned.
		/// </summary>
		public static void GetAssetInfoForItem(string guid, Action<AssetInfo> callBack){
			Shop.GetAssetInfo (guid, (AssetInfo assetInfo) => {
				Dispatcher.InvokeAsync (() => {
					callBack (assetInfo);
				});
			});
		}

		/// <summary>
		/// Strips a leading "p__", so "p__Jacket" becomes "Jacket". An id that no search has named
		/// yet gets the fixed fallback text.
		/// </summary>
		public static string GetAssetName(string id){
			if (ItemNames.ContainsKey (id)) {
				string res = ItemNames [id];
				if (res.StartsWith ("p__")) {
					res = res.Remove (0, 3);
				}

				return res;
			}
			return "Can't find name...something is wrong";
		}


		/// <summary>
		/// Records a start tracking event and adds the guid, then downloads it. The finish handler
		/// runs on the main thread; it removes one instance of the guid, tracks the finish and
		/// raises OnItemDoneDownloading. A guid queued twice is removed once by each finishing job.
		/// </summary>
		public static void AddToDownloadQueue(string guid){
			Tracking.Track (Application.version, "DownloadAsset", "Start", guid);

			downloadQueue.Add (guid);
			var downloadJob = Catalog.DownloadAsset (guid); 
			downloadJob.mainThread = true;
			downloadJob.OnJobFinally += (OnDone) => {
				if (downloadQueue.Contains (guid)) {
					downloadQueue.Remove (guid);
					Tracking.Track (Application.version, "DownloadAsset", "Finish", guid);

					if (OnItemDoneDownloading != null) {
						OnItemDoneDownloading (guid);
					}
				}
			};
		}

		//Check if it is currently on the download queue
		public static bool IsOnDownloadQueue(string guid){
			if (downloadQueue.Contains (guid)) {
				return true;
			}
			return false;
		}

		//subCat, the category that should be searched, i.e Pants, Hair, Sweater...
		//callback returned list of guids that is formated [guid,isInstalled]
		//rigId, morph and other assets are rig specific
		private static void GetClothingHairGuids(Action<Dictionary<string, bool>> callBack, BradazaImplementationEnums.SubCategories subCat, string rigID, bool isHair){
			Dictionary<string,bool> guids = new Dictionary<string, bool> ();

			Dictionary<string, Dictionary<string, bool>> uniques = new Dictionary<string, Dictionary<string, bool>> ();
			List<string> rigIds = new List<string> { rigID };

			Catalog.SearchCatalogJob searchJob;

			if (isHair) {
				searchJob = Catalog.SearchForHair (rigID, clothingRegions [subCat]);
			} else {
				searchJob = Catalog.SearchForClothing (rigID, clothingRegions [subCat]);
			}

			searchJob.OnJobDoneMain += (Job a) => {
				if (a.wasSuccess != true) {
					Debug.LogError ("Failed to search assets");
					callBack (guids);
					return;
				}
				List<CatalogEntry> result = searchJob.GetResult ();
				for (int i = 0; i < result.Count; i++) {
					string g = result [i].Guid;
					string n = result [i].Name;
					ItemNames [g] = n;
					if(!string.IsNullOrEmpty(n) && n.Length > 3 && n.StartsWith("p__")){
						AssetPriceDictionary[g] = 1;
					}
					bool i_i = result [i].IsInstalled;

					string name = n.ToLower();

					// && binds tighter than ||, so this reads: Hair keeps names containing "hair",
					// Headwear keeps names without "hair", and every other subcategory keeps all
					// results. For example, "Wool Cap" stays under Headwear and is dropped under
					// Hair.
					if (subCat == BradazaImplementationEnums.SubCategories.Hair && name.Contains ("hair") || subCat == BradazaImplementationEnums.SubCategories.Headwear && !name.Contains ("hair") || (subCat != BradazaImplementationEnums.SubCategories.Hair && subCat != BradazaImplementationEnums.SubCategories.Headwear)) {
						// Mustaches and Beards share a region, so names containing "stach" go to
						// Mustaches and all other names go to Beards.
						if (subCat == BradazaImplementationEnums.SubCategories.Mustaches || subCat == BradazaImplementationEnums.SubCategories.Beards) {
							if (subCat == BradazaImplementationEnums.SubCategories.Mustaches && name.Contains ("stach")) {
								guids [g] = i_i;
							} else if (subCat == BradazaImplementationEnums.SubCategories.Beards && !name.Contains ("stach")) {
								guids [g] = i_i;
							}
						} else {
							guids [g] = i_i;
						}
					}
				}

				callBack (guids);
			};
		}

		//subCat, the category that should be searched, i.e Pants, Hair, Sweater...
		//callback returned list of guids that is formated [guid,isInstalled]
		//rigId, morph and other assets are rig specific
		public static void GetItemGUIDSInSubCategory(BradazaImplementationEnums.SubCategories subCat, Action<Dictionary<string,bool>> callBack, string rigID = "", string meshID = ""){
			string currentRigId;
			BradazaImplementationEnums.SubCategoryDriveType dType = BradazaImplementationEnums.GetSubCategoryDriveType (subCat);

			string catSring = subCat.ToString ().ToLower ();

			if (string.IsNullOrEmpty (rigID)) {
				currentRigId = ((AvatarItem)CurrentAvatarItem).BodyManager.BaseFigure.Rigs.GetItemAtIndex<RigItem>(0).BradazaGuid;
			} else {
				currentRigId = rigID;
			}

			string currentMeshId;
			if (string.IsNullOrEmpty(meshID)) {
				currentMeshId = ((AvatarItem)CurrentAvatarItem).BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0).BradazaGuid;
			} else {
				currentMeshId = meshID;
			}

			if (dType == BradazaImplementationEnums.SubCategoryDriveType.Morph) {
				Dictionary<string, bool> guids = new Dictionary<string, bool> ();
				// Morph lists always start with "None", the entry used for removal. Morph results
				// are all marked true whatever their install state. A failed search still returns
				// the "None" entry.
				guids["None"] = true;
				Catalog.SearchCatalogJob searchJob = Catalog.SearchForMorphables (currentRigId, currentMeshId, new List<string>{ subCat.ToString() });
				HashSet<string> matchedGuids = new HashSet<string> ();

				searchJob.OnJobFinally += (Job a) => {
					if (a.wasSuccess != true) {
						Debug.LogError("Failed to search morphs");
						Dispatcher.InvokeAsync (()=>{
							foreach (string s in matchedGuids) {
								guids[s] = true;
							}
							callBack(guids);
						});
						return;
					}
					List<CatalogEntry> result = searchJob.GetResult ();
					for (int i = 0; i < result.Count; i++) {
						string g = result [i].Guid;
						string n = result [i].Name;
						matchedGuids.Add (g);
						ItemNames [g] = n;
						if(!string.IsNullOrEmpty(n) && n.Length > 3 && n.StartsWith("p__")){
							AssetPriceDictionary[g] = 1;
						}
					}

					Dispatcher.InvokeAsync (()=>{
						foreach (string s in matchedGuids) {
							guids[s] = true;
						}
						callBack(guids);
					});
				};
			} else if (dType == BradazaImplementationEnums.SubCategoryDriveType.Clothing) {
				GetClothingHairGuids (callBack, subCat, currentRigId, false);
			} else if (dType == BradazaImplementationEnums.SubCategoryDriveType.Hair) {
				GetClothingHairGuids (callBack, subCat, currentRigId, true);
			} else if (dType == BradazaImplementationEnums.SubCategoryDriveType.Figure) {
				string currentRig = currentRigId;
				Dictionary<string,bool> guids = new Dictionary<string, bool> ();


				Dictionary<string, Dictionary<string, bool>> uniques = new Dictionary<string, Dictionary<string, bool>> ();

				Catalog.SearchCatalogJob searchJob = Catalog.SearchForFigures (currentRigId);
				searchJob.OnJobDoneMain += (Job _) => {
					List<CatalogEntry> result = searchJob.GetResult ();
					for (int i = 0; i < result.Count; i++) {
						string g = result [i].Guid;
						string n = result [i].Name;
						guids [g] = result[i].IsInstalled;
						ItemNames [g] = n;
						if(!string.IsNullOrEmpty(n) && n.Length > 3 && n.StartsWith("p__")){
							AssetPriceDictionary[g] = 1;
						}
					}
					callBack(guids);
				};
			} else if (dType == BradazaImplementationEnums.SubCategoryDriveType.Decal) {
				Dictionary<string,bool> guids = new Dictionary<string, bool> ();
				Dictionary<string, Dictionary<string, bool>> uniques = new Dictionary<string, Dictionary<string, bool>> ();
				bool isPiercing = false;

				// Subcategories with no decal regions answer at once with an empty dictionary.
				// A subcategory missing from decalRegions answers the same way.
				if (!decalRegions.ContainsKey (subCat) || decalRegions [subCat].Count < 1) {
					callBack (guids);
					return;
				}
				string meshG = currentMeshId;
				Catalog.SearchCatalogJob searchJob = Catalog.SearchForDecals (meshG, decalRegions [subCat]);

				searchJob.OnJobDoneMain += (Job a) => {
					if (a.wasSuccess != true) {
						Debug.LogError ("Failed to query decals aborting");
						callBack (guids);
						return;
					}

					List<CatalogEntry> result = searchJob.GetResult ();
					foreach (CatalogEntry i in result) {
						ItemNames[i.Guid] = i.Name;

						if(!string.IsNullOrEmpty(i.Name) && i.Name.Length > 3 && i.Name.StartsWith("p__")){
							AssetPriceDictionary[i.Guid] = 1;
						}

					}

					foreach (CatalogEntry i in result) {
						guids[i.Guid] = i.IsInstalled;
					}
					// Eyebrows are both decals and hair-style items. The hair search for the same
					// subcategory is merged in, and for a guid found by both, the hair result's
					// value wins.
					if (subCat == BradazaImplementationEnums.SubCategories.Eyebrows) {
						Action<Dictionary<string,bool>> action = (methodGuids) => {
							foreach (KeyValuePair<string,bool> kvp in methodGuids) {
								guids [kvp.Key] = kvp.Value;
							};

							Dispatcher.InvokeAsync(()=>{
								callBack(guids);
							});
						};
						GetClothingHairGuids(action,subCat,currentRigId,true);
					} else {
						Dispatcher.InvokeAsync(()=>{
						callBack(guids);
						});
					}
				};
			} else if (dType == BradazaImplementationEnums.SubCategoryDriveType.EyeColor) {
				// Eye colour has no catalog search; it returns only "None", and synchronously.
				Dictionary<string,bool> d = new Dictionary<string,bool>();
				d.Add("None",true);
				callBack(d);
			} else if(BradazaImplementationEnums.GetCategoryTypeFromSubType(subCat) == BradazaImplementationEnums.Categories.Share){
				if (subCat == BradazaImplementationEnums.SubCategories.Pose_Animation) {
					Dictionary<string, bool> d = new Dictionary<string, bool> ();
					List<string> ss = PoseHelper.poseHelperInstance.GetPoseHelperNames ();
					foreach (string s in ss) {
						d.Add (s, true);
					}
					callBack (d);
				} else if(subCat == BradazaImplementationEnums.SubCategories.Background) {
					Dictionary<string, bool> d = new Dictionary<string, bool> ();
					// "ReadyRoom_View" is listed first, only in the Ornaments_Art build. Add
					// throws if a background name repeats.
					if (BradazaImplementationDesktopUIControl.uiControl.compileType == MyAvatarsControl.CompileType.Ornaments_Art) {
						d.Add ("ReadyRoom_View", true);
					}
					foreach (string s in ShareBackgroundControl.GetBackgroundNames()) {
						d.Add (s, true);
					}
					callBack (d);
				}
			} else if (dType == BradazaImplementationEnums.SubCategoryDriveType.Collection) {
				string currentRig = currentRigId;
				Dictionary<string,bool> guids = new Dictionary<string, bool> ();

				Catalog.SearchCatalogJob searchJob = Catalog.SearchForCollectionItems (currentRigId);
				searchJob.OnJobDoneMain += (Job _) => {
					List<CatalogEntry> result = searchJob.GetResult ();
					for (int i = 0; i < result.Count; i++) {
						guids[result[i].Guid] = result[i].IsInstalled;
					}
					callBack(guids);
				};
			}else {
				callBack (new Dictionary<string, bool> ());
			}
		}

		private static BradazaImplementationEnums.SubCategories ZBiasToRegion(int _z){
			switch (_z){
			case 1:
				return BradazaImplementationEnums.SubCategories.Footwear;
			case 2:
				return BradazaImplementationEnums.SubCategories.Bottoms;
			case 3:
				return BradazaImplementationEnums.SubCategories.Arms;
			case 4:
				return BradazaImplementationEnums.SubCategories.Tops;
			case 5:
				return BradazaImplementationEnums.SubCategories.FacialHair;
			case 6:
				return BradazaImplementationEnums.SubCategories.Headwear;
			}
			return BradazaImplementationEnums.SubCategories.Unknown;
		}

		//Sports through avatar, if the character has ANY items in the list specified it'll return the asset guid
		//otheriwse it retursn none (none being the button useed to remove items such as eye color, hair color, etc)
		public static string CheckIfAvatarHasAnyItemsAlready_NoneReturn(List<string> guids, BradazaImplementationEnums.SubCategories subCat){
			string toReturn = "None";

			BradazaImplementationEnums.SubCategoryDriveType sCDT = BradazaImplementationEnums.GetSubCategoryDriveType (subCat);

			if (sCDT == BradazaImplementationEnums.SubCategoryDriveType.Clothing || sCDT == BradazaImplementationEnums.SubCategoryDriveType.Hair || sCDT == BradazaImplementationEnums.SubCategoryDriveType.Figure) {
				foreach (string guid in guids) {
					if (CurrentAvatarItem.CompoundManager.HasCompoundItem (guid)) {
						return guid;
					}
				}
				return toReturn;
			} else if (sCDT == BradazaImplementationEnums.SubCategoryDriveType.Morph) {
				foreach (string guid in guids) {
					if (CurrentAvatarItem.MorphableManager.GetAllMorphableItems ().Where (a => a.BradazaGuid == guid).FirstOrDefault () != null) {
						return guid;
					}
				}

				return toReturn;
			}else if (sCDT == BradazaImplementationEnums.SubCategoryDriveType.Decal) {
				DecalItem[] d = CurrentAvatarItem.gameObject.GetComponentsInChildren<DecalItem> ();
				foreach (DecalItem item in d) {
					// The list holds asset guids (as RemoveItemFromAvatar matches them); an instance id never matches.
					if (guids.Contains (item.BradazaGuid)) {
						return item.BradazaGuid;
					}
				}
				return toReturn;
			}else if(sCDT == BradazaImplementationEnums.SubCategoryDriveType.EyeColor){
				foreach (string guid in guids) {
					if (CurrentAvatarItem.GetEyeModifier().ModifiedItemGuid == guid) {
						return guid;
					}
				}
				// When no listed eye colour is applied, the eye modifier is reset to the default
				// as a side effect.
				CurrentAvatarItem.SetEyeModifier (EyeColorControl.GetDefaultEyeMod ());
				return toReturn;
			}else if(sCDT == BradazaImplementationEnums.SubCategoryDriveType.AnimationPose){
				string curPose = AnimationPoseControl.GetCurrentPoseAnimationUsed (CurrentAvatarItem.gameObject.GetComponent<Animator> ());
				if (guids.Contains (curPose)) {
					return curPose;
				}
				return toReturn;
			}

			return toReturn;
		}

		//String[] guids is simply the returned dictionary from GetItemGuidsInSubcategory(... ).keys
		public static string CheckIfAvatarHasAnyItemsAlready(string[] guids, BradazaImplementationEnums.SubCategories subCat){
			BradazaImplementationEnums.SubCategoryDriveType sCDT = BradazaImplementationEnums.GetSubCategoryDriveType (subCat);

			if (sCDT == BradazaImplementationEnums.SubCategoryDriveType.Clothing || sCDT == BradazaImplementationEnums.SubCategoryDriveType.Hair || sCDT == BradazaImplementationEnums.SubCategoryDriveType.Figure) {
				string toRet = guids[0];
				foreach (string guid in guids) {
					if (CurrentAvatarItem.CompoundManager.HasCompoundItem (guid)) {
						return guid;
					}
				}
				return toRet;
			} else if (sCDT == BradazaImplementationEnums.SubCategoryDriveType.Morph) {
				string toRet = guids[0];
				foreach (string guid in guids) {
					if (CurrentAvatarItem.MorphableManager.GetAllMorphableItems ().Where (a => a.BradazaGuid == guid).FirstOrDefault () != null) {
						return guid;
					}
				}

				return toRet;
			}else if (sCDT == BradazaImplementationEnums.SubCategoryDriveType.Decal) {
				DecalItem[] d = CurrentAvatarItem.gameObject.GetComponentsInChildren<DecalItem> ();
				foreach (DecalItem item in d) {
					//Check bradaza instance id and not guid
					if (guids.Contains (item.BradazaInstanceId)) {
							
						return item.BradazaInstanceId;
					}
				}
				return guids[0];
			}else if(sCDT == BradazaImplementationEnums.SubCategoryDriveType.EyeColor){
				foreach (string guid in guids) {
					if (CurrentAvatarItem.GetEyeModifier().ModifiedItemGuid == guid) {
						return guid;
					}
				}

				CurrentAvatarItem.SetEyeModifier (EyeColorControl.GetDefaultEyeMod ());
				return guids[0];
			}else if(sCDT == BradazaImplementationEnums.SubCategoryDriveType.AnimationPose){
				string curPose = AnimationPoseControl.GetCurrentPoseAnimationUsed (CurrentAvatarItem.gameObject.GetComponent<Animator> ());
				if (guids.Contains (curPose)) {
					return curPose;
				}
				return guids[0];
			}else if(sCDT == BradazaImplementationEnums.SubCategoryDriveType.Background){
				return ShareBackgroundControl.GetCurrentBackground();
			}

			return guids[0];
		}

		public static string GetCurrentAvatarGUID(){
			return ((AvatarItem)CurrentAvatarItem).BradazaGuid;
		}

		/// <summary>
		/// Ids containing "None" and shorter than 32 characters are handled before the cache check.
		/// Facial and body subcategories try a Resources sprite with that id as its name and fall
		/// back to NoneIcon; all other subcategories use NoneIcon. Eye-colour icons are not cached.
		/// Other ids come from the asset thumbnail, decoded on the main thread.
		/// </summary>
		public static void GetIcon(string itemGuid, BradazaImplementationEnums.SubCategories type, Action<Sprite> result){
			if (itemGuid.Contains ("None") && itemGuid.Length < 32) {
				//There is not a None guid for the spritite for some reason so check if it exists

				switch (type) {
				case BradazaImplementationEnums.SubCategories.EyeColor:
				case BradazaImplementationEnums.SubCategories.Nose:
				case BradazaImplementationEnums.SubCategories.Mouth:
				case BradazaImplementationEnums.SubCategories.Eyes:
				case BradazaImplementationEnums.SubCategories.Ears:
				case BradazaImplementationEnums.SubCategories.Head:
				case BradazaImplementationEnums.SubCategories.Physique:
					if (!TempIconCaching.ContainsKey (itemGuid)) {
						Sprite s = Resources.Load (itemGuid, typeof(Sprite)) as Sprite;
						if (s == null) {
							s = BradazaAppManager.NoneIcon;
						}
						TempIconCaching [itemGuid] = s;
					}
					result (TempIconCaching [itemGuid]);
					break;
				default:
					if (!TempIconCaching.ContainsKey (itemGuid)) {
						Sprite s = BradazaAppManager.NoneIcon;
						TempIconCaching [itemGuid] = s;
					}
					result (TempIconCaching [itemGuid]);
					break;
				}
			} else if (TempIconCaching.ContainsKey (itemGuid)) {
				result (TempIconCaching [itemGuid]);
			} else if (itemGuid == "Randomize") {
				TempIconCaching [itemGuid] = RandomizeIcon;
				if (result != null) {
					result (TempIconCaching [itemGuid]);
				}
			} else if(type == BradazaImplementationEnums.SubCategories.Background){
				if (itemGuid == "ReadyRoom_View") {
					TempIconCaching [itemGuid] = NoneIcon;
					if (result != null) {
						result (TempIconCaching [itemGuid]);
					}
				} else {
					Texture2D t = ShareBackgroundControl.GetBackgroundFromName(itemGuid);
					var spr1 = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100f);
					if (result != null) {
						result (spr1);
					}

					TempIconCaching [itemGuid] = spr1;
				}
			} else if(type == BradazaImplementationEnums.SubCategories.Pose_Animation){
				Texture2D t = PoseHelper.poseHelperInstance.GetIcon(itemGuid);
				var spr1 = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100f);
				if (result != null) {
					result (spr1);
				}
				TempIconCaching [itemGuid] = spr1;
			} else if(type == BradazaImplementationEnums.SubCategories.EyeColor){
				if (result != null) {
					result (EyeColorControl.GetEyeColorIcon(itemGuid));
				}
			} else {
				Bradaza.Shop.GetAssetInfo (itemGuid, (ig) => {
					Job spriteJob = new Job();
					spriteJob.name = "sprite:"+itemGuid;
					spriteJob.mainThread = true;
					// The sprite job finishes when AsyncIconRequest returns its sprite. result
					// then receives it, or null if the bytes could not be decoded.
					spriteJob.function = (Job _) => {
						AsyncIconRequest (ig.thumbnail_bytes, itemGuid, (Sprite args) => {
							spriteJob.CompleteWithSuccess();
							result(args);
						});

						return null;
					};
					MainQueue.Instance.Push(spriteJob);
				});
			}
		}

		/// <summary>
		/// Unlike the callback overload, this checks the cache first and treats only the exact id
		/// "None" as the empty icon. Remote thumbnails are decoded on the main thread and assigned
		/// when ready.
		/// </summary>
		public static void GetIcon(string itemGuid, Image image,BradazaImplementationEnums.SubCategories type){
			if (TempIconCaching.ContainsKey (itemGuid)) {
				image.sprite = TempIconCaching [itemGuid];
			} else if (itemGuid == "None") {
				TempIconCaching [itemGuid] = NoneIcon;
				if (image != null) {
					image.sprite = TempIconCaching [itemGuid];
				}
			} else if (itemGuid == "Randomize") {
				TempIconCaching [itemGuid] = RandomizeIcon;
				if (image != null) {
					image.sprite = TempIconCaching [itemGuid];
				}
			} else if(type == BradazaImplementationEnums.SubCategories.Background){
				if (itemGuid == "ReadyRoom_View") {
					TempIconCaching [itemGuid] = NoneIcon;
					if (image != null) {
						image.sprite = TempIconCaching [itemGuid];
					}
				} else {
					Texture2D t = ShareBackgroundControl.GetBackgroundFromName(itemGuid);
					var spr1 = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100f);
					if (image != null) {
						image.sprite = spr1;
					}

					TempIconCaching [itemGuid] = image.sprite;
				}
			} else if(type == BradazaImplementationEnums.SubCategories.Pose_Animation){
				Texture2D t = PoseHelper.poseHelperInstance.GetIcon(itemGuid);
				var spr1 = Sprite.Create (t, new Rect (0, 0, t.width, t.height), new Vector2 (0.5f, 0.5f), 100f);
				if (image != null) {
					image.sprite = spr1;
				}
				TempIconCaching [itemGuid] = image.sprite;
			} else if(type == BradazaImplementationEnums.SubCategories.EyeColor){
				if (image != null) {
					image.sprite = EyeColorControl.GetEyeColorIcon (itemGuid);
				}
			} else {
				Bradaza.Shop.GetAssetInfo (itemGuid, (ig) => {
					Dispatcher.InvokeAsync((Action)(() => {
						AsyncIconRequest (ig.thumbnail_bytes, itemGuid, (Sprite result) => {
							image.sprite = result;
						});
					}));
				});
			}
		}

		/// <summary>
		/// Decodes thumbnail bytes into a sprite and caches it under itemGuid. Missing bytes
		/// (length 1 or less) or a failed decode give spriteResult a null sprite and cache nothing.
		/// </summary>
		private static void AsyncIconRequest(byte[] bytes, string itemGuid, Action<Sprite> spriteResult){
			Texture2D texture = new Texture2D (2, 2, TextureFormat.RGB24, true);
			Sprite spr = null;
			if (bytes != null && bytes.Length > 1) {
				bool loaded = texture.LoadImage (bytes);
				if (loaded) {
					texture.name = "BradazaAppManager:Icon:" + itemGuid;

					int preferredSizeForSlabIcon = FeatureDetection.GetPreferredSlabIconSize ();
					// Wider images are scaled to a square of the preferred size. For example, 512
					// wide with a preferred size of 128 becomes 128x128. The original texture is
					// destroyed only if scaling produced a result.
					if (texture.width > preferredSizeForSlabIcon) {
						Texture2D scaled = TextureUtilities.QuickScale (texture, preferredSizeForSlabIcon, preferredSizeForSlabIcon, TextureFormat.RGB24, false);
						if (scaled != null) {
							GameObject.Destroy (texture);
							texture = scaled;
						}
					}

					if (FeatureDetection.SupportsRuntimeCompression ()) {
						// Apply(true, true) rebuilds mipmaps and releases the CPU copy, so the
						// texture cannot be read back after this.
						texture.Compress (true);
						texture.Apply (true, true);
					} else {
						texture.Apply (true, true);
					}

					spr = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f), 100f);
					TempIconCaching [itemGuid] = spr;
				}
			}
			if (spriteResult != null) {
				spriteResult (spr);
			}
		}
		#endregion
		#endregion
	}

}
