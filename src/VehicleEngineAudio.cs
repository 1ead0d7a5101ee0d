/*
 * Varies the pitch of the engine sound with how fast this object moves, measured from its own
 * change in position each frame. A random per-instance pitch offset and start time keep several
 * copies from sounding identical.
 */
using UnityEngine;

/// <summary>
/// VehicleEngineAudio - Controla dinámicamente el Pitch (tono) del sonido del motor
/// en base a la velocidad actual del vehículo.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class VehicleEngineAudio : MonoBehaviour
{
    [Header("Configuración de Pitch (Velocidad)")]
    public float idlePitch = 0.8f;     // Sonido en ralentí / parado
    public float maxPitch = 1.4f;      // Sonido a máxima velocidad
    /// <summary>
    /// Any speed at or above this value gives maxPitch.
    /// </summary>
    public float maxSpeed = 12f;       // Velocidad máxima teórica para calcular el tono

    [Header("Variedad (Micro-Pitch)")]
    public float pitchOffsetRange = 0.08f; // Desviación sutil de pitch para ambientes grupales

    private AudioSource audioSource;
    private Vector3 lastPosition;
    private float currentSpeed;
    private float customOffset;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        // Pequeña desviación persistente para que varios coches no suenen clonados en pack
        customOffset = Random.Range(-pitchOffsetRange, pitchOffsetRange);
    }

    private void Start()
    {
        // Set here so the first Update measures movement from the start position rather than from
        // the origin.
        lastPosition = transform.position;

        // Empezar en un punto aleatorio del clip para decorrelacionar fases
        if (audioSource.clip != null)
        {
            audioSource.time = Random.Range(0f, audioSource.clip.length);
        }
    }

    private void Update()
    {
        // Calcular velocidad: distancia recorrida / tiempo transcurrido
        float distance = Vector3.Distance(transform.position, lastPosition);
        // The floor on deltaTime avoids division by zero. Example with the defaults: moving 6
        // units per second gives speedFactor 0.5 and a target pitch of 1.1 plus the offset. The
        // pitch then closes 4×deltaTime of the gap per frame, about 7% at 60 fps.
        currentSpeed = distance / Mathf.Max(Time.deltaTime, 0.0001f);
        lastPosition = transform.position;

        // Normalizar la velocidad entre 0 y 1
        float speedFactor = Mathf.Clamp01(currentSpeed / maxSpeed);

        // Calcular pitch objetivo sumando una pequeña desviación únicas por vehículo
        float targetPitch = Mathf.Lerp(idlePitch, maxPitch, speedFactor) + customOffset;

        // Aplicar suavement en tiempo real
        audioSource.pitch = Mathf.Lerp(audioSource.pitch, targetPitch, 4.0f * Time.deltaTime);
    }
}
