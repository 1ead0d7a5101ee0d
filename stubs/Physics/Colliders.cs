// Stand-in for the Unity engine: colliders (Box, Sphere, Mesh as its mesh's box, Wheel with its
// torques and radius, read by its body's physics step) as world-space axis-aligned boxes and spheres
// taken from the transform.
using System;

namespace UnityEngine
{
    // A collider's world shape: an axis-aligned box (center, half extents) or a sphere.
    internal struct Shape
    {
        public bool sphere;
        public Vector3 center;
        public Vector3 ext;
        public float radius;

        public Vector3 Min => center - ext;
        public Vector3 Max => center + ext;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // Colliders without a shape (wheels, meshless meshes) take no part in contacts or queries.
        internal virtual bool HasShape => true;
        internal virtual Shape ShapeAt(Vector3 pos, Quaternion rot) => default;
        internal Shape WorldShape => ShapeAt(transform.position, transform.rotation);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Shape s = WorldShape;
                return new Bounds(s.center, s.sphere ? Vector3.one * (2f * s.radius) : s.ext * 2f);
            }
        }

        // The point itself when inside, else the nearest point of the shape.
        public Vector3 ClosestPoint(Vector3 p)
        {
            Shape s = WorldShape;
            if (!s.sphere) return new Bounds(s.center, s.ext * 2f).ClosestPoint(p);
            Vector3 d = p - s.center;
            return d.magnitude <= s.radius ? p : s.center + d.normalized * s.radius;
        }

        // A local box (center, size) placed at a pose: scaled, and rotated as the rotated box's AABB.
        internal Shape BoxAt(Vector3 pos, Quaternion rot, Vector3 c, Vector3 size)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 h = Abs(Vector3.Scale(scale, size * 0.5f));
            return new Shape
            {
                center = pos + rot * Vector3.Scale(scale, c),
                ext = Abs(rot * new Vector3(h.x, 0f, 0f)) + Abs(rot * new Vector3(0f, h.y, 0f)) + Abs(rot * new Vector3(0f, 0f, h.z)),
            };
        }

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape ShapeAt(Vector3 pos, Quaternion rot) => BoxAt(pos, rot, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape ShapeAt(Vector3 pos, Quaternion rot)
        {
            Vector3 s = Abs(transform.lossyScale);
            return new Shape
            {
                sphere = true,
                center = pos + rot * Vector3.Scale(transform.lossyScale, center),
                radius = radius * Math.Max(s.x, Math.Max(s.y, s.z)),
            };
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override bool HasShape => sharedMesh != null;
        internal override Shape ShapeAt(Vector3 pos, Quaternion rot)
        {
            Bounds b = sharedMesh != null ? sharedMesh.bounds : default;
            return BoxAt(pos, rot, b.center, b.size);
        }
    }

    public class WheelCollider : Collider
    {
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool HasShape => false;
    }
}
