// Stand-in for the Unity engine's physics, kept plain: bodies move by their velocity (with
// gravity where used) and nothing collides. Box and sphere colliders are boxes and circles in x/y;
// raycasts hit non-trigger colliders, and overlaps with a trigger send trigger messages. A wheel
// collider holds its body up on a plain suspension (a ray straight down from its centre) and, while
// it stands on something, pushes its body by its motor torque, less its brake torque.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// This stub has no VelocityChange mode, which Unity's ForceMode also offers.
    /// </summary>
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class LayerMask
    {
        private static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "Ground" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(s_layers, layerName);
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField]
        private float m_mass = 1.0f;
        [SerializeField]
        private bool m_useGravity = true;
        [SerializeField]
        private bool m_isKinematic = false;
        private Vector3 m_velocity;
        private Vector3 m_centerOfMass;

        public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
        public float mass { get { return m_mass; } set { m_mass = value; } }
        public bool useGravity { get { return m_useGravity; } set { m_useGravity = value; } }
        public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }
        public Vector3 centerOfMass { get { return m_centerOfMass; } set { m_centerOfMass = value; } }
        public Vector3 position { get { return transform.position; } }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_isKinematic)
            {
                return;
            }
            switch (mode)
            {
                // Force and Acceleration change the velocity at once by one fixed step's worth,
                // whereas Unity gathers forces and applies them during the next physics step.
                case ForceMode.Force: m_velocity += force * (Time.fixedDeltaTime / m_mass); break;
                case ForceMode.Acceleration: m_velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: m_velocity += force * (1.0f / m_mass); break;
            }
        }

        /// <summary>
        /// Bodies do not spin here, so every point moves with the body.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return m_velocity;
        }

        /// <summary>
        /// The transform moves at once here; in Unity a MovePosition call takes effect in the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }

        internal void Step(float dt)
        {
            if (!m_isKinematic)
            {
                if (m_useGravity)
                {
                    m_velocity += Physics.gravity * dt;
                }
                transform.position = transform.position + m_velocity * dt;
            }
        }
    }

    public class Collider : Component
    {
        [SerializeField]
        private bool m_isTrigger;
        [SerializeField]
        private Vector3 m_center;

        public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }
        public Vector3 center { get { return m_center; } set { m_center = value; } }

        /// <summary>
        /// The nearest Rigidbody up the parents, this object's own first.
        /// </summary>
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal Vector2 worldCenter
        {
            get { return transform.TransformPoint(m_center); }
        }

        /// <summary>
        /// Half the size of a box; for a circle, the radius on both axes.
        /// </summary>
        internal virtual Vector2 halfSize
        {
            get { return Vector2.zero; }
        }

        internal virtual bool isCircle
        {
            get { return false; }
        }

        internal bool Overlaps(Collider other)
        {
            Vector2 d = other.worldCenter - worldCenter;
            Vector2 ha = halfSize;
            Vector2 hb = other.halfSize;
            if (isCircle && other.isCircle)
            {
                return d.magnitude < ha.x + hb.x;
            }
            if (!isCircle && !other.isCircle)
            {
                return Math.Abs(d.x) < ha.x + hb.x && Math.Abs(d.y) < ha.y + hb.y;
            }
            Collider box = isCircle ? other : this;
            Collider circle = isCircle ? this : other;
            Vector2 c = circle.worldCenter;
            Vector2 min = box.worldCenter - box.halfSize;
            Vector2 max = box.worldCenter + box.halfSize;
            Vector2 closest = new Vector2(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y));
            return (c - closest).magnitude < circle.halfSize.x;
        }

        /// <summary>
        /// A ray that starts inside the shape does not hit it.
        /// </summary>
        internal bool Raycast(Vector2 origin, Vector2 direction, out float distance, out Vector2 normal)
        {
            Vector2 c = worldCenter;
            Vector2 h = halfSize;
            distance = 0.0f;
            normal = Vector2.zero;
            if (isCircle)
            {
                Vector2 o = origin - c;
                float b = o.x * direction.x + o.y * direction.y;
                float disc = b * b - (o.sqrMagnitude - h.x * h.x);
                distance = -b - (float)Math.Sqrt(Math.Max(0.0f, disc));
                normal = (origin + direction * distance - c).normalized;
                return disc >= 0.0f && distance >= 0.0f;
            }
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 2; ++axis)
            {
                float o = (axis == 0) ? origin.x - c.x : origin.y - c.y;
                float d = (axis == 0) ? direction.x : direction.y;
                float half = (axis == 0) ? h.x : h.y;
                if (Math.Abs(d) < 1e-8f)
                {
                    if (Math.Abs(o) >= half)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half - o) / d;
                float t2 = (half - o) / d;
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    normal = (axis == 0) ? new Vector2(-Math.Sign(d), 0.0f) : new Vector2(0.0f, -Math.Sign(d));
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter <= exit && enter >= 0.0f;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_size = Vector3.one;

        public Vector3 size { get { return m_size; } set { m_size = value; } }

        internal override Vector2 halfSize
        {
            get { return Vector3.Scale(m_size, transform.lossyScale) * 0.5f; }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField]
        private float m_radius = 0.5f;

        public float radius { get { return m_radius; } set { m_radius = value; } }

        internal override Vector2 halfSize
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = m_radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
                return new Vector2(r, r);
            }
        }

        internal override bool isCircle
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Takes no part in overlaps or raycasts. Each fixed step it casts straight down from its centre,
    /// as far as suspensionDistance + radius, against non-trigger colliders on every layer; where it
    /// hits, it lifts its body by what is short of that distance and takes away the body's speed into
    /// the ground, then drives and brakes the body along the body's x axis. A wheel with nothing under
    /// it neither drives nor brakes. Its rpm follows the body's speed.
    /// </summary>
    public class WheelCollider : Collider
    {
        [SerializeField]
        private float m_radius = 0.5f;
        [SerializeField]
        private float m_suspensionDistance = 0.3f;
        private float m_rpm;

        public float radius { get { return m_radius; } set { m_radius = value; } }
        public float suspensionDistance { get { return m_suspensionDistance; } set { m_suspensionDistance = value; } }
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float rpm { get { return m_rpm; } }

        internal void Step(float dt)
        {
            Rigidbody body = attachedRigidbody;
            if (body == null || body.isKinematic)
            {
                return;
            }
            Vector3 down = transform.rotation * Vector3.down;
            float full = m_suspensionDistance + m_radius;
            Vector3 v = body.velocity;
            RaycastHit hit;
            bool grounded = Physics.Raycast(transform.position, down, out hit, full, ~0);
            if (grounded)
            {
                body.transform.position = body.transform.position - down * (full - hit.distance);
                // The speed into the ground goes; the speed away from it stays.
                v = v - down * Math.Max(0.0f, v.x * down.x + v.y * down.y + v.z * down.z);
            }

            // The drive acts along the body's x axis, unlike Unity, which drives a wheel along the
            // wheel's forward (z) direction.
            Vector3 axis = body.transform.rotation * Vector3.right;
            float speed = v.x * axis.x + v.y * axis.y + v.z * axis.z;
            float newSpeed = speed;
            if (grounded)
            {
                float force = motorTorque / m_radius;
                float brake = brakeTorque / m_radius;
                float push = Math.Sign(force) * Math.Max(0.0f, Math.Abs(force) - brake);
                newSpeed = (push != 0.0f) ? speed + push / body.mass * dt : Mathf.MoveTowards(speed, 0.0f, brake / body.mass * dt);
            }
            body.velocity = v + axis * (newSpeed - speed);
            m_rpm = newSpeed / (2.0f * Mathf.PI * m_radius) * 60.0f;
        }
    }

    public static class Physics
    {
        private static HashSet<KeyValuePair<Collider, Collider>> s_contacts = new HashSet<KeyValuePair<Collider, Collider>>();

        public static Vector3 gravity
        {
            // Gravity is fixed in this stub, whereas in Unity Physics.gravity can also be set.
            get { return new Vector3(0.0f, -9.81f, 0.0f); }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            // Only the x and y parts of the ray count, and a ray with neither hits nothing; Unity
            // casts in three dimensions. Triggers are skipped here even though Unity raycasts hit
            // triggers by default.
            Vector2 dir = ((Vector2)direction).normalized;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                float distance;
                Vector2 normal;
                if (!c.isTrigger && ((1 << c.gameObject.layer) & layerMask) != 0
                    && c.Raycast(origin, dir, out distance, out normal) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { distance = distance, point = origin + (Vector3)(dir * distance), normal = normal, collider = c };
                }
            }
            return found && dir != Vector2.zero;
        }

        private static List<Collider> Colliders()
        {
            List<Collider> found = new List<Collider>();
            foreach (Component c in Engine.LiveComponents())
            {
                if (c is Collider && !(c is WheelCollider) && c.gameObject.activeInHierarchy)
                {
                    found.Add((Collider)c);
                }
            }
            return found;
        }

        internal static void Reset()
        {
            s_contacts.Clear();
        }

        /// <summary>
        /// One fixed step: bodies, then wheels (so a body comes to rest on its wheels within the
        /// step), then trigger messages for overlaps where one side is a trigger and at least one
        /// side has a body (not the same one).
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Component c in Engine.LiveComponents())
            {
                if (c is Rigidbody && c.gameObject.activeInHierarchy)
                {
                    ((Rigidbody)c).Step(dt);
                }
            }
            foreach (Component c in Engine.LiveComponents())
            {
                if (c is WheelCollider && c.gameObject.activeInHierarchy)
                {
                    ((WheelCollider)c).Step(dt);
                }
            }

            List<Collider> colliders = Colliders();
            HashSet<KeyValuePair<Collider, Collider>> contacts = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < colliders.Count; ++i)
            {
                for (int j = i + 1; j < colliders.Count; ++j)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    Rigidbody bodyA = a.attachedRigidbody;
                    Rigidbody bodyB = b.attachedRigidbody;
                    if ((a.isTrigger || b.isTrigger) && (bodyA != null || bodyB != null) && bodyA != bodyB && a.Overlaps(b))
                    {
                        contacts.Add(new KeyValuePair<Collider, Collider>(a, b));
                    }
                }
            }
            foreach (KeyValuePair<Collider, Collider> pair in contacts)
            {
                SendTrigger(pair, s_contacts.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (KeyValuePair<Collider, Collider> pair in s_contacts)
            {
                if (!contacts.Contains(pair) && pair.Key && pair.Value)
                {
                    SendTrigger(pair, "OnTriggerExit");
                }
            }
            s_contacts = contacts;
        }

        private static void SendTrigger(KeyValuePair<Collider, Collider> pair, string message)
        {
            SendTrigger(pair.Key, pair.Value, message);
            SendTrigger(pair.Value, pair.Key, message);
        }

        private static void SendTrigger(Collider to, Collider other, string message)
        {
            Rigidbody body = to.attachedRigidbody;
            Engine.SendToObject(to.gameObject, message, other);
            if (body != null && body.gameObject != to.gameObject)
            {
                Engine.SendToObject(body.gameObject, message, other);
            }
        }
    }
}
