/*
 * Serializable option classes for a capture run. They set how many frames to take and how often,
 * which image types and labels to write, and which scene properties to randomize: ambient light,
 * field of view, skybox, and counts of distractor prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxdeRen{
     [System.Serializable]
     public class Snapshot{
          public Vector3[] position;
          public Vector3[] rotation;
          public Vector3[] scale;
          public int count;

          public Snapshot(){
               // Each array is fixed at 1000 entries. The count field is not set here, so it
               // starts at 0.
               position = new Vector3[1000];
               rotation = new Vector3[1000];
               scale = new Vector3[1000];
          }
     }

     [System.Serializable]
     public class Distractor{
          public GameObject prefab;
          public int count;

          /// <summary>
          /// The list is created with each instance, so it is not null at first. It is hidden from
          /// the Inspector.
          /// </summary>
          [HideInInspector]
          public List<GameObject> gameObjects = new List<GameObject>();
     }

     [System.Serializable]
     public class CaptureMLOptions
     {
          public int captureLimit = 10;

          public int capturesPerSecond = 10;
          public bool captureLabels = true;
          public bool captureJPG = true;
          public int qualityJPG = 60;
          public bool captureFlats = false;
          public bool capturePNG = false;

          public bool randomAmbientLight = false;
          /// <summary>
          /// Ambient light range, 0 to 4 by default, paired with randomAmbientLight.
          /// </summary>
          public float ambientLightHigh = 4f;
          public float ambientLightLow = 0f;
          
          public bool randomFOV = false;
          /// <summary>
          /// Field of view range, 30 to 90 by default, paired with randomFOV.
          /// </summary>
          public int lowFOV = 30;
          public int highFOV = 90;

          public bool randomSkybox = false;
          public Material[] skyboxMaterials;

          public Distractor[] distractors;

     }
}
