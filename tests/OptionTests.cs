/*
 * Checks how options change what a capture run produces. These include which image formats, flats
 * and labels get written, the refusal to write png and jpg together, and the ranges that random
 * field of view and ambient light stay in. It also checks that distractor copies exist during the
 * run and are all gone after it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OptionTests
    {
        [Fact]
        public void ImageOptionsChooseWhatIsWritten()
        {
            string path = CaptureTests.Folder();
            CaptureTests.Run("path=" + path, "captureLimit=1", "captureJPG=false", "capturePNG=true", "captureFlats=true", "captureLabels=false");
            Assert.True(CaptureTests.IsPng(path + "/images/front__0.png"));
            Assert.False(File.Exists(path + "/images/front__0.jpg"));
            Assert.Empty(Directory.GetFiles(path + "/labels"));
            string[] flats = new[] { "RT0", "RT1", "RT2" }.Select(rt => path + "/flats/front__0" + rt + ".png").ToArray();
            Assert.All(flats, f => Assert.True(CaptureTests.IsPng(f)));
            // The three flats are compared by their base64 content, so each one must differ from
            // the others.
            Assert.Equal(3, flats.Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).Distinct().Count());

            string both = CaptureTests.Folder();
            // Turning png on without turning jpg off writes an error and no image at all.
            Assert.Contains("Cannot capture both png and jpg!", CaptureTests.Errors(() => CaptureTests.Run("path=" + both, "captureLimit=1", "capturePNG=true")));
            Assert.Empty(Directory.GetFiles(both + "/images"));
        }

        [Fact]
        public void RandomisationStaysInItsRangesAndDistractorsLastTheRun()
        {
            // Ambient light is read before Build so the range check can compare against the
            // starting value times 2 and times 3.
            Color ambient = RenderSettings.ambientLight;
            IxdeRen.IxdeRen front = Example.Program.Build("path=" + CaptureTests.Folder(), "captureLimit=2", "randomFOV=true", "lowFOV=40", "highFOV=50",
                "randomSkybox=true", "randomAmbientLight=true", "ambientLightLow=2", "ambientLightHigh=3")[0];
            EngineLoop.Run(null, 5);
            Assert.Equal(2, DistractorCopies());
            // Steps one frame at a time until capture ends, so the state is read right after the
            // last capture.
            while (front.gameObject.activeSelf) {
                EngineLoop.Run(null, 1);
            }

            Camera[] cameras = front.GetComponentsInChildren<Camera>();
            Assert.Equal(4, cameras.Length);
            // Every one of the four cameras must get a field of view between 40 and 49.
            Assert.All(cameras, c => Assert.InRange(c.fieldOfView, 40, 49));
            Assert.Contains(RenderSettings.skybox, front.options.skyboxMaterials);
            Assert.InRange(RenderSettings.ambientLight.g, ambient.g * 2, ambient.g * 3);
            EngineLoop.Run(null, 100000);
            // After the long run, no distractor clone is left in the scene.
            Assert.Equal(0, DistractorCopies());
        }

        static int DistractorCopies() => EngineLoop.scene.Count(g => g.name == "Distractor(Clone)");
    }
}
