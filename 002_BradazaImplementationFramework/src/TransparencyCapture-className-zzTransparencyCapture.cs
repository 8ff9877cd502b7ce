/*
 * Captures the main camera's view with real transparency. It renders the view twice, once on a
 * black background and once on a white one, and derives each pixel's alpha and unblended colour
 * from the difference. The camera's clear settings are restored afterwards.
 * TransparencyCaptureToFile writes such a capture to capture.png when C is pressed.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class TransparencyCaptureToFile : MonoBehaviour
{
    public IEnumerator capture()
    {
        // Waits for the end of the frame so ReadPixels reads a fully rendered frame.
        yield return new WaitForEndOfFrame();
        zzTransparencyCapture.captureScreenshot("capture.png");
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            StartCoroutine(capture());
        }
    }
}

public class zzTransparencyCapture
{
    public static Texture2D capture(Rect pRect)
    {
        var cam = Camera.main;
        //First, render the line art with black background, then capture it.
        var backupClearFlags = cam.clearFlags;
        var backupBackgroundColor = cam.backgroundColor;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.black;
        // Renders immediately so the following ReadPixels sees this background.
        cam.Render();
        var whenBlack = captureView(pRect);

        //And, render line art with white background.
        cam.backgroundColor = Color.white;
        cam.Render();
        var whenWhite = captureView(pRect);

        //Now, both of white and black textures have been obtained.
        //I'll compare them and calc real colours of transparent pixels, and combine to make an RGBA texture.
        for (var x = 0; x < whenWhite.width; x++)
        {
            for (var y = 0; y < whenWhite.height; y++)
            {
                var colorWhenBlack = whenBlack.GetPixel(x, y);
                var colorWhenWhite = whenWhite.GetPixel(x, y);
                // Pixels that read exactly clear on black keep their value from the white render.
                if (colorWhenBlack != Color.clear)
                {
                    whenWhite.SetPixel(x, y, getColor(colorWhenBlack, colorWhenWhite));
                }
            }
        }
        whenWhite.Apply();

        var result = whenWhite;
        // Only the black capture is freed; the returned texture belongs to the caller.
        Object.DestroyImmediate(whenBlack);

        cam.backgroundColor = backupBackgroundColor;
        cam.clearFlags = backupClearFlags;

        return result;
    }

    public static Texture2D captureScreenshot()
    {
        return capture(new Rect(0, 0, Screen.width, Screen.height));
    }
    /// <summary>
    /// The texture is destroyed in finally whether or not the PNG write succeeds.
    /// </summary>
    public static void captureScreenshot(string pFileName)
    {
        var image = captureScreenshot();

        try
        {
            using (var f = new FileStream(pFileName, FileMode.Create))
            {
                var wr = new BinaryWriter(f);
                wr.Write(image.EncodeToPNG());
            }
        }
        finally
        {
            Object.DestroyImmediate(image);
        }
    }

    /// <summary>
    /// A pixel with alpha a and colour c shows a*c on black and a*c + (1 - a) on white. Red 0.3 on
    /// black and 0.8 on white gives alpha 0.5 and original red 0.6. Alpha comes from the red
    /// channel alone and is applied to all three channels.
    /// </summary>
    private static Color getColor(Color pColorWhenBlack, Color pColorWhenWhite)
    {
        //calc alpha
        var alpha = getAlpha(pColorWhenBlack.r, pColorWhenWhite.r);
        //calc original rgb
        return new Color(pColorWhenBlack.r / alpha, pColorWhenBlack.g / alpha, pColorWhenBlack.b / alpha, alpha);
    }

    private static float getAlpha(float pColorWhenZero, float pColorWhenOne)
    {
        return 1 + pColorWhenZero - pColorWhenOne;
    }

    private static Texture2D captureView(Rect pRect)
    {
        // The size is truncated to whole pixels; ReadPixels copies the given rect of the current
        // render target into the texture starting at its origin.
        var result = new Texture2D((int)pRect.width, (int)pRect.height, TextureFormat.ARGB32, false);
        result.ReadPixels(pRect, 0, 0, false);
        return result;
    }
}
