// Stand-in for the Unity engine: Physics (gravity, the step that moves bodies and sends trigger and
// collision messages, ray/sphere casts and overlap queries on boxes and spheres, IgnoreCollision),
// RaycastHit, Collision, ContactPoint and QueryTriggerInteraction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// UseGlobal is treated as Collide in the queries below, as Unity does with its default
    /// setting; this stub has no queriesHitTriggers switch to change it.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    // What one side of a touch sees: the other collider, and its contact normal pointing at this side.
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : collider.gameObject;
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public static class Physics
    {
        // Pairs closer than this still count as touching, so a body resting on a surface stays in contact.
        private const float ContactOffset = 0.01f;

        private sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) a, (Collider, Collider) b) =>
                ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            public int GetHashCode((Collider, Collider) p) =>
                HashCode.Combine(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1),
                    System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2));
        }

        // Touching pairs from the last step (value: a trigger pair) and the ignored pairs.
        private static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>(new PairComparer());
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>(new PairComparer());

        /// <summary>
        /// A fixed, read-only value here; Unity's Physics.gravity defaults to the same vector but
        /// can also be set.
        /// </summary>
        public static Vector3 gravity => new Vector3(0f, -9.81f, 0f);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        internal static void ResetState()
        {
            touching.Clear();
            ignored.Clear();
        }

        // ---------------- The step ----------------
        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.Components.OfType<Rigidbody>().ToList())
                if (!rb.isKinematic && Live(rb)) rb.Integrate(dt);

            var cols = Engine.Components.OfType<Collider>().Where(c => c.enabled && c.HasShape && Live(c)).ToList();
            var now = new Dictionary<(Collider, Collider), bool>(new PairComparer());
            var events = new List<Action>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || (ra != null && ra == rb) || ignored.Contains((a, b))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool dynA = ra != null && !ra.isKinematic, dynB = rb != null && !rb.isKinematic;
                    if (!trigger && !dynA && !dynB) continue;
                    float depth = Penetrate(a.WorldShape, b.WorldShape, out Vector3 n, out Vector3 point);
                    if (depth < -ContactOffset) continue;
                    now[(a, b)] = trigger;
                    bool wasTouching = touching.TryGetValue((a, b), out bool wasTrigger) && wasTrigger == trigger;
                    if (trigger)
                    {
                        string msg = wasTouching ? "OnTriggerStay" : "OnTriggerEnter";
                        events.Add(() => { Message(a, msg, b); Message(b, msg, a); });
                        continue;
                    }
                    Vector3 va = ra != null ? ra.linearVelocity : Vector3.zero, vb = rb != null ? rb.linearVelocity : Vector3.zero;
                    if (depth > 0f)
                    {
                        float share = dynA && dynB ? 0.5f : 1f;
                        if (dynA) PushOut(ra, n, depth * share);
                        if (dynB) PushOut(rb, -n, depth * share);
                    }
                    // Pairs that were already touching get no further message, and solid pairs get
                    // no exit either, since the loop below only handles trigger pairs. So
                    // OnCollisionStay and OnCollisionExit never arrive here, unlike Unity, which
                    // sends both.
                    if (wasTouching) continue;
                    var forA = new Collision { collider = b, relativeVelocity = va - vb, contacts = new[] { new ContactPoint { point = point, normal = n } } };
                    var forB = new Collision { collider = a, relativeVelocity = vb - va, contacts = new[] { new ContactPoint { point = point, normal = -n } } };
                    events.Add(() => { Message(a, "OnCollisionEnter", forA); Message(b, "OnCollisionEnter", forB); });
                }
            }
            foreach (var pair in touching)
            {
                if (!pair.Value || now.ContainsKey(pair.Key)) continue;
                var (a, b) = pair.Key;
                events.Add(() => { Message(a, "OnTriggerExit", b); Message(b, "OnTriggerExit", a); });
            }
            touching = now;
            foreach (var e in events) e();
        }

        private static bool Live(Component c) => !c.destroyed && c.gameObject.InScene && c.gameObject.activeInHierarchy;

        // Moves a body out along n and removes its velocity into the surface.
        private static void PushOut(Rigidbody body, Vector3 n, float depth)
        {
            // Resolution here only moves the body out and removes its inward velocity, with no
            // friction, bounce or mass ratio, unlike Unity's solver, which uses the colliders'
            // physic materials and the bodies' masses.
            body.transform.position += n * depth;
            float into = Vector3.Dot(body.linearVelocity, n);
            if (into < 0f) body.linearVelocity -= n * into;
        }

        // To the enabled scripts of the collider's object and of its Rigidbody's object.
        private static void Message(Collider self, string name, object arg)
        {
            GameObject own = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            SendTo(own, name, arg);
            if (rb != null && rb.gameObject != own) SendTo(rb.gameObject, name, arg);
        }

        private static void SendTo(GameObject go, string name, object arg)
        {
            if (go.destroyed || !go.InScene || !go.activeInHierarchy) return;
            // Disabled scripts are skipped here, while Unity also delivers collision and trigger
            // messages to disabled MonoBehaviours.
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour m && m.enabledField && !c.destroyed) Engine.Send(c, name, arg);
        }

        // ---------------- Queries ----------------
        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q) =>
            Engine.Components.OfType<Collider>().Where(c => c.enabled && c.HasShape && Live(c) &&
                ((1 << c.gameObject.layer) & layerMask) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Count > 0;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(new Shape { sphere = true, center = position, radius = radius }, layerMask, queryTriggerInteraction);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        // The query box is taken as the axis-aligned box around it when rotated.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 h = Collider.Abs(halfExtents);
            Vector3 ext = Collider.Abs(orientation * new Vector3(h.x, 0f, 0f)) + Collider.Abs(orientation * new Vector3(0f, h.y, 0f)) + Collider.Abs(orientation * new Vector3(0f, 0f, h.z));
            return Overlap(new Shape { center = center, ext = ext }, layerMask, queryTriggerInteraction);
        }

        // Direction and distance that move colliderA (placed at positionA) out of colliderB.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (!colliderA.HasShape || !colliderB.HasShape) return false;
            float d = Penetrate(colliderA.ShapeAt(positionA, rotationA), colliderB.ShapeAt(positionB, rotationB), out Vector3 n, out _);
            if (d <= 0f) return false;
            direction = n;
            distance = d;
            return true;
        }

        private static Collider[] Overlap(Shape query, int layerMask, QueryTriggerInteraction q) =>
            Candidates(layerMask, q).Where(c => Penetrate(query, c.WorldShape, out _, out _) >= 0f).ToArray();

        // Every collider the swept sphere (a ray when radius is 0) meets, not counting those it starts in.
        private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f) return hits;
            foreach (var c in Candidates(layerMask, q))
            {
                Shape s = c.WorldShape, grown = s;
                if (s.sphere) grown.radius += radius;
                else grown.ext += Vector3.one * radius;
                if (!RayShape(grown, origin, dir, maxDistance, out float t, out Vector3 n)) continue;
                Vector3 at = origin + dir * t;
                Vector3 point = s.sphere ? s.center + n * s.radius : new Bounds(s.center, s.ext * 2f).ClosestPoint(at);
                hits.Add(new RaycastHit { point = point, normal = n, distance = t, collider = c });
            }
            return hits;
        }

        // ---------------- Shape maths ----------------
        private static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        private static Vector3 Axis(int i, float s) => i == 0 ? new Vector3(s, 0f, 0f) : i == 1 ? new Vector3(0f, s, 0f) : new Vector3(0f, 0f, s);

        // Entry distance along a unit ray and the surface normal there; a ray starting inside misses.
        private static bool RayShape(Shape s, Vector3 o, Vector3 d, float max, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (s.sphere)
            {
                Vector3 m = o - s.center;
                float b = Vector3.Dot(m, d), c = m.sqrMagnitude - s.radius * s.radius;
                if (c < 0f || b > 0f || b * b - c < 0f) return false;
                t = -b - Mathf.Sqrt(b * b - c);
                normal = (o + d * t - s.center).normalized;
                return t <= max;
            }
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), lo = Get(s.Min, i), hi = Get(s.Max, i);
                if (Math.Abs(di) < 1e-8f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    normal = Axis(i, di > 0f ? -1f : 1f);
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near < 0f || near > max) return false;
            t = near;
            return true;
        }

        // How far (below 0: the gap) and along which direction n a must move to leave b, with a
        // contact point on the surface between them.
        private static float Penetrate(Shape a, Shape b, out Vector3 n, out Vector3 point)
        {
            if (a.sphere && b.sphere)
            {
                Vector3 d = a.center - b.center;
                float dist = d.magnitude;
                n = dist > 1e-6f ? d / dist : Vector3.up;
                point = b.center + n * b.radius;
                return a.radius + b.radius - dist;
            }
            if (!a.sphere && b.sphere)
            {
                float depth = Penetrate(b, a, out n, out point);
                n = -n;
                return depth;
            }
            if (a.sphere)
            {
                Vector3 q = new Bounds(b.center, b.ext * 2f).ClosestPoint(a.center);
                Vector3 d = a.center - q;
                float dist = d.magnitude;
                if (dist > 1e-6f)
                {
                    n = d / dist;
                    point = q;
                    return a.radius - dist;
                }
                // Centre inside the box: out through the nearest face.
                BoxAxis(a.center, Vector3.zero, b, out int axis, out float s, out float inside);
                n = Axis(axis, s);
                point = a.center + n * inside;
                return a.radius + inside;
            }
            BoxAxis(a.center, a.ext, b, out int ax, out float sg, out float overlap);
            n = Axis(ax, sg);
            Vector3 p = new Bounds(b.center, b.ext * 2f).ClosestPoint(a.center);
            point = p + Axis(ax, Get(b.center, ax) + sg * Get(b.ext, ax) - Get(p, ax));
            return overlap;
        }

        // The box-box overlap along the axis where it is smallest, and the side a lies on.
        private static void BoxAxis(Vector3 ac, Vector3 aext, Shape b, out int axis, out float sign, out float overlap)
        {
            axis = 0;
            sign = 1f;
            overlap = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float d = Get(ac, i) - Get(b.center, i);
                float o = Get(aext, i) + Get(b.ext, i) - Math.Abs(d);
                if (o < overlap)
                {
                    overlap = o;
                    axis = i;
                    sign = d >= 0f ? 1f : -1f;
                }
            }
        }
    }
}
