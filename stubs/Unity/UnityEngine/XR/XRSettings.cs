// Stand-in for the Unity engine API (UnityEngine.XR.XRSettings); not Unity's code. No XR device: disabled unless set.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get; set; }
    }
}
