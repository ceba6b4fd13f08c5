// Stand-in for UnityEngine, the game engine: game objects with components and a transform
// hierarchy, cloning, key input, frame time and rigidbody motion, as far as the plug-in uses them.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Copies the whole hierarchy with every component's field values, and only then calls
        /// Awake on the copy's MonoBehaviours, so they find the copy's own components.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            List<MonoBehaviour> copied = new List<MonoBehaviour>();
            GameObject copy = original.Copy(null, copied);
            copy.name = original.name + "(Clone)";
            foreach (MonoBehaviour behaviour in copied)
            {
                behaviour.Call("Awake");
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; }
        public int layer { get; set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public T GetComponent<T>() where T : class
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        /// <summary>Calls the named method, private ones too, on each MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            // A method that is missing is skipped without a word here; Unity's SendMessage reports
            // an error when no behaviour has a receiver.
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(methodName);
            }
        }

        internal GameObject Copy(Transform parent, List<MonoBehaviour> copied)
        {
            GameObject copy = new GameObject(name) { layer = layer };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in m_components)
            {
                Component clone = component.CloneTo(copy);
                copy.m_components.Add(clone);
                if (clone is MonoBehaviour behaviour) copied.Add(behaviour);
            }
            foreach (Transform child in transform.m_children)
            {
                child.gameObject.Copy(copy.transform, copied);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>The component on this object, else on the nearest parent that has one.</summary>
        public T GetComponentInParent<T>() where T : class
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        internal Component CloneTo(GameObject owner)
        {
            // MemberwiseClone copies every field shallowly, so private fields carry over and
            // references to objects in the hierarchy still point at the original. Unity's
            // Instantiate copies only serialized fields and redirects such references to the copy.
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }
    }

    public class MonoBehaviour : Component
    {
        internal void Call(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>The object's +z axis turned by its rotation (the boat is a root object).</summary>
        public Vector3 forward
        {
            get
            {
                Quaternion q = localRotation;
                return new Vector3(2f * (q.x * q.z + q.w * q.y), 2f * (q.y * q.z - q.w * q.x), 1f - 2f * (q.x * q.x + q.y * q.y));
            }
        }

        public void SetParent(Transform newParent)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }

        public Transform Find(string childName)
        {
            // Only direct children with exactly this name match here; Unity's Find also accepts
            // paths such as "a/b".
            return m_children.FirstOrDefault(child => child.gameObject.name == childName);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public class BoxCollider : Component
    {
        public Vector3 size;
        public Vector3 center;
        public bool isTrigger;
    }

    public enum ForceMode
    {
        VelocityChange
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;

        /// <summary>A velocity change is added at once, whatever the mass.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity = velocity + force;
        }
    }

    public enum KeyCode
    {
        W,
        S,
        Space
    }

    public static class Input
    {
        /// <summary>The keys the host pressed down in the current frame.</summary>
        internal static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);
    }

    public static class Time
    {
        /// <summary>
        /// Settable here so the host can choose each frame's length; in Unity it is read-only.
        /// </summary>
        public static float deltaTime { get; set; }
    }

    public static class Mathf
    {
        public static int Abs(int value) => value < 0 ? -value : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int CeilToInt(float value) => (int)System.Math.Ceiling(value);
    }
}
