/*
 * Spins its transform about the negative z axis at RotateSpeed degrees per second, scaled by
 * Time.deltaTime so the speed does not depend on frame rate. ToggleRotate stops or resumes the
 * spin.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FennoRia
{
    public class Rotate_Icon : MonoBehaviour
    {
        public float RotateSpeed = 10f;

        private bool shouldRotate = true;


        public Rotate_Icon() { }

        public void ToggleRotate(bool rotate)
        {
            shouldRotate = rotate;
        }

        // Update is called once per frame
        void Update()
        {
            if (shouldRotate)
            {
                this.transform.Rotate(Vector3.back * Time.deltaTime * RotateSpeed);
            }
        }

    }
}
