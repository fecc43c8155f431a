// Stand-in for the Unity engine (Component, Behaviour, MonoBehaviour and coroutines), with the
// Unity 4 shortcuts camera, renderer and rigidbody.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject m_gameObject;

        internal void Attach(GameObject go)
        {
            m_gameObject = go;
            go.m_components.Add(this);
            Engine.s_components.Add(this);
        }

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            List<T> found = new List<T>();
            m_gameObject.CollectInChildren(found);
            return found.Count > 0 ? found[0] : default(T);
        }

        public void SendMessage(string methodName, object value)
        {
            m_gameObject.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_enabled = true;
        internal bool m_awoken;
        internal bool m_started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    if (m_awoken && gameObject.activeInHierarchy)
                    {
                        Engine.Send(this, value ? "OnEnable" : "OnDisable", null, false);
                    }
                }
            }
        }

        /// <summary>
        /// Whether the loop runs this behaviour now.
        /// </summary>
        internal bool isRunning
        {
            get { return IsAlive(this) && m_awoken && m_enabled && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
            return new Coroutine();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }
}
