// Stand-in for the Unity engine: only the members the plugin and its host call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // False for null and for a destroyed object or a component of one, as in Unity.
        public static implicit operator bool(Object o) => o != null && !o.destroyed && !(o is Component c && c.gameObject.destroyed);

        /// <summary>
        /// Destroy takes effect at once here and calls OnDestroy only on a destroyed GameObject's
        /// components, while Unity defers destruction to the end of the frame and also calls
        /// OnDestroy on a destroyed MonoBehaviour. A destroyed component also stays in GetComponent
        /// results in this stub.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            if (o is GameObject g) g.SendMessage("OnDestroy");
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public GameObject parent;

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? parent?.GetComponentInParent<T>();

        public void SendMessage(string method)
        {
            foreach (Component c in components.ToArray()) Call(c, method);
        }

        private static void Call(Component c, string method) =>
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public new string name => gameObject.name;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class MonoBehaviour : Component { }
    public class Rigidbody : Component { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static class Time { public static float fixedTime; }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer { public static bool active; }
}
