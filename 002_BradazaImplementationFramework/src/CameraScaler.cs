/*
 * Renders the scene through a second camera into a RenderTexture sized to the main camera's pixel
 * size times a scale factor, capped by a maximum width and height, then shows that texture as the
 * frame. Start builds the child camera and copies the main camera's post-processing volume and
 * layer onto it, then disables the originals. OnEnable empties the main camera's culling mask,
 * Update keeps the field of view and texture size in step, and OnDisable restores the mask and
 * post-processing flags and releases the texture.
 */
using UnityEngine;

using UnityEngine.Rendering;

using UnityEngine.Rendering.PostProcessing;

public class CameraScaler : MonoBehaviour

{

    public Camera		_mainCamera;

    public Camera		_scaledCamera;

    public RenderTexture _rt;

    public GameObject	_scaledGO;

    public PostProcessVolume _ppv;

    public PostProcessLayer _ppl;

   public PostProcessVolume _ppvSrc;

    public PostProcessLayer _pplSrc;

    /// <summary>
    /// Enabled flag of the main camera's volume at Start; the copied volume and layer start with
    /// it, and OnDisable puts it back on both source components.
    /// </summary>
    protected bool _wasPPEnabled;

    public CameraRenderer _cr;

    public float _scale = 1.0f; // Render resolution multiplier (e.g. scale 2 at 640x480 will create and render a RenderTexture at 1280x960)
    public float _maxWidth = 1024; // Maximum RenderTexture width
    public float _maxHeight = 1024; // Maximum RenderTexture height

    public int _origCullingMask = -1;

    /// <summary>
    /// Size of the texture last built; RebuildRenderTexture compares against it to decide whether
    /// to rebuild.
    /// </summary>
    protected Vector2 _currentResolution = Vector2.zero;

	protected bool reenable = false;


    public float scale
    {
        get { return _scale; }
        // Setters rebuild the texture only when the value actually changes, so assigning the same
        // value every frame costs nothing.
        set
        {
            if (!Mathf.Approximately(_scale, value))
            {
                _scale = value;
                RebuildRenderTexture();
            }
        }
    }

    public float maxWidth
    {
        get { return _maxWidth; }
        set
        {
            if (!Mathf.Approximately(_maxWidth, value))
            {
                _maxWidth = value;
                RebuildRenderTexture();
            }
        }
    }

    public float maxHeight
    {
        get { return _maxHeight; }
        set
        {
            if (!Mathf.Approximately(_maxHeight, value))
            {
                _maxHeight = value;
                RebuildRenderTexture();
            }
        }
    }

    void Start()
    {
        _mainCamera = Camera.main;

        if (_scaledGO == null)
        {
            _scaledGO = new GameObject();
            // The child takes the main camera's layer and the main camera moves to layer 0, so the
            // post-process layer built below, which filters volumes by the child's layer, finds
            // the copied volume.
            _scaledGO.layer = _mainCamera.gameObject.layer;
            _scaledGO.name = "ScaledCamera";
            _scaledGO.transform.SetParent(transform, false);
        }
        _mainCamera.gameObject.layer = 0;
        if (_scaledCamera == null)
        {
            _scaledCamera = _scaledGO.AddComponent<Camera>();
            _scaledCamera.fieldOfView = _mainCamera.fieldOfView;
            _scaledCamera.nearClipPlane = _mainCamera.nearClipPlane;
            _scaledCamera.farClipPlane = _mainCamera.farClipPlane;
            // Depth 3 makes this camera draw after cameras of lower depth.
            _scaledCamera.depth = 3;
        }
        if (_cr == null)
        {
            _cr = _scaledGO.AddComponent<CameraRenderer>();
        }

        // scaled PPV
        _ppvSrc = _mainCamera.GetComponent<PostProcessVolume>();
        _pplSrc = _mainCamera.GetComponent<PostProcessLayer>();
        _wasPPEnabled = _ppvSrc.enabled;
		if (_ppv == null)
		{
			_ppv = _scaledGO.AddComponent<PostProcessVolume>();
			// The profile is cloned so edits made through the scaled volume leave the source
			// profile asset untouched.
			_ppv.profile = Instantiate<PostProcessProfile>(_ppvSrc.profile);

			_ppv.isGlobal = true;
			_ppv.enabled = _wasPPEnabled;
		}
        // scaled PPL
        if (_ppl == null)
        {
            _ppl = _scaledGO.AddComponent<PostProcessLayer>();
            // Resources are private on the source layer, fetch them via reflection
            PostProcessResources m_Resources = null;
            System.Reflection.BindingFlags privfield = System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            System.Type t = _pplSrc.GetType();
            System.Reflection.FieldInfo field = t.GetField("m_Resources", privfield);
            // The layer cannot render until Init receives these resources; if the field is not
            // found, GetField returns null and the next line throws.
            m_Resources = field.GetValue(_pplSrc) as PostProcessResources;
            _ppl.Init(m_Resources);
            _ppl.volumeTrigger = _scaledGO.transform;
            // Bit mask of the child's layer, e.g. layer 8 gives 256.
            _ppl.volumeLayer = (1 << _scaledGO.layer);
            _ppl.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
            _ppl.fastApproximateAntialiasing.fastMode = true;
            _ppl.enabled = _wasPPEnabled;
        }

        // disable main PPs
        _ppvSrc.enabled = false;
        _pplSrc.enabled = false;

        // fetch for inspection
        _cr._mainCamera = _mainCamera;
        _cr._rt = _rt;
    }

    void OnEnable()
    {
        _mainCamera = Camera.main;
        _origCullingMask = _mainCamera.cullingMask;
        // A zero mask makes the main camera draw no objects, leaving the scene to the scaled
        // camera.
        _mainCamera.cullingMask = 0;
        RebuildRenderTexture();
    }

    void OnDisable()
    {
        // restore original main cullingMask
        if (_origCullingMask >= 0 && _mainCamera != null)
        {
            _mainCamera.cullingMask = _origCullingMask;
        }

        // restore original PPV enabled flag
        if (_ppvSrc != null)
        {
            _ppvSrc.enabled = _wasPPEnabled;
        }

        // restore original PPL enabled flag
        if (_pplSrc != null)
        {
            _pplSrc.enabled = _wasPPEnabled;
        }

        if (_rt != null)
        {
            _rt.Release();
            _rt = null;
        }
    }

    // returns FALSE if no rebuild was performed
    bool RebuildRenderTexture()
    {
        if (_scaledCamera == null)
        {
            return false;
        }
        Resolution initialResolution = Screen.currentResolution;
        float width = _mainCamera.pixelWidth;
        float height = _mainCamera.pixelHeight;

        // Worked case: a 640x480 main camera at scale 2 gives ratio 1.333 and 1280x960; a 1024
        // width cap then yields 1024x768, which the 1024 height cap leaves alone. Caps of zero or
        // less are ignored.
        float ratio = width / height;

        width *= scale;
        height *= scale;

		if (ratio >= 1)
		{
		}
		if (maxWidth > 0 && width > maxWidth)
		{
			width = maxWidth;
			height = (width * (1f / ratio));
		}

		if (maxHeight > 0 && height > maxHeight)
		{
			height = maxHeight;
			width = height * ratio;
		}

		Vector2 newResolution = new Vector2(width, height);

		// Update calls this every frame, so the texture is replaced only when the size moves
		// noticeably or none exists yet.
		if ((newResolution - _currentResolution).sqrMagnitude > 0.1f || _rt == null)
		{
			if (_rt != null)
			{
				_rt.Release();
				_rt = null;
			}

			// Size is truncated to whole pixels, with a 24-bit depth buffer.
			_rt = new RenderTexture((int)(newResolution.x), (int)(newResolution.y), 24, RenderTextureFormat.Default);
			_rt.Create();
			Debug.Log("Upscaler changed new resolution is: " + newResolution);
			_scaledCamera.targetTexture = _rt;
			_currentResolution = newResolution;
			return true;
		}

        return false;
    }

    void Update()
    {
        _scaledCamera.fieldOfView = _mainCamera.fieldOfView;
        // Rebuilding here also catches changes in the main camera's pixel size, such as a window
        // resize.
        RebuildRenderTexture();
    }

    void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        // Copies the scaled render over the incoming image, then forwards it, so the frame shown
        // comes from _rt rather than the main camera's own empty render.
        Graphics.Blit(_rt, src);

        Graphics.Blit(src, dst);
    }
}
