// Stand-in for Unity: its object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform),
// with only the members that src/ and the example call. Not Unity's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using M = System.Numerics.Matrix4x4;
using N = System.Numerics.Vector3;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a GameObject can be copied in this stub, and any other Object fails the cast. Unity
        /// also clones a Component, together with its GameObject.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)((GameObject)(Object)original).Copy("(Clone)");

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject copy = ((GameObject)(Object)original).Copy("(Clone)");
            copy.transform.parent = parent;
            return (T)(Object)copy;
        }

        //! Carried out at the end of the frame.
        public static void Destroy(Object obj) => EngineLoop.destroyed.Add(obj);

        public static void DestroyImmediate(Object obj) => EngineLoop.Remove(obj);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public int layer;

        public bool activeSelf { get; private set; } = true;

        public GameObject()
        {
            AddComponent<Transform>();
            EngineLoop.scene.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => Tree(true).SelectMany(g => g.components.OfType<T>()).ToArray();

        //! Calls OnDisable on the enabled MonoBehaviours that this makes inactive, and stops their coroutines.
        public void SetActive(bool value)
        {
            MonoBehaviour[] running = Tree(true).Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(b => b.enabled).ToArray();
            activeSelf = value;
            if (activeInHierarchy) {
                return;
            }
            foreach (MonoBehaviour behaviour in running) {
                EngineLoop.Stop(behaviour);
                EngineLoop.Call(behaviour, "OnDisable");
            }
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (GameObject g in Tree(false).ToList()) {
                g.SetActive(state);
            }
        }

        //! This object and its descendants; with activeOnly, only those whose activeSelf is set, and theirs.
        internal IEnumerable<GameObject> Tree(bool activeOnly)
        {
            yield return this;
            foreach (Transform child in transform) {
                if (!activeOnly || child.gameObject.activeSelf) {
                    foreach (GameObject g in child.gameObject.Tree(activeOnly)) {
                        yield return g;
                    }
                }
            }
        }

        internal GameObject Copy(string suffix)
        {
            GameObject copy = new GameObject { name = name + suffix, layer = layer, activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localEulerAngles = transform.localEulerAngles;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Skip(1)) {
                copy.components.Add(component.CopyTo(copy));
            }
            foreach (Transform child in transform) {
                child.gameObject.Copy("").transform.parent = copy.transform;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        internal Component CopyTo(GameObject copy)
        {
            Component component = (Component)MemberwiseClone();
            component.gameObject = copy;
            return component;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Start(this, routine);

        public void StopAllCoroutines() => EngineLoop.Stop(this);
    }

    //! Euler angles are in degrees and turn about z, then x, then y.
    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            // Setting the parent here keeps the local values, so the world pose moves with the new
            // parent. Unity's parent setter keeps the world pose instead.
            set {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Quaternion localRotation
        {
            get => new Quaternion { eulerAngles = localEulerAngles };
            set => localEulerAngles = value.eulerAngles;
        }

        //! Local to world, for row vectors.
        internal M World
        {
            get {
                N angles = localEulerAngles.N * (System.MathF.PI / 180);
                M local = M.CreateScale(localScale.N) * M.CreateRotationZ(angles.Z) * M.CreateRotationX(angles.X) * M.CreateRotationY(angles.Y) * M.CreateTranslation(localPosition.N);
                return parent == null ? local : local * parent.World;
            }
        }

        public Vector3 position
        {
            get => new Vector3(World.Translation);
            set {
                M toLocal = M.Identity;
                if (parent != null) {
                    M.Invert(parent.World, out toLocal);
                }
                localPosition = new Vector3(N.Transform(value.N, toLocal));
            }
        }

        public Vector3 forward => new Vector3(N.Normalize(N.TransformNormal(N.UnitZ, World)));

        //! World to local.
        public Vector3 InverseTransformPoint(Vector3 position) => new Vector3(N.Transform(position.N, ToLocal));

        public Vector3 InverseTransformVector(Vector3 vector) => new Vector3(N.TransformNormal(vector.N, ToLocal));

        M ToLocal
        {
            get {
                M.Invert(World, out M toLocal);
                return toLocal;
            }
        }
    }
}
