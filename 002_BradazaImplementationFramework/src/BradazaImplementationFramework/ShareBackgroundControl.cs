/*
 * Manages the shared backdrop shown on two renderers. Textures are loaded from the Resources
 * folder ImageBackgrounds into a list, and a name-to-object dictionary holds the same textures
 * plus an extra ReadyRoom_View entry that has no texture. The getters fill both collections lazily
 * the first time they find them empty, and that load also puts the first texture on
 * ShareBackground1. currentBackgroundUsed holds the chosen name. UseShareBackground applies a
 * texture by that name, while the next and previous steps only cycle the name through the
 * dictionary keys. ShareBackground1 and ShareBackground2 must be assigned before anything is
 * loaded or applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bradaza;
using System.Linq;

namespace BradazaImplementationFramework
{
    public class ShareBackgroundControl
    {
        /// <summary>
        /// Assigned from outside. ToggleShareBackground shows or hides both renderers, but textures
        /// are applied only to ShareBackground1.
        /// </summary>
        public static Renderer ShareBackground1, ShareBackground2;
        
        static string currentBackgroundUsed;     
        
        /// <summary>
        /// Rebuilds both collections from scratch. Texture names become dictionary keys, so two
        /// textures with the same name, or one named ReadyRoom_View, make Dictionary.Add throw.
        /// </summary>
        public static void GetBackGroundImagesFromDisc()
        {
            backgroundsOnDisc.Clear();
            backgroundObjects.Clear();

            backgroundObjects.Add("ReadyRoom_View", null);            

            object[] loadResources = Resources.LoadAll("ImageBackgrounds", typeof(Texture2D));
            foreach (Texture2D  one in loadResources)
            {
                backgroundObjects.Add(one.name, one);
                backgroundsOnDisc.Add(one);
            }

            // Requires at least one texture in the folder; with none, this index throws.
            Texture2D foundBack = backgroundsOnDisc[0];
            ShareBackground1.sharedMaterial.mainTexture = foundBack;
        }

        public static List<Texture2D> GetBackgroundSprite()
        {
            if (backgroundsOnDisc.Count == 0)
            {
                GetBackGroundImagesFromDisc();
            }
            return backgroundsOnDisc;
        }
        
        public static Dictionary<string, object> GetBackgroundObjects()
        {
            if (backgroundObjects.Count == 0)
            {
                GetBackGroundImagesFromDisc();
            }
            return backgroundObjects;
        }

        /// <summary>
        /// Does nothing when the name is already current. An unknown name gives a null texture,
        /// which is applied as is. For the HTC compile type, a fresh Standard material is built
        /// first, with the texture as its emission map at a half-grey emission colour, and the main
        /// texture is then set on that new material.
        /// </summary>
        public static void UseShareBackground(string name)
        {
            if (currentBackgroundUsed != name)
            {
                currentBackgroundUsed = name;
                
                Texture2D spriteToUse = GetBackgroundFromName(name);

                if(BradazaImplementationDesktopUIControl.uiControl.compileType == MyAvatarsControl.CompileType.HTC)
                {
                    ShareBackground1.material = new Material(Shader.Find("Standard"));
                    ShareBackground1.material.EnableKeyword("_EMISSION");
                    ShareBackground1.material.SetTexture("_EmissionMap", spriteToUse);
                    ShareBackground1.material.SetColor("_EmissionColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                    ShareBackground1.material.SetFloat("_SmoothnessTextureChannel", 0f);
                }
                ShareBackground1.material.mainTexture = spriteToUse;
            }            
        }

        /// <summary>
        /// The index is looked up in the texture-name list, not in the dictionary keys, so
        /// ReadyRoom_View and any unknown name give -1. An unset background gives 0.
        /// </summary>
        public static int GetCurrentSharedBackgroundIndex()
        {
            if(string.IsNullOrEmpty(currentBackgroundUsed))
            {
                return 0;
            }
            else
            {
                return GetBackgroundIndex(currentBackgroundUsed);
            }            
        }

        public static void GoNextBackground()
        {
            TransitionNextOrPrevious(true);
        }

        public static void GoPreviousBackground()
        {
            TransitionNextOrPrevious(false);
        }

        /// <summary>
        /// Finds the current name among the dictionary keys and steps one place, wrapping around at
        /// either end; for example, with 3 keys and the current name at index 2, next gives 0, and
        /// previous from 0 gives 2. A name that is not found leaves the index at 0, so next lands
        /// on 1. Only currentBackgroundUsed changes; nothing is applied to the renderers here.
        /// </summary>
        static void TransitionNextOrPrevious(bool next)
        {
            string curBack = GetCurrentBackground();

            if(curBack == "ReadyRoom_View")
            {
                Debug.Log("Remove Ready Room View");
            }
            
            List<string> names = GetNewBackgroundNames();
            int newIndex = 0;

            for (int i = 0; i < names.Count; i++)
            {
                if (names[i] == curBack)
                {
                    newIndex = i;
                }
            }

            if(next)
            {
                newIndex++;
                if(newIndex > names.Count-1)
                {
                    newIndex = 0;
                }
            }
            else
            {
                newIndex--;
                if(newIndex < 0)
                {
                    newIndex = names.Count -1;
                }
            }

            string toUse = names[newIndex];
            if (toUse == "ReadyRoom_View")
            {
                Debug.Log("Add Ready Room View");
            }
            else
            {
                Debug.Log("Apply Texture: " + toUse);
            }
            currentBackgroundUsed = toUse;
        }

        public static void ResetCurrentBackground()
        {
            currentBackgroundUsed = "ReadyRoom_View";
        }

        /// <summary>
        /// Treats an unset value as ReadyRoom_View and stores it, so callers never receive null or
        /// an empty string.
        /// </summary>
        public static string GetCurrentBackground()
        {            
            if (string.IsNullOrEmpty(currentBackgroundUsed))
            {
                currentBackgroundUsed = "ReadyRoom_View";
            }
            return currentBackgroundUsed;
            
        }

        public static void ToggleShareBackground(bool enabled)
        {            
            ShareBackground1.enabled = enabled;
            ShareBackground2.enabled = enabled;            
        }

        /// <summary>
        /// Returns null when no loaded texture has that name; if several match, the first one wins.
        /// </summary>
        public static Texture2D GetBackgroundFromName(string name)
        {
            return GetBackgroundSprite().Where(a => a.name == name).FirstOrDefault();
        }

        static List<UnityEngine.Texture2D> backgroundsOnDisc = new List<UnityEngine.Texture2D>();
        static Dictionary<string, object> backgroundObjects = new Dictionary<string, object>();

        public static List<string> GetNewBackgroundNames()
        {
            return GetBackgroundObjects().Select(a => a.Key).ToList();
        }

        public static List<string> GetBackgroundNames()
        {
            return GetBackgroundSprite().Select(a => a.name).ToList();
        }

        /// <summary>
        /// There is no bounds check, so index must lie between 0 and GetBackgroundSpriteCount() -
        /// 1.
        /// </summary>
        public static Texture2D GetSpriteAtIndex(int index)
        {
            return GetBackgroundSprite()[index];
        }

        public static int GetBackgroundIndex(string name)
        {
            return GetBackgroundNames().IndexOf(name);
        }

        public static int GetBackgroundSpriteCount()
        {
            return GetBackgroundSprite().Count;
        }
    }
}
