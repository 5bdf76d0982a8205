// A plain stand-in for the Unity engine: objects, components, transforms, behaviours and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        private static int nextId = 1;
        internal readonly int id = nextId++;
        internal bool destroyed;

        public string name { get; set; } = "";

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0)
        {
            if (obj != null)
            {
                Engine.ScheduleDestroy(obj, Time.time + t);
            }
        }

        /// <summary>
        /// A child object marks its whole root as kept here, whereas Unity accepts only root
        /// objects and warns for a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.dontDestroy = true;
        }

        /// <summary>
        /// The rotation is ignored here, unlike Unity, which applies it to the clone.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Engine.Clone(original, position);
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool dontDestroy;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            isAsset = Engine.makingAssets;
            if (!isAsset)
            {
                Engine.objects.Add(this);
            }
        }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T GetComponent<T>() where T : class
        {
            return components.FirstOrDefault(c => c is T && !c.destroyed) as T;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (!isAsset && component is MonoBehaviour behaviour)
            {
                Engine.Awaken(behaviour);
            }
        }

        /// <summary>
        /// Only an exact name matches here, unlike Unity, which also accepts a path with slashes.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return Engine.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
        }

        /// <summary>
        /// Every type gets the same bare Renderer and Collider here, whereas Unity adds a mesh
        /// filter, a mesh renderer and a collider shaped for the primitive.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<Renderer>();
            primitive.AddComponent<Collider>();
            return primitive;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Transform : Component, IEnumerable
    {
        private Vector3 localPositionValue;
        private Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        // Parents move their children; rotation and scale of a parent are not applied.
        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.position + localPositionValue;
            set => localPositionValue = parentValue == null ? value : value - parentValue.position;
        }

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value);
        }

        public Transform root => parentValue == null ? this : parentValue.root;

        public Vector3 lossyScale
        {
            get
            {
                Vector3 scale = localScale;
                return parentValue == null ? scale : new Vector3(scale.x * parentValue.lossyScale.x, scale.y * parentValue.lossyScale.y, scale.z * parentValue.lossyScale.z);
            }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float wakeTime;
        internal int wakeFrame;
        internal Coroutine waitingFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs the routine up to its next yield and records what it waits for.
        internal void Resume()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!Engine.Guard(() => top.MoveNext()))
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        wakeTime = Time.time + wait.seconds;
                        wakeFrame = Time.frameCount + 1;
                        return;
                    case Coroutine other:
                        waitingFor = other;
                        wakeFrame = Time.frameCount + 1;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    default:
                        wakeFrame = Time.frameCount + 1;
                        return;
                }
            }
            done = true;
        }

        internal bool Ready => Time.frameCount >= wakeFrame && Time.time >= wakeTime && (waitingFor == null || waitingFor.done);
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// An inactive object still starts the coroutine here; Unity refuses it with an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Resume();
            if (!coroutine.done)
            {
                Engine.coroutines.Add(coroutine);
            }
            return coroutine;
        }

        // Unity calls a script's message methods, private ones included, by name.
        internal void Send(string message, params object[] args)
        {
            MethodInfo method = Engine.FindMessage(GetType(), message);
            if (method == null)
            {
                return;
            }
            object result = Engine.Guard(() => method.Invoke(this, method.GetParameters().Length == 0 ? null : args));
            if (result is IEnumerator routine)
            {
                StartCoroutine(routine);
            }
        }
    }
}
