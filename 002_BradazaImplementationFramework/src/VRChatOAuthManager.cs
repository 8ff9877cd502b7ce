using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Bradaza;
using BradazaImplementationFramework;

/// <summary>
/// The app's VRChat sign-in through the OAuth service that StreamingAssets/remoteAPISettings.json
/// names (oauth_url). A request posts the user name (form field "username") to that address, which
/// answers {"session_id", "username"}; the session is then restored in the core
/// (Auth.RestoreSession), so the core's requests and the web API's cookie are that user's, and the
/// session id and user name are saved for the next start. The user name sent is the one saved last
/// (SaveUsername): it stands for the user who signs in on the service's page. One request runs at a
/// time; a new one cancels the one before.
/// </summary>
public class VRChatOAuthManager : MonoBehaviour
{
    private const string SESSION_ID_KEY = "VRChatSessionId";
    private const string USERNAME_KEY = "VRChatUsername";

    /// <summary>
    /// Succeeds with vrchatUserName set once the session is restored in the core. A cancelled
    /// request ends aborted (wasAborted true) and reports nothing else.
    /// </summary>
    public class VRChatUserJob : Job
    {
        public string vrchatUserName;
        internal UnityWebRequest request;
    }

    [Serializable]
    private class SignInResponse
    {
        public string session_id;
        public string username;
    }

    private static VRChatOAuthManager instance;
    public static VRChatOAuthManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<VRChatOAuthManager>();
            }
            if (instance == null)
            {
                instance = new GameObject("VRChatOAuthManager").AddComponent<VRChatOAuthManager>();
            }
            return instance;
        }
    }

    private VRChatUserJob currentRequest;

    public string currentUserName
    {
        get { return PlayerPrefs.GetString(USERNAME_KEY, string.Empty); }
    }

    public void SaveSessionId(string sessionId)
    {
        PlayerPrefs.SetString(SESSION_ID_KEY, sessionId ?? string.Empty);
        PlayerPrefs.Save();
    }

    public string GetSavedSessionId()
    {
        return PlayerPrefs.GetString(SESSION_ID_KEY, string.Empty);
    }

    public void SaveUsername(string username)
    {
        PlayerPrefs.SetString(USERNAME_KEY, username ?? string.Empty);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Queues a sign-in; it runs as a coroutine on the main thread, so its events come there too.
    /// </summary>
    public static VRChatUserJob EnqueueInstancedNewRequest()
    {
        var manager = Instance;
        manager.CancelRequest();

        var job = new VRChatUserJob();
        job.name = "VRChatOAuthManager.SignIn";
        job.mainThread = true;
        job.functionAltContext = manager;
        job.functionAlt = manager.SignIn;
        manager.currentRequest = job;
        MainQueue.Instance.Push(job);
        return job;
    }

    public void CancelRequest()
    {
        var job = currentRequest;
        currentRequest = null;
        if (job == null || job.state == Job.State.DONE)
        {
            return;
        }
        if (job.request != null)
        {
            job.request.Abort();
        }
        job.Abort();
    }

    private IEnumerator SignIn(Job j)
    {
        var job = (VRChatUserJob)j;

        BradazaAppManager.RemoteAPISettings settings;
        AppStateControl.TryGetCustomRemote(out settings);
        if (string.IsNullOrEmpty(settings.oauth_url))
        {
            Debug.LogError("No oauth_url in remoteAPISettings.json, cannot sign in");
            job.CompleteWithFailure();
            yield break;
        }
        var username = currentUserName;
        if (string.IsNullOrEmpty(username))
        {
            Debug.LogError("No user name to sign in with");
            job.CompleteWithFailure();
            yield break;
        }

        var form = new List<IMultipartFormSection>();
        form.Add(new MultipartFormDataSection("username", username));
        job.request = UnityWebRequest.Post(settings.oauth_url, form);
        // The timeout is in seconds.
        job.request.timeout = 20;
        yield return job.request.SendWebRequest();

        if (job.wasAborted == true)
        {
            yield break;
        }
        if (job.request.isNetworkError || job.request.isHttpError)
        {
            Debug.LogError("Sign-in failed: " + job.request.error + " " + job.request.downloadHandler.text);
            job.CompleteWithFailure();
            yield break;
        }

        SignInResponse response = null;
        try
        {
            response = JsonUtility.FromJson<SignInResponse>(job.request.downloadHandler.text);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        if (response == null || string.IsNullOrEmpty(response.session_id))
        {
            Debug.LogError("Sign-in answer without a session: " + job.request.downloadHandler.text);
            job.CompleteWithFailure();
            yield break;
        }

        var restoreDone = false;
        var restored = false;
        var restoreJob = Auth.RestoreSession(response.session_id);
        restoreJob.OnJobDone += (done) =>
        {
            restored = ((RestoreSessionJob)done).GetResult() != null;
            restoreDone = true;
        };
        yield return new WaitUntil(() => restoreDone);

        if (job.wasAborted == true)
        {
            yield break;
        }
        if (!restored)
        {
            Debug.LogError("The core did not take the signed-in session");
            job.CompleteWithFailure();
            yield break;
        }

        BradazaAppManager.IsLoggedIn = true;
        SaveSessionId(response.session_id);
        SaveUsername(string.IsNullOrEmpty(response.username) ? username : response.username);
        // The user's avatar slots, as the start fetches them for a saved session (Send to VRChat checks them).
        var stateControl = FindObjectOfType<AppStateControl>();
        if (stateControl != null) yield return stateControl.GetAvatarSlotCount(response.session_id);
        job.vrchatUserName = currentUserName;
        job.CompleteWithSuccess();
    }
}
