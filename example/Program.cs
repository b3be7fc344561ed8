// The example: does Unity's part for IxdeRen on the Unity stand-in, and no more. It names the layers, builds a
// scene of two capture objects, two subjects and a distractor, sets the public fields from field=value
// arguments as Unity's inspector would, and runs the frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            IxdeRen.IxdeRen[] captures = Build(args);
            EngineLoop.Run(captures[0].snapshotMode ? Console.In : null, int.MaxValue);
        }

        //! Builds the scene: a parent holding the capture objects "Front" (active) and "Side" (inactive, the next
        //! one), the subjects "Car" and "Person", each a cube with a child cube, Car hiding part of Person and
        //! standing partly beyond the screen's left edge, and a distractor prefab. Then sets args on both capture
        //! objects; path is "out" and filename the object's name in lower case unless args set them.
        public static IxdeRen.IxdeRen[] Build(params string[] args)
        {
            EngineLoop.NewScene();
            new[] { "scene", "sceneFlat", "Car", "CarFlat", "Person", "PersonFlat" }.CopyTo(LayerMask.layerNames, 8);

            Transform car = Cube("Car", "Car", null, new Vector3(-3, -1, 6), new Vector3(4, 1.5f, 2));
            Cube("CarCabin", "Car", car, new Vector3(0, 0.8f, 0), new Vector3(0.7f, 1.4f, 1));
            Transform person = Cube("Person", "Person", null, new Vector3(-2, 0, 12), new Vector3(2, 3, 2));
            Cube("PersonHead", "Person", person, new Vector3(0, 0.6f, 0), new Vector3(1, 0.7f, 1));
            GameObject distractor = Cube("Distractor", "scene", null, new Vector3(4, 2, 14), new Vector3(2, 2, 2)).gameObject;

            Transform parent = new GameObject { name = "Captures" }.transform;
            IxdeRen.IxdeRen[] captures = { Capture("Front", true, parent, new Vector3(0, 0, 0), 0), Capture("Side", false, parent, new Vector3(-8, 1, 9), 90) };
            foreach (IxdeRen.IxdeRen capture in captures) {
                capture.subjectList = new List<Transform> { car, person };
                capture.captureLayers = 1 << car.gameObject.layer | 1 << person.gameObject.layer;
                capture.options = new IxdeRen.CaptureMLOptions { distractors = new[] { new IxdeRen.Distractor { prefab = distractor, count = 2 } } };
                capture.path = "out";
                capture.filename = capture.name.ToLowerInvariant();
                foreach (string arg in args) {
                    Set(capture, arg);
                }
                if (capture.options.randomSkybox) {
                    capture.options.skyboxMaterials = Resources.LoadAll<Material>("FlatMaterials/");
                }
            }
            return captures;
        }

        static Transform Cube(string name, string layer, Transform parent, Vector3 position, Vector3 scale)
        {
            GameObject cube = new GameObject { name = name, layer = LayerMask.NameToLayer(layer) };
            cube.AddComponent<Renderer>();
            cube.transform.parent = parent;
            cube.transform.localPosition = position;
            cube.transform.localScale = scale;
            return cube.transform;
        }

        static IxdeRen.IxdeRen Capture(string name, bool active, Transform parent, Vector3 position, float turn)
        {
            GameObject capture = new GameObject { name = name };
            capture.SetActive(active);
            capture.transform.parent = parent;
            capture.transform.localPosition = position;
            capture.transform.localEulerAngles = new Vector3(0, turn, 0);
            capture.AddComponent<Camera>();
            return capture.AddComponent<IxdeRen.IxdeRen>();
        }

        //! Sets a public field of the capture object or of its options from "field=value".
        static void Set(IxdeRen.IxdeRen capture, string arg)
        {
            string[] pair = arg.Split('=', 2);
            object target = capture.GetType().GetField(pair[0]) != null ? capture : capture.options;
            FieldInfo field = target.GetType().GetField(pair[0]) ?? throw new ArgumentException("No field " + pair[0]);
            field.SetValue(target, Convert.ChangeType(pair[1], field.FieldType, CultureInfo.InvariantCulture));
        }
    }
}
