/*
 * Keeps the list of drones in a swarm and gives each one a target slot around the player, spread
 * across an arc and held inside this object's trigger box. Drones register themselves. A drone's
 * index in allDrones sets its slot, so removing one shifts the slots of every drone after it.
 * AlertNearbyDrones wakes dormant drones within a radius.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SwarmManager : MonoBehaviour
{
    [Header("Boid Weights")]
    public float separationWeight = 7.5f;
    public float alignmentWeight = 0.6f;
    public float cohesionWeight = 0.2f;
    public float targetSeekWeight = 1.4f;
    public float avoidanceWeight = 9.0f;
    public float wallMargin = 1.2f;

    [Header("Formation")]
    public float formationRadius = 5.5f;
    public float minHeightOffset = 1.5f;
    public float maxHeightOffset = 4.0f;

    [Header("References")]
    public Transform playerTarget;
    public LayerMask obstacleLayer;

    public List<DroneBoid> allDrones = new List<DroneBoid>();

    private BoxCollider areaCollider;

    // AreaBounds basado en BoxCollider
    public Bounds AreaBounds => areaCollider.bounds;

    private void Awake()
    {
        areaCollider = GetComponent<BoxCollider>();
        areaCollider.isTrigger = true;
    }

    public void RegisterDrone(DroneBoid drone)
    {
        if (allDrones.Contains(drone)) return;

        Collider[] myColliders = drone.GetComponentsInChildren<Collider>();

        // Every collider of the new drone is set to ignore every collider of each drone already
        // listed, so swarm members never push each other. Null entries left by destroyed drones
        // are skipped.
        foreach (DroneBoid other in allDrones)
        {
            if (other == null) continue;

            Collider[] otherColliders = other.GetComponentsInChildren<Collider>();

            foreach (Collider a in myColliders)
            {
                foreach (Collider b in otherColliders)
                {
                    if (a != null && b != null && a != b)
                        Physics.IgnoreCollision(a, b, true);
                }
            }
        }

        allDrones.Add(drone);
    }

    public void UnregisterDrone(DroneBoid drone)
    {
        if (allDrones.Contains(drone))
            allDrones.Remove(drone);
    }

    public Vector3 GetFormationSlot(DroneBoid drone)
    {
        if (playerTarget == null) return drone.transform.position;

        int id = allDrones.IndexOf(drone);
        int total = Mathf.Max(1, allDrones.Count);

        // Slots fan across 140 degrees, from -70 to +70. With 5 drones the step is 35, giving
        // angles -70, -35, 0, 35 and 70. A single drone sits at 0.
        float spreadStep = total > 1 ? 140f / (total - 1) : 0f;
        float angleDeg = total > 1 ? -70f + id * spreadStep : 0f;
        float angleRad = angleDeg * Mathf.Deg2Rad;

        float x = Mathf.Sin(angleRad) * formationRadius;
        // Cos is 1 at the centre and about 0.34 at ±70 degrees. The middle drone therefore sits at
        // maxHeightOffset, and with the defaults the outer drones sit at about 2.36.
        float heightVariation = Mathf.Lerp(minHeightOffset, maxHeightOffset, Mathf.Cos(angleRad));

        // Ids cycle the depth offset through -1.2, 0 and +1.2, so neighbouring drones are
        // staggered front to back.
        float z = (id % 3 - 1) * 1.2f;

        Vector3 slot = playerTarget.position + new Vector3(x, heightVariation, z);

        // Clamp con bounds del collider
        Bounds b = AreaBounds;
        slot.x = Mathf.Clamp(slot.x, b.min.x + wallMargin, b.max.x - wallMargin);
        slot.y = Mathf.Clamp(slot.y, b.min.y + wallMargin, b.max.y - wallMargin);
        slot.z = Mathf.Clamp(slot.z, b.min.z + wallMargin, b.max.z - wallMargin);

        Vector3 dir = slot - playerTarget.position;
        float dist = dir.magnitude;

        // A ray from the player to the slot checks obstacleLayer and ignores triggers. If
        // something blocks it, the slot moves to the hit point, pushed wallMargin off the surface,
        // and is not clamped again.
        if (dist > 0.01f && Physics.Raycast(playerTarget.position, dir.normalized, out RaycastHit hit, dist, obstacleLayer, QueryTriggerInteraction.Ignore))
        {
            slot = hit.point + hit.normal * wallMargin;
        }

        return slot;
    }

    public void AlertNearbyDrones(Vector3 alertPosition, float alertRadius)
    {
        foreach (DroneBoid drone in allDrones)
        {
            if (drone.currentState == DroneBoid.DroneState.ShutDown)
            {
                if (Vector3.Distance(drone.transform.position, alertPosition) <= alertRadius)
                    drone.TriggerWakeUp();
            }
        }
    }
}
