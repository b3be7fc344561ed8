/*
 * Drives snapshot mode by feeding key names to the engine loop. It checks which images are written
 * and how many poses are saved as JSON in PlayerPrefs. A second run must start from the first
 * run's saved pose, and L must capture at each saved pose. A separate test sets the stored
 * first-start time and checks whether the demo-expired message appears.
 */
using System;
using System.IO;
using System.Linq;
using IxdeRen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SnapshotTests
    {
        const string key = "snapshotssnap";

        static Snapshot Saved() => JsonUtility.FromJson<Snapshot>(PlayerPrefs.GetString(key));

        static IxdeRen.IxdeRen Front(string path) => Example.Program.Build("path=" + path, "snapshotMode=true", "filename=snap")[0];

        /// <summary>
        /// The keys are joined by newlines into a reader that the loop takes as input.
        /// </summary>
        static void Press(params string[] keys) => EngineLoop.Run(new StringReader(string.Join("\n", keys)), 100000);

        [Fact]
        public void SnapshotModeCapturesAtKeysAndKeepsThePoses()
        {
            // An empty Snapshot is saved first, so the counts below start from zero.
            PlayerPrefs.SetString(key, JsonUtility.ToJson(new Snapshot()));
            string first = CaptureTests.Folder();
            IxdeRen.IxdeRen front = Front(first);
            Assert.DoesNotContain("Exception", CaptureTests.Errors(() => Press("Delete", "Space")));
            front.transform.position = new Vector3(1, 0, -2);
            Press("Space", "Delete");
            Assert.Equal(1, Saved().count);
            // Names are sorted because Directory.GetFiles gives no fixed order.
            Assert.Equal(new[] { "snap__0.jpg", "snap__1.jpg" }, Directory.GetFiles(first + "/images").Select(Path.GetFileName).Order());

            // a second run starts with the first one's pose, and L captures at each saved pose in turn
            string second = CaptureTests.Folder();
            front = Front(second);
            front.transform.position = new Vector3(-1, 0.5f, -1);
            Press("Space", "L");
            Assert.Equal(2, Saved().count);
            // The first run's pose is captured again as snap__1, so its labels must match the
            // first run's snap__0 exactly.
            Assert.Equal(File.ReadAllText(first + "/labels/snap__0.txt"), File.ReadAllText(second + "/labels/snap__1.txt"));
            Assert.Equal(File.ReadAllText(second + "/labels/snap__0.txt"), File.ReadAllText(second + "/labels/snap__2.txt"));
            // After L, the camera is back at the x it was placed at before the keys.
            Assert.Equal(-1, front.transform.position.x);
        }

        [Fact]
        public void DemoExpiresFourteenDaysAfterTheFirstStart()
        {
            Assert.Contains("DEMO EXPIRED!", StartOn(DateTime.Now.AddDays(-20)));
            Assert.DoesNotContain("DEMO EXPIRED!", StartOn(DateTime.Now));
        }

        static string StartOn(DateTime firstStart)
        {
            // The time is stored with DateTime.ToString. Twenty days back must give the message,
            // and now must not.
            PlayerPrefs.SetString("DS", firstStart.ToString());
            Example.Program.Build("path=" + CaptureTests.Folder());
            // One step is enough for the check to write to the error stream.
            return CaptureTests.Errors(() => EngineLoop.Run(null, 1));
        }
    }
}
