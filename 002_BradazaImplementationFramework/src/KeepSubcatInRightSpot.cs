/*
 * Keeps at most one subcategory button selected among its siblings and, every frame while it is
 * selected, moves that button back into its place.
 */
using UnityEngine;
using BradazaImplementationFramework;

public class KeepSubcatInRightSpot : MonoBehaviour
{
	public bool isSelected
	{
		get { return selected; }
		// Setting either value first clears selected on every sibling, including this one.
		set
		{
			foreach (var kssr in transform.parent.GetComponentsInChildren<KeepSubcatInRightSpot>())
			{
				kssr.selected = false;
			}

			selected = value;
		}
	}

	public bool selected;

	private ButtonTouchControl btc;
	void Start()
	{
		btc = GetComponent<ButtonTouchControl>();
	}

	void Update()
	{
		if (selected)
		{
			btc.MoveToRightSpot();
		}
	}
}
