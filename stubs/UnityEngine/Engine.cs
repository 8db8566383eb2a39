// Stand-in for the Unity engine (UnityEngine): the player loop that the host runs, Time, Debug, Input, Resources and layers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The host's handle on the engine: one RunFrame call runs one frame.
    public static class Engine
    {
        /// <summary>
        /// Drives the imitated player loop: each RunFrame bumps frameCount, calls Start on awoken
        /// behaviours, then FixedUpdate, a Physics step, Start again for any woken meanwhile,
        /// Update and LateUpdate, and finally destroys what Object.Destroy queued and clears the
        /// frame's input. Messages are found by reflection and cached per type and name, and Reset
        /// clears all of this shared state.
        /// </summary>
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static List<Object> destroyQueue = new List<Object>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
            }
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            objects.Clear();
            components.Clear();
            destroyQueue.Clear();
            Input.Clear();
            Resources.assets.Clear();
            LayerMask.Clear();
            Time.frameCount = 0;
        }

        public static void RunFrame()
        {
            Time.frameCount++;
            RunStarts();
            CallAll("FixedUpdate");
            // FixedUpdate and this physics step run exactly once per frame here, whereas Unity
            // runs them zero or more times depending on elapsed time.
            Physics.Step(Time.fixedDeltaTime);
            RunStarts();
            CallAll("Update");
            CallAll("LateUpdate");
            foreach (Object obj in destroyQueue.ToArray())
            {
                DestroyNow(obj);
            }
            destroyQueue.Clear();
            Input.EndFrame();
        }

        static void RunStarts()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour m && m.awoken && !m.started && m.isActiveAndEnabled)
                {
                    m.started = true;
                    Call(m, "Start");
                }
            }
        }

        static void CallAll(string method)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour m && m.started && m.isActiveAndEnabled)
                {
                    Call(m, method);
                }
            }
        }

        // Awake once, then OnEnable or OnDisable as the object's activity changes.
        internal static void Wake(MonoBehaviour m, bool active)
        {
            if (active)
            {
                if (!m.awoken)
                {
                    m.awoken = true;
                    Call(m, "Awake");
                }
                if (m.enabled && !m.destroyed)
                {
                    Call(m, "OnEnable");
                }
            }
            else if (m.awoken && m.enabled)
            {
                Call(m, "OnDisable");
            }
        }

        internal static void Call(MonoBehaviour m, string name)
        {
            Type type = m.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(m, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.ActivationChanged(false);
                }
                if (go.transform.parentTransform != null)
                {
                    go.transform.parentTransform.children.Remove(go.transform);
                }
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour m && c.gameObject.activeInHierarchy)
                {
                    Wake(m, false);
                }
                c.gameObject.components.Remove(c);
                components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                components.Remove(c);
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is a fixed value in this stub, while Unity measures it from the real frame
        /// time.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    // Keys, buttons and axes hold what the host sets for a frame: a press lasts one frame, a held axis until released.
    public static class Input
    {
        public static Vector3 mousePosition;
        static HashSet<string> keysDown = new HashSet<string>();
        static HashSet<int> buttonsDown = new HashSet<int>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// True only in the frame the host pressed the key, because EndFrame clears keysDown,
        /// whereas Unity's GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(string key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyDown(string key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return buttonsDown.Contains(button);
        }

        public static float GetAxis(string axis)
        {
            return axes.TryGetValue(axis, out float value) ? value : 0;
        }

        public static void PressKey(string key)
        {
            keysDown.Add(key);
        }

        public static void PressMouseButton(int button)
        {
            buttonsDown.Add(button);
        }

        public static void SetAxis(string axis, float value)
        {
            axes[axis] = value;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonsDown.Clear();
            axes.Remove("Mouse ScrollWheel");
        }

        internal static void Clear()
        {
            EndFrame();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
        }

        /// <summary>
        /// Finds only assets registered through Add, unlike Unity, which loads them from Resources
        /// folders.
        /// </summary>
        public static Object Load(string path)
        {
            return path != null && assets.TryGetValue(path, out Object asset) ? asset : null;
        }

        public static Object Load(string path, Type type)
        {
            Object asset = Load(path);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }
    }

    public static class LayerMask
    {
        static Dictionary<string, int> layers = Defaults();

        public static void AddLayer(string name, int layer)
        {
            layers[name] = layer;
        }

        static Dictionary<string, int> Defaults()
        {
            return new Dictionary<string, int> { { "Default", 0 }, { "Ignore Raycast", 2 }, { "UI", 5 } };
        }

        internal static void Clear()
        {
            layers = Defaults();
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                if (layers.TryGetValue(name, out int layer))
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
