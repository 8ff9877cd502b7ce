/*
 * Wraps a protobuf PrimitiveTexture message as a Primitive: it serializes the message to files or
 * byte arrays and turns its stored pixel data into a Unity Texture2D that is cached in _texture2D.
 * CreateTexture builds the texture at once. CreateTextureJob queues a main-thread job on MainQueue
 * that either loads GPU-format data directly or, for the ARGB32, RGBA32 and RGB24 formats, starts
 * the CreateTextureAsyncReal coroutine, which decodes the bytes through UnityWebRequestTexture.
 * ConvertFromTexture2D works the other way and fills the message from an existing texture. Every
 * creation path replaces the cached texture, and a refresh flag decides whether an existing one is
 * reused.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using WelsaDex.Primitives;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Bradaza.Utils;
using Google.Protobuf;
using Debug = UnityEngine.Debug;

namespace Bradaza.Asset
{
    class PrimitiveTextureContainer : Primitive
    {
        /// <summary>
        /// Backing message for the id, name, type and serialization members; with the parameterless
        /// constructor it starts as an empty message.
        /// </summary>
        PrimitiveTexture primitiveTexture = new PrimitiveTexture();
        /// <summary>
        /// Cached Unity texture built from or converted into the message; null until a create or
        /// convert call succeeds, and reset again by ClearTexture.
        /// </summary>
        protected Texture2D _texture2D = null;

        public PrimitiveTextureContainer() { }

        public
        PrimitiveTextureContainer(PrimitiveTexture pt) { primitiveTexture = pt; }


        public override string primitiveID
        {
            get { return primitiveTexture.Id; }
        }

        public override string primitiveName
        {
            get { return primitiveTexture.Name; }
        }

        public override BradazaPrimitiveType primitiveType
        {
            get { return BradazaPrimitiveType.PrimTexture; }
        }

        public PrimitiveTexture TextureData
        {
            get
            {
                return primitiveTexture;
            }

            set
            {
                this.primitiveTexture = value;
            }
        }

        public override void WriteToFile(string path)
        {
            // The file is named after the primitive id inside the given directory, so ReadFromFile
            // must be given that same id as its guid to load it back.
            using (var output = File.Create(path + "/" + primitiveID))
            {
                TextureData.WriteTo(output);
            }
        }

        public override void ReadFromFile(string guid, string path)
        {
            using (var input = File.OpenRead(path + "/" + guid))
            {
                // Replaces the whole message but leaves _texture2D alone, so an earlier texture
                // stays cached until a create call is made with refresh set.
                TextureData = PrimitiveTexture.Parser.ParseFrom(input);
            }
        }

        public override bool ReadFromBytes(byte[] data)
        {
            // A parse failure is logged and reported as false instead of being thrown, and
            // TextureData keeps its previous value.
            bool success = false;
            try
            {
                TextureData = PrimitiveTexture.Parser.ParseFrom(data);
                success = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return success;
        }

        public override byte[] ProtobufToBytes()
        {
            return primitiveTexture.ToByteArray();
        }

        public Texture2D Texture2D
        {
            get
            {
                return _texture2D;
            }
        }

        /// <summary>
        /// Destroy defers removal to the end of the frame and is only allowed in play mode, so
        /// DestroyImmediate is used outside play mode or when immediate is requested.
        /// </summary>
        protected void ClearTexture(bool immediate = false)
        {
            if (_texture2D != null)
            {
                if (!immediate && Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(_texture2D);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(_texture2D);
                }
                _texture2D = null;
            }
        }
        public static int mobileTextureSize = 512;
        /// <summary>
        /// Receives whatever _texture2D holds once the coroutine finishes.
        /// </summary>
        protected delegate void CreateTextureAsyncPost(Texture2D tex);
        /// <summary>
        /// Coroutine that decodes encoded image bytes by writing them to a temp file and loading
        /// that file with UnityWebRequestTexture, then applies colour-space handling; noChange
        /// turns off the optional compression step.
        /// </summary>
        protected IEnumerator CreateTextureAsyncReal(CreateTextureAsyncPost callback = null, bool noChange = false)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var rawBytes = primitiveTexture.RawData.ToByteArray();

            // A fresh GUID in the file name keeps two loads of the same primitive from writing to
            // the same temp file.
            string randomGUID = BradazaUtils.GenerateGuid();

            string tempFile = Application.temporaryCachePath + "/temp-unc-" + primitiveID + "-" + randomGUID + ".png";
            File.WriteAllBytes(tempFile,rawBytes);
            string location = "file://" + tempFile;

            bool hasError = false;
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(location);
            
            // Suspends the coroutine until the request finishes, so everything below runs on a
            // later frame.
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                hasError = true;
            }

            try
            {

                if (!hasError)
                {
                    Texture2D tmp = DownloadHandlerTexture.GetContent(www);
                    // An instance id of 0 is taken as a failed decode, and the raw bytes are then
                    // run through ImageConversion.LoadImage instead.
                    if (tmp.GetInstanceID() == 0)
                    {
                        Debug.LogWarning("Unable to create texture async, processing legacy way, please report texture: " + primitiveTexture.Id + " => " + primitiveTexture.Name + " to Alex");
                        tmp = null;

                        if (!ImageConversion.LoadImage(_texture2D, rawBytes))
                        {
                            Debug.LogError("Failed to convert bytes to texture");
                            tmp = null;
                            _texture2D = null;
                        }
                        else
                        {
                            tmp = _texture2D;
                        }
                    }

                    bool shouldProcessTexture = FeatureDetection.SupportsRuntimeCompression() && FeatureDetection.GetPreferredDynamicTextureCompression();
                    if (noChange)
                    {
                        shouldProcessTexture = false;
                    }

                    // WebGL never should process the texture, it seems have no appreciable real world effect.
                    // I previously thought it was better to compress/decompress, but that doesn't seem true.
                    shouldProcessTexture = false;

                    // Linear textures take one of two paths. Normal maps on mobile go to gamma,
                    // are transposed to the DXT5nm layout, and go back to linear. Other textures
                    // are converted with GammaToLinear when the project uses gamma space, and
                    // otherwise are only marked as linear.
                    if (!hasError && primitiveTexture.Linear)
                    {
                        Debug.Log("Linear uncompressed texture: " + primitiveTexture.Name + " tex: " + tmp.width + "x" + tmp.height);
                        bool isLinearColorspace = QualitySettings.activeColorSpace == ColorSpace.Linear;
                        if (primitiveTexture.Normal && FeatureDetection.IsMobile())
                        {
                            Debug.Log("Unpacking uncompressed Normal: " + primitiveTexture.Name);
                            if (FeatureDetection.IsMobile())
                            {
                                Debug.Log("On IOS/Android, converting normal texture: " + tmp.name);
                                tmp = TextureUtilities.LinearToGamma(tmp, true);
                                var tmp2 = TextureUtilities.DXT5nmTranspose(tmp, false);

                                // Once the transposed copy exists, the gamma intermediate is
                                // destroyed, so only the final texture survives.
                                UnityEngine.Object.DestroyImmediate(tmp);
                                tmp = tmp2;
                                tmp = TextureUtilities.GammaToLinear(tmp, true);
                            }
                        }
                        else
                        {
                            if (!isLinearColorspace) {
                                tmp = TextureUtilities.GammaToLinear(tmp, true);
                            }
                            else { 
                                tmp = TextureUtilities.MarkAsLinear(tmp, true);
                            }


                            if (shouldProcessTexture)
                            {
                                tmp.Compress(false);
                                tmp.Apply();
                            }
                        }
                    }
                    else if (!hasError && !primitiveTexture.Linear)
                    {
                        if (shouldProcessTexture)
                        {
                            tmp.Compress(false);
                            tmp.Apply();
                        }
                    }

                    // The old cached texture is destroyed before the new one takes its place, so
                    // repeated refreshes do not pile up textures.
                    ClearTexture();
                    _texture2D = tmp;

                    _texture2D.name = primitiveTexture.Name;

                    sw.Stop();
                    Debug.Log("CreateTextureAsyncReal load: " + primitiveTexture.Name + " => " + primitiveID + " linear: " + primitiveTexture.Linear + " norm: " + primitiveTexture.Normal + " " + sw.ElapsedMilliseconds + "ms");
                }
                else
                {
                    Debug.LogError("Failed to load texture");
                }

                www.Dispose();
            }
            catch (Exception e)
            {
                Debug.LogException(e);

            }
            finally
            {
                // Don't leave stray files around!
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }

            // The callback runs after the temp file is removed, even when loading failed; in that
            // case it receives the previous cached texture or null.
            if (callback != null)
            {
                callback(_texture2D);
            }
        }

        /// <summary>
        /// Queues a main-thread Job that builds the cached texture and returns the job at once, so
        /// callers can wait on its completion; parentJobId links it to a parent job.
        /// </summary>
        public Job CreateTextureJob(bool refresh = false, bool readWriteEnabled = true, bool noChange = false, int parentJobId = -1)
        {
            Job job = new Job();
            job.parentId = parentJobId;
            job.name = "PrimitiveTextureContainer.CreateTextureAsync: " + primitiveID;
            job.mainThread = true;
            job.function = (j) =>
            {
                // When a texture already exists this completes the job and returns, so the
                // texture is not rebuilt.
                if (!refresh && _texture2D != null)
                {
                    job.CompleteWithSuccess();
                    return null;
                }

                // The message stores the format as an int that is cast straight to Unity's
                // TextureFormat. The three 32- and 24-bit formats below count as encoded images to
                // decode, and any other value is loaded as raw GPU data.
                TextureFormat fmt = (TextureFormat)primitiveTexture.Format;
                bool compressTextureFormatOK = true;

                switch (fmt)
                {
                    case TextureFormat.ARGB32:
                    case TextureFormat.RGBA32:
                    case TextureFormat.RGB24:
                        compressTextureFormatOK = false;
                        break;
                }

                TextureFormat newFmt = fmt;
                // DXT5 is substituted only when the stored format is one of the uncompressed
                // three, noChange is false, and the device supports DXT5.
                if (!noChange && !compressTextureFormatOK && SystemInfo.SupportsTextureFormat(TextureFormat.DXT5))
                {
                    newFmt = TextureFormat.DXT5;
                }

                bool isLinear = primitiveTexture.Linear;

                if (!compressTextureFormatOK)
                {
                    Debug.LogWarning("Asset has non-compressed texture: " + primitiveID + " => " + primitiveName + " format: " + newFmt + " linear: " + isLinear +
                        " mip: " + primitiveTexture.MipMap + " dim: " + primitiveTexture.Width + "x" + primitiveTexture.Height);
                }

                if (compressTextureFormatOK)
                {
                    // The raw data must match the size this width, height, format and mip setting
                    // imply; otherwise LoadRawTextureData throws and the catch clears the texture.
                    _texture2D = new Texture2D(primitiveTexture.Width, primitiveTexture.Height, newFmt, primitiveTexture.MipMap, isLinear);
                    _texture2D.name = primitiveTexture.Name;
                    byte[] rawData = null;
                    try
                    {
                        rawData = primitiveTexture.RawData.ToByteArray();
                        _texture2D.LoadRawTextureData(rawData);
                        _texture2D.Apply();

                        if (FeatureDetection.IsMobile())
                        {
                            // On this path a normal map is recognised by "norm" in its name, in
                            // any case, and not by the Normal flag; it is transposed to DXT5nm and
                            // the original is destroyed.
                            if (_texture2D.name.ToLower().Contains("norm"))
                            {
                                Debug.Log("On IOS/Android, converting normal texture: " + _texture2D.name);
                                var tmp2 = TextureUtilities.DXT5nmTranspose(_texture2D, true);

                                UnityEngine.Object.DestroyImmediate(_texture2D);
                                _texture2D = tmp2;
                            }
                        }
                    } catch (Exception e)
                    {
                        Debug.LogException(e);
                        ClearTexture();
                    }

                    // The job completes with success even after the catch above, so callers can
                    // detect failure only by Texture2D being null.
                    job.CompleteWithSuccess();
                }
                else
                {
                    // The coroutine runs on the fallback main-thread context, and the job
                    // completes only when its callback fires, after the decode frame.
                    MainQueue.Instance.fallbackMainThreadContext.StartCoroutine(CreateTextureAsyncReal((tex) => { job.CompleteWithSuccess(); }, noChange));
                }
                return null;
            };

            // mainThread was set above, so MainQueue runs the function on Unity's main thread,
            // where textures may be created.
            MainQueue.Instance.Push(job);
            return job;
        }

        /// <summary>
        /// Synchronous counterpart of CreateTextureJob with the same format split, except that
        /// uncompressed formats are decoded in place with ImageConversion.LoadImage. When
        /// readWriteEnabled is false, the texture is marked non-readable after upload.
        /// </summary>
        public Texture2D CreateTexture(bool refresh = false, bool readWriteEnabled = true)
        {
            if (!refresh && _texture2D != null)
            {
                return _texture2D;
            }

            TextureFormat fmt = (TextureFormat)primitiveTexture.Format;
            Debug.Log("Texture Format: " + fmt + " " + primitiveTexture.Width + "x" + primitiveTexture.Height + " mipmap: " + primitiveTexture.MipMap);

            bool compressTextureFormatOK = true;

            switch (fmt)
            {
                case TextureFormat.ARGB32:
                case TextureFormat.RGBA32:
                case TextureFormat.RGB24:
                    compressTextureFormatOK = false;
                    break;
            }

            if (!compressTextureFormatOK)
            {
                Debug.LogWarning("Asset has non-compressed texture: " + primitiveID + " => " + primitiveName);
            }

            TextureFormat newFmt = fmt;

            if (!compressTextureFormatOK && SystemInfo.SupportsTextureFormat(TextureFormat.DXT5))
            {
                newFmt = TextureFormat.DXT5;
            }

            // A PNG file starts with byte 0x89 followed by the ASCII letters "PNG", so bytes 1 to
            // 3 identify a PNG payload; this check only logs.
            var rawBytes = primitiveTexture.RawData.bytes;
            if (rawBytes[1] == (byte)'P' && rawBytes[2] == (byte)'N' && rawBytes[3] == (byte)'G')
            {
                Debug.LogWarning("Asset is raw PNG: " + primitiveID + " => " + primitiveName);
            }

            // On the LoadImage path, LoadImage resizes and reformats the texture to match the
            // decoded image, so the size and format given here only hold for the raw-data path.
            _texture2D = new Texture2D(primitiveTexture.Width, primitiveTexture.Height, newFmt, primitiveTexture.MipMap, primitiveTexture.Linear);
            _texture2D.name = primitiveTexture.Name;

            Debug.Log("CreateTexture: " + primitiveTexture.Id + " => " + primitiveTexture.Name + " " + primitiveTexture.Width + "x" + primitiveTexture.Height + " format: " + primitiveTexture.Format + " mm: " + primitiveTexture.MipMap + " raw: " + compressTextureFormatOK);
            try
            {
                if (compressTextureFormatOK)
                {
                    Debug.Log("Loading raw texture: " + fmt);
                    _texture2D.LoadRawTextureData(rawBytes);
                    _texture2D.Apply();
                    Debug.Log("LoadRawTextureData done");
                }
                else
                {
                    ImageConversion.LoadImage(_texture2D, rawBytes, !readWriteEnabled);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // On any load error the cache is cleared and null is returned, and the mobile
                // normal-map step is skipped.
                _texture2D = null;
                return null;
            }

            if (FeatureDetection.IsMobile())
            {
                if (_texture2D.name.ToLower().Contains("norm"))
                {
                    Debug.Log("On IOS/Android, converting normal texture: " + _texture2D.name);
                    var tmp2 = TextureUtilities.DXT5nmTranspose(_texture2D, false);

                    UnityEngine.Object.DestroyImmediate(_texture2D);
                    _texture2D = tmp2;
                    // The transposed normal map is compressed only when the device supports DXT1;
                    // Compress(false) uses normal quality.
                    if (SystemInfo.SupportsTextureFormat(TextureFormat.DXT1))
                    {
                                      _texture2D.Compress(false);
                                      _texture2D.Apply();

                    }
                }
            }
            return _texture2D;
        }

        /// <summary>
        /// Fills the message from an existing texture: it sets id, name, linear and normal flags,
        /// format, size and pixel data, and caches the readable copy in _texture2D. A missing id
        /// gets a fresh GUID.
        /// </summary>
        public void ConvertFromTexture2D(Texture2D tex, string id = null, bool asPNG = false, bool linear = false, bool normal = false, bool destroyOriginal = true)
        {
            primitiveTexture.Id = !string.IsNullOrEmpty(id) ? id : BradazaUtils.GenerateGuid();
            primitiveTexture.Name = tex.name;
            primitiveTexture.MipMap = tex.mipmapCount > 1;
            primitiveTexture.Width = tex.width;
            primitiveTexture.Height = tex.height;

            // A name containing "norm", in any case, forces both the linear and normal flags on,
            // overriding the arguments.
            if (primitiveTexture.Name.ToLower().Contains("norm"))
            {
                linear = true;
                normal = true;
            }

            primitiveTexture.Linear = linear;
            primitiveTexture.Normal = normal;

            // Textures without alpha are read as RGB24, which stores 3 bytes per pixel instead of
            // 4; textures with alpha are read as ARGB32.
            TextureFormat readFormat = TextureFormat.ARGB32;
            bool noAlpha = !TextureUtilities.HasAlpha(tex);
            if (noAlpha)
            {
                readFormat = TextureFormat.RGB24;
            }

            var tmp = TextureUtilities.GetReadableTexture(tex, readFormat, false, linear: linear, done: destroyOriginal);
            byte[] rawData;
            if (!asPNG)
            {
                // After high-quality compression the texture is no longer ARGB32 or RGB24, so
                // CreateTexture later loads it as raw data. With asPNG the format stays ARGB32 or
                // RGB24, which sends it down the decode path instead.
                tmp.Compress(true);
                tmp.Apply();
                rawData = tmp.GetRawTextureData();
            }
            else
            {
                rawData = tmp.EncodeToPNG();
            }

            // Format, mip and size are recorded again from the readable copy, because reading and
            // compressing can change them from the source texture.
            primitiveTexture.Format = (int)tmp.format;
            primitiveTexture.MipMap = tmp.mipmapCount > 1;
            primitiveTexture.Width = tmp.width;
            primitiveTexture.Height = tmp.height;
            primitiveTexture.RawData = Google.Protobuf.ByteString.CopyFrom(rawData);
            _texture2D = tmp;
        }
    }
}
