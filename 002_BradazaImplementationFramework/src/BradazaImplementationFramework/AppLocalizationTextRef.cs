/*
 * Keeps Unity UI Text labels in step with the language held by AppLocalizationManager and drives a
 * dropdown for picking that language. While the component is enabled it listens to two static
 * manager events and to the dropdown's change event. When the download-done event fires, it
 * rebuilds the dropdown rows from the manager's language options and records which key each row
 * index stands for. Picking a row passes that key to SwitchLanguage, and the language-switched
 * event copies the current strings from LocalContainer into every Text in the arrays. A static
 * helper cuts long text into chunks of about 16000 characters at newline boundaries.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace BradazaImplementationFramework{
    /// <summary>
    /// Each public Text array is a group of labels that all show the same localized string, filled
    /// in on every language switch. Every element must be a live Text, because the update loop sets
    /// item.text on each one without a null check.
    /// </summary>
    public class AppLocalizationTextRef : MonoBehaviour{
        // Purposely left capitalized since these are what the VIT languages are based on.
        public Text[] Login;
        public Text[] ForgotPassword;
        public Text[] CreateAccount;
        public Text[] Email;
        public Text[] Password;
        public Text[] SaveYourChanges;
        public Text[] DoYouWantToSaveYourChangesBeforeClosing;
        public Text[] Cancel;
        public Text[] DontSave;
        public Text[] Save;
        public Text[] Username;
        public Text[] SignUp;
        public Text[] Reset;
        public Text[] EnterYourEmailAddressAndReceiveALinkToResetYourPassword;
        public Text[] Success;
        public Text[] Error;
        public Text[] Select;
        public Text[] AreYouSureYouWantToLogout;
        public Text[] Logout;
        public Text[] AutoSpin;
        public Text[] Poweredby;
        public Text[] Delete;
        public Text[] AgeGate;
        public Text[] PrivacyPolicyTitle;
        public Text[] PrivacyPolicyText;
        public Text[] ContentInstall;
        public Text[] AvatarCreatorTitle;
        public Text[] EmojiCreator;
        public Text[] SelectEmojiStyle;
        public Text[] Eyebrows;
        public Text[] DeleteAvatarQuestion;
        public Text[] DeleteAvatar;
        public Text[] AreYouSureYouWantToDeleteThisAvatar;
        public Text[] BuyThisItem;
        public Text[] Buy;
        public Text[] Purchasing;
        public Text[] Okay;
        public Text[] Home;
        public Text[] PurchaseComplete;
        public Text[] PurchaseFailed;
        public Text[] VisualQuality;
        public Text[] Low;
        public Text[] High;
        public Text[] RefreshStore;
        public Text[] Close;
        public Text[] ResetStore;
        public Text[] LanguageSelect;
        public Text[] Complete;
        public Text[] Fail;
        public Text[] Store;
        public Text[] Intro;
        public Text[] PremiumDialog;

        /// <summary>
        /// Must be assigned before the component is enabled, since OnEnable and OnDisable add and
        /// remove the listener on it directly.
        /// </summary>
        public Dropdown LanguageSelectionDropdown;
        /// <summary>
        /// Maps a dropdown row index to the language key from GetLanguageOptions. It is rebuilt in
        /// the download-done handler in the same order as the dropdown rows, so
        /// DropdownOptionChanged expects it to be filled and to hold the chosen index.
        /// </summary>
        public Dictionary<int,string> OptionToGuid = new Dictionary<int, string>();

        private bool LanguageSelectionOn;

        /// <summary>
        /// Set to true only around the code that assigns the dropdown value, so that assignment is
        /// not treated as a user choice.
        /// </summary>
        private bool internalSet = false;
        /// <summary>
        /// The manager events are static, so they keep their subscribers after this object is
        /// disabled or destroyed; the matching unsubscribes in OnDisable stop a disabled component
        /// from being called.
        /// </summary>
        void OnEnable(){
            AppLocalizationManager.OnLanguageSwitched += AppLocalizationManager_OnLanguageSwitched;
            AppLocalizationManager.OnDownloadDone += AppLocalizationManager_OnDownloadDone;
            LanguageSelectionDropdown.onValueChanged.AddListener(DropdownOptionChanged);
        }
        void OnDisable(){
            AppLocalizationManager.OnLanguageSwitched -= AppLocalizationManager_OnLanguageSwitched;
            AppLocalizationManager.OnDownloadDone -= AppLocalizationManager_OnDownloadDone;
            LanguageSelectionDropdown.onValueChanged.RemoveListener(DropdownOptionChanged);
        }
        /// <summary>
        /// A user pick sends the language key stored for that row to the manager. A change made
        /// while internalSet is true is ignored, which stops the download handler's own selection
        /// from calling SwitchLanguage again.
        /// </summary>
        public void DropdownOptionChanged(int value){
            if (!internalSet){
                AppLocalizationManager.SwitchLanguage(OptionToGuid[value]);
            }
        }
        /// <summary>
        /// Rebuilds the dropdown from the manager's options and selects the current language. Both
        /// the map and the dropdown are cleared first so the indices start again at 0. The map and
        /// the label list are filled in one loop over the same dictionary, so row i shows the value
        /// whose key is OptionToGuid[i]. For example, with options {"a":"English","b":"French"} and
        /// current ID "b", the rows are English and French, the map is {0:"a",1:"b"}, and row 1 is
        /// selected.
        /// </summary>
        private void AppLocalizationManager_OnDownloadDone(){
            OptionToGuid.Clear();
            LanguageSelectionDropdown.ClearOptions();
            int index = 0;
            List<string> Optionss = new List<string>();
            Dictionary<string,string> languageOptions = AppLocalizationManager.GetLanguageOptions();
            // Stays 0 if no key equals the current language ID, so the first row is selected in
            // that case.
            int trueCurrentLangIndex = 0;
            foreach(var option in languageOptions){
                OptionToGuid.Add(index,option.Key);
                Optionss.Add(option.Value);
                if(AppLocalizationManager.GetCurrentLanguageID() == option.Key){
                    trueCurrentLangIndex = index;
                }
                index++;
            }
            LanguageSelectionDropdown.AddOptions(Optionss);
            LanguageSelectionDropdown.RefreshShownValue();
            // In Unity, assigning Dropdown.value invokes onValueChanged when the value changes, so
            // the flag has to be up across this assignment and cleared afterwards.
            internalSet = true;
            LanguageSelectionDropdown.value = trueCurrentLangIndex;
            internalSet = false;
        }
        /// <summary>
        /// Copies the strings of the current LocalContainer into every label group. LocalContainer
        /// is read again for each group, so it must already hold the new language when this event
        /// fires. Arrays left empty are skipped by their loops.
        /// </summary>
        void AppLocalizationManager_OnLanguageSwitched(){
            foreach(var item in Login){
                item.text = AppLocalizationManager.LocalContainer.Login;
            }
            foreach(var item in ForgotPassword){
                item.text = AppLocalizationManager.LocalContainer.ForgotPassword;
            }
            foreach(var item in CreateAccount){
                item.text = AppLocalizationManager.LocalContainer.CreateAccount;
            }
            foreach(var item in Email){
                item.text = AppLocalizationManager.LocalContainer.Email;
            }
            foreach(var item in Password){
                item.text = AppLocalizationManager.LocalContainer.Password;
            }
            foreach(var item in Username){
                item.text = AppLocalizationManager.LocalContainer.Username;
            }
            foreach(var item in SignUp){
                item.text = AppLocalizationManager.LocalContainer.SignUp;
            }
            foreach(var item in Reset){
                item.text = AppLocalizationManager.LocalContainer.Reset;
            }
            foreach(var item in EnterYourEmailAddressAndReceiveALinkToResetYourPassword){
                item.text = AppLocalizationManager.LocalContainer.EnterYourEmailAddressAndReceiveALinkToResetYourPassword;
            }
            // The field is spelled Poweredby, but the container member it reads is PoweredBy.
            foreach(var item in Poweredby){
                item.text = AppLocalizationManager.LocalContainer.PoweredBy;
            }
            foreach(var item in AgeGate){
                item.text = AppLocalizationManager.LocalContainer.AgeGate;
            }
            foreach(var item in PrivacyPolicyTitle){
                item.text = AppLocalizationManager.LocalContainer.PrivacyPolicyTitle;
            }
            foreach(var item in PrivacyPolicyText){
                item.text = AppLocalizationManager.LocalContainer.PrivacyPolicyText;
            }
            foreach(var item in SaveYourChanges){
                item.text = AppLocalizationManager.LocalContainer.SaveYourChanges;
            }
            foreach(var item in DoYouWantToSaveYourChangesBeforeClosing){
                item.text = AppLocalizationManager.LocalContainer.DoYouWantToSaveYourChangesBeforeClosing;
            }
            foreach(var item in Cancel){
                item.text = AppLocalizationManager.LocalContainer.Cancel;
            }
            foreach(var item in DontSave){
                item.text = AppLocalizationManager.LocalContainer.DontSave;
            }
            foreach(var item in Save){
                item.text = AppLocalizationManager.LocalContainer.Save;
            }
            foreach(var item in Success){
                item.text = AppLocalizationManager.LocalContainer.Success;
            }
            foreach(var item in Okay){
                item.text = AppLocalizationManager.LocalContainer.Okay;
            }
            foreach(var item in Error){
                item.text = AppLocalizationManager.LocalContainer.Error;
            }
            foreach(var item in Select){
                item.text = AppLocalizationManager.LocalContainer.Select;
            }
            foreach(var item in DeleteAvatar){
                item.text = AppLocalizationManager.LocalContainer.DeleteAvatar;
            }
            foreach(var item in AreYouSureYouWantToLogout){
                item.text = AppLocalizationManager.LocalContainer.AreYouSureYouWantToLogout;
            }
            foreach(var item in Logout){
                item.text = AppLocalizationManager.LocalContainer.Logout;
            }
            foreach(var item in AutoSpin){
                item.text = AppLocalizationManager.LocalContainer.AutoSpin;
            }
            foreach(var item in Delete){
                item.text = AppLocalizationManager.LocalContainer.Delete;
            }
            foreach(var item in AreYouSureYouWantToDeleteThisAvatar){
                item.text = AppLocalizationManager.LocalContainer.AreYouSureYouWantToDeleteThisAvatar;
            }

            // Reads ContentInstallText, because the container name differs from this field's name.
            foreach(var item in ContentInstall){
                item.text = AppLocalizationManager.LocalContainer.ContentInstallText;
            }
            foreach(var item in AvatarCreatorTitle){
                item.text = AppLocalizationManager.LocalContainer.AvatarCreatorTitle;
            }
            foreach(var item in EmojiCreator){
                item.text = AppLocalizationManager.LocalContainer.EmojiCreator;
            }
            foreach(var item in SelectEmojiStyle){
                item.text = AppLocalizationManager.LocalContainer.SelectEmojiStyle;
            }
            foreach(var item in Eyebrows){
                item.text = AppLocalizationManager.LocalContainer.Eyebrows;
            }
            foreach(var item in DeleteAvatarQuestion){
                item.text = AppLocalizationManager.LocalContainer.DeleteAvatarQuestion;
            }
            foreach(var item in DeleteAvatar){
                item.text = AppLocalizationManager.LocalContainer.DeleteAvatar;
            }
            foreach(var item in AreYouSureYouWantToDeleteThisAvatar){
                item.text = AppLocalizationManager.LocalContainer.AreYouSureYouWantToDeleteThisAvatar;
            }
            foreach(var item in BuyThisItem){
                item.text = AppLocalizationManager.LocalContainer.BuyThisItem;
            }
            foreach(var item in Buy){
                item.text = AppLocalizationManager.LocalContainer.Buy;
            }
            foreach(var item in Purchasing){
                item.text = AppLocalizationManager.LocalContainer.Purchasing;
            }
            foreach(var item in Okay){
                item.text = AppLocalizationManager.LocalContainer.Okay;
            }
            foreach(var item in Home){
                item.text = AppLocalizationManager.LocalContainer.Home;
            }
            foreach(var item in PurchaseComplete){
                item.text = AppLocalizationManager.LocalContainer.PurchaseComplete;
            }
            foreach(var item in PurchaseFailed){
                item.text = AppLocalizationManager.LocalContainer.PurchaseFailed;
            }
            foreach(var item in VisualQuality){
                item.text = AppLocalizationManager.LocalContainer.VisualQuality;
            }
            foreach(var item in Low){
                item.text = AppLocalizationManager.LocalContainer.Low;
            }
            foreach(var item in High){
                item.text = AppLocalizationManager.LocalContainer.High;
            }
            foreach(var item in RefreshStore){
                item.text = AppLocalizationManager.LocalContainer.RefreshStore;
            }
            foreach(var item in Close){
                item.text = AppLocalizationManager.LocalContainer.Close;
            }
            foreach(var item in ResetStore){
                item.text = AppLocalizationManager.LocalContainer.ResetStore;
            }
            foreach(var item in LanguageSelect){
                item.text = AppLocalizationManager.LocalContainer.LanguageSelect;
            }
            foreach(var item in Complete){
                item.text = AppLocalizationManager.LocalContainer.Complete;
            }
            foreach(var item in Fail){
                item.text = AppLocalizationManager.LocalContainer.Fail;
            }
            foreach(var item in Store){
                item.text = AppLocalizationManager.LocalContainer.Store;
            }
            foreach(var item in Intro){
                item.text = AppLocalizationManager.LocalContainer.Intro;
            }
            foreach(var item in PremiumDialog){
                item.text = AppLocalizationManager.LocalContainer.PremiumDialog;
            }
        }
        
       
        //this splits a single narrative module screen text into smaller bits so that it expands TMP.
        static string[] SplitStringsApart(string text){
            // Each chunk is at most about 16000 characters, so the page count is the length
            // divided by 16000, rounded up. For example, 40000 characters give 3 pages. An empty
            // string gives 0 pages, and the write to indexers[0] then throws
            // IndexOutOfRangeException.
            int PageCount = (int)Math.Ceiling(((double)text.Length/ (double)16000));
            int[] indexers = new int[PageCount];
            // The first chunk always starts at index 0. The later start positions are found by the
            // backward scan below.
            indexers[0] = 0;
            if(PageCount > 1){
                int PgCount = PageCount - 1;
                int i  = text.Length;           
                // Scans from the end toward the start and fills the boundaries from the highest
                // down. For page k, the first newline met below 16000*k is the last newline before
                // that limit. With 40000 characters, indexers[2] gets the last newline below
                // 32000, and indexers[1] gets the last one below 16000 that lies before it. If the
                // text runs out of newlines, the remaining boundaries stay 0. The scan stops once
                // every boundary is set.
                while (i-- > 0){
                    if(PgCount != 0){
                        if(text[i] == '\n' && i < 16000*PgCount){
                            indexers[PgCount] = i;
                            PgCount--;
                        }
                    }else{
                        break;
                    }
                }
            }
            // Each chunk runs from its own start index up to the next chunk's start. Because a
            // later start index is the position of a newline, each later chunk begins with that
            // newline character.
            string[] paragraphs = new string[PageCount];
            for (int i = 0; i < PageCount; i++){
                if(i + 1 == PageCount){
                    // The final chunk takes everything from its start to the end of the text, so
                    // no upper limit is used for it.
                    paragraphs[i] = text.Substring(indexers[i], text.Length - indexers[i]);
                }else{
                    paragraphs[i] = text.Substring(indexers[i], indexers[i+1]-1 - indexers[i]);
                }
            }
            return paragraphs;
        }
    }    
}
