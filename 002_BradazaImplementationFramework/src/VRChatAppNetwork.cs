/*
 * Submits avatars to a remote processing service and polls each submission's status until it
 * finishes. SubmitAvatar stores the returned status id in a dictionary keyed by avatar GUID, which
 * the network component owns. GetAvatarUpdates then finds or creates a helper component for that
 * avatar. The helper requests the status endpoint every few seconds and reports progress and
 * completion through events. On completion the dictionary entry is removed and the helper destroys
 * its own GameObject. Every request, including login verification and credential storage, goes
 * through one coroutine that adds the base URL and the auth cookie and reports a success flag with
 * the response text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BradazaImplementationFramework;
using Bradaza;

public class VRChatAppNetwork : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static VRChatAppNetwork _instance;
    private const string SUBMIT_AVATAR_URL = "/vdot/v1/temp/vrchat/submit";
    private const string LOGOUT_VRCHAT_URL = "/vdot/v1/temp/vrchat/credentials/logout";
    /// <summary>
    /// Public because the status helper appends a status id to it to build each poll URL.
    /// </summary>
    public const string FETCH_PROCESSING_STATUS_URL = "/vdot/v1/temp/vrchat/status/";
    private const string VERIFY_USER_URL = "/vdot/v1/temp/vrchat/credentials/verify";
    private const string VERIFY_STORE_USER_URL = "/vdot/v1/temp/vrchat/credentials/verify/store";

    private const string PROCESSING_ITEMS_KEY = "processing_avatars";
    //avatarsguid: StatusId
    private Dictionary<string, AvatarProcessingHelperItem> currentAvatarProcesses = new Dictionary<string, AvatarProcessingHelperItem>();

    /// <summary>
    /// Raised with started once a submit has parsed a status id.
    /// </summary>
    public delegate void AvatarProcessingChanged(AvatarProcessingStatus status, string guid);

    public event AvatarProcessingChanged OnAvatarProcessingChanged;

    public delegate void AvatarProcessingValue(float value, string guid);

    public event AvatarProcessingValue OnAvatarProcessingValue;


    public enum AvatarProcessingStatus
    {
        started,
        finished,
        error
    }


    /// <summary>
    /// True from a parsed submit until GetAvatarUpdates' completion handler removes the entry;
    /// CancelAvatarUpdates does not remove it.
    /// </summary>
    public bool IsAvatarBeingProcessed(string avatarGuid)
    {
        if (currentAvatarProcesses.ContainsKey(avatarGuid))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends the guid, plus a dev field in development vendor builds, and reports through result
    /// whether a status id was obtained.
    /// </summary>
    public void SubmitAvatar(string avatarGuid, Action<bool> result)
    {
        List<MultipartFormDataSection> formData = new List<MultipartFormDataSection>();

        formData.Add(new MultipartFormDataSection("guid", avatarGuid));
        Debug.Log("Avatar guid is: "+ avatarGuid);

        if (VRSingleton<PlatformHandler>.Instance.vendorType == VendorType.Development)
        {
            formData.Add(new MultipartFormDataSection("dev", "isDev"));
        }

        StartCoroutine(MakeNetworkRequest(SUBMIT_AVATAR_URL, formData.ToArray(), (success, resultString) =>
        {
            // The success flag is not checked here: any text containing lowercase "error" counts
            // as failure. Other failure text goes on to JSON parsing, and an exception there is
            // reported as false by the catch.
            if (resultString.Contains("error"))
            {
                if (result != null)
                {
                    result(false);
                }
                return;
            }

            try
            {
                VRChatAvatarStatusIdResponse submitResult = JsonUtility.FromJson<VRChatAvatarStatusIdResponse>(resultString);

                if (submitResult != null)
                {
                    // Replaces any earlier entry for the same GUID, dropping its helper reference
                    // so GetStatusHelper builds a new one.
                    currentAvatarProcesses[avatarGuid] = new AvatarProcessingHelperItem(submitResult.status_id, avatarGuid);

                    if (OnAvatarProcessingChanged != null)
                    {
                        OnAvatarProcessingChanged(AvatarProcessingStatus.started, avatarGuid);
                    }

                    if (result != null)
                    {
                        result(true);
                    }
                }
                else
                {
                    Debug.LogError("Problem parsing vrchat avatar status id response. Did the object properties change?");
                    if (result != null)
                    {
                        result(false);
                    }
                }

                Debug.Log("Success is: " + success + " with result: " + resultString);
            }
            catch
            {
                Debug.LogError("Problem sending vrchat submit. Possible Network Error?");
                if (result != null)
                {
                    result(false);
                }
            }

        }));

    }

    /// <summary>
    /// An avatar with no tracked entry has nothing pending, so success(true) is reported at once
    /// and no polling starts. Otherwise the callbacks are wrapped and attached to the avatar's
    /// helper before polling begins.
    /// </summary>
    public void GetAvatarUpdates(string avatarGuid, Action<float, string> progress, Action<bool> success)
    {
        VRChatAppNetworkStatusHelper helper = GetStatusHelper(avatarGuid);

        if (helper == null)
        {
            if (success != null)
            {
                success(true);
            }

            return;
        }

        helper.OnProgressUpdate += new VRChatAppNetworkStatusHelper.Progress((float progressVal, string status) =>
        {
            if (progress != null)
            {
                progress(progressVal, status);
            }
        });

        helper.OnComplete += new VRChatAppNetworkStatusHelper.Complete((bool successVal) =>
        {
            if (success != null)
            {
                success(successVal);
            }

            // Dropping the entry makes IsAvatarBeingProcessed return false. CancelCall then stops
            // polling, detaches every subscriber and destroys the helper, so nothing more is
            // reported for this submission.
            currentAvatarProcesses.Remove(avatarGuid);
            helper.CancelCall();
        });

        helper.StartFetchingStatus();
    }

    /// <summary>
    /// Stops polling but keeps the dictionary entry. The avatar therefore still reads as being
    /// processed. The destroyed helper compares equal to null in Unity, so a later GetAvatarUpdates
    /// makes a fresh helper for the same status id.
    /// </summary>
    public void CancelAvatarUpdates(string avatarGuid)
    {
        if (currentAvatarProcesses.ContainsKey(avatarGuid) && currentAvatarProcesses[avatarGuid].helper != null)
        {
            currentAvatarProcesses[avatarGuid].helper.CancelCall();
        }
    }

    /// <summary>
    /// Builds a JSON snapshot of every tracked avatar GUID paired with its status id when the
    /// application quits.
    /// </summary>
    private void OnApplicationQuit()
    {
        ProcessingData pData = new ProcessingData();

        List<ProcessingItem> items = new List<ProcessingItem>();

        foreach (var kv in currentAvatarProcesses)
        {
            ProcessingItem pItem = new ProcessingItem();
            pItem.avatarId = kv.Key;
            pItem.tokenId = kv.Value.statusId;
            items.Add(pItem);
        }

        pData.items = items;
        string newValue = JsonUtility.ToJson(pData);
    }

    /* Logout */
    public void LogoutVRChat(Action done)
    {
        // done runs when the logout job signals completion, whatever result it carries.
        LogoutJob logout = Auth.Logout();
        logout.OnJobDone += new Job.JobDone((result) =>
        {
            done();
        });
    }


    /* Login */

    public void VerifyUser(Action<string> username)
    {
        // An empty form is still posted, so the request carries only the auth cookie.
        StartCoroutine(MakeNetworkRequest(VERIFY_USER_URL, new MultipartFormDataSection[0] { }, (success, resultString) =>
        {
            if (!success)
            {
                // A failed request reports null as the username.
                if (username != null)
                {
                    username(null);
                }
            }
            else if (username != null)
            {
                // The username is extracted by stripping the literal JSON prefix and the closing
                // quote-brace rather than by parsing, so {"vrchat_username":"abc"} becomes abc. A
                // successful body without that key invokes no callback.
                if (resultString.Contains("vrchat_username"))
                {
                    string parseString = resultString.Replace("{\"vrchat_username\":\"", string.Empty).Replace("\"}", string.Empty);
                    username(parseString);
                }
            }



            Debug.Log("Success is: " + success + " with result: " + resultString);
        }));
    }

    public void VerifyAndStore(string username, string password, Action<bool, string> results)
    {
        // The credentials are sent as two multipart fields.
        StartCoroutine(MakeNetworkRequest(VERIFY_STORE_USER_URL, new MultipartFormDataSection[2] { new MultipartFormDataSection("vrchat_username", username), new MultipartFormDataSection("vrchat_password", password) }, (success, resultString) =>
        {
            if (results != null)
            {
                // The raw flag and text are passed straight through; on failure the text is the
                // error message, a space, and the body.
                results(success, resultString);
            }

            Debug.Log("Success is: " + success + " with result: " + resultString);
        }));
    }

    /* Helpers */
    #region Helper Functions 

    public IEnumerator MakeNetworkRequest(string url, MultipartFormDataSection[] formItems, Action<bool, string> result)
    {
        // MakeNetworkRequest is a coroutine and must be started with StartCoroutine on an active
        // MonoBehaviour. It posts to the base URL plus url, with a 20 second timeout.
        const int timeoutS = 20;

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        foreach (var item in formItems)
        {
            formData.Add(item);
        }

        string BASE_VRCHAT_URL = BradazaAppManager.BaseURL;

        UnityWebRequest www = UnityWebRequest.Post(BASE_VRCHAT_URL + url, formData);
        www.timeout = timeoutS;
        // The session cookie from Auth is what authenticates every call to the service.
        string cookieData = Auth.GetCookie();

        www.SetRequestHeader("cookie", cookieData);

        yield return www.SendWebRequest();

        // Both transport failures and HTTP error status codes go to the failure branch.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogError("Received network error: " + www.error);
            Debug.LogError("response code: " + www.responseCode);
            Debug.LogError("raw: " + www.downloadHandler.text);

            if (result != null) { result(false, www.error + " " + www.downloadHandler.text); }
        }
        else
        {
            if (result != null) { result(true, www.downloadHandler.text); }
        }
    }

    /// <summary>
    /// Precondition: avatarGuid must already be in the dictionary, or the indexer throws. Each
    /// helper gets its own GameObject so it can be destroyed on its own. It is stored back in the
    /// entry so later calls reuse it.
    /// </summary>
    private VRChatAppNetworkStatusHelper CreateStatusHelper(string avatarGuid)
    {
        string statusId = currentAvatarProcesses[avatarGuid].statusId;

        GameObject obj = new GameObject("Status Helper for: " + statusId);
        VRChatAppNetworkStatusHelper returnObj = obj.AddComponent<VRChatAppNetworkStatusHelper>();

        currentAvatarProcesses[avatarGuid].helper = returnObj;
        returnObj.statusId = statusId;
        returnObj._networkObj = this;

        return returnObj;
    }

    /// <summary>
    /// Returns null for an untracked avatar, the stored helper while it is alive, or a newly
    /// created one.
    /// </summary>
    private VRChatAppNetworkStatusHelper GetStatusHelper(string avatarGuid)
    {
        if (currentAvatarProcesses.ContainsKey(avatarGuid))
        {
            if (currentAvatarProcesses[avatarGuid].helper == null)
            {
                //create
                return CreateStatusHelper(avatarGuid);
            }
            else
            {
                return currentAvatarProcesses[avatarGuid].helper;
            }
        }
        else
        {
            return null;
        }
    }


    #endregion

    void Start()
    {
        _instance = this;
    }
}

/// <summary>
/// Wraps the list because JsonUtility serializes objects, not a bare top-level list.
/// </summary>
[Serializable]
public class ProcessingData
{
    public List<ProcessingItem> items;
}

[Serializable]
public class ProcessingItem
{
    /// <summary>
    /// Filled by OnApplicationQuit: avatarId takes the avatar GUID and tokenId takes the status id.
    /// </summary>
    public string avatarId;
    public string tokenId;
}

//represent the avatar currenty being processed and its status helper
public class AvatarProcessingHelperItem
{
    /// <summary>
    /// The id returned by submit; it is appended to the status URL when polling.
    /// </summary>
    public string statusId;
    /// <summary>
    /// Null until GetStatusHelper first creates one for this avatar.
    /// </summary>
    public VRChatAppNetworkStatusHelper helper;
    public string avatarGuid;

    public AvatarProcessingHelperItem(string id, string guid)
    {
        statusId = id;
        avatarGuid = guid;
    }
}

/// <summary>
/// JsonUtility matches fields to JSON keys by name, and keys missing from a response leave default
/// values.
/// </summary>
[Serializable]
public class VRChatStatusResponse
{
    public int stage;
    public int total_stages;
    public bool success;
    public bool complete;
    public string status;
}

[Serializable]
public class VRChatAvatarStatusIdResponse
{
    public string status_id;
}

#region VRCHAT NETWORK STATUS HELPER
/// <summary>
/// Polls the status endpoint for one status id. Each response either ends with OnComplete or
/// schedules another fetch after callInterval seconds, so only one request chain runs per
/// StartFetchingStatus call.
/// </summary>
public class VRChatAppNetworkStatusHelper : MonoBehaviour
{
    public VRChatAppNetwork _networkObj;
    public string statusId;

    public delegate void Complete(bool success);

    public event Complete OnComplete;

    public delegate void Progress(float progress, string status);

    public event Progress OnProgressUpdate;

    /// <summary>
    /// Cleared by CancelCall. It is checked both before and after the wait, so a cancel during the
    /// delay prevents the next fetch.
    /// </summary>
    private bool _keepChecking = true;
    /// <summary>
    /// Seconds between a finished status response and the next request.
    /// </summary>
    public float callInterval = 3f;

    /* Functionality */
    public void StartFetchingStatus()
    {
        // statusId is assigned by CreateStatusHelper; without it the poll URL would have no id.
        if (string.IsNullOrEmpty(statusId))
        {
            Debug.LogError("Can't check status because status id has not been set");
            return;
        }

        FetchProcessingStatus();
    }

    /// <summary>
    /// Removes every subscriber from both events, then destroys this GameObject, which also stops
    /// coroutines running on this component.
    /// </summary>
    public void CancelCall()
    {
        _keepChecking = false;

        if (OnComplete != null)
        {
            foreach (var del in OnComplete.GetInvocationList())
            {
                OnComplete -= del as Complete;
            }
        }

        if (OnProgressUpdate != null)
        {
            foreach (var del in OnProgressUpdate.GetInvocationList())
            {
                OnProgressUpdate -= del as Progress;
            }
        }

        Destroy(this.gameObject);
    }

    #region Networking Functions

    private IEnumerator WaitToFetchAgain()
    {
        if (_keepChecking)
        {
            yield return new WaitForSeconds(callInterval);
        }

        if (_keepChecking)
        {
            FetchProcessingStatus();
        }
    }

    /// <summary>
    /// A failed request or an unparsable response calls OnComplete(false) and schedules no further
    /// fetch.
    /// </summary>
    private void FetchProcessingStatus()
    {
        StartCoroutine(_networkObj.MakeNetworkRequest(VRChatAppNetwork.FETCH_PROCESSING_STATUS_URL + statusId, new MultipartFormDataSection[0] { }, (success, resultString) =>
        {
            if (success)
            {
                //JSON PARSE

                VRChatStatusResponse statusResult = JsonUtility.FromJson<VRChatStatusResponse>(resultString);

                if (statusResult != null)
                {
                    // A complete response ends the loop and passes the server's success flag to
                    // subscribers.
                    if (statusResult.complete)
                    {
                        if (OnComplete != null)
                        {
                            OnComplete(statusResult.success);
                        }
                    }
                    else
                    {
                        if (OnComplete != null)
                        {
                            float progress = 0f;
                            if (statusResult.total_stages != 0)
                            {
                                // For example, stage 2 of 5 total stages gives 0.4. When
                                // total_stages is 0, progress stays 0 instead of dividing by zero.
                                progress = (float)statusResult.stage / (float)statusResult.total_stages;
                            }
                            OnProgressUpdate(progress, statusResult.status);
                        }

                        // The next fetch starts only after this response has been handled, so
                        // requests never overlap.
                        StartCoroutine(WaitToFetchAgain());
                    }
                }
                else
                {
                    Debug.Log("Problem parsing vrchat status response. Did the object properties change?");
                    if (OnComplete != null)
                    {
                        OnComplete(false);
                    }
                }
            }
            else
            {
                if (OnComplete != null)
                {
                    OnComplete(false);
                }
            }
        }));
    }
    #endregion
}
#endregion
