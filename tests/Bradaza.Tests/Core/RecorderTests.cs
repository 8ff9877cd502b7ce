using System.IO;
using Bradaza.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Recorder: a recording of a subject writes a PNG screenshot per frame into the
    // recorder's folder until it stops, and TakeScreenshotOfSubject writes one of the given size.
    // (Making a GIF of the frames needs ffmpeg, an outside program the code has no path for.)
    [Collection("Unity engine")]
    public class RecorderTests
    {
        [Fact]
        public void Recording_WritesScreenshotsOfTheSubject()
        {
            using var core = new CoreFixture();
            var subject = TestContent.Compound<Bradaza.Asset.ClothItem>("Subject");
            var recorder = Recorder.GetSelf();
            recorder.Target = subject.gameObject;
            recorder.gifWidth = 64;
            recorder.gifHeight = 32;
            var screenshots = recorder.StartRecording();
            Assert.True(CoreFixture.RunUntilDone(screenshots));
            recorder.StopRecording();
            Assert.True(screenshots.wasSuccess == true);
            string frame = Path.Combine(Application.streamingAssetsPath, "recorder", "video", "video-frame-0000.png");
            Assert.True(File.Exists(frame));
            var png = new Texture2D(2, 2);
            Assert.True(png.LoadImage(File.ReadAllBytes(frame)));
            Assert.Equal(64, png.width);
            Assert.Equal(32, png.height);

            string still = core.TempPath("still.png");
            var texture = Recorder.TakeScreenshotOfSubject(still, subject.gameObject, false, 40, 20);
            Assert.True(File.Exists(still));
            Assert.True(png.LoadImage(File.ReadAllBytes(still)));
            Assert.Equal(40, png.width);
            Assert.Equal(20, png.height);
        }
    }
}
