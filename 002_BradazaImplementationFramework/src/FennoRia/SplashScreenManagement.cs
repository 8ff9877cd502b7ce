/*
 * RunSplashScreenDelay waits splashScreenTime (2 seconds) through a DOTween delayed call, then
 * raises OnSplashScreenDone if it has subscribers. Each call schedules its own timer and its own
 * event.
 */
using UnityEngine;
using DG.Tweening;
using Bradaza;

namespace FennoRia
{
    public partial class SplashScreenManagement
    {
        public delegate void SplashScreenDone();
        public static event SplashScreenDone OnSplashScreenDone;

        //Settings
        static float splashScreenTime = 2f;

        public static void RunSplashScreenDelay()
        {
            DOVirtual.DelayedCall(splashScreenTime, SpashScreenIsDoneAndShouldGoAway);
        }

        static void SpashScreenIsDoneAndShouldGoAway()
        {
            if(OnSplashScreenDone != null)
            {
                OnSplashScreenDone();
            }
        }
    }
}
