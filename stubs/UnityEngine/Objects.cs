// Stand-in for Unity's UnityEngine scene graph (Object, GameObject, Component, Transform,
// MonoBehaviour, ScriptableObject): Unity does not run here. The host (example/ or a test) plays
// the engine: it creates objects and calls their messages itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>A GameObject is copied deeply: its hierarchy and its components.</summary>
        public static Object Instantiate(Object original)
        {
            var go = original as GameObject;
            // Any other Object throws here, unlike Unity, which can instantiate any Object.
            if (go == null) throw new NotSupportedException("The stand-in instantiates GameObjects only");
            var copy = go.Copy(null);
            copy.name = go.name + "(Clone)";
            return copy;
        }

        /// <summary>A GameObject leaves the scene with its children; a Mesh loses its data.</summary>
        public static void Destroy(Object obj)
        {
            var go = obj as GameObject;
            // The GameObject leaves at once, and a Component passed here is ignored, unlike Unity,
            // which destroys at the end of the frame and can destroy Components too.
            if (go != null) go.Remove();
            var mesh = obj as Mesh;
            // A Mesh is only cleared and stays usable, unlike Unity, where a destroyed Mesh can no
            // longer be used.
            if (mesh != null) mesh.Clear(false);
        }
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> all = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            lock (all) all.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        /// <summary>
        /// Only the flag changes and no OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        internal void Remove()
        {
            active = false;
            transform.parent = null;
            lock (all) all.Remove(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }

        /// <summary>
        /// Inactive children are searched too, unlike Unity, whose default skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class
        {
            var own = GetComponent<T>();
            if (own != null) return own;
            for (int i = 0; i < transform.childCount; i++)
            {
                var c = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            lock (all) return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name) { active = active };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var cc = c.CloneComponent();
                copy.Attach(cc);
            }
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        internal Component CloneComponent() { return (Component)MemberwiseClone(); }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>Like Unity, sends OnEnable to the new instance.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // Awake is not sent, unlike Unity, which sends Awake before OnEnable.
            var t = new T();
            var onEnable = typeof(T).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (onEnable != null) onEnable.Invoke(t, null);
            return t;
        }
    }

    public class Transform : Component
    {
        private Transform m_parent;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public new string name { get { return gameObject.name; } set { gameObject.name = value; } }

        /// <summary>Like Unity, reparenting keeps the world position and rotation.</summary>
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if (m_parent != null) m_parent.children.Remove(this);
                m_parent = value;
                if (value != null) value.children.Add(this);
                position = worldPosition;
                // World scale is not kept, unlike Unity, which also adjusts localScale when
                // reparenting.
                localRotation = value == null ? worldRotation : Quaternion.Inverse(value.rotation) * worldRotation;
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Quaternion rotation { get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        /// <summary>World position through the parents' position, rotation and scale.</summary>
        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = (m_parent == null ? p : m_parent.InverseTransformPoint(p)) - localPosition;
            return Vector3.Scale(new Vector3(1f / localScale.x, 1f / localScale.y, 1f / localScale.z), Quaternion.Inverse(localRotation) * local);
        }
    }
}
