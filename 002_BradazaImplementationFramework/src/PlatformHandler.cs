using Bradaza;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlatformHandler : VRSingleton<PlatformHandler>
{
    public String LogPath { get; private set; } // Path of the current log file

    // You can set some of these in the Unity Editor if you don't want to set from the code below. These are the defaults.
    public VendorType vendorType;
    public PlatformType platformType;


    /// <summary>
    /// Unity Awake method gets called first
    /// </summary>
    public void Awake()
    {
        // A SceneSetup present in the scene overrides the vendor set in the inspector.
        SceneSetup sceneSetup = FindObjectOfType<SceneSetup>();
        if (sceneSetup != null)
        {
            vendorType = sceneSetup.platformType;
        }

        String appKey = "YOUR_DEFAULT_APP_KEY", dbPath;

        // Development mode is the default, and only the VRChat vendor switches it off.
        BradazaImplementationFramework.BradazaAppManager.IsDevelopmentEnviornment = true;

        switch (vendorType)
        {
            case VendorType.Valvidor:
                
                appKey = "YOUR_VENDOR_A_APP_KEY";
                
                break;
            case VendorType.VRChat:

                BradazaImplementationFramework.BradazaAppManager.IsDevelopmentEnviornment = false;
                appKey = "YOUR_VENDOR_B_APP_KEY";

                break;
            case VendorType.Samsung:

                appKey = "YOUR_VENDOR_C_APP_KEY";

                break;
        }

        // The database and log file names include the vendor name, so each vendor keeps separate
        // files under persistentDataPath.
        dbPath = Application.persistentDataPath + "/Bradaza_" + Enum.GetName(typeof(VendorType), vendorType) + ".db";

        Configuration.SetLogPath(LogPath = Application.persistentDataPath + "/Bradaza_" + Enum.GetName(typeof(VendorType), vendorType) + ".log");
        Configuration.SetDBPath(dbPath);
        Configuration.SetLogLevel(LogLevel.Trace); // Examine debug, info, error, etc. logs
    }

   
}
