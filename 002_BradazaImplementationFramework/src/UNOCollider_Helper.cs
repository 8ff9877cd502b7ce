/*
 * Static editor-time helpers that add, size, rebuild and remove box and sphere colliders on a
 * GameObject. AddCollider adds the collider type chosen by the shared static colliderType.
 * FitCollider then measures MeshFilter bounds in the object's own local space, optionally
 * descending into children that have no collider of their own, and writes the result to the box or
 * sphere. RectTransform objects are sized from sizeDelta instead. resetSpriteCollider rebuilds
 * colliders on sprite objects so they take a fresh size, and UpdateCollider strips box and sphere
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;



[ExecuteInEditMode]
public class UNOCollider_Helper : MonoBehaviour
{
		/// <summary>
		/// Shared by every caller. FitCollider passes it as includeAllChildren, so when it is false
		/// only the object's own mesh is measured.
		/// </summary>
		public static bool includeChildren;

		public bool autoFit = true;

		/// <summary>
		/// Static, so one choice applies to every object AddCollider is called on.
		/// </summary>
		public static colliderTypes colliderType = colliderTypes.boxCollider;

		/// <summary>
		/// Sign patterns for the eight corners of a box. Each entry times a bounds' extents, added
		/// to its center, gives one corner.
		/// </summary>
		private static readonly Vector3[] boxExtents = new Vector3[]
		{
			new Vector3(-1.0f, -1.0f, -1.0f),
			new Vector3(1.0f, -1.0f, -1.0f),
			new Vector3(-1.0f, 1.0f, -1.0f),
			new Vector3(1.0f, 1.0f, -1.0f),
			new Vector3(-1.0f, -1.0f, 1.0f),
			new Vector3(1.0f, -1.0f, 1.0f),
			new Vector3(-1.0f, 1.0f, 1.0f),
			new Vector3(1.0f, 1.0f, 1.0f)
		};

		public enum colliderTypes
		{
				boxCollider,
				sphereCollider,
		}

		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}

		public static void AddCollider(GameObject tempObj)
		{
				// Any existing Collider of any type makes this a no-op, so repeated calls do not
				// stack colliders.
				if (tempObj.GetComponent<Collider>() == null) {
						switch (colliderType) {
						case colliderTypes.boxCollider:
								tempObj.AddComponent<BoxCollider> ();
								if (tempObj.GetComponent<SpriteRenderer> () != null)
								{
									BoxCollider col = tempObj.transform.GetComponent<BoxCollider > ();
									if(col!=null)
									{
										// Sprite objects keep the width and height Unity gave the
										// new box and have their depth flattened to 0.01.
										col.size = new Vector3(col.size.x, col.size.y, 0.01f);
									}

								}
								break;
						case colliderTypes.sphereCollider:
								tempObj.AddComponent<SphereCollider> ();
								break;
						default:
							Debug.Log("error in script");
								break;
						}
				}
		}

		public static void FitCollider(GameObject tempObj)
		{
				var ignoreItems = new HashSet<Transform> ();
				Transform targetObject = tempObj.transform;
				Collider col = tempObj.GetComponent<Collider>();
				// Bounds are in tempObj's local space. When no mesh is found they stay at the
				// default of zero size at the origin.
				Bounds bounds = GetRendererBoundsInChildren (targetObject, ignoreItems, targetObject, includeChildren);
				// For UI objects the measured bounds are replaced. Width and height come from
				// sizeDelta, with depth 20 centred at z 10, so the box spans z 0 to 20. For
				// example, sizeDelta (200, 50) gives size (200, 50, 20).
				if(targetObject as RectTransform)
				{
					RectTransform rt = targetObject as RectTransform;
					bounds.size = new Vector3(rt.sizeDelta.x, rt.sizeDelta.y, 20.0f);
					bounds.center = new Vector3(0.0f, 0.0f, 10.0f);
				}

				// If col is null or neither a box nor a sphere, both casts fail and nothing is
				// changed.
				BoxCollider temp = col as BoxCollider;
				if (temp != null)
				{
					bounds.size = new Vector3(bounds.size.x, bounds.size.y, bounds.size.z);
					bounds.center = new Vector3(bounds.center.x, bounds.center.y, bounds.center.z);
					temp.size = bounds.size;
					temp.center = bounds.center;
				}
				SphereCollider temp2 = col as SphereCollider;
				if (temp2 != null)
				{
						temp2.center = new Vector3(bounds.center.x, bounds.center.y, 0.0f);
						// The sphere covers the larger of the x and y sizes and ignores depth. For
						// example, bounds size (2, 4, 6) gives radius 2, centred at z 0.
						temp2.radius = 0.5f * Mathf.Max(bounds.size.x, bounds.size.y);
				}
		}

		/// <summary>
		/// max holds float.MaxValue and seeds the running minimum, while vector2 holds
		/// float.MinValue and seeds the running maximum. The first corner found therefore replaces
		/// both.
		/// </summary>
		private static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
		{
				Vector3 vector2 = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				Vector3 max = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

				Vector3[] minMax = new Vector3[] { max, vector2 };
				GetRendererBoundsInChildren(root.worldToLocalMatrix, minMax, ignoreItems, transform, includeAllChildren);
				Bounds result = new Bounds();
				// If either seed is unchanged, no mesh contributed, and the default Bounds is
				// returned.
				if (minMax[0] != max && minMax[1] != vector2)
				{
						result.SetMinMax(minMax[0], minMax[1]);
				}
				return result;
		}

		/// <summary>
		/// Recursive accumulator. minMax[0] is the running minimum and minMax[1] the running
		/// maximum, both updated in place across all visited transforms.
		/// </summary>
		private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
		{
				if (!ignoreItems.Contains(t))
				{
						MeshFilter component = t.GetComponent<MeshFilter>();
						if (component != null && component.sharedMesh != null)
						{
								Bounds bounds = component.sharedMesh.bounds;
								// Maps mesh-local points to world space and then into the root's
								// local space. Child offsets, rotations and scales are therefore
								// reflected in the result.
								Matrix4x4 matrix4x = rootWorldToLocal * t.localToWorldMatrix;
								for (int i = 0; i < 8; i++)
								{
									// Example: center (0,0,0), extents (1,2,3) and boxExtents[7]
									// give corner (1,2,3). Transforming all eight corners keeps
									// rotated meshes inside the axis-aligned result.
									Vector3 position = bounds.center + Vector3.Scale(bounds.extents, boxExtents[i]);
									Vector3 vector = matrix4x.MultiplyPoint(position);
									minMax[0] = Vector3.Min(minMax[0], vector);
									minMax[1] = Vector3.Max(minMax[1], vector);
								}
						}
						for (int i = 0; i < t.childCount; i++)
						{
								Transform child = t.GetChild(i);
								// With includeAllChildren false every child is skipped, so only t
								// itself is measured.
								if (!includeAllChildren)
								{
										continue;
								}
								// A child that has its own collider is left out together with its
								// whole subtree.
								if (child.GetComponent<Collider>() == null)
								{
										GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren);
								}
						}
				}
		}

		/// <summary>
		/// Acts only on objects that have both a SpriteRenderer and a Collider. It destroys and
		/// re-adds the box or sphere so the new component takes a fresh default size. The box depth
		/// is flattened to 0.01 again.
		/// </summary>
		public static void resetSpriteCollider(GameObject tempObj)
		{
					SpriteRenderer spriteRenderer = tempObj.GetComponent<SpriteRenderer> ();
					if (spriteRenderer != null) {
							if (tempObj.transform.GetComponent<Collider> () != null) {
									BoxCollider temp = tempObj.transform.GetComponent<BoxCollider> ();
									if (temp != null) {
											temp.hideFlags = HideFlags.HideInInspector;
											// The component is removed at once, so the
											// GetComponent after AddComponent finds the new box
											// rather than the old one.
											DestroyImmediate (temp);
											tempObj.AddComponent<BoxCollider> ();
											temp = tempObj.transform.GetComponent<BoxCollider> ();
											if (temp != null) {
													temp.size = new Vector3 (temp.size.x, temp.size.y, 0.01f);
											}
									}
									SphereCollider temp2 = tempObj.transform.GetComponent<SphereCollider> ();
									if (temp2 != null) {
											DestroyImmediate (temp2);
											tempObj.AddComponent<SphereCollider> ();
									}


							}

					}
		}

		/// <summary>
		/// Removes any BoxCollider and SphereCollider from the object without adding new ones.
		/// Other collider types are left in place.
		/// </summary>
		public static void UpdateCollider(GameObject tempObj)
		{
				BoxCollider temp = tempObj.transform.GetComponent<BoxCollider> ();
				if (temp != null) {
						temp.hideFlags = HideFlags.HideInInspector;
						DestroyImmediate (temp);
				}
				SphereCollider temp2 = tempObj.transform.GetComponent<SphereCollider> ();
				if (temp2 != null) {
						DestroyImmediate (temp2);
				}
		}
}
