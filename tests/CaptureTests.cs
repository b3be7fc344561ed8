/*
 * These tests build the example scene with command-line style arguments, run the engine loop and
 * check the files written under a fresh folder: classes.txt, JPEG images and one label line per
 * class for each camera. Folder, Run, Errors and IsPng are shared helpers that the other test
 * classes call too. Tests run one at a time because they share a single scene and static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene is one, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// Each call makes a new folder under captures, named by a Guid in "N" format (32 hex
        /// digits, no hyphens), so tests never read each other's files. It returns the full path.
        /// </summary>
        internal static string Folder() => Directory.CreateDirectory("captures/" + Guid.NewGuid().ToString("N")).FullName;

        //! Builds the example's scene with args and runs it to its end.
        internal static IxdeRen.IxdeRen[] Run(params string[] args)
        {
            IxdeRen.IxdeRen[] captures = Example.Program.Build(args);
            // The long run with no key input lets the capture limit be reached, so the asserts see
            // the finished output.
            EngineLoop.Run(null, 100000);
            return captures;
        }

        /// <summary>
        /// Captures whatever the action writes to Console.Error and returns it as a string.
        /// </summary>
        internal static string Errors(Action action)
        {
            TextWriter error = Console.Error;
            StringWriter written = new StringWriter();
            Console.SetError(written);
            try {
                action();
            } finally {
                Console.SetError(error);
            }
            return written.ToString();
        }

        /// <summary>
        /// Checks that the file starts with the four bytes of the PNG signature.
        /// </summary>
        internal static bool IsPng(string file) => File.ReadAllBytes(file).Take(4).SequenceEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });

        [Fact]
        public void ContinuousCaptureWritesClassesImagesAndLabelsThenHandsOn()
        {
            string path = Folder();
            // This is a static field, so the value stays set for the tests that run after this one
            // in the same process.
            IxdeRen.IxdeRen.maxSubjectCount = 0;
            IxdeRen.IxdeRen[] captures = Run("path=" + path, "captureLimit=3");

            Assert.Equal(new[] { "Car", "Person" }, File.ReadAllLines(path + "/classes.txt"));
            for (int k = 0; k < 3; k++) {
                // A file that starts with FF D8 FF begins with a JPEG start-of-image marker.
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, File.ReadAllBytes(path + "/images/front__" + k + ".jpg").Take(3));
                string[] lines = File.ReadAllLines(path + "/labels/front__" + k + ".txt");
                Assert.Equal(new[] { "Car", "Person" }, lines.Select(l => l.Split(' ')[0]));
                // Each label line has 15 fields: the class name and 14 numbers.
                Assert.All(lines, l => Assert.Equal(15, l.Split(' ').Length));
            }
            // With captureLimit=3 only indices 0 to 2 are written.
            Assert.False(File.Exists(path + "/images/front__3.jpg"));
            Assert.False(captures[0].gameObject.activeSelf);
            Assert.All(captures[0].subjectList, s => Assert.False(s.gameObject.activeSelf));
            // For the same index, the side image is written no earlier than the front one.
            Assert.True(File.GetLastWriteTimeUtc(path + "/images/side__2.jpg") >= File.GetLastWriteTimeUtc(path + "/images/front__2.jpg"));
        }

        [Fact]
        public void CapturesPerSecondIsTheRateOfCaptures()
        {
            string path = Folder();
            Example.Program.Build("path=" + path, "capturesPerSecond=2");
            EngineLoop.Run(null, 60);
            Assert.Equal(2, Directory.GetFiles(path + "/images").Length);
        }

        [Fact]
        public void LabelsHoldWhatTheSceneShows()
        {
            string path = Folder();
            Run("path=" + path, "captureLimit=1");
            // Parses each line into class name and its 14 numbers. ToDictionary throws if a class
            // appears twice in one file.
            Dictionary<string, float[]> Labels(string name) => File.ReadAllLines(path + "/labels/" + name + ".txt").ToDictionary(l => l.Split(' ')[0], l => l.Split(' ').Skip(1).Select(float.Parse).ToArray());
            Dictionary<string, float[]> front = Labels("front__0");

            // Side stands at (-8, 1, 9) turned 90 degrees: Car, at (-3, -1, 6) facing z, is 3 right, 2 down and 5
            // ahead of it, and faces its left
            Dictionary<string, float[]> side = Labels("side__0");
            // Fields 10 to 12 are rounded to 4 places to absorb rounding error. In world terms the
            // offset is (5, -2, -3); the 90 degree turn maps it to (3, -2, 5).
            Assert.Equal(new[] { 3f, -2f, 5f }, side["Car"].Skip(10).Take(3).Select(f => MathF.Round(f, 4)));
            // A cosine of -1 puts field 13 at half a turn.
            Assert.Equal(-1, MathF.Cos(side["Car"][13]), 4);
            Assert.Equal(0, front["Car"][1]);
            Assert.Contains(front["Person"][1], new float[] { 1, 2 });
            Assert.True(front["Car"][0] > 0);
            foreach (float[] f in front.Values.Concat(side.Values)) {
                // Fields 3 to 6 must form a box with its corners in order and inside the screen's
                // pixel size.
                Assert.InRange(f[3], 0, f[5]);
                Assert.InRange(f[5], f[3], Screen.width);
                Assert.InRange(f[4], 0, f[6]);
                Assert.InRange(f[6], f[4], Screen.height);
                Assert.True(f[8] <= f[9], "a width longer than its length");
            }
        }
    }
}
