/*
 * Selects the avatar part under the mouse on a click and opens its entry in the selection panel.
 * Update ignores clicks in capture mode, while any blocking panel is active, and when the pointer
 * moved past the drag threshold between press and release. A click that hits this object's own
 * collider bakes the avatar's current skinned meshes into mesh colliders and sets a flag. The next
 * FixedUpdate raycasts again with the saved ray, selects the nearest compound item and destroys
 * the baked meshes.
 */
using System.Collections.Generic;
using CollapsibleUI;
using UnityEngine;
using UnityEngine.EventSystems;
using Bradaza.Asset;
using BradazaImplementationFramework;

public class FigureMouseSelect : MonoBehaviour
{
    public CameraController cameraController;
    public GameObject[] NoClickPanels;

    private SelectionPanelManager selectionManager;

    private Ray ray;
    private RaycastHit hit;
    /// <summary>
    /// Shared buffer for non-allocating raycasts; hits beyond 32 are dropped.
    /// </summary>
    private RaycastHit[] hits = new RaycastHit[32];
    private int hitCount;
    float hitNearestDistance;
    CompoundItem ciNearest;

    Vector3 Button1DownPoint;
    /// <summary>
    /// Maximum pointer travel in screen pixels between press and release for a release to count as
    /// a click; for example, 3 pixels selects and 6 does not.
    /// </summary>
    float dragThreshold = 5f;

    CapsuleCollider thisCollider;

    void Start()
    {
        thisCollider = GetComponent<CapsuleCollider>();
        selectionManager = FindObjectOfType<SelectionPanelManager>();
    }

    public bool testForCollision;

    void Update()
    {
        if (VRChatMenu.isInCaptureMode) return;
        foreach (var obj in NoClickPanels)
        {
            if (obj.activeInHierarchy)
                return;
        }

        if (cameraController.canInteract && cameraController.isEnabled && Input.GetMouseButtonDown(0))
        {
            Button1DownPoint = Input.mousePosition;
        }

        if (cameraController.canInteract && cameraController.isEnabled && Input.GetMouseButtonUp(0))
        {
            var dragLength = (Button1DownPoint - Input.mousePosition).magnitude;
            if (dragLength > dragThreshold)
                return;

            ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            if (HitFigure(ray))
            {
                // Meshes baked for an earlier click are destroyed before new ones are baked, so
                // baked meshes do not pile up.
                FreeMeshes();
                SyncMeshColliders();

                testForCollision = true;
            }
        }
    }

    void FixedUpdate()
    {
        if (testForCollision == false)
            return;

        testForCollision = false;

        if (HitNearestCompoundItem(ray))
        {
            SelectCompoundItem();
        }
        FreeMeshes();
    }

    List<Mesh> meshes = new List<Mesh>();
    /// <summary>
    /// Bakes each skinned mesh renderer's current pose into a new Mesh and assigns it to a
    /// MeshCollider on the same object, adding one if missing; the meshes are kept in the list so
    /// FreeMeshes can destroy them.
    /// </summary>
    protected void SyncMeshColliders()
    {
        meshes.Clear();

        var avatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject();
        if (avatarItem == null)
        {
            return;
        }

        var meshRenderers = avatarItem.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            var meshCollider = meshRenderer.gameObject.GetComponent<MeshCollider>();
            if (meshCollider == null)
                meshCollider = meshRenderer.gameObject.AddComponent<MeshCollider>();

            var mesh = new Mesh();
            meshRenderer.BakeMesh(mesh);

            meshes.Add(mesh);

            meshCollider.sharedMesh = mesh;
        }
    }

    protected void FreeMeshes()
    {
        for (var i = meshes.Count - 1; i >= 0; i--)
        {
            Destroy(meshes[i]);
        }
        meshes.Clear();
    }

    protected bool HitFigure(Ray ray)
    {
        // True only if this object's own collider is among the first 32 hits within 100 units.
        hitCount = Physics.RaycastNonAlloc(ray, hits, 100f);

        for (var i = 0; i < hitCount; i++)
        {
            var hit = hits[i];

            if (hit.collider.gameObject == gameObject)
            {
                return true;
            }
        }

        return false;
    }

    protected bool HitNearestCompoundItem(Ray ray)
    {
        hitCount = Physics.RaycastNonAlloc(ray, hits, 100f);

        hitNearestDistance = float.PositiveInfinity;
        ciNearest = null;

        for (var i = 0; i < hitCount; i++)
        {
            var hit = hits[i];

            // Hits whose collider has no CompoundItem on itself or a parent are skipped; among the
            // rest, the smallest distance wins.
            var ci = hit.collider.gameObject.GetComponentInParent<CompoundItem>();
            if (ci == null)
                continue;

            if (hit.distance < hitNearestDistance)
            {
                hitNearestDistance = hit.distance;

                ciNearest = ci;
            }
        }

        return ciNearest != null;
    }

    protected void SelectCompoundItem()
    {
        if (ciNearest == null)
            return;

        Debug.Log("Selecting: " + ciNearest.name);

        // Eye and figure items open fixed panels by name instead of by id.
        var ei = ciNearest as EyeItem;
        var fi = ciNearest as FigureItem;

        if (ei != null)
        {
            selectionManager.SetSelectionFromGuid("Eye Style", false);
        }
        else if (fi != null)
        {
            Debug.Log("Selecting: Physique");
            selectionManager.SetSelectionFromGuid("Physique", false);
        }
        else
        {
            // Other items first open their panel by their own id. If that fails, the item's
            // regions are mapped to a subcategory, the last character of that subcategory's path
            // is dropped and its final segment is selected; for example, "A/B/C/" gives "C".
            var success = selectionManager.SetSelectionFromGuid(ciNearest.BradazaGuid, true);
            if (!success)
            {
                if (ciNearest.HELRegions != null)
                {
                    var hrSubCat = BradazaAppManager.FindSubcategoryFromRegionList(ciNearest.HELRegions);
                    if (hrSubCat != BradazaImplementationEnums.SubCategories.Unknown)
                    {
                        var path = BaseFigure._instance.GetPathfromCat(hrSubCat);

                        if (!string.IsNullOrEmpty(path))
                        {
                            var trimStart = path.Substring(0, path.Length - 1);

                            var segments = trimStart.Split('/');

                            selectionManager.SetSelectionFromGuid(segments[segments.Length - 1], false);
                        }
                    }
                }
            }
        }
    }
}
