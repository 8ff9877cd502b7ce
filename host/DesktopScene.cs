using System;
using System.Collections.Generic;
using System.Reflection;
using Bradaza;
using BradazaImplementationFramework;
using UnityEngine;
using UnityEngine.EventSystems;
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
            new GameObject("EventSystem").AddComponent<EventSystem>(); // the controller's Start keeps EventSystem.current for its keys
            // The player's quality level: the controller's Awake raises a lower one to 5 and reloads the scene.
            QualitySettings.SetQualityLevel(5, true);
            var d = Desktop = new GameObject("DesktopUIControl").AddComponent<DesktopUIControl>();
            canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
            FillAll(new GameObject("UNO_CameraOrbit").AddComponent<UNO_CameraOrbit>());
            // What BradazaAppManager looks up for an avatar opened for editing: the eye override and the idle poses.
            var eyes = new GameObject("EyeOverride").AddComponent<EyeOverride>();
            eyes.NewEyeMaterial = new Material(Shader.Find("Bradaza/Eye_Color_Customize"));
            eyes.ClearMaterial = new Material(Shader.Find("Unlit/Transparent"));
            var poses = new GameObject("AnimationPoseControl").AddComponent<AnimationPoseControl>();
            poses.maleIdleAnimationController = new RuntimeAnimatorController { name = "MaleIdle" };
            poses.femaleIdleAnimationController = new RuntimeAnimatorController { name = "FemaleIdle" };

            d.compileType = MyAvatarsControl.CompileType.Desktop;
            FillAll(d);
            d.SplashScreenPanel.on = true; // the splash panel shows at the start
            d.EditMode_ZoomInButton.gameObject.AddComponent<ButtonTouchControl>();
            d.EditMode_ZoomOutButton.gameObject.AddComponent<ButtonTouchControl>();
            d.NewAvatar_ScrollRect.gameObject.AddComponent<ScrollRectControl>();
            d.SaveParticles.AddComponent<ParticleSystem>();
            d.ThreeDCamera.gameObject.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            // My Avatars' grid: its content in a scroll view's viewport; a tile (the prefab) has an edit button, a name and a delete button.
            var view = new GameObject("MyAvatars.ScrollView", typeof(RectTransform)).transform;
            view.SetParent(canvas, false);
            var viewport = new GameObject("Viewport", typeof(RectTransform)).transform;
            viewport.SetParent(view, false);
            d.MyAvatars_ScrollRectContentObject.SetParent(viewport, false);
            foreach (var part in new[] { "Edit_Button_Button", "Name", "DeleteButton" })
            {
                var go = new GameObject(part, typeof(RectTransform));
                go.transform.SetParent(d.MyAvatarsPrefab.transform, false);
                if (part == "Name") go.AddComponent<Text>();
                else { go.AddComponent<Image>(); go.AddComponent<Button>(); go.AddComponent<ButtonTouchControl>(); }
            }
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
