/*
 * Stand-in for the Unity engine, not the engine itself: objects, components, a transform hierarchy
 * and the script lifecycle (Awake, OnEnable, OnDisable, Start, Update), with only the members that
 * src/ calls. Engine.Frame runs one frame; Engine.Set sets a serialized field as loading a scene
 * does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal virtual bool IsAlive => !destroyed;

        // As in Unity, a missing or destroyed object counts as false.
        public static implicit operator bool(Object obj) => (object)obj != null && obj.IsAlive;

        /// <summary>
        /// Destroy acts at once here, marking and detaching only this object, while Unity destroys
        /// at the end of the frame and takes the children along.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
            }
            obj.destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            lock (all) all.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy =>
            !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            // As Unity's serializer does, no serialized array is left null.
            foreach (var field in Engine.Chain(typeof(T)).SelectMany(Engine.DeclaredFields))
            {
                if (field.FieldType.IsArray && !field.IsDefined(typeof(NonSerializedAttribute)) && field.GetValue(component) == null
                    && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                {
                    field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                }
            }
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Enable();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value == activeSelf)
            {
                return;
            }
            if (value)
            {
                activeSelf = true;
                foreach (var behaviour in transform.GetComponentsInChildren<MonoBehaviour>(false))
                {
                    behaviour.Enable();
                }
                return;
            }
            var wasActive = transform.GetComponentsInChildren<MonoBehaviour>(false);
            activeSelf = false;
            foreach (var behaviour in wasActive)
            {
                behaviour.Call("OnDisable");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        /// <summary>
        /// A destroyed component stays true here, since only its object's flag counts, unlike
        /// Unity, where the component itself becomes false.
        /// </summary>
        internal override bool IsAlive => !gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>
        /// Moving an object under a parent with another active state runs no OnEnable or OnDisable
        /// here, unlike Unity.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// A name with slashes is compared as a whole here, while Unity reads it as a path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(child => child.name == childName);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (includeInactive || gameObject.activeInHierarchy)
            {
                found.AddRange(gameObject.components.OfType<T>());
            }
            foreach (var child in children)
            {
                child.Collect(found, includeInactive);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        bool awoken;
        internal bool started;

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            Call("OnEnable");
        }

        // Finds the message by name, public or private, on this class or a base class.
        internal void Call(string message)
        {
            var method = Engine.Chain(GetType())
                .Select(type => type.GetMethod(message, Engine.Declared, null, Type.EmptyTypes, null))
                .FirstOrDefault(found => found != null);
            ((Action)method?.CreateDelegate(typeof(Action), this))?.Invoke();
        }
    }

    public static class Engine
    {
        internal const BindingFlags Declared =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static IEnumerable<Type> Chain(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                yield return type;
            }
        }

        internal static FieldInfo[] DeclaredFields(Type type) => type.GetFields(Declared);

        /// <summary>
        /// Runs one frame: Start for each active behaviour that has not started, then Update.
        /// </summary>
        public static void Frame()
        {
            MonoBehaviour[] active;
            lock (GameObject.all)
            {
                active = GameObject.all.Where(go => go.activeInHierarchy)
                    .SelectMany(go => go.components).OfType<MonoBehaviour>().ToArray();
            }
            foreach (var behaviour in active.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in active)
            {
                behaviour.Call("Update");
            }
        }

        /// <summary>
        /// Sets a field by name, private [SerializeField] ones included, as loading a scene does.
        /// </summary>
        public static void Set(Object target, string field, object value)
        {
            var info = Chain(target.GetType()).Select(type => type.GetField(field, Declared)).FirstOrDefault(found => found != null)
                ?? throw new MissingFieldException(target.GetType().Name, field);
            info.SetValue(target, value);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public class ExecuteInEditMode : Attribute
    {
    }

    public class DisallowMultipleComponent : Attribute
    {
    }
}
