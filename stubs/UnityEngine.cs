// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: the scene's objects and
// components, the messages the engine sends them, the frame loop with its coroutines, and PlayerPrefs
// kept in a file. Only what src/, example/ and tests/ call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    public class HideInInspector : Attribute { }

    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null and tests false, as in the engine.
        public static implicit operator bool(Object obj) => !(obj is null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => (bool)a || (bool)b ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = original.Clone();
            clone.name = original.name + "(Clone)";
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            Engine.Sync(clone);
            return clone;
        }

        /// <summary>
        /// Destruction with no delay happens at once here and OnDestroy is never sent, whereas
        /// Unity destroys at the end of the frame and sends OnDestroy; only GameObjects are taken,
        /// where Unity also takes components.
        /// </summary>
        public static void Destroy(GameObject obj, float t = 0f)
        {
            if (t > 0f)
            {
                Engine.delayed.Add((obj, Time.time + t));
                return;
            }
            if (!obj) { return; }
            foreach (GameObject go in obj.Subtree())
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
                Engine.objects.Remove(go);
            }
            Engine.Sync(obj);
            obj.transform.parent?.children.Remove(obj.transform);
        }

        public static Object FindObjectOfType(Type type)
        {
            return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Sync(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            Engine.Sync(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        // Calls the named method on every behaviour here, as the engine does for OnTriggerEnter.
        public void SendMessage(string methodName, object value)
        {
            // A method no behaviour has is skipped silently here, whereas Unity's default
            // RequireReceiver option logs an error when nothing receives the message.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList()) { behaviour.Send(methodName, value); }
        }

        internal List<GameObject> Subtree()
        {
            return new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Subtree())).ToList();
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Copies this object, its children, their state and their components with their fields; the
        // copy is not started until the caller syncs it.
        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            // Field values are copied as they are, so arrays and references to objects inside the
            // original still point at the original's; Unity gives the copy its own serialized
            // arrays and points references within the hierarchy at the copies.
            foreach (Component component in components.Skip(1)) { copy.Attach(component.Copy()); }
            foreach (Transform child in transform.children)
            {
                Transform childCopy = child.gameObject.Clone().transform;
                childCopy.parent = copy.transform;
                copy.transform.children.Add(childCopy);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent { get; internal set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// The parent's scale is left out here, unlike Unity, where a scaled parent also scales its
        /// children's offsets.
        /// </summary>
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            Engine.Sync(gameObject);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool live, awoken, started;

        /// <summary>
        /// Starts even on an inactive object, where Unity refuses with an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        internal void Send(string message, params object[] args)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
        }

        internal override Component Copy()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.live = copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }

    public class WaitForEndOfFrame { }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The engine's frame loop: Awake and OnEnable when a behaviour becomes active, OnDisable when it
    /// stops, Start before its first Update, then coroutines, then those waiting for the frame's end.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(GameObject obj, float time)> delayed = new List<(GameObject, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static int frame;

        /// <summary>
        /// Unloads the scene: every object is destroyed.
        /// </summary>
        public static void NewScene()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList()) { Object.Destroy(go); }
        }

        public static void RunFrames(int count)
        {
            for (int n = 0; n < count; n++)
            {
                frame++;
                Time.time += Time.deltaTime;
                foreach (MonoBehaviour behaviour in objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
                {
                    if (!behaviour.live) { continue; }
                    if (!behaviour.started)
                    {
                        behaviour.started = true;
                        behaviour.Send("Start");
                    }
                    behaviour.Send("Update");
                }
                foreach (Coroutine c in coroutines.ToList())
                {
                    if (c.frame < frame && coroutines.Contains(c) && Ready(c)) { Step(c); }
                }
                foreach (Coroutine c in coroutines.Where(c => c.wait is WaitForEndOfFrame).ToList())
                {
                    if (coroutines.Contains(c)) { Step(c); }
                }
                foreach (var d in delayed.Where(d => d.time <= Time.time).ToList())
                {
                    delayed.Remove(d);
                    Object.Destroy(d.obj);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.time >= c.until;
                case Coroutine inner: return inner.done;
                // Any other yielded value, a nested IEnumerator included, just waits one frame
                // here; Unity runs a yielded IEnumerator as a nested coroutine and resumes when it
                // ends.
                default: return true;
            }
        }

        static void Step(Coroutine c)
        {
            c.frame = frame;
            if (!c.routine.MoveNext())
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            c.wait = c.routine.Current;
            if (c.wait is WaitForSeconds w) { c.until = Time.time + w.seconds; }
        }

        // Sends Awake, OnEnable and OnDisable to the behaviours whose object became active or inactive.
        internal static void Sync(GameObject root)
        {
            foreach (GameObject go in root.Subtree())
            {
                foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    bool active = go.activeInHierarchy;
                    if (active == behaviour.live) { continue; }
                    behaviour.live = active;
                    if (!active)
                    {
                        coroutines.RemoveAll(c => c.owner == behaviour);
                        behaviour.Send("OnDisable");
                        continue;
                    }
                    if (!behaviour.awoken)
                    {
                        behaviour.awoken = true;
                        behaviour.Send("Awake");
                    }
                    behaviour.Send("OnEnable");
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed step of 50 frames a second, so that runs repeat.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, int> prefs;

        static Dictionary<string, int> Prefs => prefs ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out int value) ? value : defaultValue;

        /// <summary>
        /// Each SetInt writes the file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting writes them.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Prefs[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            Save();
        }

        static void Save() => File.WriteAllLines(file, Prefs.Select(p => p.Key + "=" + p.Value));
    }

    /// <summary>
    /// The device: its graphics memory in megabytes.
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// A settable field with a fixed value here; Unity reports the device's memory through a
        /// read-only property.
        /// </summary>
        public static int graphicsMemorySize = 2048;
    }

    public static class QualitySettings
    {
        public static float shadowDistance = 150f;
    }

    public class Camera : Component
    {
        public Color backgroundColor;
    }

    public class Material
    {
        public Color color;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain field, so every read gives the same array and Material objects; Unity's property
        /// returns a new array of this renderer's instanced materials.
        /// </summary>
        public Material[] materials;

        // Each copy owns its materials.
        internal override Component Copy()
        {
            Renderer copy = (Renderer)base.Copy();
            copy.materials = materials.Select(m => new Material { color = m.color }).ToArray();
            return copy;
        }
    }

    public class Collider : Component { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class AnimationClip
    {
        public float length;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    public class Animator : Component
    {
        /// <summary>
        /// The clip it plays; none when null.
        /// </summary>
        public AnimationClip clip;

        /// <summary>
        /// layerIndex is ignored here; Unity reports the clips playing on the given layer.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip } };
        }
    }
}
