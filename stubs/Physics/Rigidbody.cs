// Stand-in for the Unity engine: Rigidbody (velocity, pose, mass, forces, the drive of its wheels,
// flags the physics step reads, the pose shown between steps when interpolated), Rigidbody2D
// (velocity only) and the force and interpolation enums.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        [field: NonSerialized] public Vector3 linearVelocity { get; set; }
        [NonSerialized] internal Vector3 angularVelocity;

        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public float linearDamping { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        // A body moves its own transform.
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += Change(force, mode, mass);
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += Change(torque, mode, 1f);

        // Forces and impulses divide by the mass; torques act on a unit inertia.
        private static Vector3 Change(Vector3 v, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * Time.fixedDeltaTime / mass;
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / mass;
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

        // One physics step of free motion: the wheels' drive, gravity, damping, then velocity moves the transform.
        internal void Integrate(float dt)
        {
            Drive(dt);
            if (useGravity) linearVelocity += Physics.gravity * dt;
            linearVelocity *= Mathf.Clamp01(1f - linearDamping * dt);
            transform.position += linearVelocity * dt;
            float w = angularVelocity.magnitude;
            if (freezeRotation || w < 1e-6f) return;
            transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
            angularVelocity *= Mathf.Clamp01(1f - 0.05f * dt);
        }

        // How fast the ground's grip takes the spin off a body on wheels, per second.
        private const float Grip = 5f;

        // The enabled wheels under the body, plainly (no suspension, no friction curves): each pushes
        // it along its forward axis by motorTorque / radius and brakes its forward motion by
        // brakeTorque / radius down to standstill; pushes that differ left and right spin it about
        // its up axis (each side pushing its half of the mass), and the wheels keep it from sliding
        // sideways.
        private void Drive(float dt)
        {
            var wheels = GetComponentsInChildren<WheelCollider>().Where(w => w.enabled && w.attachedRigidbody == this).ToList();
            if (wheels.Count == 0) return;
            Vector3 forward = transform.forward, up = transform.up;
            float push = 0f, brake = 0f, turn = 0f, inertia = 0f;
            foreach (var w in wheels)
            {
                float side = Vector3.Dot(w.transform.position - transform.position, transform.right);
                push += w.motorTorque / w.radius;
                brake += w.brakeTorque / w.radius;
                turn -= side * w.motorTorque / w.radius;
                inertia += mass / wheels.Count * side * side;
            }
            float speed = Vector3.Dot(linearVelocity, forward) + push / mass * dt;
            speed -= Mathf.Sign(speed) * Mathf.Min(Mathf.Abs(speed), brake / mass * dt);
            linearVelocity = forward * speed + up * Vector3.Dot(linearVelocity, up);
            float spin = Vector3.Dot(angularVelocity, up) + (inertia > 0f ? turn / inertia * dt : 0f);
            angularVelocity = up * (spin * Mathf.Clamp01(1f - Grip * dt));
        }
    }

    public class Rigidbody2D : Component
    {
        [field: NonSerialized] public Vector2 linearVelocity { get; set; }
    }
}
