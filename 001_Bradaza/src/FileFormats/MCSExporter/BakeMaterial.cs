/*
 * Bakes a source texture into a new square Texture2D by drawing it on a plane before a temporary
 * orthographic camera and reading the rendered pixels back. It can also cut a baked texture with
 * an alpha mask. Bake picks a shader by mode, renders once into a temporary RenderTexture, copies
 * the result, then destroys the camera and the render target. The previously active RenderTexture
 * is restored at the end.
 */
namespace Bradaza.FileFormats.MCSExporter {
    using UnityEngine;
    using UnityEngine.Rendering;

    internal static class BakeMaterial
    {
        /// <summary>
        /// Any pixel whose mask red channel is below 255 becomes fully transparent black; only red
        /// is read, so a mask pixel of (255, 0, 0, 0) keeps the main pixel.
        /// </summary>
        public static void CombineTextureWithAlphaMask(Texture2D mainTexture, Texture2D alphaMask)
        {
            // The loop uses the same index in both arrays, so the mask is scaled to the main
            // texture's width and height first.
            TextureScaling.Bilinear(alphaMask, mainTexture.width, mainTexture.height);
            Color32[] mainPixels = mainTexture.GetPixels32();
            Color32[] maskPixels = alphaMask.GetPixels32();
            for (int i = 0; i < mainPixels.Length; i++)
            {
                var mainPixel = mainPixels[i];
                var maskPixel = maskPixels[i];

                if (maskPixel.r < 255)
                {
                    mainPixel.r = 0;
                    mainPixel.g = 0;
                    mainPixel.b = 0;
                    mainPixel.a = 0;
                    mainPixels[i] = mainPixel;
                }
            }


            // Nothing reaches the GPU copy until Apply uploads the edited pixels.
            mainTexture.SetPixels32(mainPixels);
            mainTexture.Apply();
        }



        /// <summary>
        /// Returns a new texture of size by size that the caller owns. Normal maps use RGB24, so
        /// they carry no alpha channel.
        /// </summary>
        public static Texture2D Bake(Texture2D texture, int size = 1024, bool normal = false, bool metal = false)
        {
            TextureFormat format = TextureFormat.ARGB32;
            if (normal)
            {
                format = TextureFormat.RGB24;
            }

            Texture2D mainTexture = new Texture2D(size,
                                                 size,
                                                 format,
                                                 false);
            mainTexture.name = texture.name;

            RenderTexture tempTexture = new RenderTexture(size,
                                                          size,
                                                          0);

            // This is saved so the caller's active target can be put back once ReadPixels has used
            // RenderTexture.active.
            RenderTexture lastRenderTexture = RenderTexture.active;

            Debug.Log($"Baking Texture: {texture.name} normal: {normal} metal: {metal} colospace gamma: {QualitySettings.activeColorSpace == ColorSpace.Gamma}");
            Material mat;

            if (normal)
            {
                var shader = Resources.Load<Shader>("NormalDisplay");
                mat = new Material(shader);

                mat.EnableKeyword("_ColorSpace");

                // The NormalDisplay shader gets _ColorSpace 0 under gamma and 1 under linear color
                // space.
                if (QualitySettings.activeColorSpace == ColorSpace.Gamma)
                {
                    mat.SetFloat("_ColorSpace", 0);
                }
                else
                {
                    mat.SetFloat("_ColorSpace", 1f);
                }
            }
            else if (metal)
            {
                mat = new Material(Shader.Find("Unlit/Texture"));
            }
            else
            {
                mat = new Material(Shader.Find("Unlit/Transparent"));
            }

            mat.SetTexture("_MainTex", texture);


            GameObject camera = new GameObject("Camera_FOR_NOW", typeof(Camera));

            // The camera draws every renderer in view, so anything else at this spot would also be
            // baked.
            camera.transform.position = new Vector3(10000, 10000, 10000);
            GameObject rootObject = camera;
            // A transparent solid clear leaves alpha 0 wherever the plane does not cover.
            rootObject.GetComponent<Camera>().backgroundColor = Color.clear;
            rootObject.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
            rootObject.GetComponent<Camera>().orthographic = true;
            // A built-in Plane is 10 by 10 units, and an orthographic size of 5 gives a view 10
            // units tall. With a square target the plane fills the frame exactly.
            rootObject.GetComponent<Camera>().orthographicSize = 5;
            rootObject.GetComponent<Camera>().stereoTargetEye = StereoTargetEyeMask.None;
            rootObject.GetComponent<Camera>().targetDisplay = 0;
            rootObject.GetComponent<Camera>().targetTexture = null;


            GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Plane);
            quad.transform.SetParent(rootObject.transform, false);
            quad.transform.localPosition = Vector3.forward * 10f;
            // The -90 degree X turn points the plane's face toward the camera, and the 180 degree
            // Z turn sets which way round the image lands.
            quad.transform.rotation = Quaternion.Euler(0, 0, 180) * Quaternion.Euler(-90f, 0, 0);
            Renderer rendererQuad = quad.GetComponent<Renderer>();
            rendererQuad.material = mat;

            rootObject.GetComponent<Camera>().targetTexture = tempTexture;

            rootObject.GetComponent<Camera>().Render();


            // ReadPixels copies from RenderTexture.active, so this has to be set before the copy.
            RenderTexture.active = tempTexture;

            mainTexture.ReadPixels(new Rect(0, 0, (float)size, (float)size), 0, 0);
            mainTexture.Apply();
            RenderTexture.active = null;
            rootObject.GetComponent<Camera>().targetTexture = null;
            // Destroy is deferred to the end of the frame, so the objects linger until then.
            UnityEngine.Object.Destroy(tempTexture);

            rootObject.SetActive(false);
            UnityEngine.Object.Destroy(rootObject);
            RenderTexture.active = lastRenderTexture;

            return mainTexture;
        }




    }
}
