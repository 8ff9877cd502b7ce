/*
 * Rotates its object by -4 degrees about the local z axis each frame, so the speed follows the
 * frame rate.
 */
using UnityEngine;

namespace CollapsibleUI
{
	public class DownloadingRotate : MonoBehaviour
	{
		void Start()
		{
		}
		void Update()
		{
			transform.Rotate(0, 0, -4.0f, Space.Self);
		}
	}
}
