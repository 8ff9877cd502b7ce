/*
 * Holds a render texture and a camera reference and has no behaviour.
 */
using UnityEngine;

public class CameraRenderer : MonoBehaviour
{

    public RenderTexture _rt;
    public Camera _mainCamera;
}
