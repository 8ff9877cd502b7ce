/*
 * Captures a screenshot from the camera named "Main Camera", which Start stores in a static field.
 * The static methods therefore need some instance's Start to have run first. The camera renders
 * into a temporary render texture of its own pixel size, that image is read into a new ARGB32
 * texture, and then the camera target and active render texture are reset. The caller owns the
 * returned texture and must destroy it.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public class takeScreen : MonoBehaviour
{
    static Camera shotCam;

    // Start is called before the first frame update
    void Start()
    {
        shotCam = GameObject.Find("Main Camera").GetComponent<Camera>();
        Debug.Log(shotCam.GetType());
    }

    public static Texture2D TakeScreenShot() {
        return Screenshot();
    }

    static Texture2D Screenshot()
    {
        //2D texture we want to return
        int width = shotCam.pixelWidth;
        int height = shotCam.pixelHeight;
        Camera _camera = shotCam;
        RenderTexture renderTexture = new RenderTexture(width, height, 32);
        _camera.targetTexture = renderTexture;
        Texture2D screenShotTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);

        _camera.Render();
        // ReadPixels reads from RenderTexture.active, so this assignment has to come before it.
        RenderTexture.active = renderTexture;
        screenShotTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        screenShotTexture.Apply();
        _camera.targetTexture = null;
        RenderTexture.active = null; // added to avoid errors
        Destroy(renderTexture);
        return screenShotTexture;
    }

    public static Texture2D SaveScreenshotToFile(string fileName)
    {
        Texture2D texture = Screenshot();
        byte[] bytes = texture.EncodeToPNG();
        System.IO.File.WriteAllBytes(fileName, bytes);
        return texture;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.R))
        {
            Debug.Log("ScreenShot!");
            // GetKey is true on every frame the key is held, so holding R rewrites this relative
            // file path each frame. The texture is destroyed right after it is saved.
            Destroy(takeScreen.SaveScreenshotToFile("myUnityScreenShot.png"));
        }
    }
}
