// Stand-in for the Unity engine's physics: box colliders on layers, raycasts, overlap boxes,
// triggers, rigidbodies with impulses and first-touch collisions, and the CharacterController.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Behaviour
    {
        public bool isTrigger;
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public Collider() { Physics.all.Add(this); }

        internal bool Live => this && enabled && owner != null && owner.inWorld && owner.activeInHierarchy;
        internal virtual Vector3 BoxSize => size;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space box around the collider's transformed corners.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 e = BoxSize / 2f, min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    Vector3 w = transform.TransformPoint(center + corner);
                    min = Vector3.Min(min, w); max = Vector3.Max(max, w);
                }
                return Bounds.FromMinMax(min, max);
            }
        }
    }

    public class BoxCollider : Collider { }

    /// <summary>Mesh colliders are treated as the box given by center and size.</summary>
    public class MeshCollider : Collider { }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        /// <summary>
        /// The controller is a box of width radius*2 and the given height, where Unity uses a
        /// capsule, and slope limit, step offset and skin width are not modelled.
        /// </summary>
        internal override Vector3 BoxSize => new Vector3(radius * 2, height, radius * 2);

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = Physics.MoveBox(this, motion, out bool grounded, out _);
            isGrounded = grounded;
            velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        internal readonly HashSet<Collider> touching = new HashSet<Collider>();

        /// <summary>
        /// Every mode changes velocity at once in this stub, unlike Unity, where added forces take
        /// effect in the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                default: velocity += force / mass * Time.fixedDeltaTime; break;
            }
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // Torque is divided by mass rather than by the inertia tensor, and VelocityChange and
            // Acceleration divide by mass too, unlike Unity, where both modes ignore mass; the cap
            // of 7 matches Unity's default maxAngularVelocity.
            angularVelocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? torque / mass : torque / mass * Time.fixedDeltaTime;
            if (angularVelocity.magnitude > 7f) angularVelocity = angularVelocity.normalized * 7f;
        }
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector3 impulse { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        internal static readonly List<Collider> all = new List<Collider>();
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> Live()
        {
            all.RemoveAll(c => c.destroyed);
            return all.Where(c => c.Live).ToList();
        }

        static bool SameBody(Component a, Component b) => a.transform.root == b.transform.root;

        /// <summary>
        /// Empty in this stub, since queries here read transform positions directly whenever they
        /// run.
        /// </summary>
        public static void SyncTransforms() { }

        /// <summary>Moves a body's box by motion, one axis at a time, stopping at solid boxes.</summary>
        internal static CollisionFlags MoveBox(Component mover, Vector3 motion, out bool grounded, out List<(Collider hit, int axis, float speed)> hits, List<(Collider c, Bounds b)> statics = null)
        {
            grounded = false; hits = new List<(Collider, int, float)>();
            var flags = CollisionFlags.None;
            Collider[] own = mover.transform.root.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).ToArray();
            var solids = (statics ?? Solids(Live())).Where(s => !SameBody(s.c, mover)).ToList();
            foreach (int axis in new[] { 1, 0, 2 })
            {
                if (motion[axis] == 0f) continue;
                Vector3 p = mover.transform.position;
                p[axis] += motion[axis];
                mover.transform.position = p;
                foreach (Collider body in own)
                    foreach (var (s, o) in solids)
                    {
                        Bounds b = body.bounds;
                        if (!Shrunk(b, axis).Intersects(o)) continue;
                        float shift = motion[axis] > 0 ? o.min[axis] - b.max[axis] - 0.001f : o.max[axis] - b.min[axis] + 0.001f;
                        if (Math.Sign(shift) == Math.Sign(motion[axis]) && shift != 0) continue;
                        p = mover.transform.position; p[axis] += shift; mover.transform.position = p;
                        hits.Add((s, axis, motion[axis]));
                        if (axis == 1 && motion.y < 0) { grounded = true; flags |= CollisionFlags.Below; }
                        else flags |= axis == 1 ? CollisionFlags.Above : CollisionFlags.Sides;
                    }
            }
            return flags;
        }

        static List<(Collider c, Bounds b)> Solids(IEnumerable<Collider> live) =>
            live.Where(c => !c.isTrigger && !(c is CharacterController) && (c.attachedRigidbody == null || c.attachedRigidbody.isKinematic)).Select(c => (c, c.bounds)).ToList();

        static Bounds Shrunk(Bounds b, int keepAxis)
        {
            Vector3 s = b.size;
            for (int i = 0; i < 3; i++) if (i != keepAxis) s[i] = Math.Max(0, s[i] - 0.02f);
            return new Bounds(b.center, s);
        }

        internal static void Simulate(float dt)
        {
            var live = Live().ToList();
            List<(Collider c, Bounds b)> statics = Solids(live);
            foreach (Rigidbody rb in EngineLoop.World.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody>()).Where(r => r && !r.isKinematic).ToList())
            {
                if (rb.touching.Count > 0 && rb.velocity.sqrMagnitude < 0.01f && rb.angularVelocity.sqrMagnitude < 0.01f) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.velocity *= Math.Max(0f, 1f - rb.drag * dt);
                Vector3 step = rb.velocity * dt;
                int n = Math.Min(50, Math.Max(1, (int)Math.Ceiling(step.magnitude / 0.2f)));
                var now = new HashSet<Collider>();
                for (int i = 0; i < n; i++)
                {
                    MoveBox(rb, step / n, out _, out var hits, statics);
                    foreach (var (hit, axis, speed) in hits)
                    {
                        now.Add(hit);
                        Vector3 v = rb.velocity; float lost = v[axis]; v[axis] = 0; rb.velocity = v * 0.9f;
                        if (!rb.touching.Add(hit)) continue;
                        var impulse = new Vector3(); impulse[axis] = -lost * rb.mass;
                        var collision = new Collision { collider = hit, impulse = impulse };
                        // Only the rigidbody's own scripts get OnCollisionEnter, and
                        // OnCollisionStay and OnCollisionExit are never sent, unlike Unity, which
                        // notifies both objects and sends all three.
                        foreach (MonoBehaviour mb in rb.gameObject.GetComponents<MonoBehaviour>()) EngineLoop.Send(mb, "OnCollisionEnter", collision);
                    }
                }
                rb.touching.RemoveWhere(c => !now.Contains(c));
                if (rb.angularVelocity.sqrMagnitude > 1e-6f)
                {
                    rb.transform.rotation = Quaternion.AngleAxis(rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg, rb.angularVelocity) * rb.transform.rotation;
                    rb.angularVelocity *= Math.Max(0f, 1f - rb.angularDrag * dt);
                }
            }
            var pairs = new HashSet<(Collider, Collider)>();
            var movers = live.Where(c => !c.isTrigger && (c is CharacterController || c.attachedRigidbody != null)).Select(c => (c, c.bounds)).ToList();
            foreach (Collider trigger in live.Where(c => c.isTrigger))
            {
                Bounds tb = trigger.bounds;
                foreach (var (other, ob) in movers)
                    if (tb.Intersects(ob) && (triggerPairs.Contains((trigger, other)) || !SameBody(trigger, other))) pairs.Add((trigger, other));
            }
            // OnTriggerStay is never sent in this stub, unlike Unity.
            foreach (var (t, o) in pairs.Where(p => !triggerPairs.Contains(p))) TriggerMessage("OnTriggerEnter", t, o);
            foreach (var (t, o) in triggerPairs.Where(p => !pairs.Contains(p) && p.Item1 && p.Item2)) TriggerMessage("OnTriggerExit", t, o);
            triggerPairs = pairs;
        }

        static void TriggerMessage(string message, Collider trigger, Collider other)
        {
            foreach (MonoBehaviour mb in trigger.gameObject.GetComponents<MonoBehaviour>()) EngineLoop.Send(mb, message, other);
            foreach (MonoBehaviour mb in other.gameObject.GetComponents<MonoBehaviour>()) EngineLoop.Send(mb, message, trigger);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            bool found = false;
            // Trigger colliders are always skipped, unlike Unity, whose raycasts hit triggers by
            // default.
            foreach (Collider c in Live().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Bounds b = c.bounds;
                float tMin = 0f, tMax = best; int hitAxis = -1;
                bool miss = false;
                for (int a = 0; a < 3 && !miss; a++)
                {
                    if (Math.Abs(d[a]) < 1e-8f) { if (origin[a] < b.min[a] || origin[a] > b.max[a]) miss = true; continue; }
                    float t1 = (b.min[a] - origin[a]) / d[a], t2 = (b.max[a] - origin[a]) / d[a];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tMin) { tMin = t1; hitAxis = a; }
                    tMax = Math.Min(tMax, t2);
                    if (tMin > tMax) miss = true;
                }
                if (miss || hitAxis < 0 || tMin >= best) continue;
                best = tMin; found = true;
                var normal = new Vector3(); normal[hitAxis] = d[hitAxis] > 0 ? -1 : 1;
                hitInfo = new RaycastHit { point = origin + d * tMin, normal = normal, distance = tMin, collider = c };
            }
            return found;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z);
                Vector3 w = center + orientation * corner;
                min = Vector3.Min(min, w); max = Vector3.Max(max, w);
            }
            Bounds query = Bounds.FromMinMax(min, max);
            // Colliders are tested by their axis-aligned bounds against the bounds of the rotated
            // query box, so a rotated query can return colliders that Unity's exact box test would
            // not.
            return Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.Intersects(query)).ToArray();
        }
    }
}
