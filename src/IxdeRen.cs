using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace IxdeRen
{
	//! A IxdeRen is a Unity Script. There must be a Camera attached to it,
	//! which is the camera that caputres the scene. There should be a child
	//! Camera per subject to capture statistics of the subject (occlusion, truncation).
	[RequireComponent(typeof (Camera))]
	public class IxdeRen : MonoBehaviour
	{
		//! \brief the layers to capture
		//! this list should match the layers in subjectList
		public LayerMask captureLayers;

		//! \brief only capture when the snapshot input is pressed
		public bool snapshotMode;

		// General variables
		//! \brief the subjects to capture
		//! this list should match the layers in captureLayers
		public List<Transform> subjectList;

		//! \brief the subjects
		//! this list is hidden in inspector. It holds the Subject class variables
		[HideInInspector] public List<Subject> subjects;

		//! \brief the path to capture to
		public string path = "C:/Documents/IxdeRen";

		//! \brief the filename to capture
		public string filename = "";

		//! pixel resolution to [0, 1). 0 means pixel by pixel calculation.
		//! Higher numbers means a more coarse calculation to calculate occlusion
		//! and truncation percentage.
		//!
		//! Negatively affects fps
		private float occlusionResolution = 1f;

		private int pixelDepth = 3;

		//! real-number resolution to [0, inf). 0 means per pixel calculation.
		//! higher number means a more coarse calculation to calculate trucation
		//! percentage.
		//!
		//! Negatively affects fps
		private float truncationResolution = 1f;

		//! The options. See CatpureMLOptions.
		public CaptureMLOptions options;

		//! holds all the image info for a capture
		private AnnotationList annotationList;

		//! holds the color of the RGB pixels [0] and the flat shaded RGB pixels
		//! [1]
		//!
		//! Used to calculate occlusion
		private Color[] color;

		//! a pointer to the next game obect to activate before this one
		//! deactivates. This is helpful to set up a scene, capture, and then
		//! do something else
		private GameObject nextCaptureObject;

		//! Render textures that hold pixel data for the scene [0], and the flat
		//! shaded subjects [1 .. renderTexture.Length]
		//!
		//! used for capturing occlusion and image based data
		private RenderTexture[] renderTexture;

		private Texture2D screenshot;
		private Texture2D[] texture2D;
		private Camera screenShotCamera;

		//! Helper variables for a snapshot mode to only capture when the
		//! spacebar has been pressed. default '0' at start.
		private int captureCount;

		//! The materials to be used for the flat shaded color of subject
		//! occlusion statistics
		private Material[] flatMats;

		private Color ambientLightDefault;

		private Snapshot snapshot = new Snapshot();

		//! used in the following conditional statement to print classes.txt
		public static int maxSubjectCount;

		//! Calculates the screen space truncation based on the projected collider bounds
		//! \par subject
		//!	This execution context must be within the `Subject` calass.
		//! \returns a computed truncation percentage based on the flat shaded
		//! child subject gameobjects
		private string CalculateTruncation(Subject subject)
		{
			List<int> x = new List<int>();
			List<int> y = new List<int>();

			// A subject with no flat copy gets no sampled points and reports zero truncation.
			if (subject.flatSubject == null) {
				return "0";
			}

			for (int i = 0; i < subject.flatSubject.childCount; i++)
			{
				Collider[] colliders = subject.flatSubject.GetChild(i).GetComponentsInChildren<Collider>();
				if (colliders.Length > 0) {
					for (int l = 0; l < colliders.Length; l++) {
						Bounds b = colliders[l].bounds; 
						// Samples a grid through the collider bounds with a step of
						// occlusionResolution world units. The upper edge is excluded: extents of
						// 2 give -2, -1, 0, 1, so 4 samples per axis and 64 points per collider.
						for (float j = -b.extents.x; j < b.extents.x; j += occlusionResolution) {
							for (float k = -b.extents.y; k < b.extents.y; k += occlusionResolution) {
								for (float h = -b.extents.z; h < b.extents.z; h += occlusionResolution) {
									x.Add((int)screenShotCamera.WorldToScreenPoint(b.center + new Vector3(j, k, h)).x);
									y.Add((int)screenShotCamera.WorldToScreenPoint(b.center + new Vector3(j, k, h)).y);
								}
							}
						}
					}
				}
			}

			x.Sort();
			y.Sort();

			if (x.Count > 1 && y.Count > 1) {
				int d = x[x.Count - 1] - x[0];
				// The visible span is the projected span clamped to the screen. For example, x
				// from -100 to 100 on a 100-pixel-wide screen gives d = 200 and d_ = 100.
				int d_ = Mathf.Clamp(x[x.Count - 1], 0, GetComponent<Camera>().pixelWidth) - Mathf.Clamp(x[0], 0, GetComponent<Camera>().pixelWidth);

				int h = y[y.Count - 1] - y[0];
				int h_ = Mathf.Clamp(y[y.Count - 1], 0, GetComponent<Camera>().pixelHeight) - Mathf.Clamp(y[0], 0, GetComponent<Camera>().pixelHeight);

				float totalArea = d * h;
				float shownArea = d_ * h_;

				// Truncation is the fraction of the projected box area that falls off screen.
				// Using the example above with the full height visible, it is 1 - 100/200 = 0.5.
				return (1 - (shownArea / totalArea)).ToString();
			}
				
			return "0";
		}

		private void CreateFlatChildren() {
			int cnt = 0;
			foreach (Subject subject in subjects) {
				// Materials are taken in subject order, so FlatMaterials must hold at least as
				// many materials as there are subjects.
				subject.flatMaterial = flatMats[cnt];
				// The flat copy is parented to its subject so it follows the subject's transform.
				// Its local transform is reset to identity further down so it overlaps the
				// original exactly.
				GameObject s = Instantiate(subject.transform.gameObject, subject.transform);
				for (int i = 0; i < s.transform.childCount; i++) {
					// A copy of the subject also copies any existing "Flat" child, so those nested
					// copies are stripped from the clone.
					if (s.transform.GetChild(i).name.Contains("Flat")) {
						Destroy (s.transform.GetChild (i).gameObject);
					}
				}

				Renderer r;
				Behaviour[] behaviours = s.GetComponents<Behaviour>();
				foreach (Behaviour behaviour in behaviours) {
					// DestroyImmediate removes the clone's scripts (and its Camera or other
					// behaviours) at once, so none of them run on the copy.
					DestroyImmediate(behaviour);
				}

				behaviours = s.GetComponentsInChildren<Behaviour>();
				foreach (Behaviour behaviour in behaviours) {
					DestroyImmediate(behaviour);
				}

				s.transform.localEulerAngles = Vector3.zero;
				s.transform.localPosition = Vector3.zero;

				s.transform.localScale = Vector3.one;

				// Each subject needs a layer named after it with the "Flat" suffix. The
				// per-subject cameras built in Start cull by these layer names.
				SetLayerRecursively(s, LayerMask.NameToLayer(subject.transform.name + "Flat"));
				s.name = subject.transform.name + "Flat";

				r = s.GetComponent<Renderer>();
				if (r != null) {
					// The colliders added here are what CalculateTruncation samples and what
					// dimension3D reads from the flat copy.
					r.gameObject.AddComponent<MeshCollider>();
					Material[] materials = new Material[r.materials.Length];
					for (int j = 0; j < r.materials.Length; j++) {
						materials[j] = subject.flatMaterial;
					}
					r.materials = materials;
					// renderColor is the colour the occlusion loop matches pixels against, so it
					// must be the flat material's colour.
					subject.renderColor = subject.flatMaterial.GetColor("_Color");
					subject.flatSubject = s.transform;
				} else {
					s.AddComponent<BoxCollider>();
				}
					
				for (int i = 0; i < s.transform.childCount; i++) {

					Renderer[] renderers = s.transform.GetChild(i).GetComponentsInChildren<Renderer>();
					if (renderers.Length > 0) {
						for (int j = 0; j < renderers.Length; j++) {

							renderers[j].gameObject.AddComponent<MeshCollider>();
							Material[] materials = new Material[renderers[j].materials.Length];

							for (int k = 0; k < renderers[j].materials.Length; k++) {
								materials[k] = subject.flatMaterial;
							}
								
							renderers[j].materials = materials;
							subject.renderColor = subject.flatMaterial.GetColor("_Color");
							subject.flatSubject = s.transform;
						}
					}
				}
				cnt++;
			}
		}
			
		private void DestroyFlatChildren() {

			foreach (Subject subject in subjects) {
				for (int i = 0; i < subject.transform.childCount; i++) {
					if (subject.transform.GetChild(i).gameObject.name.Contains("Flat")) {

						Destroy(subject.transform.GetChild(i).gameObject);
					}
				}
			}
		}
		////////////////////////////////////////////////////////////////
		//////////////////// CAPTURE ML DATA
		private IEnumerator DoCaptureMLData()
		{
			// Start allocates the render textures, so the capture waits until they exist and match
			// the camera's current pixel width before reading from them.
			yield return new WaitUntil(() => renderTexture != null);
			yield return new WaitUntil(() => renderTexture.Length > 0);
			yield return new WaitUntil(() => renderTexture[0].width == GetComponent<Camera>().pixelWidth);

			// Flat copies from the previous capture are removed first. Destroy only takes effect
			// at the end of the frame, so the wait below keeps old and new copies from coexisting.
			DestroyFlatChildren();
			yield return new WaitForEndOfFrame();

			if (captureCount < options.captureLimit) {
				// deactivate to give opportunity for distractors
				foreach (Distractor distractor in options.distractors) {
					foreach (GameObject gameObject in distractor.gameObjects) {
						Behaviour[] behaviours = gameObject.GetComponents<Behaviour>();
						foreach (Behaviour behaviour in behaviours) {
							behaviour.enabled = false;
						}
					}
				}

				foreach (Subject subject in subjects) {
					Behaviour[] behaviours = subject.transform.gameObject.GetComponents<Behaviour>();
					foreach (Behaviour behaviour in behaviours) {
						behaviour.enabled = false;
					}

					behaviours = subject.transform.gameObject.GetComponentsInChildren<Behaviour>();
					foreach (Behaviour behaviour in behaviours) {
						behaviour.enabled = false;
					}
				}
					
				if (options.randomFOV) {
					GetComponent<Camera>().fieldOfView = Random.Range(options.lowFOV, options.highFOV);
				}

				foreach (Camera camera in gameObject.GetComponentsInChildren<Camera>()) {
					camera.fieldOfView = GetComponent<Camera>().fieldOfView;
				}

				CreateFlatChildren();

				yield return new WaitForEndOfFrame();

				annotationList.annotations.Clear();

				int cnt = 1;

				// do occlusion test for each subjectList subj
				foreach (Subject subject in subjects) {

					// get filename async
					Annotation annotation = new Annotation();
					// All subjects in one capture share the same filename, so one image and one
					// label file describe every subject.
					annotation.filename = filename + "__" + captureCount.ToString() + ".png";
					annotation.path = path +  "/images/" + annotation.filename;

					// make sure directory exists
					if (!Directory.Exists(path)) {
						Directory.CreateDirectory(path);
					}

					if (!Directory.Exists(path + "/images")) {
						Directory.CreateDirectory(path + "/images");
					}

					if (!Directory.Exists(path + "/labels")) {
						Directory.CreateDirectory(path + "/labels");
					}

					if (options.captureFlats && !Directory.Exists(path + "/flats")) {
						Directory.CreateDirectory(path + "/flats");
					}

					// get truncation
					annotation._object.truncation = CalculateTruncation(subject);

					// get alpha
					annotation._object.alpha = Mathf.Atan2(this.transform.position.z - subject.transform.position.z, this.transform.position.x - subject.transform.position.x).ToString();

					// get dimension3D
					if (subject.flatSubject != null) {
						annotation._object.dimension3D = new Dimension3D(subject.flatSubject.gameObject.GetComponent<Collider>().bounds.extents);
					}

					// get location3D
					annotation._object.location3D = new Location3D(this.transform.InverseTransformPoint(subject.transform.position));


					// alternative way???
					Vector3 dir = this.transform.InverseTransformVector(subject.transform.forward);

					// get rotation3D
					annotation._object.rotation_y = Mathf.Atan2(dir.z, dir.x).ToString();

					if (options.captureJPG) {
						if (!options.capturePNG) {
							// The JPG is read from the screen buffer, which is only complete after
							// the end-of-frame wait above.
							Texture2D screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);

							screenShot.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);

							byte[] bytes = screenShot.EncodeToJPG (options.qualityJPG);
							File.WriteAllBytes (annotation.path.Replace (".png", ".jpg"), bytes);
							screenShot.Apply(false, true);
							Destroy (screenShot);
						} else {
							UnityEngine.Debug.LogError ("Cannot capture both png and jpg!");
						}
					}

					///////////////////

					RenderTexture.active = renderTexture[0];
					// read pixels will read from the currently active render texture
					texture2D[0].ReadPixels(new Rect(0, 0, renderTexture[0].width, renderTexture[0].height), 0, 0);
					// make changes permanent
					texture2D[0].Apply();

					if (options.captureFlats) {
						// write a png
						File.WriteAllBytes (annotation.path.Replace("images", "flats").Replace(".png", "RT0.png"), texture2D[0].EncodeToPNG());
					}

					RenderTexture.active = null; // do not use freed texture :)

					// cnt starts at 1 because renderTexture[0] belongs to the camera that sees
					// every flat layer. Index cnt is this subject's own flat camera.
					RenderTexture.active = renderTexture[cnt];
					// read pixels will read from the currently active render texture
					texture2D[1].ReadPixels(new Rect(0, 0, renderTexture[cnt].width, renderTexture[cnt].height), 0, 0);
					// make changes permanent
					texture2D[1].Apply();

					if (options.captureFlats) {
						// write a png
						File.WriteAllBytes (annotation.path.Replace("images", "flats").Replace(".png", "RT"+cnt+".png"), texture2D[1].EncodeToPNG());
					}

					RenderTexture.active = null; // do not use freed texture :)

					// get occlusion
					float occludedPixels = 0;
					float shownPixels = 0;

					int minX = -1;
					int minY = -1;
					int maxX = -1;
					int maxY = -1;

					for(int i = 0; i < renderTexture[0].width; i++) {
						for(int q = 0; q < renderTexture[0].height; q++)
						{
							color[0] = texture2D[0].GetPixel(i, q);
							color[1] = texture2D[1].GetPixel(i, q);

							// check if visible subject
							if( (Mathf.Abs( (color[1].r - subject.renderColor.r) ) * 255f) < 5 &&
								(Mathf.Abs( (color[1].g - subject.renderColor.g) ) * 255f) < 5 &&
								(Mathf.Abs( (color[1].b - subject.renderColor.b) ) * 255f) < 5)
							{
								shownPixels++;

								// The pixel counts as occluded when the all-subjects render
								// differs there, meaning something else covers the subject.
								if(Mathf.Abs( (color[1].r - color[0].r) ) * 255f > 0 ||
									Mathf.Abs( (color[1].g - color[0].g) ) * 255f > 0 ||
									Mathf.Abs( (color[1].b - color[0].b) ) * 255f > 0) {

									occludedPixels++;
								}
							}

							// get min max
							if( (Mathf.Abs( (color[0].r - subject.renderColor.r) ) * 255f) < 5 &&
								(Mathf.Abs( (color[0].g - subject.renderColor.g) ) * 255f) < 5 &&
								(Mathf.Abs( (color[0].b - subject.renderColor.b) ) * 255f) < 5)
							{
								if(minX == -1 || i < minX) {
									minX = i;
								}

								// Texture rows count up from the bottom, so y is flipped to
								// measure from the top of the image.
								if(minY == -1 || renderTexture[0].height - q < minY) {
									minY = renderTexture[0].height - q;
								}
							
								if(maxX == -1 || i > maxX) {
									maxX = i;
								}

								if(maxY == -1 || renderTexture[0].height - q > maxY) {
									maxY = renderTexture[0].height - q;
								}
							}
						}
					}

					// Occlusion classes are below 10% of shown pixels gives 0, 10 to 50% gives 1,
					// and above 50% gives 2. For example, 200 occluded out of 1000 shown gives
					// class 1.
					if(occludedPixels < 0.1f * shownPixels) {
						annotation._object.occlusion = "0";
					} else if(occludedPixels >= 0.1f * shownPixels && occludedPixels <= 0.5f * shownPixels) {
						UnityEngine.Debug.Log("Greater than 10%");
						annotation._object.occlusion = "1";
					} else if(occludedPixels > 0.5f * shownPixels) {
						UnityEngine.Debug.Log("Greater than 50%");
						annotation._object.occlusion = "2";
					} else {
						annotation._object.occlusion = "3";
					}

					// screenshot camera based resolutions to pixel width
					minX *= screenShotCamera.pixelWidth / renderTexture[0].width;
					maxX *= screenShotCamera.pixelWidth / renderTexture[0].width;

					minY *= screenShotCamera.pixelHeight / renderTexture[0].height;
					maxY *= screenShotCamera.pixelHeight / renderTexture[0].height;

					minX = Mathf.Clamp(minX, 0, screenShotCamera.pixelWidth);
					maxX = Mathf.Clamp(maxX, 0, screenShotCamera.pixelWidth);

					minY = Mathf.Clamp(minY, 0, screenShotCamera.pixelHeight);
					maxY = Mathf.Clamp(maxY, 0, screenShotCamera.pixelHeight);

					annotation._object.bndbox.xmin = minX.ToString();
					annotation._object.bndbox.ymin = minY.ToString();

					annotation._object.bndbox.xmax = maxX.ToString();
					annotation._object.bndbox.ymax = maxY.ToString();

					if (options.capturePNG) {
						if (!options.captureJPG) {
							// PNG capture is left to ScreenCapture, which writes the file itself.
							// It is only used when JPG is off.
							ScreenCapture.CaptureScreenshot (annotation.path);
						} else {
							UnityEngine.Debug.LogError ("Cannot capture both png and jpg!");
						}
					}

					annotation.source.database = "Unknown";

					annotation.size.width = screenShotCamera.pixelWidth;
					annotation.size.height = screenShotCamera.pixelHeight;
					annotation.size.depth = pixelDepth;

					annotation.segmented = "0";
					annotation._object.name = subject.transform.name;

					annotationList.annotations.Add(annotation);

					// The whole label text is rebuilt for each subject and overwrites the same
					// file. After the last subject, the file holds one line per subject.
					string allAnnotationsInfo = "";
					foreach(Annotation a in annotationList.annotations) {
						allAnnotationsInfo +=
							a._object.name + " " +
							a._object.truncation + " " +
							a._object.occlusion + " " +
							a._object.alpha + " " +
							a._object.bndbox.xmin + " " +
							a._object.bndbox.ymin + " " +
							a._object.bndbox.xmax + " " +
							a._object.bndbox.ymax + " " +
							a._object.dimension3D.height + " " +
							a._object.dimension3D.width + " " +
							a._object.dimension3D.length + " " +
							a._object.location3D.x + " " +
							a._object.location3D.y + " " +
							a._object.location3D.z + " " +
							a._object.rotation_y + "\n";
					}
						
					if(options.captureLabels) {
						// The file name comes from the first annotation, and all annotations share
						// it.
						File.WriteAllText(annotationList.annotations[0].path.Replace("images", "labels").Replace("png", "txt"), allAnnotationsInfo);
					}

					cnt++;
				}

				if (options.randomSkybox) {
					RenderSettings.skybox = options.skyboxMaterials[Random.Range(0, options.skyboxMaterials.Length)];
				}

				if (options.randomAmbientLight) {
					RenderSettings.ambientLight = ambientLightDefault * Random.Range(options.ambientLightLow, options.ambientLightHigh);
				}
					
				// re-activate for the next capture
				foreach (Subject subject in subjects) {
					Behaviour[] behaviours = subject.transform.gameObject.GetComponents<Behaviour>();
					foreach (Behaviour behaviour in behaviours) {
						behaviour.enabled = true;
					}

					behaviours = subject.transform.gameObject.GetComponentsInChildren<Behaviour>();
					foreach (Behaviour behaviour in behaviours) {
						behaviour.enabled = true;
					}
				}
					
				foreach (Distractor distractor in options.distractors) {
					foreach (GameObject gameObject in distractor.gameObjects) {
						Behaviour[] behaviours = gameObject.GetComponents<Behaviour>();
						foreach (Behaviour behaviour in behaviours) {
							behaviour.enabled = true;
						}
					}
				}

				// increment global capture step.
				captureCount++;

				if (captureCount >= options.captureLimit) {
					// destroy distractor objects
					foreach (Distractor distractor in options.distractors) {
						foreach (GameObject gameObject in distractor.gameObjects) {
							Destroy (gameObject);
						}
					}

					if (nextCaptureObject != null) {
						nextCaptureObject.SetActive (true);
					}

					// get rid of this IxdeRen; the job is finished
					this.StopAllCoroutines (); // safe stop
					gameObject.SetActive (false);
				}
			}

			// The delay is 1 / capturesPerSecond seconds, so a value of 30 waits 1/30 s between
			// captures.
			yield return new WaitForSeconds (1f / options.capturesPerSecond);

			if (!snapshotMode) {
				// In continuous mode the routine restarts itself after each capture. In snapshot
				// mode each capture is started by a key press.
				StartCoroutine(DoCaptureMLData ()); // infinite loop
			}
		}

		//////////////////// END CAPTURE ML DATA
		////////////////////////////////////////////////////////////////

		// NOTE: all subjects are disabled by default at first frame
		// for IxdeRen to work properly.
		private void OnDisable() {

			foreach (Subject subject in subjects) {

				subject.transform.gameObject.SetActive(false);
			}
		}

		//! \brief the per-frame function to determine if snapshot input was pressed
		public void Update() {
			if (snapshotMode) {
				// A routine is started every frame, but GetKeyDown is only true in the frame a key
				// goes down, so most runs end immediately.
				StartCoroutine(UpdateSnapshotMode());
			}
		}

		//! \brief the snapshot routine itself to respond to input
		private IEnumerator UpdateSnapshotMode() {

			if (Input.GetKeyDown(KeyCode.Space) && snapshotMode) {
				StartCoroutine(DoCaptureMLData());
				snapshot.position[snapshot.count] = transform.position;
				snapshot.rotation[snapshot.count] = transform.localEulerAngles;
				snapshot.scale[snapshot.count] = transform.localScale;
				snapshot.count++;
				// Snapshots are stored per filename, so several capture objects keep separate pose
				// lists.
				PlayerPrefs.SetString("snapshots" + filename, JsonUtility.ToJson(snapshot));
				PlayerPrefs.Save();
			}

			if (Input.GetKeyDown(KeyCode.Delete) && snapshotMode && snapshot.count > 0) {
				snapshot.position[snapshot.count - 1] = Vector3.zero;
				snapshot.rotation[snapshot.count - 1] = Vector3.zero;
				snapshot.scale[snapshot.count - 1] = Vector3.zero;
				snapshot.count--;
				UnityEngine.Debug.Log("Total snapshot points = " + snapshot.count);
				PlayerPrefs.SetString("snapshots" + filename, JsonUtility.ToJson(snapshot));
				PlayerPrefs.Save();
			}

			// run the snapshots
			if (Input.GetKeyDown(KeyCode.L) && snapshotMode) {
				// snapshot spherical coordinate system global to see if planar-recreation is possible
				snapshot = JsonUtility.FromJson<Snapshot>(PlayerPrefs.GetString("snapshots" + filename));
				for (int i = 0; i < snapshot.count; i++) {
					transform.position = snapshot.position[i];
					transform.localEulerAngles = snapshot.rotation[i];
					transform.localScale = snapshot.scale[i];
					// Waiting on each capture keeps the pose from changing while a capture is
					// still in progress.
					yield return StartCoroutine(DoCaptureMLData());
				}
			}
		}

		//! \brief the Unity start function. All subjects are disabled here, and made active per-frame
		private void Start() {

			if (!PlayerPrefs.HasKey("DS")) {
				PlayerPrefs.SetString("DS", System.DateTime.Now.ToString());
			} else {
				System.TimeSpan diff = new System.TimeSpan();
				System.DateTime saved = System.DateTime.Parse(PlayerPrefs.GetString("DS"));
				diff = System.DateTime.Now - saved;
				if (diff.Days > 14) {
					Application.OpenURL("http://www.capture-vendor.example");
					UnityEngine.Debug.LogError("DEMO EXPIRED! Contact support@capture-vendor.example");
				}
			}
				
			// IxdeRen is just a capture object. It does not require a mesh
			ambientLightDefault = RenderSettings.ambientLight;

			// set mainCamera to have exclusively flatshaded flat layers
			// set child cameras to have exclusively flatshaded normal layers

			// set subject captures cullingMask to captureLayers
			GetComponent<Camera>().cullingMask = captureLayers;

			if (PlayerPrefs.HasKey("snapshots" + filename)) {
				snapshot = JsonUtility.FromJson<Snapshot>(PlayerPrefs.GetString("snapshots" + filename));
			}
				
			subjects = new List<Subject>();
			foreach (Transform subject in subjectList) {
				Subject subj = new Subject();
				subj.transform = subject;
				subjects.Add(subj);
			}

			flatMats = Resources.LoadAll<Material>("FlatMaterials/");

			// set next capture object
			if (transform.parent != null) {
				for (int i = 0; i < transform.parent.childCount; i++) {
					if (transform.parent.GetChild(i) == transform) {
						// get next object child only if it exists in the parent
						if (i + 1 < transform.parent.childCount) {
							nextCaptureObject = transform.parent.GetChild(i + 1).gameObject;
							break;
						}
					}
				}
			}

			screenShotCamera = GetComponent<Camera>();

			// There is one texture and camera for all subjects together, plus one per subject.
			renderTexture = new RenderTexture[subjects.Count + 1];
				
			for (int i = 0; i < renderTexture.Length; i++) {
				renderTexture[i] = new RenderTexture(GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);

				// make a dummy camera as a child to do occlusion captures the one with the render texture
				// should be have the same data
				GameObject camOccView = new GameObject();
				camOccView.transform.parent = transform;
				camOccView.transform.localPosition = Vector3.zero;
				camOccView.transform.localRotation = Quaternion.identity;
				camOccView.AddComponent<Camera>();
				camOccView.GetComponent<Camera>().targetTexture = renderTexture[i];
				camOccView.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
				camOccView.GetComponent<Camera>().fieldOfView = GetComponent<Camera>().fieldOfView;

				LayerMask oldCullingMask = GetComponent<Camera>().cullingMask;
				// For i == 0 the index is guarded at 0; that entry is then widened below to cover
				// every subject.
				LayerMask flatCameraCulling = 1 << LayerMask.NameToLayer(subjects[i-1 < 0 ? 0 : i-1].transform.name + "Flat");

				// capture all layers
				if (i == 0) {
					camOccView.name = "CameraFlatAll";
					for(int j = 0; j < subjects.Count; j++) {
						flatCameraCulling |= 1 << LayerMask.NameToLayer(subjects[j].transform.name + "Flat");
						oldCullingMask |= 1 << LayerMask.NameToLayer(subjects[j].transform.name);
					}

					flatCameraCulling |= 1 << LayerMask.NameToLayer("sceneFlat");
					// The layers "scene" and "sceneFlat" must exist in the project.
					oldCullingMask |= 1 << LayerMask.NameToLayer("scene");
				} else  {
					camOccView.name = "CameraFlat" + subjects[i-1].transform.name;

					flatCameraCulling |= 1 << LayerMask.NameToLayer(subjects[i-1].transform.name + "Flat");
					oldCullingMask |= 1 << LayerMask.NameToLayer(subjects[i-1].transform.name);
				}
					
				camOccView.GetComponent<Camera>().cullingMask = flatCameraCulling;
				// The main camera's mask accumulates every subject layer and the scene layer
				// across the loop.
				GetComponent<Camera>().cullingMask = oldCullingMask;
			}

			texture2D = new Texture2D[2];
			color = new Color[2];

			for (int i = 0; i < texture2D.Length; i++) {
				texture2D[i] = new Texture2D(GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight);
			}

			string classes = "";
			int subjectCount = 0;

			bool mapConverged = false;

			foreach (Subject s in subjects) {
				s.transform.gameObject.SetActiveRecursively(true);
				subjectCount++;

				// maxSubjectCount is static and shared by all instances, so classes.txt is only
				// written by an instance with more subjects than any seen before.
				if (subjectCount > maxSubjectCount) {
					maxSubjectCount = subjectCount;
					mapConverged = true;
				}
			}

			if (mapConverged) {
				
				foreach(Subject subject in subjects) {
					
					if (!Directory.Exists(path)) {
						Directory.CreateDirectory(path);
					}

					classes += subject.transform.name + "\n";
					// The file is rewritten with the growing list on each pass. After the loop it
					// lists every subject, one per line.
					System.IO.File.WriteAllText(path + "/classes.txt", classes);
				}
			}

			foreach (Distractor d in options.distractors) {
				// adds count of distractors to the scene
				for (int i = 0; i < d.count; i++) {
					// Distractor instances are created once here and then only enabled, disabled,
					// or destroyed by the capture routine.
					d.gameObjects.Add(GameObject.Instantiate(d.prefab));
				}
			}

			if (!snapshotMode) {
				// start main loop
				StartCoroutine (DoCaptureMLData());
			}

			// fill out new annotation list
			annotationList = new AnnotationList();
		}

		private void SetLayerRecursively(GameObject obj, int newLayer)
		{
			// A null object or child is skipped rather than recursed into.
			if (null == obj)
			{
				return;
			}

			obj.layer = newLayer;

			foreach (Transform child in obj.transform)
			{
				if (null == child)
				{
					continue;
				}

				SetLayerRecursively(child.gameObject, newLayer);
			}
		}
	}
}
