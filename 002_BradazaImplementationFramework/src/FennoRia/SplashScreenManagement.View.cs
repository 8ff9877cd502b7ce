using System;
using UnityEngine;

namespace FennoRia
{
    /// <summary>
    /// The splash screen of the app's flow (ISplashScreen): showing it shows SplashPanel and, when
    /// the app is online, runs the splash delay; SplashDone is raised when the delay ends. Offline,
    /// the splash stays.
    /// </summary>
    public partial class SplashScreenManagement : MonoBehaviour, ISplashScreen
    {
        public UNOui_Panel SplashPanel;

        public bool hasInternet { get; set; }

        public event EventHandler SplashDone;

        public void ShowPanel()
        {
            if (SplashPanel != null)
            {
                SplashPanel.PanelOn();
            }

            if (hasInternet)
            {
                OnSplashScreenDone += SplashScreenDelayEnded;
                RunSplashScreenDelay();
            }
            else
            {
                Debug.LogWarning("No internet connection, staying on the splash screen");
            }
        }

        public void UnShowPanel()
        {
            OnSplashScreenDone -= SplashScreenDelayEnded;
            if (SplashPanel != null)
            {
                SplashPanel.PanelOff();
            }
        }

        void SplashScreenDelayEnded()
        {
            OnSplashScreenDone -= SplashScreenDelayEnded;
            SplashDone?.Invoke(this, EventArgs.Empty);
        }
    }
}
