/*
 * Captures an animation clip frame by frame to PNG files and turns them into an animated GIF with
 * an ffmpeg process. RecordAnimationSequence finds the Animator and reads the clip length to set
 * the frame target. StartRecording then sets up two jobs: a frozen screenshot job and a main job
 * that depends on it. While recording, Update poses the animator at the time of the next frame and
 * LateUpdate renders that frame to disk, calling StopRecording once the target is reached.
 * Stopping thaws the screenshot job, whose OnJobFinally handler starts ffmpeg; the process exit
 * handler edits the GIF bytes and completes the main job.
 */
using Bradaza.Asset;
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Bradaza.Utils
{
    class Recorder : MonoBehaviour
    {
        /// <summary>
        /// animator to advance each frame
        /// </summary>
        public Animator animator;

        /// <summary>
        /// hash of the animator state to play
        /// </summary>
        public int animationState;

        /// <summary>
        /// if set, each frame is captured from a camera looking at the target object
        /// </summary>
        public GameObject Target = null;
        /// <summary>
        /// If this is set, the camera looks at this transform each frame
        /// </summary>
        public Transform TargetFocus = null;
        /// <summary>
        /// camera to use for capture
        /// If no camera is available, find the "main" element as a fallback
        /// </summary>
        protected Camera _cam = null;

        /// <summary>
        /// Should the camera look at its Focus target each frame?
        /// If true, find the Transform component and call LookAt(t) on it.
        /// </summary>
        public bool TrackTarget = true;

        /// <summary>
        /// measures the recording duration
        /// </summary>
        public Stopwatch Timer = new Stopwatch();

        /// <summary>
        /// target FPS, don't change during recording
        /// </summary>
        public int FPS = 30;

        /// <summary>
        ///  If the animation is longer than the designated record time, should the animation be slowed down?
        /// </summary>
        public bool SlowTimeIfNecessary = true;

        /// <summary>
        /// Render size passed to TakeScreenshotOfSubject for each frame; StartRecording overwrites
        /// both values with gifWidth and gifHeight.
        /// </summary>
        public int width = 1024;
        public int height = 1024;

        protected int defaultWidth = 1024;
        protected int defaultHeight = 1024;

        /// <summary>
        /// image width
        /// </summary>
        public int gifWidth = 512;
        /// <summary>
        /// image height
        /// </summary>
        public int gifHeight = 512;

        /// <summary>
        /// _framesCaptured counts frames, including a skipped first frame. LateUpdate stops when it
        /// reaches _framesTarget, which stays -1 until RecordAnimationSequence sets it, so a bare
        /// StartRecording stops after the first frame it captures.
        /// </summary>
        protected int _framesCaptured = 0;
        protected int _framesTarget = -1;
        protected bool isRecording = false;
        /// <summary>
        /// When set, frame 0 is counted but not written, so the files start at number 0001.
        /// </summary>
        public bool skipFirstFrame = false;
        /// <summary>
        /// Read by update_gif_disposal_method to leave the last matches of its byte pattern
        /// unchanged.
        /// </summary>
        public bool combineLastGifFrame = true;

        /// <summary>
        /// _jobMain tracks progress and is completed by ffmpeg_gif_done; _jobGenerate stays frozen
        /// until StopRecording thaws it.
        /// </summary>
        protected RecorderJob _jobMain = null;
        protected Job _jobGenerate = null;
        protected System.Diagnostics.Process _process = null;

        public Camera Cam
        {
            get {
                // Resolved lazily: a Camera on this object or its children first, then
                // Camera.main. The result is kept until the setter replaces it.
                if (_cam == null)
                {
                    _cam = GetComponentInChildren<Camera>();

                    if (_cam == null)
                    {
                        _cam = Camera.main;
                    }
                }
                return _cam;
            }
            set
            {
                _cam = value;
            }
        }

        protected static string _exportBasePath = "/recorder";
        protected static string _ffmpegPath = null;

        protected static string exportBasePath
        {
            get
            {
                // Frames and the GIF go under the streaming assets folder, in recorder/video/.
                return Application.streamingAssetsPath + _exportBasePath;
            }
        }

        protected static string ffmpegPath
        {
            get
            {
                // Throws instead of returning null when no ffmpeg path has been set.
                if (_ffmpegPath == null)
                {
                    throw new System.Exception("Unsupported platform for ffmpeg");
                }
                return _ffmpegPath;
            }
        }

        public Job StartRecording(int parentJobId = -1)
        {
            // The counters reset here, but _framesTarget is left as the caller set it.
            isRecording = true;
            Timer.Start();
            _framesCaptured = 0;

            // Update render size for movie
            width = gifWidth;
            height = gifHeight;
            _jobMain = new RecorderJob();
            _jobMain.parentId = parentJobId;
            _jobMain.name = "Recorder";
            _jobMain.mainThread = true;
            // The main job's function does nothing; the job finishes only when ffmpeg_gif_done
            // completes it.
            _jobMain.function = (Job _) => { return null; };
            _jobMain.OnJobFinally += (Job a) => { UnityEngine.Debug.Log("Recorder main job is done: " + a.wasSuccess); };

            _jobGenerate = new Job();
            _jobGenerate.parentId = _jobMain.id;
            _jobGenerate.name = "Recorder.Screenshots";
            _jobGenerate.mainThread = true;
            // Frozen so it stays pending for the whole capture; StopRecording thaws it, and the
            // main job depends on it.
            _jobGenerate.Freeze();
            _jobMain.DependsOn(_jobGenerate);

            // Cleanup previous frames
            var currentExportPath = exportBasePath + "/video/";
            Paths.TryDirectoryDelete(currentExportPath);   // precondition: empty
            Directory.CreateDirectory(currentExportPath);

            UnityEngine.Debug.Log($"Path: {currentExportPath}");

            // Push jobs to queue
            MainQueue.Instance.Push(_jobGenerate);
            MainQueue.Instance.Push(_jobMain);

            // Callers get the screenshot job, not the main job; RecordAnimationSequence attaches
            // the GIF conversion to it.
            return _jobGenerate;
        }

        public void StopRecording()
        {
            // Repeated calls do nothing, so the screenshot job is thawed once per recording.
            if (!isRecording)
                return;

            Timer.Stop();

            isRecording = false;

            if (_jobGenerate != null)
            {
                _jobGenerate.Thaw(false);
            }
        }


        protected void ConvertImagesToGif()
        {
            var outputDir = exportBasePath + "/video";


            ConvertImagesToAnimation(outputDir);
        }

        public void Update()
        {
            if (!isRecording)
                return;

            // The camera is re-aimed every frame so that a moving focus stays centred.
            if (TrackTarget && TargetFocus != null)
            {
                Cam.transform.LookAt(TargetFocus);
            }

            // Support animating
            if (animator != null)
            {
                // Time in seconds of the frame about to be captured: at 30 FPS, frame 45 is posed
                // at 1.5 s. Frame 0 gives 0, which is raised to 0.0001.
                var timescale = _framesCaptured / (float)FPS;
                if (timescale < Mathf.Epsilon)
                    timescale = 0.0001f;
                // PlayInFixedTime poses layer 0 of the state at an exact time, so the speed of the
                // capture doesn't depend on real frame time.
                animator.PlayInFixedTime(animationState, 0, timescale);
            }
        }

        /// <summary>
        /// Unity runs LateUpdate after Update and after the animator is evaluated, so the frame
        /// written here shows the pose set in Update.
        /// </summary>
        public void LateUpdate()
        {
            if (!isRecording)
                return;

            // Zero-padded to four digits (frame 7 becomes video-frame-0007.png) to match the %04d
            // pattern that ffmpeg reads.
            string _capturedFrameNumber = _framesCaptured.ToString().PadLeft(4, '0');

            string outputFile = "video-frame-" + _capturedFrameNumber + ".png";

            string filename = exportBasePath + "/video/" + outputFile;
            if (skipFirstFrame && _framesCaptured <= 0)
            {
                _framesCaptured++;
                return;
            }

            // The returned texture is destroyed at once because only the PNG on disk is needed.
            if (Target != null)
                Destroy(TakeScreenshotOfSubject(filename, Target, false, width, height));
            else
                Destroy(RenderCameraToDisk(Cam, filename));

            _framesCaptured++;
            // With skipFirstFrame this step count ends one lower than _framesCaptured, which
            // matches stepsTotal.
            _jobMain.stepsCurrent += 1;

            // For example, with _framesTarget at 63 the 63rd increment stops the recording.
            if (_framesCaptured >= _framesTarget)
            {
                UnityEngine.Debug.Log("Captured: " + _framesCaptured + " => " + _framesTarget);
                StopRecording();
            }
        }

        /// <summary>
        /// Records an animation state for the given main GameObject
        /// </summary>
        /// <param name="mainGO"></param>
        /// <returns></returns>
        public Job RecordAnimationSequence(GameObject mainGO, int parentJobId = -1)
        {
            // Searches the children first, then the parents; an Animator must exist in one of
            // them.
            animator = mainGO.GetComponentInChildren<Animator>();

            // Find animator in parent
            if (animator == null)
            {
                animator = mainGO.GetComponentInParent<Animator>();
            }

            // Update(0f) evaluates the controller without advancing time, so the state and clip
            // info read next are current.
            animator.Update(0f);
            var animationClipInfo = animator.GetCurrentAnimatorStateInfo(0);
            animationState = animationClipInfo.fullPathHash;

            var clipsInfo = animator.GetCurrentAnimatorClipInfo(0);
            // Layer 0 must be playing at least one clip, since the first clip info is indexed
            // directly.
            var clipInfo = clipsInfo[0];
            var clip = clipInfo.clip;
            var duration = clip.length;
            // Rounded up so the whole clip is covered: 2.1 s at 30 FPS gives 63 frames.
            _framesTarget = (int)Mathf.Ceil(duration * FPS);

            Target = mainGO;

            UnityEngine.Debug.Log($"Animation sequence: {duration:F2}s {_framesTarget} frames");

            // Must run after _framesTarget is set. stepsTotal is set afterwards because _jobMain
            // is only created inside StartRecording; with skipFirstFrame it drops by one, for
            // example 62 of 63.
            Job job = StartRecording(parentJobId);

            // Set job steps remaining
            _jobMain.stepsTotal = skipFirstFrame ? _framesTarget - 1 : _framesTarget;
            // The GIF conversion hangs off the screenshot job returned by StartRecording, which
            // stays frozen until StopRecording thaws it.
            job.OnJobFinally += (Job _) =>
            {
                UnityEngine.Debug.Log("Recording complete: " + (Timer.ElapsedMilliseconds / 1000f).ToString("F2") + "s");
                this.ConvertImagesToGif();
            };


            // The caller gets the main job, which ffmpeg_gif_done completes with success or
            // failure.
            return _jobMain;
        }

        public string GIFPath
        {
            get { return _gifPath; }
        }
        protected string _gifPath;

        protected void ConvertImagesToAnimation(string outputDir)
        {
            // Set before ffmpeg starts so that GIFPath and the exit handler know where the output
            // goes.
            _gifPath = outputDir + "/out.gif";
            // With FPS 30 and 63 target frames the command reads -framerate 30 -loop 1 -i
            // …/video-frame-%04d.png, then the palette filter, -r 30 -vframes 63 -y …/out.gif. The
            // palettegen and paletteuse filters build a new palette for each frame.
            string outputArgs = outputDir + "/video-frame-%04d.png";

            //https://unix.stackexchange.com/a/563101
            //https://ubuntuforums.org/showthread.php?t=1755230

            string palettePass = "-lavfi palettegen=\"stats_mode=single[pal],[0:v][pal]paletteuse=new=1\"";

            // input framerate, required for accurate timing
            // Use ffmpeg to try and force a specific number of frames
            // gif will be ~ msPerFrame * _framesTarget
            string args = "-framerate " + FPS.ToString() + " -loop 1 -i " + Paths.QuoteShellArg(outputArgs) + " " + palettePass + " -r " + FPS.ToString() + " -vframes " + _framesTarget.ToString() + " -y " + Paths.QuoteShellArg(_gifPath);

            // UseShellExecute is false so ffmpeg runs directly with no window, and
            // EnableRaisingEvents must be true for Exited to fire.
            _process = new Process();
            _process.StartInfo.FileName = Paths.QuoteShellArg(ffmpegPath);
            _process.StartInfo.Arguments = args;
            _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.UseShellExecute = false;
            _process.EnableRaisingEvents = true;
            _process.Exited += new EventHandler(ffmpeg_gif_done);
            UnityEngine.Debug.Log("Running: " + _process.StartInfo.FileName + " " + _process.StartInfo.Arguments);
            // Start returns at once; the result arrives through ffmpeg_gif_done.
            _process.Start();
        }

        private void ffmpeg_gif_done(System.Object sender, System.EventArgs e)
        {
            // On a nonzero exit the main job fails, so whatever waits on it is released.
            if (_process.ExitCode != 0)
            {
                UnityEngine.Debug.LogError("ffmpeg completed with: " + _process.ExitCode);
                _jobMain.CompleteWithFailure();
            }
            else
            {
                UnityEngine.Debug.Log("ffmpeg completed successfully");

                // The byte edit runs before success is reported, so anything waiting on the main
                // job sees the edited GIF.
                update_gif_disposal_method(_gifPath);

                _jobMain.CompleteWithSuccess();
            }
        }

        /// <summary>
        /// Rewrites the GIF in place, replacing occurrences of the four-byte frame_start pattern
        /// with frame_replace. With combineLastGifFrame, a first pass counts the matches, and the
        /// second pass leaves match numbers FrameCount - 1 and above unchanged. For example, with 5
        /// matches the first 3 are replaced and the last 2 are kept.
        /// </summary>
        protected void update_gif_disposal_method(string path)
        {
            UnityEngine.Debug.Log("Changing gif disposal method for: " + _gifPath);
            byte[] frame_start = { 0x21, 0xF9, 4, 5 };
            byte[] frame_replace = { 0x21, 0xF9, 4, 9 };

            byte[] b = File.ReadAllBytes(path);

            int FrameCount = 0;
            if (combineLastGifFrame)
            {
                // The bound keeps i + j inside the array for every j.
                for (int i = 0; i < b.Length - frame_start.Length; i++)
                {
                    bool match = true;
                    for (int j = 0; j < frame_start.Length; j++)
                    {
                        if (b[i + j] != frame_start[j])
                        {
                            match = false;
                            break;
                        }

                    }

                    if (match)
                    {
                        FrameCount += 1;
                        // After a match the scan jumps past it, so overlapping matches are not
                        // counted.
                        i += frame_start.Length;
                    }
                }
            }

            int disposalModCount = 0;
            for (int i = 0; i < b.Length - frame_start.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < frame_start.Length; j++)
                {
                    if (b[i + j] != frame_start[j])
                    {
                        match = false;
                        break;
                    }
                }

                if (match)
                {
                    disposalModCount += 1;
                    if (combineLastGifFrame && disposalModCount >= FrameCount - 1)
                    {
                        // Keep last frame in the gif
                    } else
                    {
                        for (int j = 0; j < frame_start.Length; j++)
                        {
                            b[i + j] = frame_replace[j];
                        }
                    }

                    i += frame_start.Length;

                } // end if match
            } // end for

            UnityEngine.Debug.Log("disposal count: " + disposalModCount);

            File.WriteAllBytes(path, b);
        }

        /// <summary>
        /// Finds or creates the shared RecorderCamera object. A new one gets a camera that clears
        /// depth only, and a Recorder is added if the object has none.
        /// </summary>
        public static Recorder GetSelf()
        {
            GameObject thisGO = GameObject.Find("RecorderCamera");
            Camera mycam;
            if (thisGO == null)
            {
                thisGO = new GameObject("RecorderCamera");
                mycam = thisGO.AddComponent<Camera>();
                mycam.clearFlags = CameraClearFlags.Depth;
            }

            var comp = thisGO.GetComponent<Recorder>();
            if (comp == null)
            {
                comp = thisGO.AddComponent<Recorder>();
            }

            return comp;
        }

        public static void Cleanup()
        {
            // Destroys the RecorderCamera object along with its Recorder and camera.
            var thisGO = GameObject.Find("RecorderCamera");
            if (thisGO != null)
            {
                UnityEngine.Object.Destroy(thisGO);
            }
        }

        public delegate void BeforeRender(Camera camera);
        /// <summary>
        /// Raised with the camera just before each capture render.
        /// </summary>
        public static event BeforeRender OnBeforeRender;

        /// <summary>
        /// Builds a temporary camera, aims it at the subject, renders one frame to fileName and
        /// destroys the camera; the caller owns the returned texture.
        /// </summary>
        public static Texture2D TakeScreenshotOfSubject(string fileName, GameObject subjectGO, bool focusHead = false, int width = -1, int height = -1)
        {
            GameObject cameraGO = new GameObject("RecorderCamera");

            var camera = cameraGO.AddComponent<Camera>();

            //Define a target position in front of the subject so we can look towards it

            Bounds bounds;
            var forward = subjectGO.transform.forward;
            var t = subjectGO.transform;

            Vector3 targetPos;

            // Head mode places the camera 0.5 units along the avatar's forward from the Head bone,
            // so the subject needs an AvatarItem with a bone of that name.
            if (focusHead)
            {
                var ac = subjectGO.GetComponent<AvatarItem>();
                var head = ac.BodyManager.GetRigItem().GetBoneItemByName("Head");
                targetPos = head.transform.position;
                t = ac.transform;
                forward = t.forward.normalized * 0.5f;
            }
            else
            {
                // Otherwise the target is the centre of the renderer bounds: the first base-figure
                // mesh for an avatar, or else the first SkinnedMeshRenderer in the children, which
                // must exist.
                var ac = subjectGO.GetComponent<AvatarItem>();
                if (ac != null)
                {
                    var mesh = ac.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);
                    bounds = mesh.gameObject.GetComponent<SkinnedMeshRenderer>().bounds;
                }
                else
                {
                    var smr = subjectGO.GetComponentInChildren<SkinnedMeshRenderer>();
                    bounds = smr.bounds;
                }

                // Places the camera two units in front of the subject along its forward.
                forward = t.forward.normalized * 2.0f;

                targetPos = bounds.center;
            }

            var myposition = targetPos + forward;

            //Position this camera there and point it at the subject
            camera.nearClipPlane = 0.01f;
            camera.transform.position = myposition;
            camera.transform.LookAt(targetPos);

            // A clear solid background lets the ARGB32 capture keep transparency around the
            // subject.
            camera.backgroundColor = Color.clear;
            camera.clearFlags = CameraClearFlags.SolidColor;

            var tex = RenderCameraToDisk(camera, fileName, width, height);

            GameObject.Destroy(cameraGO);

            return tex;
        }

        /// <summary>
        /// Renders one frame into an off-screen RenderTexture, reads it back and writes a PNG. A
        /// width or height of zero or less falls back to the camera's pixel size.
        /// </summary>
        protected static Texture2D RenderCameraToDisk(Camera camera, string fileName, int width = -1, int height = -1)
        {
            // workaround for recipe rendering
            OnBeforeRender?.Invoke(camera);

            var _w = camera.pixelWidth;
            var _h = camera.pixelHeight;

            if (width > 0) _w = width;
            if (height > 0) _h = height;

            // The third argument asks for a 32-bit depth buffer.
            var renderTexture = new RenderTexture(_w, _h, 32);

            camera.targetTexture = renderTexture;

            var screenshot = new Texture2D(_w, _h, TextureFormat.ARGB32, false);
            camera.Render();
            // ReadPixels copies from RenderTexture.active, so it must be set after rendering and
            // before the read.
            RenderTexture.active = renderTexture;

            screenshot.ReadPixels(new Rect(0, 0, _w, _h), 0, 0);
            screenshot.Apply();

            // cleanup
            camera.targetTexture = null;
            // Resetting active keeps later reads from using the texture destroyed next.
            RenderTexture.active = null;
            GameObject.Destroy(renderTexture);

            byte[] png = ImageConversion.EncodeToPNG(screenshot);
            File.WriteAllBytes(fileName, png);

            // The texture stays alive, so callers such as LateUpdate must destroy it.
            return screenshot;
        }

        /// <summary>
        /// Adds nothing to Job; only the main recording job uses it.
        /// </summary>
        internal class RecorderJob : Job
        {
        }
    }
}
