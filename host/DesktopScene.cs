using System;
using System.Collections.Generic;
using System.Reflection;
using Bradaza;
using BradazaImplementationFramework;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using DesktopUIControl = BradazaImplementationFramework.BradazaImplementationDesktopUIControl;

namespace Host
{
    /// <summary>
    /// The older desktop flow's scene (`--desktop`): the same folder, content and servers as the app's
    /// scene, the core (BradazaManager, PlatformHandler), the orbit camera and the desktop controller
    /// (BradazaImplementationDesktopUIControl) with each serialized field holding an object of its type,
    /// and on those objects what the controller's code looks up, as its scene would hold it.
    /// </summary>
    public sealed partial class AppScene
    {
        bool desktop;

        /// <summary>The desktop controller (desktop scenes only).</summary>
        public DesktopUIControl Desktop { get; private set; }

        /// <summary>As Load, with the desktop flow's scene instead of the app's.</summary>
        public static AppScene LoadDesktop(string dataRoot = null, Action<string> print = null)
        {
            var scene = new AppScene(print) { desktop = true };
            scene.Build(dataRoot);
            return scene;
        }

        void CreateDesktopObjects()
        {
            new GameObject("BradazaManager").AddComponent<BradazaManager>();
            new GameObject("PlatformHandler").AddComponent<PlatformHandler>().vendorType = VendorType.None;
            // The player's quality level: the controller's Awake raises a lower one to 5 and reloads the scene.
            QualitySettings.SetQualityLevel(5, true);
            var d = Desktop = new GameObject("DesktopUIControl").AddComponent<DesktopUIControl>();
            canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
            FillAll(new GameObject("UNO_CameraOrbit").AddComponent<UNO_CameraOrbit>());

            d.compileType = MyAvatarsControl.CompileType.Desktop;
            FillAll(d);
            d.SplashScreenPanel.on = true; // the splash panel shows at the start
            d.EditMode_ZoomInButton.gameObject.AddComponent<ButtonTouchControl>();
            d.EditMode_ZoomOutButton.gameObject.AddComponent<ButtonTouchControl>();
            d.NewAvatar_ScrollRect.gameObject.AddComponent<ScrollRectControl>();
            d.ThreeDCamera.gameObject.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            DesktopUIControl.OnAppStateChanged += DesktopStateChanged;
            CreateDesktopEditObjects(d);
        }

        void DesktopStateChanged(DesktopUIControl.AppState current, DesktopUIControl.AppState previous)
        {
            StateChanges.Add(previous + " -> " + current);
            print("App state: " + previous + " -> " + current);
        }

        /// <summary>Gives every unset public object field of c an object of its type under the canvas (lists and arrays empty).</summary>
        T FillAll<T>(T c) where T : Component
        {
            foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                var t = f.FieldType;
                if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                if (t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType())) { f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0)); continue; }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(c, Activator.CreateInstance(t)); continue; }
                if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) continue;
                var go = new GameObject(c.name + "." + f.Name, typeof(RectTransform));
                go.transform.SetParent(canvas, false);
                f.SetValue(c, t == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(t) ? go.transform : (object)go.AddComponent(t));
            }
            return c;
        }
    }
}
