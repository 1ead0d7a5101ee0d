/*
 * Decides each frame how a wheeled car should throttle and steer, and passes the result to
 * VehicleMovement. Update runs the stuck check first, then the steering logic. A positive
 * waitTimer, set by VehiclePathFollowing through PauseAtWaypoint, makes the car brake and keeps
 * the stuck timer from counting. Otherwise the waypoint direction is blended with whisker
 * avoidance, flocking evasion and an area-return pull. The blend is flattened, normalised and
 * turned into a steering value in [-1, 1], while the flocking speed factor becomes the throttle.
 */
using UnityEngine;

public class VehicleAIController : MonoBehaviour
{
    [Header("Referencias Obligatorias")]
    public VehiclePathFollowing pathFollowing;
    public VehicleWhiskerAvoidance whiskerAvoidance;
    public VehicleFlockingSeparation flockingSeparation;
    public VehicleAreaBounds areaBounds;

    [Header("Ponderación de Mezcla de Agentes")]
    [Tooltip("Prioridad lógica hacia el recorrido/ruta")]
    public float pathWeight = 1.0f;
    [Tooltip("Empuje reactivo lateral ante paredes u obstáculos estáticos")]
    public float avoidanceWeight = 3.0f;
    [Tooltip("Se eleva si estás en un atasco o a punto de tocar a otro coche")]
    public float separationWeight = 2.0f; 

    [Header("Gestión de Bloqueos (Anti-Stuck)")]
    [Tooltip("Velocidad mínima para darse por parado")]
    public float stuckThresholdSpeed = 0.2f; 
    [Tooltip("Tiempo máximo parado antes de buscar ruta de escape")]
    public float maxStuckTime = 3.5f;        
    [Tooltip("Máximo ángulo lateral que pueden girar las ruedas [-1 a 1] en la interfaz")]
    public float maxSteerAngle = 25f;

    private VehicleMovement movement;
    /// <summary>
    /// Seconds left to stand still. While it is above 0 the car brakes every frame and no path,
    /// avoidance or flocking code runs.
    /// </summary>
    private float waitTimer = 0f;
    /// <summary>
    /// Accumulated seconds of near-zero speed; any frame with enough speed, or spent waiting,
    /// resets it.
    /// </summary>
    private float stuckTimer = 0f;
    private Rigidbody rb;

    // Zona muerta lateral: por debajo de esta componente lateral el objetivo se considera
    // alineado con el eje longitudinal del coche.
    private const float rearAmbiguityDeadzone = 0.035f;

    // Signo del ultimo giro conocido. Si el objetivo queda detrás, gira hacia donde estaba.
    private float lastTurnSign = 1f;

    void Awake()
    {
        movement = GetComponent<VehicleMovement>();
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        // Runs before ExecuteAI, so a waypoint forced by the stuck check already sets this frame's
        // direction.
        CheckAntiStuckLogic();
        ExecuteAI();
    }

    private void ExecuteAI()
    {
        // 1. Estado: Detenido en intercesiones
        if (waitTimer > 0)
        {
            movement.Brake();
            waitTimer -= Time.deltaTime;
            return;
        }

        // 2. Calcular comportamiento de flujo orgánico tráfica
        VehicleInteractionResult interaction = flockingSeparation.EvaluateVehicleInteractions();

        // 3. Vector Director de Mezcla Ponderada
        Vector3 blendMoveTarget = pathFollowing.GetTargetDirection() * pathWeight;

        // Esquiva reactiva: empuja o desliza coche lateralmente si ve murallas de frente
        if (whiskerAvoidance.HasObstacleAhead())
        {
            // Weights are relative: with the defaults, a blocked front pulls three times as hard
            // as the path, and being outside the area (below) four times.
            blendMoveTarget += whiskerAvoidance.GetAvoidanceForce() * avoidanceWeight;
        }

        // Comportamiento orgánico: integración vectorial de evasión
        blendMoveTarget += interaction.evasionForce * separationWeight;

        // Límites de área (si la tiene)
        if (areaBounds != null && !areaBounds.IsInsideBounds(transform.position))
        {
            blendMoveTarget += areaBounds.GetReturnForce(transform.position) * 4.0f;
        }

        // Brújula horizontal pura: se descarta la componente vertical
        blendMoveTarget.y = 0f;
        // After flattening, Normalize leaves a unit vector, so the weights only change the
        // steering direction, never the speed.
        blendMoveTarget.Normalize();

        // Cálculo del ángulo físico de giro de dirección
        float steerValue = CalculateSteerAngle(blendMoveTarget);
        // Throttle comes only from the flocking result, which is 1 when no car is near; path and
        // avoidance never change speed.
        float throttle = interaction.speedFactor;
        bool isInteracting = interaction.isHeadOn || interaction.isYielding;

        // Si la velocidad permitida es casi nula y no hay interacción con otro coche, frenamos.
        if (throttle < 0.05f && !isInteracting)
        {
            movement.Brake();
            return;
        }

        // Pasar a los indicadores físicos de motores y ruedas
        movement.SetInputs(throttle, steerValue);
    }

    private void CheckAntiStuckLogic()
    {
        // Slow frames only count while not waiting, so a planned stop at a waypoint is never taken
        // for being stuck.
        if (waitTimer <= 0 && rb.linearVelocity.magnitude < stuckThresholdSpeed)
        {
            stuckTimer += Time.deltaTime;
            // With the defaults, 3.5 seconds in total below 0.2 units per second moves on to the
            // next waypoint chosen by the path's selection mode, then the count restarts.
            if (stuckTimer >= maxStuckTime)
            {
                // El atasco excede límites temporales, salvar asignando nodo de desvío obligatorio
                pathFollowing.ForceSelectNewWaypoint();
                stuckTimer = 0f;
            }
        }
        else
        {
            stuckTimer = 0f;
        }
    }

    private float CalculateSteerAngle(Vector3 targetDir)
    {
        // Proyectar el target globalmente al espacio transformado a local del coche
        Vector3 localDir = transform.InverseTransformDirection(targetDir);

        // Ángulo natural hacia el objetivo: 0 delante, ±90 a los lados, ±180 detrás.
        float rawAngle = Mathf.Atan2(localDir.x, localDir.z) * Mathf.Rad2Deg;

        if (Mathf.Abs(localDir.x) > rearAmbiguityDeadzone)
        {
            // El objetivo tiene intención lateral: es seguro gobernar con atan2 y memorizar el sentido.
            lastTurnSign = Mathf.Sign(localDir.x);
        }
        else if (localDir.z < 0f)
        {
            // Objetivo varado detrás y a la misma vertical del coche. atan2 oscila entre +180 y -180
            // y haría que el steering pegase bandazos en cada frame. Giramos hacia donde estaba.
            rawAngle = lastTurnSign * 180f;
        }

        // Example: a target 10 degrees to the right gives 10 / 25 = 0.4; beyond maxSteerAngle,
        // such as 40 degrees, the value clamps to 1.
        float normalized = rawAngle / maxSteerAngle;

        return Mathf.Clamp(normalized, -1f, 1f);
    }

    /// <summary>
    /// Called by VehiclePathFollowing on arrival; it overwrites any remaining wait instead of
    /// adding to it.
    /// </summary>
    public void PauseAtWaypoint(float duration)
    {
        waitTimer = duration;
    }
}
