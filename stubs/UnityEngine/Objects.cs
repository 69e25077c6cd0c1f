// Stand-in for the Unity engine's object model: objects, components, transforms and message calls.
// Not a rebuild of Unity: there is no renderer and no physics; FrameRunner drives the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool Dead;
        public string name { get; set; }

        /// <summary>Marks the object for destruction at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj) => FrameRunner.MarkDestroyed(obj);

        public static T FindAnyObjectByType<T>() where T : Object =>
            FrameRunner.LiveComponents().OfType<T>().FirstOrDefault();

        /// <summary>Every live object of the type, in creation order whatever the mode.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FrameRunner.LiveComponents().OfType<T>().ToArray();

        // Unity compares a destroyed object as equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null) return b.Dead;
            if (b is null) return a.Dead;
            return false;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            FrameRunner.Objects.Add(this);
        }

        /// <summary>
        /// Adds a bare Renderer and Collider, unlike Unity, which gives a primitive a MeshFilter, a
        /// MeshRenderer and a collider fitting its shape.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<Renderer>();
            go.AddComponent<Collider>();
            return go;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            Components.Add(c);
            FrameRunner.Message(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => Components.Where(c => !c.Dead).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.Where(c => !c.Dead).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public sealed class Collider : Component { }

    public sealed class Material
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class Renderer : Component
    {
        public Material material { get; } = new Material();
    }

    public enum FindObjectsSortMode { None, InstanceID }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
    }

    public sealed class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where assigning eulerAngles sets the rotation.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;

        private Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(LossyScale, p);

        private Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = LossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        private Vector3 LossyScale => _parent == null ? localScale : Vector3.Scale(_parent.LossyScale, localScale);

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var (p, r) = (position, rotation);
            _parent?.Children.Remove(this);
            _parent = parent;
            parent?.Children.Add(this);
            if (worldPositionStays) SetPositionAndRotation(p, r);
        }

        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public bool IsChildOf(Transform t)
        {
            for (var c = this; c != null; c = c._parent) if (c == t) return true;
            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped here, unlike Unity's attribute, which keeps it in its tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }

    public static class Debug
    {
        /// <summary>
        /// All three levels go to the one FrameRunner output, with warnings and errors told apart
        /// only by a text prefix, unlike Unity, which logs each with its own log type.
        /// </summary>
        public static void Log(object message) => FrameRunner.Write(message);
        public static void LogWarning(object message) => FrameRunner.Write("UYARI " + message);
        public static void LogError(object message) => FrameRunner.Write("HATA " + message);
    }

    /// <summary>
    /// Unity's message calls: a method found by name on the concrete class whatever its access,
    /// the most derived declaration first.
    /// </summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new();

        public static MethodInfo Find(Type type, string name)
        {
            if (Cache.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return Cache[(type, name)] = found;
        }
    }
}
