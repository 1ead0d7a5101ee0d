/*
 * Drives a Rigidbody through left and right WheelCollider groups using skid steering: turning
 * comes only from giving the two sides different torque, never from wheel angles. SetInputs and
 * Brake only store targets or zero them. FixedUpdate then smooths the stored values toward those
 * targets every physics step and writes motor or brake torque to every wheel. Linear damping
 * switches between normalDrag and brakeDrag depending on which of the two was called last.
 * Optional dust particles scale their emission with speed.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class VehicleMovement : MonoBehaviour
{
    [Header("Físicas (Ruedas Separadas Hasta 3 por lado)")]
    public WheelCollider[] leftWheels = new WheelCollider[3];
    public WheelCollider[] rightWheels = new WheelCollider[3];
    
    public float motorTorque = 1500f;
    public float brakeTorque = 3000f;
    public float maxSpeed = 7f;
    
    [Header("Damping / Fricción Fluida RPG")]
    [Tooltip("Arrastre normal para desaceleración natural sin ruedas")]
    public float normalDrag = 0.5f;
    [Tooltip("Alta fricción durante el freno para evitar el efecto hielo")]
    public float brakeDrag = 3.0f;

    [Header("Filtrado de Entradas (Input Smoothing)")]
    [Tooltip("Velocidad de interpolación exponencial. Valores bajos = suavizado fluido")]
    public float inputSmoothSpeed = 6f;

    [Header("Partículas / Rozamiento de Ruedas")]
    [Tooltip("Prefab opcional de la partícula de polvo que saldrá de las ruedas")]
    public GameObject dustParticlePrefab;
    [Tooltip("Posiciones o ruedas a las que se anclarán las partículas del surco")]
    public Transform[] particleSpawnPoints;

    private Rigidbody rb;
    
    // Variables objetivo recibidas de la IA y valores interpolados actuales para aplicar al motor
    private float targetThrottle;
    private float targetSteering;
    /// <summary>
    /// The current values are what reach the wheels. Brake zeroes them directly to bypass the
    /// smoothing.
    /// </summary>
    private float currentThrottle;
    private float currentSteering;

    private ParticleSystem[] spawnedParticles;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.linearDamping = normalDrag;
    }

    void Start()
    {
        // Instanciar partículas de surco de rueda si se han configurado en el inspector
        if (dustParticlePrefab != null && particleSpawnPoints != null)
        {
            spawnedParticles = new ParticleSystem[particleSpawnPoints.Length];
            for (int i = 0; i < particleSpawnPoints.Length; i++)
            {
                if (particleSpawnPoints[i] != null)
                {
                    // Parented to the spawn point so the effect follows the wheel. A null slot, or
                    // a prefab without a ParticleSystem, leaves a null entry that UpdateParticles
                    // skips.
                    GameObject ps = Instantiate(dustParticlePrefab, particleSpawnPoints[i].position, particleSpawnPoints[i].rotation, particleSpawnPoints[i]);
                    spawnedParticles[i] = ps.GetComponent<ParticleSystem>();
                }
            }
        }
    }

    public void SetInputs(float throttle, float steeringAngle)
    {
        // El VehicleAIController modifica los objetivos de entrada cada frame
        targetThrottle = Mathf.Clamp(throttle, -1f, 1f);
        targetSteering = Mathf.Clamp(steeringAngle, -1f, 1f);
        
        // Restaurar fricción aerodinámica fluida al acelerar
        rb.linearDamping = normalDrag;
    }

    public void Brake()
    {
        targetThrottle = 0f;
        targetSteering = 0f;
        
        // Resetear las variables locales de suavizado para frenados instantáneos seguros
        currentThrottle = 0f;
        currentSteering = 0f;

        // The full brakeTorque set here only lasts until the next FixedUpdate, which sees zero
        // inputs and applies a fifth of it instead. The controller calls Brake again every frame
        // while waiting.
        rb.linearDamping = brakeDrag;
        ApplyBrake(brakeTorque);
        
        // Detener emisión de partículas si estamos parados
        UpdateParticles(0);
    }

    void FixedUpdate()
    {
        // --- 1. FILTRADO SUAVE DE INPUT FÍSICO (Framerate Independent Low-Pass Filter) ---
        float smoothFactor = 1f - Mathf.Exp(-inputSmoothSpeed * Time.fixedDeltaTime);
        currentThrottle = Mathf.Lerp(currentThrottle, targetThrottle, smoothFactor);
        currentSteering = Mathf.Lerp(currentSteering, targetSteering, smoothFactor);

        float currentSpeed = rb.linearVelocity.magnitude;

        // Comprobamos si los valores interpolados actuales son suficientes para mover las ruedas
        if (Mathf.Abs(currentThrottle) > 0.05f || Mathf.Abs(currentSteering) > 0.05f)
        {
            ApplyBrake(0f);

            // Suprimir tracción si rebasamos la velocidad terminal máxima
            float speedSuppression = currentSpeed < maxSpeed ? 1.0f : 0f;

            // --- 2. EXPANSIÓN VECTORIAL DE GIRO (Differential Amplification) ---
            // Amplificamos multiplicativamente la diferencia de par en las ruedas exteriores del cruce
            float steerGain = 4.0f;
            // Example: throttle 0.5 and steering 0.25 give left (0.5 + 1) × 1500 = 2250 and right
            // (0.5 - 1) × 1500 = -750. The sides push in opposite directions and the car turns
            // right.
            float leftTorque  = (currentThrottle + (currentSteering * steerGain)) * motorTorque * speedSuppression;
            float rightTorque = (currentThrottle - (currentSteering * steerGain)) * motorTorque * speedSuppression;

            ApplyTorqueToGroup(leftWheels, leftTorque);
            ApplyTorqueToGroup(rightWheels, rightTorque);
        }
        else
        {
            // With both inputs near zero, a light brake of 20% of brakeTorque slows the car
            // instead of letting it roll freely.
            ApplyBrake(brakeTorque * 0.2f);
        }

        // Particles follow the actual Rigidbody speed, not the inputs.
        UpdateParticles(currentSpeed);
    }

    private void ApplyTorqueToGroup(WheelCollider[] wheels, float torque)
    {
        foreach (var wheel in wheels)
        {
            if (wheel != null)
            {
                wheel.motorTorque = torque;
                // Clearing brakeTorque matters because the wheel keeps the last value assigned,
                // such as one left by Brake.
                wheel.brakeTorque = 0f;
            }
        }
    }

    private void ApplyBrake(float torque)
    {
        ApplyBrakeToGroup(leftWheels, torque);
        ApplyBrakeToGroup(rightWheels, torque);
    }

    private void ApplyBrakeToGroup(WheelCollider[] wheels, float torque)
    {
        foreach (var wheel in wheels)
        {
            if (wheel != null)
            {
                wheel.motorTorque = 0f;
                wheel.brakeTorque = torque;
            }
        }
    }

    private void UpdateParticles(float speed)
    {
        if (spawnedParticles == null) return;

        // Activar la emisión de partículas únicamente cuando el coche supere un umbral de marcha
        bool isDriving = speed > 0.3f;
        foreach (var ps in spawnedParticles)
        {
            if (ps != null)
            {
                var emission = ps.emission;
                // Regulamos la tasa de partículas por distancia (Rate over Distance)
                emission.rateOverDistance = isDriving ? (speed * 2f) : 0f;
            }
        }
    }
}
