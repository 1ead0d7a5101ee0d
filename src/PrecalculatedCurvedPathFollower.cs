/*
 * Bakes a waypoint list into a dense list of smoothed points once, then moves the object along
 * them by rewriting its transform directly, with no Rigidbody forces. GenerateBakeRoute flattens
 * every waypoint to the object's current height and sphere-casts each straight leg. Where a leg is
 * blocked it inserts one sidestep point, then hands the control points to
 * GenerateCatmullRomSpline. Update only reads the baked point at currentPathIndex, turns toward it
 * and moves forward; AdvanceCurvePoint moves the index on once that point is within
 * arrivalDistance. Every bake resets currentPathIndex to 0, so re-baking always restarts the route
 * at its first point.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrecalculatedCurvedPathFollower : MonoBehaviour
{
    [Header("1. Configuración de Rutas y Waypoints")]
    public List<Transform> waypoints = new List<Transform>();
    public bool loop = true; 
    [Tooltip("Distancia de aproximación para cambiar de nodo interno.")]
    public float arrivalDistance = 1.8f;

    [Header("2. Físicas Estimadas del Coche")]
    public float speed = 8f;
    public float turnSpeed = 6f; 
    [Tooltip("Grosor funcional del coche. Evita pasar demasiado pegado a muros o farolas.")]
    public float vehicleClearanceRadius = 1.2f;

    [Header("3. Sistema de Evasión y Detours")]
    [Tooltip("Capa que contiene los Muros, Coches y Colisionadores físicos.")]
    public LayerMask obstacleLayer; 
    [Tooltip("Desplazamiento lateral simulado máximo cuando hay un muro recto frente al carril.")]
    public float obstacleDetourOffset = 3.5f;

    [Header("4. Precalculado de Curvas (Catmull-Rom)")]
    [Tooltip("Número de subdivisiones generadas por cada curva. A más sensibilidad, más suave.")]
    public int curveResolutionPerSegment = 10;

    [Header("Visualización Gizmos Modernos")]
    public Color waypointColor = Color.cyan;
    public Color curveColor = Color.green;
    public Color detourPointColor = Color.yellow;

    // Lista invisible donde guardaremos todos los puntos generados
    private List<Vector3> bakedPathPoints = new List<Vector3>();
    /// <summary>
    /// Index into bakedPathPoints of the point being steered toward. It stays valid because every
    /// bake resets it to 0 along with the list.
    /// </summary>
    private int currentPathIndex = 0;

    void Start()
    {
        // Generamos la ruta completa al iniciar la escena
        GenerateBakeRoute();
    }

    /// <summary>
    /// Este es el método maestro que procesa los waypoints y esquiva los obstáculos.
    /// Puedes llamarlo también con el botón derecho sobre el componente en el inspector.
    /// </summary>
    [ContextMenu("Recalcular Ruta")]
    public void GenerateBakeRoute()
    {
        bakedPathPoints.Clear();
        currentPathIndex = 0;

        // Null slots are skipped here, so the leg count and the modulo below use the filtered
        // count, not waypoints.Count.
        List<Transform> activeWaypoints = waypoints.FindAll(w => w != null);
        if (activeWaypoints.Count < 2) return;

        // --- FASE 1: Procesamiento de Puntos de Control y Detecciones ---
        List<Vector3> controlPoints = new List<Vector3>();

        int totalNodes = activeWaypoints.Count;
        // A closed route has one leg per waypoint, the last one wrapping back to the first; an
        // open route has one fewer.
        int iterations = loop ? totalNodes : totalNodes - 1;

        for (int i = 0; i < iterations; i++)
        {
            Vector3 posA = activeWaypoints[i].position;
            Vector3 posB = activeWaypoints[(i + 1) % totalNodes].position;

            // All control points are flattened to the car's height at bake time. The sphere casts
            // run at that height, and the whole baked path keeps it even if the car later climbs
            // or drops.
            posA.y = transform.position.y; // Ajustar a nivel del coche
            posB.y = transform.position.y;

            controlPoints.Add(posA);

            // Dirección del segmento directo
            Vector3 segmentDir = (posB - posA);
            float segmentLength = segmentDir.magnitude;

            // Hacemos un SphereCast (Rayo grueso) en modo ingenieria para pre-detectar muros rectos esquivando farolas
            if (segmentLength > 0.1f && Physics.SphereCast(posA, vehicleClearanceRadius, segmentDir.normalized, out RaycastHit hit, segmentLength, obstacleLayer))
            {
                // Calculamos dos puntos de desvío colocados en perpendicular a la pared detectada
                Vector3 perpendicularDir = Vector3.Cross(Vector3.up, segmentDir.normalized);
                
                Vector3 rightDetour = hit.point + perpendicularDir * obstacleDetourOffset;
                Vector3 leftDetour = hit.point - perpendicularDir * obstacleDetourOffset;

                // Evaluamos rápidamente con un CheckSphere cuál punto no se cruza con ningún otro muro o farola en esa zona
                bool rightDetourOccupied = Physics.CheckSphere(rightDetour, vehicleClearanceRadius, obstacleLayer);
                
                // Only the right-hand point is tested. If it overlaps an obstacle, the left-hand
                // one is used without a check of its own.
                Vector3 selectedDetour = rightDetourOccupied ? leftDetour : rightDetour;
                selectedDetour.y = transform.position.y;

                // Incluimos el punto de escape/detour en la lista de control de la curva
                controlPoints.Add(selectedDetour);
            }
        }

        // Si la pista no es circular, añadimos el destino final al final
        if (!loop)
        {
            // The loop never adds an open route's final waypoint as a leg start, so it is appended
            // here; with 3 waypoints and no hits the list becomes A, B, C.
            Vector3 lastPoint = activeWaypoints[totalNodes - 1].position;
            lastPoint.y = transform.position.y;
            controlPoints.Add(lastPoint);
        }

        // --- FASE 2: Generación Matemática de la Spline Suavizada ---
        bakedPathPoints = GenerateCatmullRomSpline(controlPoints, curveResolutionPerSegment, loop);
    }

    void Update()
    {
        if (bakedPathPoints == null || bakedPathPoints.Count == 0) return;

        // El coche solo lee el punto de su lista actual
        Vector3 targetPoint = bakedPathPoints[currentPathIndex];
        Vector3 dirToTarget = targetPoint - transform.position;
        // Height is dropped so arrival is judged on the ground plane only.
        dirToTarget.y = 0;

        // --- FASE 3: Navegación y Control Ligero ---
        if (dirToTarget.magnitude <= arrivalDistance)
        {
            AdvanceCurvePoint();
            return;
        }

        if (dirToTarget != Vector3.zero)
        {
            Quaternion targetRot = Quaternion.LookRotation(dirToTarget.normalized);
            // turnSpeed * deltaTime is the Slerp fraction: at 6 and 60 fps each frame covers about
            // a tenth of the remaining angle.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, turnSpeed * Time.deltaTime);
        }

        // Desplazamiento hacia adelante de la entidad física
        transform.position += transform.forward * (speed * Time.deltaTime);
    }

    private void AdvanceCurvePoint()
    {
        if (loop)
        {
            // Wraps to 0 after the last baked point on a closed route.
            currentPathIndex = (currentPathIndex + 1) % bakedPathPoints.Count;
        }
        else if (currentPathIndex < bakedPathPoints.Count - 1)
        {
            currentPathIndex++;
        }
    }

    /// <summary>
    /// Generador matemático manual de la interpolación Catmull-Rom.
    /// </summary>
    private List<Vector3> GenerateCatmullRomSpline(List<Vector3> controlPoints, int subdivisions, bool isLoop)
    {
        List<Vector3> splinePoints = new List<Vector3>();
        int totalControlPoints = controlPoints.Count;

        if (totalControlPoints < 2) return splinePoints;

        // Si el circuito se cierra en círculo, iteramos de vuelta al punto inicial
        int segmentsToProcess = isLoop ? totalControlPoints : totalControlPoints - 1;

        for (int i = 0; i < segmentsToProcess; i++)
        {
            // Obtenemos los 4 puntos de control necesarios para curvar el tramo actual entre P1 y P2
            Vector3 p0 = controlPoints[GetClampedIndex(i - 1, totalControlPoints, isLoop)];
            Vector3 p1 = controlPoints[GetClampedIndex(i, totalControlPoints, isLoop)];
            Vector3 p2 = controlPoints[GetClampedIndex(i + 1, totalControlPoints, isLoop)];
            Vector3 p3 = controlPoints[GetClampedIndex(i + 2, totalControlPoints, isLoop)];

            // Subdividimos el tramo rectilíneo en puntos micro-intermedios usando la tensión (t)
            for (int step = 0; step < subdivisions; step++)
            {
                // t = 0 reproduces p1, and t = 1 is never sampled because it equals the next
                // segment's start. For 10 subdivisions t runs 0, 0.1 … 0.9. With 3 control points
                // an open route yields 2 × 10 points plus the final point appended below, 21 in
                // total; a closed one yields 3 × 10 = 30.
                float t = (float)step / subdivisions;
                Vector3 interpolatedPoint = EvaluateCatmullRom(p0, p1, p2, p3, t);
                splinePoints.Add(interpolatedPoint);
            }
        }

        // Si no es un bucle cerrado, cerramos la malla de curvas añadiendo el punto final exacto
        if (!isLoop)
        {
            // Needed because the t = 1 end of the last segment is never produced by the loop.
            splinePoints.Add(controlPoints[totalControlPoints - 1]);
        }

        return splinePoints;
    }

    // Calculador de índices circulares o de extremo para el algoritmo de Catmull-Rom
    private int GetClampedIndex(int index, int total, bool isLoop)
    {
        if (isLoop)
        {
            // C# % keeps the sign of the dividend, so -1 % 5 is -1; adding total and applying %
            // again gives 4.
            return (index % total + total) % total; // Modulo matemático seguro en negativos
        }
        return Mathf.Clamp(index, 0, total - 1); // Clamping en los extremos de una calle recta
    }

    /// <summary>
    /// Fórmula cuadrática y cúbica optimizada de Catmull-Rom para 3D.
    /// </summary>
    private Vector3 EvaluateCatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        // Uniform Catmull-Rom: at t = 0 the sum reduces to p1 and at t = 1 to p2, so the curve
        // passes through every control point, detours included.
        float t2 = t * t;
        float t3 = t2 * t;

        // Factores de peso polinómicos estándar
        return 0.5f * (
            2.0f * p1 +
            (-p0 + p2) * t +
            (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t2 +
            (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t3
        );
    }

    // --- HERRAMIENTAS DE VISUALIZACIÓN DEL EDITOR ---
    private void OnDrawGizmosSelected()
    {
        // Outside play mode the route is re-baked on every gizmo draw, sphere casts included, so
        // waypoint edits show at once. During play the existing bake is drawn unchanged until
        // GenerateBakeRoute runs again.
        if (!Application.isPlaying) GenerateBakeRoute();

        // 1. Dibujar los puntos de control originales (Waypoints manuales)
        Gizmos.color = waypointColor;
        for (int i = 0; i < waypoints.Count; i++)
        {
            if (waypoints[i] != null)
                Gizmos.DrawSphere(waypoints[i].position, 0.5f);
        }

        // 2. Dibujar la ruta matemática generada suavizada en tiempo real
        if (bakedPathPoints != null && bakedPathPoints.Count > 1)
        {
            Gizmos.color = curveColor;
            for (int j = 0; j < bakedPathPoints.Count - 1; j++)
            {
                Gizmos.DrawLine(bakedPathPoints[j], bakedPathPoints[j + 1]);
            }
            // The closing line from the last baked point to the first is drawn only for closed
            // routes, matching the wrap in AdvanceCurvePoint.
            if (loop && bakedPathPoints.Count > 2)
            {
                Gizmos.DrawLine(bakedPathPoints[bakedPathPoints.Count - 1], bakedPathPoints[0]);
            }
        }

        // 3. Línea visual del punto de objetivo actual
        if (Application.isPlaying && bakedPathPoints != null && currentPathIndex < bakedPathPoints.Count)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position, bakedPathPoints[currentPathIndex]);
            Gizmos.DrawWireSphere(bakedPathPoints[currentPathIndex], 0.4f);
        }
    }
}
