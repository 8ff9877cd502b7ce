/*
 * Lets the user push spring nodes with the mouse. On each frame that starts a left click, Springs
 * casts a ray from the main camera through the cursor, reaching up to 100 units. If the hit object
 * carries a SpringNode, the ray's unit direction is added to that node's stored impulse.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Bradaza
{

    /// <summary>
    /// A spring that acts like a "hinge", with bones connected with springs
    /// </summary>

    public class SpringNode : MonoBehaviour
    {
        public Vector3 force = Vector3.zero;
        public Vector3 impulse = Vector3.zero;

        public void AddImpulse(Vector3 impulseInc)
        {
            // Adds to any impulse already stored instead of replacing it, so repeated clicks build
            // up a larger impulse.
            impulse += impulseInc;
        }
    }

    public class Springs : MonoBehaviour
    {


        public List<SpringNode> springs = new List<SpringNode>();

        void OnDrawGizmosSelected()
        {
            if (!enabled || springs.Count <= 0)
                return;
        }



        // Update is called once per frame
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 100f))
                {
                    SpringNode spring = hit.transform.gameObject.GetComponent<SpringNode>();
                    if (spring == null)
                        return;

                    Debug.Log("Hit: " + spring.name);
                    spring.AddImpulse(ray.direction);


                }
            }
        }


    }
}
