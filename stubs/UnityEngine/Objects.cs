// Stand-in for Unity's objects and components (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour). No engine runs here: Engine.cs plays the scene's loop. Transform values are world
// values, so a child does not follow its parent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_Id = ++s_NextId;
        internal bool Destroyed;

        public string name;

        public int GetInstanceID()
        {
            return m_Id;
        }

        internal virtual bool Alive => !Destroyed;

        // Unity's null rule: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.Alive;
            bool bNull = b is null || !b.Alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !(o is null) && o.Alive;
        }

        public override bool Equals(object other)
        {
            // Plain reference equality here, so a destroyed object does not Equals null; in Unity,
            // Equals follows the same null rule as ==.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return m_Id;
        }

        public override string ToString()
        {
            // Gives only the name; Unity adds the type name in brackets.
            return name;
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, original.transform.rotation);
        }

        // A new object with copies of the original's components and their field values.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Only this object's own components are copied, and every copied field still points
            // where the original's did. Unity also clones the children and points references
            // inside the copied hierarchy at the clones.
            foreach (Component source in original.Components)
            {
                if (source is Transform)
                {
                    continue;
                }
                Type type = source.GetType();
                Component clone = (Component)Activator.CreateInstance(type, true);
                for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(clone, field.GetValue(source));
                    }
                }
                clone.gameObject = copy;
                copy.Components.Add(clone);
            }
            Engine.Wake(copy);
            return copy;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            // Anything but a GameObject, a component included, is left untouched; Unity's Destroy
            // removes a component from its object.
            if (obj is GameObject go)
            {
                Engine.Doom(go);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool IsPrefab;

        public string tag = "Untagged";
        public int layer;

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            Engine.Objects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in Components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        // Calls the method, private too, on each MonoBehaviour of the object.
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Engine.Message(mb, methodName, value);
                }
            }
        }

        /// <summary>
        /// A tag that no object carries gives null; Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.Objects)
            {
                if (go.tag == tag)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool Alive => gameObject.Alive;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        // The object itself first, then up its parents.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform m_Parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                m_Parent?.Children.Remove(this);
                m_Parent = value;
                m_Parent?.Children.Add(this);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void Rotate(Vector3 eulers)
        {
            rotation = rotation * Quaternion.Euler(eulers);
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return InverseTransformVector(point - position);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = InverseTransformDirection(vector);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return Children.ToArray().GetEnumerator();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool Awoken;
        internal bool Started;

        // Calls the method, private too, by name after time seconds.
        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvoke(this, methodName);
        }

        // Runs the routine up to its first yield; each yield resumes at the end of the frame.
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(routine);
        }
    }
}
