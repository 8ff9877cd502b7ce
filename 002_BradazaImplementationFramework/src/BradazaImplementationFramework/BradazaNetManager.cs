/*
 * Wraps authenticated GET requests to the service at BradazaAppManager.BaseURL in a single scene
 * object. A caller first passes a cookie to SetLoggedIn. After that, GetShop, AddProduct and
 * ResetCloset each start a coroutine that sends the cookie, waits for the reply and reports the
 * outcome through an optional delegate. Before any login, those three methods log an error and
 * send nothing. The shop body is kept in ShopResponse for later reads, while the other two calls
 * report only success or failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace BradazaImplementationFramework
{
    public class BradazaNetManager : MonoBehaviour
    {
        /// <summary>
        /// Shared instance handed out by Instance(); it stays null until the first call locates or
        /// creates one.
        /// </summary>
        private static BradazaNetManager m_instance = null;
        /// <summary>
        /// Set only by SetLoggedIn and never cleared here, so once it is true every request method
        /// is allowed to run.
        /// </summary>
        private bool m_loggedIn = false;
        /// <summary>
        /// Sent as the Cookie header on every request; it is empty until SetLoggedIn supplies a
        /// value.
        /// </summary>
        private string m_cookieString = string.Empty;
        /// <summary>
        /// Holds the body of the last GetShop that returned 200 with content; a network error or
        /// non-200 status leaves the previous value in place.
        /// </summary>
        private string m_shopResponse = string.Empty;

        /// <summary>
        /// The guid is passed back with the result so one handler can tell several AddProduct calls
        /// apart.
        /// </summary>
        public delegate void AddProductDelegate(string guid, bool success);
        /// <summary>
        /// Takes no arguments, so callers read ShopResponse to see what arrived.
        /// </summary>
        public delegate void GetShopDelegate();
        public delegate void ResetClosetDelegate(bool success);

        // This class acts as an object manager.
        public static BradazaNetManager Instance()
        {
            // if static object doesn't exist, see if it can be found in the scene or create a new one.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<BradazaNetManager>();
                if (m_instance == null)
                {
                    GameObject managerObject = new GameObject();
                    managerObject.name = "BradazaNetManager";
                    m_instance = managerObject.AddComponent<BradazaNetManager>();
                }
            }

            return m_instance;
        }

        public string CookieString
        {
            get { return m_cookieString; }
        }

        /// <summary>
        /// Must be called before any request method, because it both enables them and supplies the
        /// cookie they send.
        /// </summary>
        public void SetLoggedIn(string cookieString)
        {
            m_loggedIn = true;
            m_cookieString = cookieString;
        }

        public bool LoggedIn
        {
            get { return m_loggedIn; }
        }

        public string ShopResponse
        {
            get { return m_shopResponse; }
        }

        /// <summary>
        /// Runs as a coroutine on this component and suspends at SendWebRequest until the reply
        /// arrives. A network error and a non-200 status are logged separately, and only a 200 with
        /// a body updates ShopResponse.
        /// </summary>
        private IEnumerator GetShopCoroutine(GetShopDelegate callback)
        {
            string productsURL = BradazaAppManager.BaseURL + "/vdot/v1/products/" + Bradaza.Auth.GetAppId();
            using (UnityWebRequest webRequest = UnityWebRequest.Get(productsURL))
            {
                webRequest.SetRequestHeader("Cookie", m_cookieString);
                yield return webRequest.SendWebRequest();
                long responseCode = webRequest.responseCode;

                if (webRequest.isNetworkError)
                {
                    Debug.LogError("BradazaNetManager.GetShop error: " + webRequest.error);
                }
                else if (responseCode != 200)
                {
                    Debug.LogError("BradazaNetManager.GetShop: failed with code " + responseCode + ". Request URL: " + productsURL);
                }
                else
                {
                    m_shopResponse = webRequest.downloadHandler.text;
                    // A 200 with a null or empty body counts as failure and sets ShopResponse to
                    // empty rather than keeping the old body.
                    if (string.IsNullOrEmpty(m_shopResponse))
                    {
                        m_shopResponse = string.Empty;
                        Debug.LogError("BradazaNetManager.GetShop: failed. Request URL: " + productsURL);
                    }
                    else
                    {
                        Debug.Log("BradazaNetManager.GetShop: succeeded.");
                    }
                }
                // The callback fires on every outcome, including errors, before the request is
                // disposed at the end of the using block; it carries no status, so ShopResponse is
                // the only signal.
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Returns at once, and the result arrives later through the callback. When not logged in
        /// it logs and returns without starting the coroutine, so the callback is never invoked.
        /// </summary>
        public void GetShop(GetShopDelegate callback = null)
        {
            if (LoggedIn == false)
            {
                Debug.LogError("BradazaNetManager: unable to get shop. Not logged in.");
                return;
            }

            StartCoroutine(GetShopCoroutine(callback));
        }

        /// <summary>
        /// Same request pattern as GetShopCoroutine, but the body is ignored: succeeded becomes
        /// true only for a 200 with no network error. The guid is appended to the query string as
        /// given.
        /// </summary>
        private IEnumerator AddProductCoroutine(string guid, AddProductDelegate callback)
        {
            string addProductURL = BradazaAppManager.BaseURL + "/vdot/v1/person/closet/add?guid=" + guid;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(addProductURL))
            {
                bool succeeded = false;
                webRequest.SetRequestHeader("Cookie", m_cookieString);
                yield return webRequest.SendWebRequest();
                long responseCode = webRequest.responseCode;

                if (webRequest.isNetworkError)
                {
                    Debug.LogError("BradazaNetManager.AddProduct error: " + webRequest.error);
                }
                else if (responseCode != 200)
                {
                    Debug.LogError("BradazaNetManager.AddProduct: failed with code " + responseCode + ". Request URL: " + addProductURL);
                }
                else
                {
                    Debug.Log("BradazaNetManager.AddProduct: succeeded.");
                    succeeded = true;
                }
                if (callback != null)
                {
                    callback(guid, succeeded);
                }
            }
        }

        /// <summary>
        /// Guarded like GetShop: without a login nothing is sent and the callback is not called.
        /// </summary>
        public void AddProduct(string guid, AddProductDelegate callback = null)
        {
            if (LoggedIn == false)
            {
                Debug.LogError("BradazaNetManager: unable to add product. Not logged in.");
                return;
            }

            StartCoroutine(AddProductCoroutine(guid, callback));
        }

        /// <summary>
        /// Follows the AddProductCoroutine pattern against the closet reset URL and reports only
        /// whether a 200 came back.
        /// </summary>
        private IEnumerator ResetClosetCoroutine(ResetClosetDelegate callback)
        {
            string resetClosetURL = BradazaAppManager.BaseURL + "/vdot/v1/person/closet/reset";
            using (UnityWebRequest webRequest = UnityWebRequest.Get(resetClosetURL))
            {
                bool succeeded = false;
                webRequest.SetRequestHeader("Cookie", m_cookieString);
                yield return webRequest.SendWebRequest();
                long responseCode = webRequest.responseCode;

                if (webRequest.isNetworkError)
                {
                    Debug.LogError("BradazaNetManager.ResetCloset error: " + webRequest.error);
                }
                else if (responseCode != 200)
                {
                    Debug.LogError("BradazaNetManager.ResetCloset: failed with code " + responseCode + ". Request URL: " + resetClosetURL);
                }
                else
                {
                    Debug.Log("BradazaNetManager.ResetCloset: succeeded.");
                    succeeded = true;
                }
                if (callback != null)
                {
                    callback(succeeded);
                }
            }
        }

        /// <summary>
        /// Without a login it logs and returns, and the callback is never invoked.
        /// </summary>
        public void ResetCloset(ResetClosetDelegate callback = null)
        {
            if (LoggedIn == false)
            {
                Debug.LogError("BradazaNetManager: unable to Reset the user's Closet Not logged in.");
                return;
            }

            StartCoroutine(ResetClosetCoroutine(callback));
        }
    }
}
