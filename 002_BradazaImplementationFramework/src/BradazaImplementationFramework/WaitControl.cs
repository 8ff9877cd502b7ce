/*
 * Runs a callback after one frame, after a number of frames, after a delay in seconds, or once a
 * WWW download finishes, using coroutines on a single hidden MonoBehaviour. Instance creates a
 * GameObject carrying the component on first use, or again after it has been destroyed, and every
 * static helper starts its coroutine on that object. Destroying the object stops any waits still
 * in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BradazaImplementationFramework
{
    public class WaitControl : MonoBehaviour
    {
        public delegate void Done();

        private static WaitControl instance;
        public static WaitControl Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject waitObj = new GameObject("WaitControl", typeof(WaitControl));
                    instance = waitObj.GetComponent<WaitControl>();
                }
                return instance;
            }
        }


        public static void WaitAFrame(Done done)
        {
            Instance.StartCoroutine(Instance.FrameWait(done));
        }

        public static void WaitNumFrame(int numOfFrames, Done done)
        {
            Instance.StartCoroutine(Instance.FrameNumWait(numOfFrames, done));
        }

        public static void WaitFor(float seconds, Done done)
        {
            Instance.StartCoroutine(Instance.Waiting(seconds, done));
        }

        public static void WaitForWeb(WWW wwwObj, Done done)
        {
            Instance.StartCoroutine(Instance.WebWait(wwwObj, done));
        }

        IEnumerator FrameWait(Done done)
        {
            yield return null;
            done();
        }

        /// <summary>
        /// With num at 0 or less the loop never yields, so done runs at once, inside the
        /// StartCoroutine call.
        /// </summary>
        IEnumerator FrameNumWait(int num, Done done)
        {
            for(int i = 0; i < num; i++)
            {
                yield return null;
            }
            done();
        }

        IEnumerator WebWait(WWW wwwObj, Done done)
        {
            yield return wwwObj;
            done();
        }

        IEnumerator Waiting(float seconds, Done done)
        {
            // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the callback is held
            // back.
            yield return new WaitForSeconds(seconds);
            done();
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
