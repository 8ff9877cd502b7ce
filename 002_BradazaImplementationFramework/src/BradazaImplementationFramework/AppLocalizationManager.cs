/*
 * Holds the app's UI strings for each language and tracks which language is current. A web fetch
 * parses JSON into a static list of LocalContainer records. Blank strings in each record are then
 * filled from the first record, and one record is kept as the current language. The first read of
 * LocalContainer picks the current record from the ID saved in PlayerPrefs, or from the built-in
 * default ID, and every switch writes the chosen ID back to PlayerPrefs. All state is static and
 * shared by every caller. Reading LocalContainer or calling SwitchLanguage before a fetch has
 * filled the list throws, because the fallback indexes the first record.
 */
using Bradaza;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;


using Object = UnityEngine.Object;

namespace BradazaImplementationFramework
{
    public static class AppLocalizationManager
    {
        /// <summary>
        /// ID of the current language, starting at a built-in default that is used when PlayerPrefs
        /// holds no saved ID; only SwitchLanguage changes it. ReplaceMissingTranslationsWithEnglish
        /// compares against its own copy of the same literal, not this field, so editing one leaves
        /// the other as it was.
        /// </summary>
        private static string SelectedLanguageId = "4d12a099-8e03-4099-b424-b8e227ff8804";

        /// <summary>
        /// PlayerPrefs key under which the LocalContainer setter stores the current ID; the getter
        /// reads it back on first access, so a choice carries over to the next app session.
        /// </summary>
        private static string PlayerPrefsLanguageKey = "LanguageKey";

        public delegate void LanguageSwitched();
        /// <summary>
        /// Raised at the end of every SwitchLanguage call, including the one triggered by the first
        /// read of LocalContainer; handlers stay referenced by this static event until they are
        /// removed.
        /// </summary>
        public static event LanguageSwitched OnLanguageSwitched;

        public delegate void DownloadDone();
        /// <summary>
        /// Raised by FetchLanguageContainersFromWeb just before Done(true), after the list is
        /// filled and, when no language was current yet, after OnLanguageSwitched.
        /// </summary>
        public static event DownloadDone OnDownloadDone;

        /// <summary>
        /// Current language record, null until the first SwitchLanguage; callers should go through
        /// the LocalContainer property, which fills it on demand.
        /// </summary>
        private static LocalContainer _localContainer;

        /// <summary>
        /// Records from the last successful fetch, in the order the JSON listed them. Index 0
        /// matters: SwitchLanguage falls back to it for an unknown ID, and the blank-string fill
        /// copies from it.
        /// </summary>
        private static List<LocalContainer> localContainers = new List<LocalContainer>();

        public static LocalContainer LocalContainer {
            get
            {
                // On first read the saved ID wins over SelectedLanguageId; either way
                // SwitchLanguage assigns the field through the private setter below, so the return
                // sees the chosen record.
                if(_localContainer == null)
                {
                    if (PlayerPrefs.HasKey(PlayerPrefsLanguageKey))
                    {
                        SwitchLanguage(PlayerPrefs.GetString(PlayerPrefsLanguageKey));
                    }
                    else
                    {
                        SwitchLanguage(SelectedLanguageId);
                    }
                }

                return _localContainer;
            }
            // Persists before assigning: each switch writes the ID and calls PlayerPrefs.Save at
            // once. A null value throws at value.ID before anything is stored.
            private set
            {
                Debug.Log("Saving ID: " + value.ID);
                PlayerPrefs.SetString(PlayerPrefsLanguageKey, value.ID);
                PlayerPrefs.Save();
                _localContainer = value; 
            }
        }

        /// <summary>
        /// Returns the field, not LocalContainer.ID, so it never triggers a switch; before any
        /// SwitchLanguage it reports the built-in default even when PlayerPrefs holds a different
        /// saved ID.
        /// </summary>
        public static string GetCurrentLanguageID()
        {
            return SelectedLanguageId;
        }

        /// <summary>
        /// Maps container ID to its display name. Dictionary.Add throws if two containers share an
        /// ID; a fetch replaces the list, so a second fetch (a scene loaded again) does not.
        /// </summary>
        public static Dictionary<string, string> GetLanguageOptions()
        {
            Dictionary<string, string> Output = new Dictionary<string, string>();

            // Before any successful fetch the list is empty and the result is an empty dictionary.
            foreach(LocalContainer container in localContainers)
            {
                Output.Add(container.ID, container.Language);
            }

            return Output;
        }

        /// <summary>
        /// Done(true) means the request had no error and its body held at least one language; an
        /// empty or unparsable body, or one with no language, reports false. OnDownloadDone fires
        /// only on success and always before Done. A successful download replaces the containers of
        /// an earlier one.
        /// </summary>
        public static void FetchLanguageContainersFromWeb(Action<bool> Done)
        {
            // The request URL is BaseURL, then the fixed localization path, then the app ID from
            // Bradaza.Auth, joined as plain strings with nothing escaped or trimmed.
            string URL = BradazaAppManager.BaseURL + "/vdot/v1/app/localization/" + Bradaza.Auth.GetAppId();
            WWW www = new WWW(URL);
            // All result handling, including every Done call, happens inside the callback given to
            // WaitControl.WaitForWeb.
            WaitControl.WaitForWeb(www, delegate {
                if (string.IsNullOrEmpty(www.error))
                {

                    // When text is null the parse block is skipped and control falls through to
                    // OnDownloadDone and Done(true), with the list as it was.
                    if (www.text != null)
                    {
                        string text = www.text;
                        LocalContainerHolder holder = null;
                        // JsonUtility expects an object holding a languages array; a parse
                        // exception is logged and leaves holder null, which the check below turns
                        // into Done(false).
                        try { holder = JsonUtility.FromJson<LocalContainerHolder>(text); } catch (Exception e) { Debug.LogException(e); }
                        // An empty or unparsable body, or one with no language, fails the fetch and
                        // keeps the containers already there.
                        if (holder == null || holder.languages == null || holder.languages.Count == 0) { Done(false); return; }
                        localContainers.Clear();
                        // Records are copied in JSON order, and that order decides which record
                        // sits at index 0 for both fallbacks.
                        foreach (LocalContainer container in holder.languages)
                        {
                            localContainers.Add(container);
                        }

                        // Must run after the list is filled and before the read below, so the
                        // record picked as current already has its blanks filled.
                        ReplaceMissingTranslationsWithEnglish();

                        // Read only for its side effect. On the first fetch _localContainer is
                        // null, so this runs SwitchLanguage, which saves the ID and raises
                        // OnLanguageSwitched before OnDownloadDone. On later fetches the field is
                        // already set, so no switch happens and it keeps the record object from
                        // the earlier list until SwitchLanguage is called.
                        LocalContainer container2 = LocalContainer;


                    }
                    if (OnDownloadDone != null)
                        OnDownloadDone();
                    Done(true);
                }
                else
                {

                    Done(false);
                }
            });

        }

        /// <summary>
        /// Fills every null or empty public property of each record from the same property of
        /// localContainers[0], skipping the record whose ID equals the literal below. Example: with
        /// records [A, B] and B.Login empty, B.Login becomes A.Login; if A.Login is empty too,
        /// B.Login stays empty. ID and Language are public properties as well, so a record with a
        /// blank ID or name receives A's. The only caller runs after the list was checked to hold
        /// at least one record.
        /// </summary>
        private static void ReplaceMissingTranslationsWithEnglish()
        {
            // Properties of the source record's type, searched by name below for each property of
            // the record being filled.
            PropertyInfo[] properties = localContainers[0].GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (LocalContainer container in localContainers)
            {
                // Compared with its own literal rather than SelectedLanguageId, so the current
                // selection does not change which record is skipped.
                if(container.ID != "4d12a099-8e03-4099-b424-b8e227ff8804")
                {
                    PropertyInfo[] propertyInfos = container.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

                    for (int i = 0; i < propertyInfos.Length; i++)
                    {
                        PropertyInfo info = propertyInfos[i];
                        object value = info.GetValue(container, null);

                        // ToString on a string value returns that string, so this catches both
                        // null and ""; whitespace-only text counts as present and is kept.
                        if (value == null || string.IsNullOrEmpty(value.ToString()))
                        {
                            // Every record is a LocalContainer, so the lookup by name always finds
                            // a match in properties. The value is read from the first record at
                            // this moment; when the first record itself is not skipped, filling it
                            // from itself changes nothing.
                            info.SetValue(container, properties.Where(a => a.Name == info.Name).FirstOrDefault().GetValue(localContainers[0], null), null);
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Scans the whole list with no early exit, so when two records share an ID the last one
        /// wins; an ID with no match, or null, selects localContainers[0]. Example: with list [A
        /// (id "a"), B (id "b")], SwitchLanguage("x") selects A and stores "a" both in PlayerPrefs
        /// and in SelectedLanguageId. An empty list throws ArgumentOutOfRangeException at the
        /// fallback.
        /// </summary>
        public static void SwitchLanguage(string id)
        {
            LocalContainer container2 = null;
            foreach (LocalContainer container in localContainers)
            {
                
                if (container.ID == id)
                    container2 = container;
            }

            if (container2 == null)
                container2 = localContainers[0];
            
            // Goes through the private setter, which saves the ID to PlayerPrefs before the field
            // is assigned.
            LocalContainer = container2;

            // Set after the setter so GetCurrentLanguageID reports the record actually chosen,
            // which differs from id when the fallback was used.
            SelectedLanguageId = LocalContainer.ID;

            // Raised on every call, even when the chosen record was already current.
            if (OnLanguageSwitched != null)
                OnLanguageSwitched();
        }

    }

    /// <summary>
    /// Root object of the fetched JSON; JsonUtility needs [Serializable] here and on LocalContainer
    /// to build the languages list.
    /// </summary>
    [Serializable]
    public class LocalContainerHolder
    {
        /// <summary>
        /// The field name is the JSON key; a body without it, or with an empty array, fails the
        /// check in the fetch.
        /// </summary>
        public List<LocalContainer> languages;
    }

    /// <summary>
    /// One language's UI strings. JsonUtility fills the private [SerializeField] fields by field
    /// name, so each JSON key is a field name. Callers read the public properties, and in the code
    /// shown only the fill in AppLocalizationManager uses the private setters, through
    /// PropertyInfo.SetValue.
    /// </summary>
    [Serializable]
    public class LocalContainer
    {
        /// <summary>
        /// Display name; GetLanguageOptions pairs it with ID as the dictionary value.
        /// </summary>
        [SerializeField] string language;
        public string Language {
            get
            {
                return language;
            }
            private set
            {
                language = value;
            }
        }
        /// <summary>
        /// Matched by SwitchLanguage and stored in PlayerPrefs; a blank ID is filled from the first
        /// record like any other string.
        /// </summary>
        [SerializeField] string id;
        public string ID
        {
            get
            {
                return id;
            }
            private set
            {
                id = value;
            }
        }
        /// <summary>
        /// A key missing from the JSON or sent as "" leaves this blank, and the fill then copies
        /// the first record's text, except in the record with the skipped ID; the same holds for
        /// every string below.
        /// </summary>
        [SerializeField] string login;
        public string Login {
            get
            {
                return login;
            }
            private set
            {
                login = value;
            }
        }
        [SerializeField] string forgotPassword;
        public string ForgotPassword
        {
            get
            {
                return forgotPassword;
            }
            private set
            {
                forgotPassword = value;
            }
        }
        [SerializeField] string createAccount;
        public string CreateAccount
        {
            get
            {
                return createAccount;
            }
            private set
            {
                createAccount = value;
            }
        }
        [SerializeField] string email;
        public string Email
        {
            get
            {
                return email;
            }
            private set
            {
                email = value;
            }
        }
        [SerializeField] string password;
        public string Password
        {
            get
            {
                return password;
            }
            private set
            {
                password = value;
            }
        }
        [SerializeField] string saveYourChanges;
        public string SaveYourChanges
        {
            get
            {
                return saveYourChanges;
            }
            private set
            {
                saveYourChanges = value;
            }
        }
        [SerializeField] string doYouWantToSaveYourChangesBeforeClosing;
        public string DoYouWantToSaveYourChangesBeforeClosing
        {
            get
            {
                return doYouWantToSaveYourChangesBeforeClosing;
            }
            private set
            {
                doYouWantToSaveYourChangesBeforeClosing = value;
            }
        }
        [SerializeField] string cancel;
        public string Cancel
        {
            get
            {
                return cancel;
            }
            private set
            {
                cancel = value;
            }
        }
        [SerializeField] string dontSave;
        public string DontSave
        {
            get
            {
                return dontSave;
            }
            private set
            {
                dontSave = value;
            }
        }
        [SerializeField] string save;
        public string Save
        {
            get
            {
                return save;
            }
            private set
            {
                save = value;
            }
        }
        [SerializeField] string username;
        public string Username
        {
            get
            {
                return username;
            }
            private set
            {
                username = value;
            }
        }
        [SerializeField] string signUp;
        public string SignUp
        {
            get
            {
                return signUp;
            }
            private set
            {
                signUp = value;
            }
        }
        [SerializeField] string reset;
        public string Reset
        {
            get
            {
                return reset;
            }
            private set
            {
                reset = value;
            }
        }
        [SerializeField] string enterYourEmailAddressAndReceiveALinkToResetYourPassword;
        public string EnterYourEmailAddressAndReceiveALinkToResetYourPassword
        {
            get
            {
                return enterYourEmailAddressAndReceiveALinkToResetYourPassword;
            }
            private set
            {
                enterYourEmailAddressAndReceiveALinkToResetYourPassword = value;
            }
        }
        [SerializeField] string success;
        public string Success
        {
            get
            {
                return success;
            }
            private set
            {
                success = value;
            }
        }
        [SerializeField] string error;
        public string Error
        {
            get
            {
                return error;
            }
            private set
            {
                error = value;
            }
        }
        [SerializeField] string select;
        public string Select
        {
            get
            {
                return select;
            }
            private set
            {
                select = value;
            }
        }
        [SerializeField] string areYouSureYouWantToLogout;
        public string AreYouSureYouWantToLogout
        {
            get
            {
                return areYouSureYouWantToLogout;
            }
            private set
            {
                areYouSureYouWantToLogout = value;
            }
        }
        [SerializeField] string logout;
        public string Logout
        {
            get
            {
                return logout;
            }
            private set
            {
                logout = value;
            }
        }
        [SerializeField] string autoSpin;
        public string AutoSpin
        {
            get
            {
                return autoSpin;
            }
            private set
            {
                autoSpin = value;
            }
        }
        [SerializeField] string poweredBy;
        public string PoweredBy
        {
            get
            {
                return poweredBy;
            }
            private set
            {
                poweredBy = value;
            }
        }
        [SerializeField] string delete;
        public string Delete
        {
            get
            {
                return delete;
            }
            private set
            {
                delete = value;
            }
        }
        [SerializeField] string newAvatar;
        public string NewAvatar
        {
            get
            {
                return newAvatar;
            }
            private set
            {
                newAvatar = value;
            }
        }
        [SerializeField] string physique;
        public string Physique
        {
            get
            {
                return physique;
            }
            private set
            {
                physique = value;
            }
        }
        [SerializeField] string eyes;
        public string Eyes
        {
            get
            {
                return eyes;
            }
            private set
            {
                eyes = value;
            }
        }
        [SerializeField] string nose;
        public string Nose
        {
            get
            {
                return nose;
            }
            private set
            {
                nose = value;
            }
        }
        [SerializeField] string mouth;
        public string Mouth
        {
            get
            {
                return mouth;
            }
            private set
            {
                mouth = value;
            }
        }
        [SerializeField] string ears;
        public string Ears
        {
            get
            {
                return ears;
            }
            private set
            {
                ears = value;
            }
        }
        [SerializeField] string head;
        public string Head
        {
            get
            {
                return head;
            }
            private set
            {
                head = value;
            }
        }
        [SerializeField] string skin;
        public string Skin
        {
            get
            {
                return skin;
            }
            private set
            {
                skin = value;
            }
        }
        [SerializeField] string tattoos;
        public string Tattoos
        {
            get
            {
                return tattoos;
            }
            private set
            {
                tattoos = value;
            }
        }
        [SerializeField] string makeup;
        public string Makeup
        {
            get
            {
                return makeup;
            }
            private set
            {
                makeup = value;
            }
        }
        [SerializeField] string eyeColor;
        public string EyeColor
        {
            get
            {
                return eyeColor;
            }
            private set
            {
                eyeColor = value;
            }
        }
        [SerializeField] string headwear;
        public string Headwear
        {
            get
            {
                return headwear;
            }
            private set
            {
                headwear = value;
            }
        }
        [SerializeField] string hair;
        public string Hair
        {
            get
            {
                return hair;
            }
            private set
            {
                hair = value;
            }
        }
        [SerializeField] string tops;
        public string Tops
        {
            get
            {
                return tops;
            }
            private set
            {
                tops = value;
            }
        }
        [SerializeField] string arms;
        public string Arms
        {
            get
            {
                return arms;
            }
            private set
            {
                arms = value;
            }
        }
        /// <summary>
        /// The JSON key is the lowercase field name facialhair, since JsonUtility matches on the
        /// field and not on the property name FacialHair.
        /// </summary>
        [SerializeField] string facialhair;
        public string FacialHair
        {
            get
            {
                return facialhair;
            }
            private set
            {
                facialhair = value;
            }
        }
        [SerializeField] string facewear;
        public string Facewear
        {
            get
            {
                return facewear;
            }
            private set
            {
                facewear = value;
            }
        }
        [SerializeField] string bottoms;
        public string Bottoms
        {
            get
            {
                return bottoms;
            }
            private set
            {
                bottoms = value;
            }
        }
        [SerializeField] string footwear;
        public string Footwear
        {
            get
            {
                return footwear;
            }
            private set
            {
                footwear = value;
            }
        }
        [SerializeField] string ageGate;
        public string AgeGate
        {
            get
            {
                return ageGate;
            }
            private set
            {
                ageGate = value;
            }
        }
        [SerializeField] string privacyPolicyTitle;
        public string PrivacyPolicyTitle
        {
            get
            {
                return privacyPolicyTitle;
            }
            private set
            {
                privacyPolicyTitle = value;
            }
        }
        [SerializeField] string privacyPolicyText;
        public string PrivacyPolicyText
        {
            get
            {
                return privacyPolicyText;
            }
            private set
            {
                privacyPolicyText = value;
            }
        }
        /// <summary>
        /// The JSON key is contentInstall, the field name, not the property name
        /// ContentInstallText.
        /// </summary>
        [SerializeField] string contentInstall;
        public string ContentInstallText
        {
            get
            {
                return contentInstall;
            }
            private set
            {
                contentInstall = value;
            }
        }
        [SerializeField] string avatarCreatorTitle;
        public string AvatarCreatorTitle
        {
            get
            {
                return avatarCreatorTitle;
            }
            private set
            {
                avatarCreatorTitle = value;
            }
        }
        [SerializeField] string invalidEmailOrPassword;
        public string InvalidEmailOrPassword
        {
            get
            {
                return invalidEmailOrPassword;
            }
            private set
            {
                invalidEmailOrPassword = value;
            }
        }
        [SerializeField] string emailAddressAlreadyInUse;
        public string EmailAddressAlreadyInUse
        {
            get
            {
                return emailAddressAlreadyInUse;
            }
            private set
            {
                emailAddressAlreadyInUse = value;
            }
        }
        [SerializeField] string invalidFormat;
        public string InvalidFormat
        {
            get
            {
                return invalidFormat;
            }
            private set
            {
                invalidFormat = value;
            }
        }
        [SerializeField] string emailNotRegistered;
        public string EmailNotRegistered
        {
            get
            {
                return emailNotRegistered;
            }
            private set
            {
                emailNotRegistered = value;
            }
        }
        [SerializeField] string unknownError;
        public string UnknownError
        {
            get
            {
                return unknownError;
            }
            private set
            {
                unknownError = value;
            }
        }
        [SerializeField] string emojiCreator;
        public string EmojiCreator
        {
            get
            {
                return emojiCreator;
            }
            private set
            {
                emojiCreator = value;
            }
        }
        [SerializeField] string selectEmojiStyle;
        public string SelectEmojiStyle
        {
            get
            {
                return selectEmojiStyle;
            }
            private set
            {
                selectEmojiStyle = value;
            }
        }
        [SerializeField] string eyebrows;
        public string Eyebrows
        {
            get
            {
                return eyebrows;
            }
            private set
            {
                eyebrows = value;
            }
        }
        [SerializeField] string accessories;
        public string Accessories
        {
            get
            {
                return accessories;
            }
            private set
            {
                accessories = value;
            }
        }
        [SerializeField] string deleteAvatarQuestion;
        public string DeleteAvatarQuestion
        {
            get
            {
                return deleteAvatarQuestion;
            }
            private set
            {
                deleteAvatarQuestion = value;
            }
        }
        [SerializeField] string deleteAvatar;
        public string DeleteAvatar
        {
            get
            {
                return deleteAvatar;
            }
            private set
            {
                deleteAvatar = value;
            }
        }
        [SerializeField] string areYouSureYouWantToDeleteThisAvatar;
        public string AreYouSureYouWantToDeleteThisAvatar
        {
            get
            {
                return areYouSureYouWantToDeleteThisAvatar;
            }
            private set
            {
                areYouSureYouWantToDeleteThisAvatar = value;
            }
        }
        [SerializeField] string buyThisItem;
        public string BuyThisItem
        {
            get
            {
                return buyThisItem;
            }
            private set
            {
                buyThisItem = value;
            }
        }
        [SerializeField] string buy;
        public string Buy
        {
            get
            {
                return buy;
            }
            private set
            {
                buy = value;
            }
        }
        [SerializeField] string purchasing;
        public string Purchasing
        {
            get
            {
                return purchasing;
            }
            private set
            {
                purchasing = value;
            }
        }
        [SerializeField] string okay;
        public string Okay
        {
            get
            {
                return okay;
            }
            private set
            {
                okay = value;
            }
        }
        [SerializeField] string home;
        public string Home
        {
            get
            {
                return home;
            }
            private set
            {
                home = value;
            }
        }
        [SerializeField] string purchaseComplete;
        public string PurchaseComplete
        {
            get
            {
                return purchaseComplete;
            }
            private set
            {
                purchaseComplete = value;
            }
        }
        [SerializeField] string purchaseFailed;
        public string PurchaseFailed
        {
            get
            {
                return purchaseFailed;
            }
            private set
            {
                purchaseFailed = value;
            }
        }
        [SerializeField] string visualQuality;
        public string VisualQuality
        {
            get
            {
                return visualQuality;
            }
            private set
            {
                visualQuality = value;
            }
        }
        [SerializeField] string low;
        public string Low
        {
            get
            {
                return low;
            }
            private set
            {
                low = value;
            }
        }
        [SerializeField] string high;
        public string High
        {
            get
            {
                return high;
            }
            private set
            {
                high = value;
            }
        }
        [SerializeField] string refreshStore;
        public string RefreshStore
        {
            get
            {
                return refreshStore;
            }
            private set
            {
                refreshStore = value;
            }
        }
        [SerializeField] string close;
        public string Close
        {
            get
            {
                return close;
            }
            private set
            {
                close = value;
            }
        }
        [SerializeField] string resetStore;
        public string ResetStore
        {
            get
            {
                return resetStore;
            }
            private set
            {
                resetStore = value;
            }
        }
        [SerializeField] string languageSelect;
        public string LanguageSelect
        {
            get
            {
                return languageSelect;
            }
            private set
            {
                languageSelect = value;
            }
        }
        [SerializeField] string complete;
        public string Complete
        {
            get
            {
                return complete;
            }
            private set
            {
                complete = value;
            }
        }
        [SerializeField] string fail;
        public string Fail
        {
            get
            {
                return fail;
            }
            private set
            {
                fail = value;
            }
        }
        [SerializeField] string store;
        public string Store
        {
            get
            {
                return store;
            }
            private set
            {
                store = value;
            }
        }
        [SerializeField] string fullFace;
        public string FullFace
        {
            get
            {
                return fullFace;
            }
            private set
            {
                fullFace = value;
            }
        }
        [SerializeField] string scars;
        public string Scars
        {
            get
            {
                return scars;
            }
            private set
            {
                scars = value;
            }
        }
        [SerializeField] string nailPolish;
        public string NailPolish
        {
            get
            {
                return nailPolish;
            }
            private set
            {
                nailPolish = value;
            }
        }
        [SerializeField] string marks;
        public string Marks
        {
            get
            {
                return marks;
            }
            private set
            {
                marks = value;
            }
        }
        [SerializeField] string eyeShadow;
        public string EyeShadow
        {
            get
            {
                return eyeShadow;
            }
            private set
            {
                eyeShadow = value;
            }
        }
        [SerializeField] string eyeLiner;
        public string EyeLiner
        {
            get
            {
                return eyeLiner;
            }
            private set
            {
                eyeLiner = value;
            }
        }
        [SerializeField] string cheeks;
        public string Cheeks
        {
            get
            {
                return cheeks;
            }
            private set
            {
                cheeks = value;
            }
        }
        [SerializeField] string lips;
        public string Lips
        {
            get
            {
                return lips;
            }
            private set
            {
                lips = value;
            }
        }
        [SerializeField] string blush;
        public string Blush
        {
            get
            {
                return blush;
            }
            private set
            {
                blush = value;
            }
        }
        [SerializeField] string intro;
        public string Intro
        {
            get
            {
                return intro;
            }
            private set
            {
                intro = value;
            }
        }
        /// <summary>
        /// A new string needs both a [SerializeField] field, for JsonUtility, and a public property
        /// with a setter, for the fill: GetProperties does not list a field without a property, and
        /// SetValue on a property without a setter throws when the value is blank.
        /// </summary>
        [SerializeField] string premiumDialog;
        public string PremiumDialog
        {
            get
            {
                return premiumDialog;
            }
            private set
            {
                premiumDialog = value;
            }
        }
    }

}
