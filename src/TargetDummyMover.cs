/*
 * Moves the object along an independent sine wave on each axis around its starting position,
 * producing a continuously changing path to track.
 */
using UnityEngine;

/// <summary>
/// Movimiento armónico del dummy de tiro.
/// Desactivar si se quiere un objetivo fijo para pruebas de precisión.
/// </summary>
public class TargetDummyMover : MonoBehaviour
{
    [SerializeField] private Vector3 amplitude = new Vector3(8f, 3f, 6f);
    [SerializeField] private Vector3 frequency = new Vector3(0.35f, 0.5f, 0.25f);
    [SerializeField] private Vector3 phase = new Vector3(0f, 1.2f, 2.1f);

    private Vector3 center;

    void Start()
    {
        center = transform.position;
    }

    void Update()
    {
        float t = Time.time;
        // The frequencies are in cycles per second: the x axis at 0.35 swings ±8 around the center
        // about every 2.9 s, and the phases keep the three axes out of step.
        transform.position = center + new Vector3(
            Mathf.Sin(t * frequency.x * Mathf.PI * 2f + phase.x) * amplitude.x,
            Mathf.Sin(t * frequency.y * Mathf.PI * 2f + phase.y) * amplitude.y,
            Mathf.Sin(t * frequency.z * Mathf.PI * 2f + phase.z) * amplitude.z);
    }
}
