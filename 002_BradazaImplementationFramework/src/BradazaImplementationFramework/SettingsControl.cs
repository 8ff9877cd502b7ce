/*
 * Persists four user settings in Unity PlayerPrefs (auto-spin on or off, video size, video quality
 * and output image size) and turns the size and quality choices into pixel dimensions and a frame
 * rate. Each setting keeps a static cache that starts at -1. The first read loads that cache from
 * PlayerPrefs, writing and saving a default if the key is absent, and later reads return the
 * cache. Setters write and save only when the value differs from the cache, and the auto-spin
 * setter also raises OnAutospinChanged. The pixel and frame-rate helpers read through these
 * properties, so calling them triggers the same lazy load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace BradazaImplementationFramework
{
    public class SettingsControl
    {
        public delegate void AutospinChanged();
        /// <summary>
        /// Raised only by the AutoSpin setter after a real change has been saved; subscribers read
        /// AutoSpin to get the new value.
        /// </summary>
        public static event AutospinChanged OnAutospinChanged;

        //Keys
        static string AutoSpinToggleKey = "AutoSpinToggle";
        /// <summary>
        /// -1 means not yet loaded; afterwards it holds the stored int, where 0 reads as off and
        /// any other value as on.
        /// </summary>
        static int autoSpinToggle = -1;

        /// <summary>
        /// Deletes the stored video size, video quality and image size keys and saves once; the
        /// auto-spin key is not touched. The cached static values are not reset here, so the
        /// properties go on returning what they last held until they are set again.
        /// </summary>
        public static void ClearOutSavedSettings()
        {
            if (PlayerPrefs.HasKey(VideoSizeKey))
            {
                PlayerPrefs.DeleteKey(VideoSizeKey);
            }

            if (PlayerPrefs.HasKey(VideoQualityKey))
            {                
                PlayerPrefs.DeleteKey(VideoQualityKey);
            }

            if(PlayerPrefs.HasKey(ImageSizeKey))
            {
                PlayerPrefs.DeleteKey(ImageSizeKey);
            }
            PlayerPrefs.Save();
        }

        public static bool AutoSpin
        {
            get
            {
                // Lazy load: a missing key is created as 0 (off) and saved, so the first read both
                // defines and returns the default.
                if (autoSpinToggle < 0)
                {
                    if(!PlayerPrefs.HasKey(AutoSpinToggleKey))
                    {
                        PlayerPrefs.SetInt(AutoSpinToggleKey, 0);
                        PlayerPrefs.Save();
                    }
                    autoSpinToggle = PlayerPrefs.GetInt(AutoSpinToggleKey);
                }

                if (autoSpinToggle == 0)
                {
                    return false;
                }
                return true;
            }
            set
            {
                int tempInt = 0;
                if (value)
                {
                    tempInt = 1;
                }
                // Comparing against the cache means setting the same value again neither saves nor
                // raises the event. While the cache is still -1 (never read), any assignment
                // counts as a change.
                if (tempInt != autoSpinToggle)
                {
                    autoSpinToggle = tempInt;
                    PlayerPrefs.SetInt(AutoSpinToggleKey, autoSpinToggle);
                    PlayerPrefs.Save();
                    if (OnAutospinChanged != null)
                    {
                        OnAutospinChanged();
                    }
                }
            }
        }

        //Video Size
        static string VideoSizeKey = "VideoSize";
        static int videoSize = -1;
        /// <summary>
        /// Shared by VideoSize and ImageSize; the explicit values 0 to 2 are the ints stored in
        /// PlayerPrefs, and a stored int is cast back to Size without a range check.
        /// </summary>
        public enum Size
        {
            Small = 0,
            Regular = 1,
            Large = 2,
        }

        public static Size VideoSize
        {
            get
            {
                if (videoSize < 0)
                {
                    if (!PlayerPrefs.HasKey(VideoSizeKey))
                    {
                        // A fresh install gets Regular, which the pixel helpers map to 1024.
                        PlayerPrefs.SetInt(VideoSizeKey, (int)Size.Regular);
                        PlayerPrefs.Save();
                    }
                    videoSize = PlayerPrefs.GetInt(VideoSizeKey);
                }
                return (Size)videoSize;
            }
            set
            {
                if ((int)value != videoSize)
                {
                    videoSize = (int)value;
                    PlayerPrefs.SetInt(VideoSizeKey, videoSize);
                    PlayerPrefs.Save();
                }
            }
        }

        //Video Quality
        static string VideoQualityKey = "VideoQuality";
        static int videoQuality = -1;
        public enum Quality
        {
            Low = 0,
            Medium = 1,
            High = 2
        }

        public static Quality VideoQuality
        {
            get
            {
                if (videoQuality < 0)
                {
                    if (!PlayerPrefs.HasKey(VideoQualityKey))
                    {
                        // A fresh install gets Medium, which GetVideoFramesPerSecond turns into 24
                        // fps.
                        PlayerPrefs.SetInt(VideoQualityKey, (int)Quality.Medium);
                        PlayerPrefs.Save();
                    }
                    videoQuality = PlayerPrefs.GetInt(VideoQualityKey);
                }                
                return (Quality)videoQuality;
            }
            set
            {
                if ((int)value != videoQuality)
                {
                    videoQuality = (int)value;
                    PlayerPrefs.SetInt(VideoQualityKey, videoQuality);
                    PlayerPrefs.Save();
                }
            }
        }

        //Output Image size
        static string ImageSizeKey = "ImageSize";
        static int imageSize = -1;

        public static Size ImageSize
        {
            get
            {
                if (imageSize < 0)
                {
                    if (!PlayerPrefs.HasKey(ImageSizeKey))
                    {
                        PlayerPrefs.SetInt(ImageSizeKey, (int)Size.Regular);
                        PlayerPrefs.Save();
                    }
                    imageSize = PlayerPrefs.GetInt(ImageSizeKey);
                }
                return (Size)imageSize;
            }
            set
            {
                if ((int)value != imageSize)
                {
                    imageSize = (int)value;
                    PlayerPrefs.SetInt(ImageSizeKey, imageSize);
                    PlayerPrefs.Save();
                }
            }
        }

        /// <summary>
        /// Maps ImageSize to a square edge length: Small 512, Regular 1024, Large 2048. A stored
        /// int outside 0 to 2 matches no case and yields 0. GetImagePixelWidth uses the same table,
        /// so width and height always agree.
        /// </summary>
        public static int GetImagePixelHeight()
        {
            int size = 0;
            switch (ImageSize)
            {
                case Size.Small:
                    size = 512;
                    break;
                case Size.Regular:
                    size = 1024;
                    break;
                case Size.Large:
                    size = 2048;
                    break;
            }
            return size;
        }

        public static int GetImagePixelWidth()
        {
            int size = 0;
            switch (ImageSize)
            {
                case Size.Small:
                    size = 512;
                    break;
                case Size.Regular:
                    size = 1024;
                    break;
                case Size.Large:
                    size = 2048;
                    break;
            }
            return size;
        }

        /// <summary>
        /// Uses the same 512/1024/2048 table as the image helpers but reads VideoSize; for example,
        /// a fresh install reads Regular and returns 1024.
        /// </summary>
        public static int GetVideoPixelHeight()
        {
            int size = 0;
            switch (VideoSize)
            {
                case Size.Small:
                    size = 512;                    
                    break;
                case Size.Regular:
                    size = 1024;                    
                    break;
                case Size.Large:
                    size = 2048;                    
                    break;
            }
            return size;
        }

        public static int GetVideoPixelWidth()
        {
            int size = 0;
            switch (VideoSize)
            {
                case Size.Small:
                    size = 512;
                    break;
                case Size.Regular:
                    size = 1024;
                    break;
                case Size.Large:
                    size = 2048;
                    break;
            }
            return size;
        }

        /// <summary>
        /// Maps VideoQuality to frames per second: Low 18, Medium 24, High 30. An out-of-range
        /// stored value returns 0.
        /// </summary>
        public static int GetVideoFramesPerSecond()
        {
            int fps = 0;
            switch (VideoQuality)
            {
                case Quality.Low:
                    fps = 18;
                    break;
                case Quality.Medium:
                    fps = 24;
                    break;
                case Quality.High:
                    fps = 30;
                    break;
            }
            return fps;
        }
    }
}
