/*
 * Keeps a current target among a list of waypoint transforms and tells VehicleAIController which
 * horizontal direction to head in. GetTargetDirection is called once per AI frame and is also
 * where arrival is detected. Inside arrivalRadius it asks the controller to pause and moves the
 * index on according to selectionMode. The same index change runs through ForceSelectNewWaypoint
 * when the controller reports the car stuck. Null entries are removed once in Start, so the index
 * counts only the remaining transforms.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Environment.VehicleMovements;

public class VehiclePathFollowing : MonoBehaviour
{
    [Header("Configuración de Waypoints")]
    public List<Transform> waypoints = new List<Transform>();
    public float arrivalRadius = 3.0f;
    public float waitTimeAtWaypoint = 2.0f;
    public bool loopCircuit = true;
    public WaypointSelectionMode selectionMode = WaypointSelectionMode.Sequential;

    [Header("Configuración Visual Editor (Debug)")]
    [SerializeField] private Color nodeColor = Color.cyan;
    [SerializeField] private Color pathColor = Color.green;
    [SerializeField] private float nodeSphereRadius = 0.5f;

    /// <summary>
    /// Index into waypoints after the null cleanup; the gizmos highlight it.
    /// </summary>
    private int currentWaypointIndex = 0;
    /// <summary>
    /// Only used by PingPong: +1 while walking up the list, -1 while walking back.
    /// </summary>
    private int pingPongDirection = 1;
    private VehicleAIController controller;

    void Start()
    {
        controller = GetComponent<VehicleAIController>();

        // Limpiar nodos nulos asignados por error en el inspector
        waypoints.RemoveAll(item => item == null);
        if (waypoints.Count == 0)
        {
            Debug.LogWarning($"[{gameObject.name}] VehiclePathFollowing: No se asignaron waypoints válidos.");
        }
    }

    public Vector3 GetTargetDirection()
    {
        // With no waypoints the car is told to keep its current heading.
        if (waypoints == null || waypoints.Count == 0) return transform.forward;

        Transform target = waypoints[currentWaypointIndex];
        // Only reachable if a waypoint is destroyed after Start; the index moves on and the car
        // keeps its heading for this frame.
        if (target == null)
        {
            AdvanceToNextWaypoint();
            return transform.forward;
        }

        Vector3 dirToTarget = (target.position - transform.position);
        dirToTarget.y = 0;

        // Verificar si entramos en el radio de llegada del waypoint
        if (dirToTarget.sqrMagnitude <= (arrivalRadius * arrivalRadius))
        {
            // A wait time of 0, or a missing controller, advances without stopping.
            if (controller != null && waitTimeAtWaypoint > 0)
            {
                controller.PauseAtWaypoint(waitTimeAtWaypoint);
            }
            AdvanceToNextWaypoint();
        }

        // Still points at the waypoint just reached; the new target is used from the next call. On
        // an open Sequential route the last index never changes, so when each pause ends the car
        // is still inside the radius and pauses again.
        return dirToTarget.normalized;
    }

    private void AdvanceToNextWaypoint()
    {
        // With one waypoint or none there is nothing to change to. This guard also lets the Random
        // loop below always find a different index.
        if (waypoints.Count <= 1) return;

        switch (selectionMode)
        {
            case WaypointSelectionMode.Sequential:
                if (loopCircuit)
                    currentWaypointIndex = (currentWaypointIndex + 1) % waypoints.Count;
                else if (currentWaypointIndex < waypoints.Count - 1)
                    currentWaypointIndex++;
                break;

            case WaypointSelectionMode.PingPong:
                // PingPong trace with 3 waypoints: 0, 1, 2, then 3 overflows to 1 heading down,
                // then 0, then -1 becomes 1 heading up. Each end is visited once per pass.
                currentWaypointIndex += pingPongDirection;
                if (currentWaypointIndex >= waypoints.Count)
                {
                    pingPongDirection = -1;
                    currentWaypointIndex = waypoints.Count - 2;
                }
                else if (currentWaypointIndex < 0)
                {
                    pingPongDirection = 1;
                    currentWaypointIndex = 1;
                }
                // Keeps the index in range; with two waypoints the sequence simply alternates 0
                // and 1.
                currentWaypointIndex = Mathf.Clamp(currentWaypointIndex, 0, waypoints.Count - 1);
                break;

            case WaypointSelectionMode.Random:
                int nextRandom;
                // Redraws until the pick differs from the current index, so Random never repeats a
                // waypoint; the integer Range excludes waypoints.Count.
                do { nextRandom = Random.Range(0, waypoints.Count); }
                while (nextRandom == currentWaypointIndex);
                currentWaypointIndex = nextRandom;
                break;
        }
    }

    /// <summary>
    /// Entry point for the stuck recovery; it moves on without pausing.
    /// </summary>
    public void ForceSelectNewWaypoint()
    {
        AdvanceToNextWaypoint();
    }

    // --- GIZMOS DE VISUALIZACIÓN INTUITIVA EN LA ESCENA ---
    private void OnDrawGizmosSelected()
    {
        if (waypoints == null || waypoints.Count == 0) return;

        // Filtrar nodos nulos para visualizar
        List<Transform> activeWaypoints = waypoints.FindAll(w => w != null);
        if (activeWaypoints.Count == 0) return;

        // 1. Dibujar esferas de control en cada Waypoint
        for (int i = 0; i < activeWaypoints.Count; i++)
        {
            Vector3 pos = activeWaypoints[i].position;

            // Resaltar el nodo actual en tiempo real o los normales
            Gizmos.color = (i == currentWaypointIndex && Application.isPlaying) ? Color.yellow : nodeColor;
            Gizmos.DrawSphere(pos, nodeSphereRadius);

            // Dibujar un círculo de radio de llegada difuminado alrededor de cada nodo
            Gizmos.color = new Color(nodeColor.r, nodeColor.g, nodeColor.b, 0.25f);
            Gizmos.DrawWireSphere(pos, arrivalRadius);
        }

        // 2. Dibujar las líneas de conexión entre nodos y giros
        Gizmos.color = pathColor;
        // Random mode draws no connecting lines, since it has no fixed order.
        if (selectionMode == WaypointSelectionMode.Sequential)
        {
            int linesToDraw = loopCircuit ? activeWaypoints.Count : activeWaypoints.Count - 1;
            for (int i = 0; i < linesToDraw; i++)
            {
                Vector3 start = activeWaypoints[i].position;
                Vector3 end = activeWaypoints[(i + 1) % activeWaypoints.Count].position;

                // Dibujar línea de conexión
                DrawDottedOrArrowLine(start, end);
            }
        }
        else if (selectionMode == WaypointSelectionMode.PingPong)
        {
            for (int i = 0; i < activeWaypoints.Count - 1; i++)
            {
                Gizmos.DrawLine(activeWaypoints[i].position, activeWaypoints[i + 1].position);
            }
        }

        // Si estamos ejecutando el play, dibujar línea de seguimiento activo al objetivo
        if (Application.isPlaying && currentWaypointIndex < waypoints.Count && waypoints[currentWaypointIndex] != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position, waypoints[currentWaypointIndex].position);
        }
    }

    // Helper visual para trazar líneas direccionales en el editor
    private void DrawDottedOrArrowLine(Vector3 from, Vector3 to)
    {
        Gizmos.DrawLine(from, to);

        // Calcular un marcador direccional de tipo flecha en el centro del camino
        Vector3 midPoint = (from + to) * 0.5f;
        Vector3 heading = (to - from).normalized;
        if (heading != Vector3.zero)
        {
            // Turning forward by ±150 degrees about Y and then into the leg's heading gives two
            // 1-unit rays pointing back from the midpoint, an arrowhead showing the direction of
            // travel.
            Vector3 right = Quaternion.LookRotation(heading) * Quaternion.Euler(0, 150, 0) * Vector3.forward;
            Vector3 left = Quaternion.LookRotation(heading) * Quaternion.Euler(0, -150, 0) * Vector3.forward;
            Gizmos.DrawRay(midPoint, right * 1.0f);
            Gizmos.DrawRay(midPoint, left * 1.0f);
        }
    }
}
