/*
 * Checks the app's hard-coded version against version data in JSON and tells listeners whether to
 * offer or to force an update. The serialisable classes mirror that JSON: current and minimum
 * versions as major, minor and build, plus a download link for each platform. GetVersionInfo
 * points URL at testversiondata.json under the project's Resources folder and creates a temporary
 * GameObject. That object's coroutine reads and parses the file, calls ReceivedDataFromURL, and
 * then destroys itself. The result goes out through OnVersionInfoReceived together with the
 * platform's download link, which GoToDownloadURL can open later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using Bradaza;
using UnityEngine.XR;

namespace FennoRia
{
    [Serializable]
    public class CurrentVersion
    {
        public int major;
        public int minor;
        public int build;

    }

    [Serializable]
    public class MinimumVersion
    {
        public int major;
        public int minor;
        public int build;
    }

    [Serializable]
    public class DownloadUris
    {
        public string win;
        public string win_vr;
        public string osx;
        public string ios;
        public string android;
    }

    [Serializable]
    public class RPOVersion
    {
        public CurrentVersion current_version;
        public MinimumVersion minimum_version;
        public DownloadUris download_uris;
    }

    public class VersionControl : MonoBehaviour
    {
        /// <summary>
        /// showDialog means a newer current version exists; showBlockingDialog means this build is
        /// below the minimum; uri is the platform's download link and may be empty.
        /// </summary>
        public delegate void VersionInfoReceived(bool showDialog, bool showBlockingDialog, string uri);
        public static event VersionInfoReceived OnVersionInfoReceived;

        static string URL = "http://www.my-server.com";
        static int myCurrentVersionMajor = 1;        
        /// <summary>
        /// Has no initialiser, so it is 0 and the app reports itself as version 1.0.0.
        /// </summary>
        static int myCurrrentVersionMinor;
        static int myCurrentVersionBuild = 0;

        static string URLForLatest = string.Empty;

        public static RPOVersion versionInfo;

        public static void GetVersionInfo()
        {                                    
            // Replaces the starting URL on every call, so the request always reads the local file.
            URL = "file:///" + Application.dataPath + "/Resources/testversiondata.json";

            GameObject versionR = new GameObject("VersionRequest");
            VersionControl vC =  versionR.AddComponent<VersionControl>();
            vC.StartCoroutine(vC.GetVersionFromWeb());
        }

        /// <summary>
        /// Returns empty when no data has arrived or the platform is not listed, for example Linux
        /// or the macOS editor. The Windows player and editor choose the VR link when XR is
        /// enabled.
        /// </summary>
        static string GetDownloadUri()
        {
            string uri = string.Empty;
            if(versionInfo != null)
            {
                switch(Application.platform)
                {
                    case RuntimePlatform.Android:
                        uri = versionInfo.download_uris.android;
                        break;
                    case RuntimePlatform.OSXPlayer:
                        uri = versionInfo.download_uris.osx;
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        uri = versionInfo.download_uris.ios;
                        break;
                    case RuntimePlatform.WindowsEditor:
                    case RuntimePlatform.WindowsPlayer:

                        if(XRSettings.enabled)
                        {
                            uri = versionInfo.download_uris.win_vr;
                        }
                        else
                        {
                            uri = versionInfo.download_uris.win;
                        }
                        break;

                }
            }
            return uri;
        }
       
        /// <summary>
        /// Compares major, then minor, then build, with each level deciding only when the level
        /// above is tied. Example: app 1.0.0 against current 1.2.0 and minimum 1.0.0. The majors
        /// tie and minor 0 &lt; 2 sets showDialog. Against the minimum every level ties, so nothing
        /// blocks. When versionInfo is null, both flags stay false.
        /// </summary>
        static void ReceivedDataFromURL()
        {
            bool showBlockingDialog = false;
            bool showDialog = false;

            if (versionInfo != null)
            {
                if(myCurrentVersionMajor < versionInfo.current_version.major)
                {
                    showDialog = true;
                }
                else if(myCurrentVersionMajor == versionInfo.current_version.major)
                {
                    if (myCurrrentVersionMinor < versionInfo.current_version.minor)
                    {
                        showDialog = true;
                    }
                    else if (myCurrrentVersionMinor == versionInfo.current_version.minor)
                    {
                        if (myCurrentVersionBuild < versionInfo.current_version.build)
                        {
                            showDialog = true;
                        }                        
                    }
                }

                if (myCurrentVersionMajor < versionInfo.minimum_version.major)
                {
                    showBlockingDialog = true;
                }
                else if (myCurrentVersionMajor == versionInfo.minimum_version.major)
                {
                    if (myCurrrentVersionMinor < versionInfo.minimum_version.minor)
                    {
                        showBlockingDialog = true;
                    }
                    else if (myCurrrentVersionMinor == versionInfo.minimum_version.minor)
                    {
                        if (myCurrentVersionBuild < versionInfo.minimum_version.build)
                        {
                            showBlockingDialog = true;
                        }
                    }
                }
            }

            // URLForLatest is refreshed only when someone is listening, so GoToDownloadURL opens
            // an empty string if the event had no subscribers.
            if(OnVersionInfoReceived != null)
            {
                URLForLatest = GetDownloadUri();
                OnVersionInfoReceived(showDialog, showBlockingDialog, URLForLatest);
            }
        }

        public static void GoToDownloadURL()
        {
            Debug.Log("Going to url: " + URLForLatest);
            Application.OpenURL(URLForLatest);
        }

        protected IEnumerator GetVersionFromWeb()
        {
            // On Android the file URL is not requested; the same data is read instead with
            // Resources.Load, from a TextAsset named testversiondata.
            if (URL.Contains("file://") && Application.platform == RuntimePlatform.Android)
            {
                TextAsset txtFile = Resources.Load("testversiondata") as TextAsset;
                versionInfo = JsonUtility.FromJson<RPOVersion>(txtFile.text);
            }
            else
            {
                UnityWebRequest www = UnityWebRequest.Get(URL);                
                yield return www.Send();

                if (www.isNetworkError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    string returnedVal = www.downloadHandler.text; 
                    // If parsing fails, the error is logged and versionInfo keeps its earlier
                    // value, which is null on a first run.
                    try
                    {
                        versionInfo = JsonUtility.FromJson<RPOVersion>(returnedVal);
                    }
                    catch
                    {
                        Debug.LogError("Could not deserialize json version info: " + returnedVal);
                    }
                }
            }
            
            // Runs after every path, success or failure, so listeners always get an answer. The
            // object is destroyed only after the event has been raised.
            ReceivedDataFromURL();
            Destroy(this.gameObject);
        }
    }
}
