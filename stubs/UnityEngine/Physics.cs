// A plain stand-in for the Unity engine's physics: bodies under gravity above one floor at y = 0,
// joints that hold anchor points together, sphere contacts that only send messages, and a box
// sweep. No broad phase, no rotation dynamics, no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        [NonSerialized] internal Vector3 pending;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        /// <summary>Applied at the next physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            pending += mode == ForceMode.Force ? force / mass * Engine.StepSeconds
                : mode == ForceMode.Acceleration ? force * Engine.StepSeconds
                : mode == ForceMode.Impulse ? force / mass : force;
        }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal Vector3 worldCenter => transform.TransformPoint(center);
        internal float worldRadius
        {
            get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
    }

    public class ConfigurableJoint : Joint { }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        const int JointIterations = 8;
        static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        internal static void Step()
        {
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            foreach (var b in bodies)
            {
                var pending = b.pending;
                b.pending = Vector3.zero;
                if (b.isKinematic) continue;
                b.velocity += pending + (b.useGravity ? gravity * Engine.StepSeconds : Vector3.zero);
                b.transform.position += b.velocity * Engine.StepSeconds;
                Floor(b);
            }
            var joints = Object.FindObjectsOfType<Joint>().Where(j => j.connectedBody != null && j.GetComponent<Rigidbody>() != null).ToList();
            for (int i = 0; i < JointIterations && joints.Count > 0; i++)
            {
                foreach (var j in joints) Pull(j);
                foreach (var b in bodies) Floor(b);
            }
            Contacts(joints);
        }

        static void Floor(Rigidbody b)
        {
            var p = b.transform.position;
            if (b.isKinematic || p.y >= 0) return;
            b.transform.position = new Vector3(p.x, 0, p.z);
            if (b.velocity.y < 0) b.velocity = new Vector3(b.velocity.x, 0, b.velocity.z);
        }

        /// <summary>Brings the two anchor points together by the bodies' masses and gives both their mean velocity.</summary>
        static void Pull(Joint j)
        {
            Rigidbody a = j.GetComponent<Rigidbody>(), b = j.connectedBody;
            float wa = a.isKinematic ? 0 : 1 / a.mass, wb = b.isKinematic ? 0 : 1 / b.mass;
            if (wa + wb == 0) return;
            var error = b.transform.TransformPoint(j.connectedAnchor) - a.transform.TransformPoint(j.anchor);
            a.transform.position += error * (wa / (wa + wb));
            b.transform.position -= error * (wb / (wa + wb));
            var mean = a.isKinematic ? a.velocity : b.isKinematic ? b.velocity
                : (a.velocity * a.mass + b.velocity * b.mass) / (a.mass + b.mass);
            if (!a.isKinematic) a.velocity = mean;
            if (!b.isKinematic) b.velocity = mean;
        }

        /// <summary>Sends Enter messages for pairs that begin to overlap, and OnTriggerExit when a trigger pair parts.</summary>
        static void Contacts(List<Joint> joints)
        {
            var colliders = Object.FindObjectsOfType<SphereCollider>().Where(c => c.enabled)
                .Select(c => (c, body: c.attachedRigidbody, at: c.worldCenter, r: c.worldRadius)).ToList();
            var joined = new HashSet<(Rigidbody, Rigidbody)>(joints.Select(j => (j.GetComponent<Rigidbody>(), j.connectedBody)));
            var now = new Dictionary<(SphereCollider, SphereCollider), (int, int)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                var a = colliders[i];
                if (a.body == null) continue;
                for (int k = 0; k < colliders.Count; k++)
                {
                    var b = colliders[k];
                    if (b.body != null && k <= i || a.body == b.body || joined.Contains((a.body, b.body)) || joined.Contains((b.body, a.body)))
                        continue;
                    if (Vector3.Distance(a.at, b.at) < a.r + b.r) now[(a.c, b.c)] = (i, k);
                }
            }
            var entered = now.Where(p => !touching.Contains(p.Key) && !touching.Contains((p.Key.Item2, p.Key.Item1))).ToList();
            var exited = touching.Where(p => !now.ContainsKey(p) && !now.ContainsKey((p.Item2, p.Item1)) && p.Item1 != null && p.Item2 != null).ToList();
            touching = new HashSet<(SphereCollider, SphereCollider)>(now.Keys);
            foreach (var pair in entered)
            {
                var a = colliders[pair.Value.Item1];
                var b = colliders[pair.Value.Item2];
                if (a.c.isTrigger || b.c.isTrigger)
                {
                    Send(a.c, "OnTriggerEnter", b.c);
                    Send(b.c, "OnTriggerEnter", a.c);
                    continue;
                }
                var normal = (a.at - b.at).normalized;
                var point = (a.at - normal * a.r + b.at + normal * b.r) / 2;
                Vector3 va = a.body != null ? a.body.velocity : Vector3.zero, vb = b.body != null ? b.body.velocity : Vector3.zero;
                Send(a.c, "OnCollisionEnter", new Collision { gameObject = b.body != null ? b.body.gameObject : b.c.gameObject,
                    relativeVelocity = vb - va, contacts = new[] { new ContactPoint { point = point, normal = normal } } });
                Send(b.c, "OnCollisionEnter", new Collision { gameObject = a.body != null ? a.body.gameObject : a.c.gameObject,
                    relativeVelocity = va - vb, contacts = new[] { new ContactPoint { point = point, normal = -normal } } });
            }
            foreach (var (a, b) in exited)
            {
                if (!a.isTrigger && !b.isTrigger) continue;
                Send(a, "OnTriggerExit", b);
                Send(b, "OnTriggerExit", a);
            }
        }

        /// <summary>To the scripts on the collider's object and, where different, on its body's.</summary>
        static void Send(Collider c, string message, object argument)
        {
            if (c == null) return;
            var body = c.attachedRigidbody;
            var targets = c.GetComponentsOnSelf();
            if (body != null && body.gameObject != c.gameObject) targets = targets.Concat(body.GetComponentsOnSelf());
            foreach (var m in targets.ToList()) m.Send(message, argument);
        }

        static IEnumerable<MonoBehaviour> GetComponentsOnSelf(this Component c) => c.gameObject.components.OfType<MonoBehaviour>();

        /// <summary>
        /// Sweeps an axis-aligned box along direction and reports the nearest collider it meets,
        /// leaving out those it overlaps where it starts.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo,
            Quaternion orientation, float maxDistance)
        {
            // orientation is ignored and the box is never turned, unlike Unity, which sweeps the
            // box rotated by it.
            hitInfo = default;
            var d = direction.normalized;
            float best = float.MaxValue;
            foreach (var c in Object.FindObjectsOfType<SphereCollider>().Where(c => c.enabled))
            {
                Vector3 p = c.worldCenter, h = halfExtents + Vector3.one * c.worldRadius;
                float[] o = { center.x - p.x, center.y - p.y, center.z - p.z }, dir = { d.x, d.y, d.z }, half = { h.x, h.y, h.z };
                float near = float.MinValue, far = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-6f)
                    {
                        if (Math.Abs(o[i]) > half[i]) far = float.MinValue;
                        continue;
                    }
                    float t1 = (-half[i] - o[i]) / dir[i], t2 = (half[i] - o[i]) / dir[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near > 0 && near <= far && near <= maxDistance && near < best)
                {
                    best = near;
                    // The hit point is the sphere's surface point facing back along the sweep.
                    // Unity's RaycastHit.point is where the box first touches the collider, so the
                    // two differ when the hit is off the sweep's line.
                    hitInfo = new RaycastHit { collider = c, point = p - d * c.worldRadius };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
