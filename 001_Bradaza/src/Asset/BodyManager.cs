using System;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace Bradaza.Asset
{
	///<summary>
	///	A <c>BodyManager</c> instance must be present on every AvatarItem
	///</summary>
public class BodyManager : AvatarManagerBase {
    /// <summary>
    /// Cached on first read of BaseFigure; the setter can replace it, and a null cache triggers a
    /// fresh child search.
    /// </summary>
    private FigureItem _BaseFigure = null;
    private bool _heightScaleIgnoresMorphables = false;
    private bool _heightScaleEnabled = false;
    private float _height = 0f;

    /// <summary>
    /// Uniform scale written to the avatar root; 1 means no normalization.
    /// </summary>
    internal float HeightScale = 1.0f;	// the local scale we need to use to normalize our avatar
    /// <summary>
    /// Height is clamped to this range whenever it is set.
    /// </summary>
    [NonSerialized]internal float HeightMin = .25f;
    [NonSerialized]internal float HeightMax = 10f;

    internal BodyManager(AvatarItem avatarItem) : base(avatarItem) {}

    public FigureItem BaseFigure {
        get {
            // Searches children only while nothing is cached, so a later-added FigureItem is found
            // on the next read.
            if (_BaseFigure == null) {
                _BaseFigure = avatarItem.GetComponentInChildren<FigureItem>();
            }

            return _BaseFigure;
        } 
        set {
            _BaseFigure = value;
        }
    }

    /// <summary>
    /// Returns the first rig of the base figure, or null when the figure or its rig list is missing
    /// or empty.
    /// </summary>
    public RigItem GetRigItem() {
        if (BaseFigure == null) {
            Debug.LogWarning("Requested a RigItem but BaseFigure couldn't be located");
            return null;
        }

        // if our avatar is setup then we will have one rig per base figure
        // not necessarily true when constructing an avatar
        if (BaseFigure.Rigs == null || BaseFigure.Rigs.Count <= 0) {
            Debug.Log("BaseFigure exists but rig does not or is empty");
            return null;
        }

        return (BaseFigure.Rigs.GetItemAtIndex<RigItem>(0));
    }

    /// <summary>
    /// Changing this flag recomputes the scale at once; setting the same value does nothing.
    /// </summary>
    internal bool HeightScaleIgnoresMorphables {
        get {
            return _heightScaleIgnoresMorphables;
        }
        set {
            if (_heightScaleIgnoresMorphables != value) {
                _heightScaleIgnoresMorphables = value;
                RecalcHeightScale();
            }
        }
    }

    /// <summary>
    /// Turning this off resets the avatar to scale 1 on the next recalculation.
    /// </summary>
    public bool HeightScaleEnabled {
        get {
            return _heightScaleEnabled;
        }
        set {
            if (_heightScaleEnabled != value) {
                _heightScaleEnabled = value;
                RecalcHeightScale();
            }
        }
    }

    public float Height {
        get {
            return _height;
        }
        // Out-of-range values are clamped with a warning rather than rejected; the scale is
        // recomputed even when the value is unchanged.
        set {
            if (value < HeightMin) {
                Debug.LogWarning("Driving a height: " + value + " less than min: " + HeightMin + ", setting to min");
                value = HeightMin;
            }
            else if (value > HeightMax) {
                Debug.LogWarning("Driving a height: " + value + " greater than max: " + HeightMax + " , setting to max");
                value = HeightMax;
            }
            _height = value;
            RecalcHeightScale ();
        }
    }

    /// <summary>
    /// Scale equals the wanted height over the measured mesh size. Example: wanted height 1.8 and a
    /// largest extent of 0.9 (measured size 1.8) give scale 1.0; a largest extent of 0.45 gives
    /// 2.0.
    /// </summary>
    internal void RecalcHeightScale() {

        // A zero height means no height was ever set, so the current transform is left alone.
        if (_height <= 0f) {
            return;
        }

        // make sure we are at an identity scale
        if (!HeightScaleEnabled || BaseFigure == null || BaseFigure.BodyMeshItem == null) {
            HeightScale = 1.0f;
        }
        else {
            // The root is reset to unit scale before measuring so the bounds are not already
            // scaled by the previous HeightScale.
            avatarItem.transform.localScale = Vector3.one;
            MeshItem mItem = BaseFigure.BodyMeshItem;
            Bounds bounds = mItem.GetCurrentBounds(mItem.SMR, false, HeightScaleIgnoresMorphables, true);
            // The largest of the three extents is used, so a mesh lying on its side still measures
            // its long axis.
            float maxExtents = Mathf.Max(bounds.extents.x, bounds.extents.y);
            maxExtents = Mathf.Max (maxExtents, bounds.extents.z);
            float height = maxExtents * 2f;

            // now normalize the scale
            if (!Mathf.Approximately (0f, height)) {
                HeightScale = _height / height;
            }
            else {
                // HeightScale keeps its previous value here, and that value is still written
                // below.
                Debug.LogWarning ("About to divide by 0");
            }
        } 

       avatarItem.transform.localScale = new Vector3(HeightScale, HeightScale, HeightScale);
    }

    /// <summary>
    /// Get what body scale we need to set our AvatarItem to equal our height
    /// Given current world size of our mesh
    /// </summary>
    /// <returns>The scale from height.</returns>
    internal float GetScaleFromHeight() {
        // The measured bounds are not used; this always returns 1, and the root's scale is put
        // back before returning.
        float scale = 1f;
        Vector3 oldScale = avatarItem.transform.localScale;
        avatarItem.transform.localScale = Vector3.one;
        Bounds bounds = BaseFigure.BodyMeshItem.SMR.bounds;
        avatarItem.transform.localScale = oldScale;
        return scale;
    }

    /// <summary>
    /// Get what our height property should be given our current local scale
    /// </summary>
    /// <returns>The height from scale.</returns>
    internal float GetHeightFromScale() {
        // make sure we are at an identity scale
        Vector3 oldScale = avatarItem.transform.localScale;
        // Measures at the current HeightScale, not at unit scale, so the result is the scaled
        // height; the old scale is restored afterwards.
        avatarItem.transform.localScale = new Vector3(HeightScale, HeightScale, HeightScale);
        MeshItem mItem = BaseFigure.BodyMeshItem;
        Bounds bounds = mItem.GetCurrentBounds(mItem.SMR, false, HeightScaleIgnoresMorphables, true);
        float maxExtents = Mathf.Max(bounds.extents.x, bounds.extents.y);
        maxExtents = Mathf.Max (maxExtents, bounds.extents.z);
        float height = maxExtents * 2f;
        avatarItem.transform.localScale = oldScale;
        return height;
    }

    /// <summary>
    /// Writes the backing fields directly so the property setters do not run RecalcHeightScale
    /// while restoring.
    /// </summary>
    internal void RestoreHeight(bool enabled, bool ignoreMorphables, Vector3 scale) {
        _heightScaleEnabled = enabled;
        _heightScaleIgnoresMorphables = ignoreMorphables;
        HeightScale = scale.x;
        // Without a base figure or body mesh, _height keeps its earlier value.
        if (BaseFigure != null && BaseFigure.BodyMeshItem != null ) {
            _height = GetHeightFromScale();
        }
    }



}
}
