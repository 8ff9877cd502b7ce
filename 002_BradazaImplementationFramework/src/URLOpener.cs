using UnityEngine;

public class URLOpener : MonoBehaviour
{
    public URLOpener()
    {
    }

    /// <summary>
    /// Passes the string unchanged to Application.OpenURL.
    /// </summary>
    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
