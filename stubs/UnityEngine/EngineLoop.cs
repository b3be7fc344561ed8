// Stand-in for Unity: the host's own part, not Unity's API. It holds the scene and runs the frames: Start and
// Update on the live MonoBehaviours, their coroutines, the cameras' rendering and the end-of-frame Destroy calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        //! Every GameObject of the scene, children included.
        public static readonly List<GameObject> scene = new List<GameObject>();

        internal static readonly List<Object> destroyed = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static int frame;

        //! Empties the scene, as loading a new one does.
        public static void NewScene()
        {
            scene.Clear();
            destroyed.Clear();
            coroutines.Clear();
        }

        //! Runs up to maxFrames frames of 1/60 s. With keys, a frame in which no coroutine is running reads one
        //! line, the name of the key that is down in it, and the run ends at the end of keys. The run also ends
        //! when no enabled MonoBehaviour of an active GameObject is left. PlayerPrefs are saved at the end, as
        //! Unity saves them on quitting.
        public static void Run(TextReader keys, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++, frame++) {
                Input.key = null;
                if (keys != null && coroutines.Count == 0) {
                    string line = keys.ReadLine();
                    if (line == null) {
                        break;
                    }
                    Input.key = Enum.TryParse(line.Trim(), true, out KeyCode key) ? key : null;
                }
                MonoBehaviour[] behaviours = Live<MonoBehaviour>();
                if (behaviours.Length == 0) {
                    break;
                }
                foreach (MonoBehaviour behaviour in behaviours) {
                    if (started.Add(behaviour)) {
                        Call(behaviour, "Start");
                    }
                    Call(behaviour, "Update");
                }
                Resume(c => c.wait == null || c.wait is Coroutine { done: true } || c.wait is WaitUntil until && until.predicate() || c.wait is WaitForSeconds && frame >= c.due);
                foreach (Camera camera in Live<Camera>()) {
                    camera.Render();
                }
                Resume(c => c.wait is WaitForEndOfFrame);
                foreach (Object obj in destroyed.ToList()) {
                    Remove(obj);
                }
                destroyed.Clear();
            }
            PlayerPrefs.Save();
        }

        static T[] Live<T>() where T : Behaviour => scene.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).Where(b => b.enabled).ToArray();

        //! Calls a method of that name, private too, as Unity does. An exception ends only that call.
        internal static void Call(MonoBehaviour behaviour, string method)
        {
            try {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            } catch (TargetInvocationException e) {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        //! Runs the routine at once up to its first yield.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines.Where(c => c.owner == owner).ToList()) {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        //! Resumes the coroutines that wait on what now holds; those that yield again wait for a later turn.
        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine coroutine in coroutines.Where(ready).ToList()) {
                if (!coroutine.done) {
                    Step(coroutine);
                }
            }
        }

        static void Step(Coroutine coroutine)
        {
            try {
                if (coroutine.routine.MoveNext() && !coroutine.done) {
                    coroutine.wait = coroutine.routine.Current;
                    coroutine.due = frame + ((coroutine.wait as WaitForSeconds)?.seconds ?? 0) * 60 - 0.01f;
                    return;
                }
            } catch (Exception e) {
                Console.Error.WriteLine(e);
            }
            coroutine.done = true;
            coroutines.Remove(coroutine);
        }

        //! Takes a GameObject with its children out of the scene, or a component off its GameObject.
        internal static void Remove(Object obj)
        {
            if (obj is Component component) {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour) {
                    Stop(behaviour);
                }
            }
            if (obj is GameObject gameObject) {
                gameObject.transform.parent = null;
                foreach (GameObject g in gameObject.Tree(false).ToList()) {
                    scene.Remove(g);
                    foreach (MonoBehaviour behaviour in g.GetComponents<MonoBehaviour>()) {
                        Stop(behaviour);
                    }
                }
            }
        }
    }
}
