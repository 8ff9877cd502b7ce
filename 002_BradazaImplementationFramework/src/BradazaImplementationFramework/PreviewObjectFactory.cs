/*
 * Renders objects into square Texture2D thumbnails with the camera of a thumbnail room.
 * GetColorPreview builds a matte sphere in the given colour, renders it and destroys it.
 * CreateTextureFromGameObject moves the object onto the RenderShot layer inside the room and sets
 * the camera's height to the head bone reported by CameraManager. It then renders into a temporary
 * RenderTexture, reads the pixels back, and detaches the object and deactivates the room.
 */
using UnityEngine;

namespace BradazaImplementationFramework
{
    public class PreviewObjectFactory : MonoBehaviour
    {
        public static Texture2D GetColorPreview(float r, float g, float b, float a)
        {
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Uses the Standard shader's _Color and _Glossiness properties; zero glossiness gives
            // a matte look. The variable named blue holds whatever colour is passed in.
            Material material = new Material(Shader.Find("Standard"));
            Color blue = new Color(r, g, b, a);
            material.SetColor("_Color", blue);
            material.SetFloat("_Glossiness", 0.0f);
            sphere.GetComponent<Renderer>().material = material;

            Texture2D t = CreateTextureFromGameObject(sphere);
            GameObject.Destroy(sphere);

            return t;
        }

        /// <summary>
        /// Walks the hierarchy depth first; a null object ends that branch.
        /// </summary>
        static void SetLayerRecursively(GameObject obj, int newLayer)
        {
            if (null == obj)
            {
                return;
            }

            obj.layer = newLayer;

            foreach (Transform child in obj.transform)
            {
                if (null == child)
                {
                    continue;
                }
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// Renders a size by size image, 256 by default, with a 32-bit depth buffer. When no room
        /// is passed it uses the UI control's ThumbnailRoom, and the room's first child camera does
        /// the rendering.
        /// </summary>
        public static Texture2D CreateTextureFromGameObject(GameObject gameObject, float margin = 0, int size = 256, GameObject ThumbnailPreviewRoom = null)
        {
            GameObject thumbnailRoom;
            if (ThumbnailPreviewRoom == null)
            {
                thumbnailRoom = BradazaImplementationDesktopUIControl.uiControl.ThumbnailRoom;
            }
            else
            {
                thumbnailRoom = ThumbnailPreviewRoom;
            }

            thumbnailRoom.SetActive(true);
            SetLayerRecursively(gameObject, LayerMask.NameToLayer("RenderShot"));
            // worldPositionStays false keeps the object's local transform values, now relative to
            // the room.
            gameObject.transform.SetParent(thumbnailRoom.transform, false);

            float yPos = VRSingleton<CameraManager>.Instance.GetBoneYPosition(HumanBodyBones.Head);

            Camera renderCam = thumbnailRoom.GetComponentInChildren<Camera>();
            // Only the camera's y changes, matching the head bone height.
            renderCam.transform.position = new Vector3(renderCam.transform.position.x, yPos, renderCam.transform.position.z);
            RenderTexture rt = new RenderTexture(size, size, 32);
            renderCam.targetTexture = rt;
            // ReadPixels below reads from RenderTexture.active, so this must be set before
            // rendering and reading.
            RenderTexture.active = rt;
            renderCam.fieldOfView = 60;
            renderCam.Render();

            // RGB24 stores no alpha channel.
            Texture2D image = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
            image.ReadPixels(new Rect(0, 0, image.width, image.height), 0, 0);
            image.Apply(false);
            RenderTexture.active = null;
            renderCam.targetTexture = null;
            rt.Release();
            GameObject.Destroy(rt);

            // The object is detached to the scene root at its current world position and keeps the
            // RenderShot layer.
            gameObject.transform.SetParent(null, true);
            thumbnailRoom.SetActive(false);

            return image;
        }

        static float GetOrthographicSizeForObject(GameObject go)
        {
            float maxExtents = 0f;

            // get the max renderer extent
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                // find the max extent of all the objects
                if (renderers[i].bounds.extents.y > maxExtents)
                {
                    maxExtents = renderers[i].bounds.extents.y;
                }

                // find length x
                if (renderers[i].bounds.extents.x > maxExtents)
                {
                    maxExtents = renderers[i].bounds.extents.x;
                }
            }

            return maxExtents;
        }
    }
}
