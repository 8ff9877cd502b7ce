using UnityEngine;

/// <summary>
/// Scene singleton: Instance is the one component of type T in the scene, found on first use and
/// again after it is destroyed; null when the scene has none.
/// </summary>
public class VRSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
