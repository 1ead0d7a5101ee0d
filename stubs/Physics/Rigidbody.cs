// Stand-in for the Unity engine: Rigidbody (velocity, pose, forces, flags the physics step reads, the
// pose shown between steps when interpolated), Rigidbody2D (velocity only) and the force and
// interpolation enums.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        [field: NonSerialized] public Vector3 linearVelocity { get; set; }
        [NonSerialized] internal Vector3 angularVelocity;

        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public float linearDamping { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        // A body moves its own transform.
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += Change(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += Change(torque, mode);

        // Forces act on a body of mass 1, the engine's default.
        private Vector3 Change(Vector3 v, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force:
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                default: return v;
            }
        }

        // Interpolation: the pose after the step before the last, and the blended pose the frame shows.
        [NonSerialized] private (Vector3 pos, Quaternion rot) before, pose;
        [NonSerialized] private (Vector3 pos, Quaternion rot)? shown;

        // Before a frame's physics steps the body takes back its own pose, or keeps one a script gave its transform.
        internal void Unblend()
        {
            if (shown.HasValue && shown.Value.pos.Equals(transform.position) && shown.Value.rot.Equals(transform.rotation))
                (transform.position, transform.rotation) = pose;
            else StepBegins();
        }

        internal void StepBegins() => before = (transform.position, transform.rotation);

        // After the frame's steps it shows the pose blended between its last two steps.
        internal void Blend(float t)
        {
            pose = (transform.position, transform.rotation);
            (transform.position, transform.rotation) = (Vector3.Lerp(before.pos, pose.pos, t), Quaternion.Slerp(before.rot, pose.rot, t));
            shown = (transform.position, transform.rotation);
        }

        // One physics step of free motion: gravity, damping, then velocity moves the transform.
        internal void Integrate(float dt)
        {
            if (useGravity) linearVelocity += Physics.gravity * dt;
            linearVelocity *= Mathf.Clamp01(1f - linearDamping * dt);
            transform.position += linearVelocity * dt;
            float w = angularVelocity.magnitude;
            if (freezeRotation || w < 1e-6f) return;
            transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
            angularVelocity *= Mathf.Clamp01(1f - 0.05f * dt);
        }
    }

    public class Rigidbody2D : Component
    {
        [field: NonSerialized] public Vector2 linearVelocity { get; set; }
    }
}
