// Stand-in for the engine (UnityEngine, as the IL2CPP interop shows it): the object tree, the
// clone, components and one frame of the player loop. Nothing is rendered or simulated.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static long _lastPointer;

        // Pointeur natif : distinct pour chaque objet, nouveau pour un clone.
        public IntPtr Pointer { get; private set; } = new IntPtr(++_lastPointer);
        public virtual string name { get; set; }

        // Clones the whole subtree with its components and appends it as the parent's last child.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Unlike Unity, the clone keeps the original's name without "(Clone)", and no Awake
            // runs on its components.
            var copy = (GameObject)original.Copy();
            copy.components = new List<Component>();
            foreach (var component in original.components) copy.Attach((Component)component.Copy());
            copy.transform.children = new List<Transform>();
            copy.transform.SetParent(parent);
            foreach (var child in original.transform.children) Instantiate(child.gameObject, copy.transform);
            return copy;
        }

        // The engine destroys at the end of the frame; here it is done at once.
        public static void Destroy(Object obj)
        {
            // A GameObject passed here is left untouched, unlike Unity, which destroys it with its
            // children.
            if (obj is Component component) component.gameObject.Detach(component);
        }

        private Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.Pointer = new IntPtr(++_lastPointer);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();

        // Un objet d'interface porte un RectTransform à la place du Transform.
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Any type in the list other than RectTransform is ignored here, unlike Unity, which
            // adds each as a component.
            Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component
        {
            var type = typeof(T);
            // IL2CPP types are built on their native pointer.
            var component = (T)(type.GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(type)
                : Activator.CreateInstance(type, IntPtr.Zero));
            Attach(component);
            // Only Awake runs here; Unity also calls OnEnable on an enabled behaviour.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) MonoBehaviour.Live.Add(behaviour);
        }

        internal void Detach(Component component)
        {
            components.Remove(component);
            if (component is MonoBehaviour behaviour) MonoBehaviour.Live.Remove(behaviour);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        internal List<Transform> children = new();

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parent?.children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Rect rect;
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> Live = new();

        protected MonoBehaviour() { }

        public MonoBehaviour(IntPtr ptr) { }

        // Une image de la boucle du moteur : Update sur chaque MonoBehaviour vivant.
        public static void RunFrame()
        {
            // No Start runs before a behaviour's first Update here, unlike Unity.
            foreach (var behaviour in Live.ToArray())
                behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine("[Error  :Unity] " + message);
    }

    public static class Application
    {
        public static bool runInBackground { get; set; }
    }
}
