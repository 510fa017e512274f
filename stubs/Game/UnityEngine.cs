// Stand-in for the Unity engine, not the engine itself: game objects with components whose Awake runs
// as the engine runs it, positions, the sphere query of Physics, and Debug printing to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public class GameObject
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private readonly List<Component> m_components = new List<Component>();
        public string name;
        public readonly Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            s_objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Awake runs at once on an active object, else when the object is activated.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            // Only this object's own flag counts here; Unity delays Awake until the object and all
            // its parents are active.
            if (activeSelf) Wake(component);
            return component;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) m_components.ToList().ForEach(Wake);
        }

        public T GetComponent<T>() where T : class => m_components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// The components of type T on every active object.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            s_objects.Where(o => o.activeSelf).SelectMany(o => o.m_components.OfType<T>()).ToArray();

        private static void Wake(Component component)
        {
            if (component.m_awake) return;
            component.m_awake = true;
            component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public class Component
    {
        internal bool m_awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        /// <summary>
        /// Looks at this object first, then at its parents.
        /// </summary>
        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field, so moving a parent leaves its children where they were, unlike Unity,
        /// which moves them with it.
        /// </summary>
        public Vector3 position;
        public Transform parent;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Collider : Component
    {
    }

    public static class Physics
    {
        /// <summary>
        /// Only each collider's transform position is tested against the sphere, while Unity finds
        /// any collider whose shape overlaps it.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            GameObject.FindObjectsOfType<Collider>().Where(c => (c.transform.position - position).sqrMagnitude <= radius * radius).ToArray();
    }

    public static class Debug
    {
        private static readonly ManualLogSource s_log = new ManualLogSource("Unity Log");

        public static void LogWarning(object message) => s_log.LogWarning(message);
        public static void LogError(object message) => s_log.LogError(message);
    }
}
