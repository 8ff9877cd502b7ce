/*
 * Captures snapshots from the main camera into a scrolling gallery whenever the captureImage flag
 * is set. On the first capture Update activates the second camera and narrows the main camera's
 * viewport to the left three quarters of the screen. Each capture renders the main camera into a
 * temporary 1024x1024 RenderTexture, copies it into a Texture2D, puts it as a sprite on a new
 * prefab instance placed below the previous one, and keeps the texture in Captures.
 */
using System.Collections.Generic;

using System.Linq;

using UnityEngine;

using UnityEngine.UI;

public class CameraShare : MonoBehaviour

{

    public List<Texture2D> Captures = new List<Texture2D>();

    public ScrollRect ImageDisplay;

    public GameObject ImageDisplayPrefab;

    public Camera MainCamera;

    [HideInInspector]

    public bool isOn;

    public Camera Camera;

    public bool captureImage;

    private int lastPos = -50;



    public Texture2D GetTextureFromCamera(Camera cam)

    {

        // A new RenderTexture is made for each call and is released at the end.
        RenderTexture screenTexture = new RenderTexture(1024, 1024, 32, RenderTextureFormat.ARGB32);

        cam.targetTexture = screenTexture;

        // ReadPixels reads from the active RenderTexture, so it must be set before reading.
        RenderTexture.active = screenTexture;

        cam.Render();



        Texture2D renderedTexture = new Texture2D(screenTexture.width, screenTexture.height, TextureFormat.RGB24, false);

        renderedTexture.ReadPixels(new Rect(0, 0, renderedTexture.width, renderedTexture.height), 0, 0);

        renderedTexture.Apply(false);



        RenderTexture.active = null;

        // Clearing the target returns the camera to drawing on screen.
        cam.targetTexture = null;
        screenTexture.Release();
        Destroy(screenTexture);

        return renderedTexture;

    }



    void Start()

    {

    }



    void Update()

    {

        if (captureImage)

        {

            if (!this.isOn)

            {

                this.isOn = true;

                this.Camera.gameObject.SetActive(true);

                MainCamera.rect = new Rect(0, 0, .75f, 1);

            }

            // The flag is cleared at once so one request yields one capture.
            captureImage = false;



            Texture2D tex = this.GetTextureFromCamera(MainCamera);

            GameObject img = Instantiate(this.ImageDisplayPrefab, this.ImageDisplay.content);

            Sprite spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100);

            // The prefab needs a child named ImageCaptured carrying an Image.
            img.GetComponentsInChildren<Transform>().Where(a => a.name == "ImageCaptured").FirstOrDefault().GetComponent<Image>().sprite = spr;

            img.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, lastPos);

            // Entries stack down from -50: the next sits at -350, and the content height is grown
            // to match, 350 after the first capture.
            lastPos -= 300;

            this.ImageDisplay.content.GetComponent<RectTransform>().sizeDelta = new Vector2(this.ImageDisplay.content.GetComponent<RectTransform>().sizeDelta.x, Mathf.Abs(lastPos));

            Captures.Add(tex);

        }

    }

}
