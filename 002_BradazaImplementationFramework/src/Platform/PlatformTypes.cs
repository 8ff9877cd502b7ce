using UnityEngine;

/// <summary>
/// The store or partner build the app runs as. PlatformHandler names its log and database files
/// after it; only VRChat is a production build. Development marks a development build to the
/// upload service.
/// </summary>
public enum VendorType
{
    None,
    Valvidor,
    VRChat,
    Samsung,
    Development
}

/// <summary>
/// The device kind of the build; PlatformHandler holds one but no code reads a value.
/// </summary>
public enum PlatformType
{
}

/// <summary>
/// Put in a scene to choose its vendor (it overrides PlatformHandler's) and, outside development,
/// whether the app signs in with the VRChat app id and secret (else the Plan C ones).
/// </summary>
public class SceneSetup : MonoBehaviour
{
    public VendorType platformType;
    public bool isVRChatDev;
}
