// Stand-in for the Unity engine (Transform): a parent chain with local and world position,
// rotation and scale. Setting the parent keeps the world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [SerializeField]
        private Vector3 m_localPosition = Vector3.zero;
        [SerializeField]
        private Quaternion m_localRotation = Quaternion.identity;
        [SerializeField]
        private Vector3 m_localScale = Vector3.one;

        private Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value); }
        }

        internal Vector3 lossyScale
        {
            get { return (m_parent == null) ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Quaternion rotation
        {
            get { return (m_parent == null) ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = (m_parent == null) ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return (m_parent == null) ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = (m_parent == null) ? value : m_parent.InverseTransformPoint(value); }
        }

        public Transform parent
        {
            get { return m_parent; }
            // Nothing stops a transform from becoming a child of its own descendant here; Unity
            // refuses such a parent.
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                if (m_parent != null)
                {
                    m_parent.m_children.Remove(this);
                }
                m_parent = value;
                if (m_parent != null)
                {
                    m_parent.m_children.Add(this);
                }
                position = worldPosition;
                rotation = worldRotation;
                m_localScale = (m_parent == null) ? worldScale : Vector3.Scale(worldScale, Vector3.Inverse(m_parent.lossyScale));
            }
        }

        public Transform root
        {
            get { return (m_parent == null) ? this : m_parent.root; }
        }

        /// <summary>
        /// Only direct children are compared by exact name here, while Unity's lookup also accepts
        /// a path such as "a/b".
        /// </summary>
        public Transform FindChild(string name)
        {
            foreach (Transform child in m_children)
            {
                if (child.name == name)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// The Unity 4 overload: turns the transform in place about a world axis, in degrees.
        /// </summary>
        public void RotateAround(Vector3 axis, float angle)
        {
            rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            return Vector3.Scale(Quaternion.Inverse(rotation) * (point - position), Vector3.Inverse(lossyScale));
        }
    }
}
