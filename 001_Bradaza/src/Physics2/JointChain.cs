using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Bradaza.Physics2
{
    /// <summary>
    /// Verlet-style chain: each node follows its parent's position plus a rest offset rotated by
    /// the ancestor, with gravity and wind added.
    /// </summary>
    [Serializable]
    public class JointChain : MonoBehaviour
    {
        public Transform root;

        // common
        public Vector3 forceGravity = new Vector3(0.0f, -9.8f, 0.0f);

        // the wind to be applied to all joint objects,
        // leave 0 if you don't want any wind.
        public Vector3 forceWind = new Vector3(0, 0, 0);
        public float forceWindScale = 1.0f;
        public float forceWindSpeed = 1.0f;

        // final nodes
        public List<Node> nodes = new List<Node>();
        // transforms to bind with node
        public List<Transform> nodeTransforms = new List<Transform>();

        // springs.
        // the primitive of a chain is spring
        // note that node 0 will be skipped, spring 0 stands for link between node0 to node1
        public List<SpringLink> linksSpring = new List<SpringLink>();

        // ---------------------------------------------------------------------------


        public bool debug = true;

        /// <summary>
        /// Leftover time from the last frame carried into the next fixed-step loop.
        /// </summary>
        public float timeRemaining = 0;

        public float damping = 1;
        public float stiffness = 1;
        /// <summary>
        /// Fixed simulation rate; 60 gives steps of about 0.0167 seconds.
        /// </summary>
        public float hz = 60;

        public Transform ancestorTransform = null;
        public Vector3 ancestorPositionPrev = Vector3.zero;
        public Vector3 ancestorPositionCur = Vector3.zero;
        public Vector3 ancestorPositionDelta = Vector3.zero;

        public Quaternion ancestorRotationLocal = Quaternion.identity;
        public Quaternion ancestorRotation = Quaternion.identity;
        public Quaternion ancestorRotationOrig = Quaternion.identity;
        public Vector3 ancestorPositionLocal = Vector3.zero;

        /*
       * Validate event for inspector panel
       * 
       * this event handler will ensure that nodes for physics simulations
       * are generated with the range of node transforms
       */
        private void OnValidate()
        {
            // Rebuilding nodes during play would wipe the running simulation state.
            if (Application.isPlaying)
                return;

            //
            // Wipe nodes clean, we are going to start from scratch
            //
            nodes.Clear();
            nodeTransforms.Clear();
            linksSpring.Clear();

            if (root != null)
            {
                // Recursively add nodes with depth-first search
                BindTransforms(root);
            }

            return;
        }

        /*
        * Recursive Method for binding transforms
        * 
        * Will attempt to instantiate nodes for physics
        * simulate with a range of node transform.
        * 
        * @params 
        * Transform root: The root node of  transforms to bind to
        * Transform last: The last node transform to bind to, null for the entire chain
        * int parentIndex: Index of the node's parent 
        */
        private void BindTransforms(Transform first, Transform last = null, int parentIndex = -1)
        {
            // bind the parent node if needed.
            // we use the transform that in the first node's parent.
            if (ancestorTransform == null)
            {
                // The ancestor drives node 0, so it is the root's parent, or this object when the
                // root has no parent.
                if (first.parent != null)
                {
                    ancestorTransform = first.parent;
                }
                else
                {
                    ancestorTransform = transform;
                }
            }

            Transform trans = first;
            // Checked after the ancestor block, which already reads first.parent, so a null first
            // fails there before reaching this check.
            if (trans == null)
                return;

            Node node = default(Node);

            node.positionPrev = trans.position;
            node.positionCur = trans.position;
            node.rotationLocal = trans.localRotation;
            node.rotation = trans.rotation;

            node.mass = 0.1f;
            node.kinematic = 0.0f;

            node.index = nodes.Count;
            node.indexParent = parentIndex;

            // save local info
            node.positionLocalIdeal = (trans.position - (trans.parent != null ? trans.parent.position : ancestorTransform.position));

            nodes.Add(node);
            nodeTransforms.Add(trans);

            // bind the link spring to this node if needed.
            if (parentIndex >= 0)
            {
                SpringLink link = default(SpringLink);

                link.start = parentIndex;
                link.end = node.index;
                // The rest length is measured once at bind time from world positions.
                link.distanceRest = (trans.position - nodeTransforms[parentIndex].position).magnitude;
                link.distanceMin = -1.0f;
                link.distanceMax = -1.0f;

                linksSpring.Add(link);
            }

            // Stops at last without visiting its children; with last null the whole subtree is
            // bound.
            if (last != null && trans == last)
            {
                return;
            }

            // attempting recursive depth-first search to instantiate nodes from transforms
            for (int index = 0; index < trans.childCount; index++)
            {
                Transform child = trans.GetChild(index);

                // Depth-first order guarantees a parent's index is always lower than its
                // children's indices, which the update loop relies on.
                BindTransforms(child, last, node.index);
            }

            // Will be needed on nodes so they have positions available in the coming Update() calls

            ResetChain();
        }

        private void Update()
        {
        }

        private void Awake()
        {
            // Needs ancestorTransform already set from the inspector bind, otherwise this throws.
            ResetChain();
        }

        /*
         * ResetChain resets node state
         */
        private void ResetChain()
        {
            // reset velocity

            ancestorPositionPrev = ancestorPositionCur = ancestorTransform.position;
            ancestorPositionDelta = Vector3.zero;

            // The start rotation is saved so later rotation is measured relative to it.
            ancestorRotationOrig = ancestorTransform.rotation;
            ancestorRotation = Quaternion.identity;

            // reset node transform position
            for (int index = 0; index < nodeTransforms.Count; index++)
            {
                Node node = nodes[index];
                Transform trans = nodeTransforms[index];

                // position
                node.positionUntouched = trans.position;

                node.positionLocalIdeal = trans.position - (trans.parent != null ? trans.parent.position : ancestorTransform.position);

                node.positionNext = trans.position;

                // rotation
                node.rotationLocal = trans.localRotation;
                node.rotation = trans.rotation;

                nodes[index] = node;
            }

            ancestorRotationLocal = ancestorTransform.localRotation;
            ancestorPositionLocal = ancestorTransform.localPosition;
        }

        /*
         * CalculateAncestor updates global state
         */
        private void CalculateAncestor()
        {
            ancestorPositionCur = ancestorTransform.position;
            // The delta has to be taken before Prev is overwritten, or it would always be zero.
            ancestorPositionDelta = ancestorPositionCur - ancestorPositionPrev;
            ancestorPositionPrev = ancestorPositionCur;

            // Rotation relative to the start pose; identity while the ancestor has not turned.
            ancestorRotation = ancestorTransform.rotation * Quaternion.Inverse(ancestorRotationOrig);
        }

        private void LateUpdate()
        {
            if (nodes.Count <= 0)
                return;

            CalculateAncestor();

            //
            // common
            //
            forceWind.x = Mathf.Sin(Time.time * forceWindSpeed) * forceWindScale;

            // Delta Hz for simulation
            float dt = 1.0f / hz;

            // Total dt to be spent 
            float dtTotal = Time.deltaTime + timeRemaining;

            // Fixed steps: with hz 60 and a 0.05 s frame, three steps run and about 0.0 s carries
            // over.
            while (dtTotal >= dt)
            {
                dtTotal -= dt;

                // 사전특징: node[0] 은 항상  ancestor의 transform에 의해 결정.
                if (dtTotal < 0)
                    dtTotal = 0;

                Node node0 = nodes[0];
                // Node 0 is pinned to the ancestor pose rather than simulated freely.
                node0.positionNext = ancestorPositionCur + ancestorRotation * node0.positionLocalIdeal;

                nodes[0] = node0;

                // node 0 is updated by manually, don't forget
                for (int index = 1; index < nodes.Count; index++)
                {
                    Node node = nodes[index];

                    // Uses the parent's current position, which is already updated when the parent
                    // index is lower.
                    node.positionNext =
                        nodes[node.indexParent].positionCur +
                        ancestorRotation * node.positionLocalIdeal;

                    nodes[index] = node;
                }



                // apply force of joint stiffness
                for (int index = 0; index < nodes.Count; index++)
                {
                    Node node = nodes[index];

                    Vector3 nodeSpringDelta = (node.positionNext - node.positionPrev);

                    // node.force = the sum total aggregate of all forces acting on the node,
                    node.force -= (-1.0f * stiffness * nodeSpringDelta);

                    nodes[index] = node;
                }

                // update positions for all nodes
                for (int index = 0; index < nodes.Count; index++)
                {
                    Node node = nodes[index];

                    // apply force of gravity
                    {
                        node.force += forceGravity;
                    }

                    // apply force of wind
                    {
                        node.force += forceWind;
                    }

                    Vector3 nodeDelta = (node.positionNext - node.positionPrev);

                    // Position
                    Vector3 newPosition = nodeDelta;

                    // Moves halfway toward the target each step, scaled by damping; a damping of 2
                    // would reach the target at once.
                    newPosition /= 2;
                    newPosition *= damping;

                    Vector3 newPosition2 = node.positionCur + newPosition;
                    newPosition2 += node.force / node.mass * dt * dt;

                    /*
                     * apply node inertia onto transform
                     */
                    newPosition2 = Vector3.Lerp(newPosition2, node.positionNext, node.innert);

                    Debug.DrawRay(node.positionCur, node.force.normalized, Color.green);

                    /*
                     * reset force
                     */
                    node.force = Vector3.zero;

                    /*
                     * Apply position changes
                     */
                    node.positionPrev = node.positionCur;
                    node.positionCur = newPosition2;

                    nodes[index] = node;
                } // for number of nodes (physics pass),

                // apply new node positions to transforms
                for (int index = 0; index < nodes.Count; index++)
                {
                    Node node = nodes[index];
                    Transform trans = nodeTransforms[index];

                    // Transforms are written inside the loop, so each step's positions are visible
                    // to the next one.
                    trans.position = node.positionCur;
                }
            } // while dt

            // Update Delta Time
            timeRemaining = dtTotal;
        }

        // draw node position as gizmos
        void OnDrawGizmosSelected()
        {
            // The yellow sphere marks the ancestor; blue marks the targets of simulated nodes and
            // green marks the target of the pinned node 0.
            if (!enabled || !debug || nodes.Count <= 0)
                return;

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(ancestorPositionCur, 0.025f);

            for (int index = 0; index < nodes.Count; index++)
            {
                Node node = nodes[index];

                Gizmos.color = Color.white;
                Gizmos.DrawWireSphere(node.positionCur, 0.025f);

                Gizmos.color = Color.green;
                if (index > 0)
                {
                    Gizmos.color = Color.blue;
                }

                Gizmos.DrawWireSphere(node.positionNext, 0.025f);
            }
        }
    }
}
