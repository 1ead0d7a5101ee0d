/*
 * Estimates the object's velocity from its change in position each frame, smoothed exponentially.
 * It runs in LateUpdate so it sees movement applied during Update, and Velocity starts at zero.
 */
using UnityEngine;

/// <summary>
/// Estima la velocidad REAL del objetivo medida entre frames (posición/tiempo),
/// con suavizado. Más fiable que leer Rigidbody.linearVelocity cuando el
/// movimiento se gestiona por Transform.
/// Añadir al objetivo o dejar que MissileLauncher lo agregue automáticamente.
/// </summary>
public class TargetMotionTracker : MonoBehaviour
{
    [SerializeField] private float smoothTime = 0.1f;

    private Vector3 lastPos;
    public Vector3 Velocity { get; private set; }

    void Start()
    {
        lastPos = transform.position;
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        // A zero delta, as when the game is paused, would divide by zero, so the frame is skipped.
        if (dt <= 0f) return;

        Vector3 instantVel = (transform.position - lastPos) / dt;
        lastPos = transform.position;

        // Suavizado exponencial independiente del framerate
        float k = 1f - Mathf.Exp(-dt / Mathf.Max(0.0001f, smoothTime));
        Velocity = Vector3.Lerp(Velocity, instantVel, k);
    }
}
