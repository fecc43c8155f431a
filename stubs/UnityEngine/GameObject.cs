// Stand-in for the Unity engine (UnityEngine.GameObject): components, the active flag with
// children inactive in the hierarchy, layers, SendMessage by reflection and Find by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps components, activity through the parent chain and asset roots in an engine registry;
    /// unlike Unity, Find matches bare names only and layer takes any value.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        internal bool m_asset;
        internal bool m_kept;
        private Transform m_transform;

        public GameObject(string name)
        {
            this.name = name;
            Engine.s_objects.Add(this);
            m_transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Any int is stored here, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public Transform transform
        {
            get { return m_transform; }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public bool activeSelf
        {
            get { return m_active; }
        }

        /// <summary>
        /// Public in Unity; internal in this stub.
        /// </summary>
        internal bool activeInHierarchy
        {
            get { return m_active && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Prefabs (assets) and everything under them take no part in the running level.
        /// </summary>
        internal bool isAsset
        {
            get { return m_transform.root.gameObject.m_asset; }
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            m_active = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.OnActiveChanged(this, !wasActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T && IsAlive(c))
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectInChildren(found);
            return found.ToArray();
        }

        internal void CollectInChildren<T>(List<T> found)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_components)
            {
                if (c is T && IsAlive(c))
                {
                    found.Add((T)(object)c);
                }
            }
            foreach (Transform child in m_transform.m_children)
            {
                child.gameObject.CollectInChildren(found);
            }
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in m_components.ToArray())
                {
                    received |= (c is MonoBehaviour) && IsAlive(c) && Engine.Send(c, methodName, value, true);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        /// <summary>
        /// Compares the whole name only, while Unity's Find also walks a hierarchy path when the
        /// name contains a slash.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
