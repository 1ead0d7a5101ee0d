/*
 * Looks at other vehicles inside detectionRadius and returns a sideways push plus a speed limit
 * for this car. Only cars in a cone ahead count: one facing toward this car is treated as head-on,
 * and one heading the same way as a car to follow. Contributions from all such cars add up in one
 * VehicleInteractionResult, which VehicleAIController reads once per frame.
 */
using UnityEngine;

// Resultado de la evaluación: empuje lateral y límite de velocidad
// Result of one evaluation: sideways push and speed limit for this car.
public struct VehicleInteractionResult
{
    public Vector3 evasionForce;
    public float speedFactor;
    public bool isHeadOn;
    public bool isYielding;
}

// Análisis de evasión de coches
public class VehicleFlockingSeparation : MonoBehaviour
{
    [Header("Evaluación de Cruces Dinámicos")]
    public float detectionRadius = 8.0f;
    public float minSafeDistance = 3.5f;
    public float minYieldSpeedFactor = 0.15f;
    public LayerMask vehicleMask;

    public VehicleInteractionResult EvaluateVehicleInteractions()
    {
        VehicleInteractionResult result = new VehicleInteractionResult
        {
            evasionForce = Vector3.zero,
            speedFactor = 1.0f,
            isHeadOn = false,
            isYielding = false
        };

        // One entry per collider, so a car built from several colliders on vehicleMask counts
        // several times.
        Collider[] nearbyVehicles = Physics.OverlapSphere(transform.position, detectionRadius, vehicleMask);

        foreach (Collider col in nearbyVehicles)
        {
            if (col.gameObject == gameObject) continue;

            Vector3 distVector = col.transform.position - transform.position;
            distVector.y = 0;
            float distanceToOther = distVector.magnitude;
            // Distances under half of minSafeDistance are raised to that floor, which caps the
            // head-on push below; with the defaults it is at most 8 / 1.75 ≈ 4.6.
            float safeDistanceDivider = Mathf.Max(distanceToOther, minSafeDistance * 0.5f);

            Vector3 dirToOther = distVector.normalized;
            float alignment = Vector3.Dot(transform.forward, dirToOther);

            // A dot above 0.5 keeps only cars within 60 degrees either side of straight ahead;
            // cars beside or behind are ignored.
            if (alignment > 0.5f)
            {
                float headingAlignment = Vector3.Dot(transform.forward, col.transform.forward);

                // --- CASO 1: COLISIÓN FRONTAL O DE CRUCE CERRADO ---
                if (headingAlignment < -0.5f)
                {
                    result.isHeadOn = true;
                    
                    // Apartamos el eje de colisión hacia la derecha
                    result.evasionForce += transform.right * (detectionRadius / safeDistanceDivider);

                    // Both cars run this same test, so with distinct ids only the car with the
                    // lower GetEntityId value slows down, and the other only swerves. Example: 4
                    // units apart with the defaults gives max(0.15, 4 / 8) = 0.5.
                    if (gameObject.GetEntityId() < col.gameObject.GetEntityId())
                    {
                        result.speedFactor = Mathf.Min(result.speedFactor, Mathf.Max(minYieldSpeedFactor, Mathf.Clamp01(distanceToOther / detectionRadius)));
                        result.isYielding = true;
                    }
                }
                // --- CASO 2: FRENADO Y ALINEACIÓN TRAS EL COCHE DE DELANTE ---
                else if (headingAlignment > 0.5f)
                {
                    // Maps the gap linearly: 0 at or below minSafeDistance, 1 at detectionRadius.
                    // With the defaults, a gap of 5.75 gives (5.75 - 3.5) / 4.5 = 0.5.
                    float spacingFactor = Mathf.Clamp01((distanceToOther - minSafeDistance) / (detectionRadius - minSafeDistance));

                    // Mínimo de seguridad: evita el freno total completo que paraliza los pelotones
                    spacingFactor = Mathf.Max(minYieldSpeedFactor, spacingFactor);

                    // Min keeps the tightest limit when several cars are ahead.
                    result.speedFactor = Mathf.Min(result.speedFactor, spacingFactor);
                    if (spacingFactor < 0.99f)
                    {
                        result.isYielding = true;
                    }

                    // --- COMPORTAMIENTO DE ALINEACIÓN Y REPULSIÓN ESCALADA ---
                    // La fuerza lateral multiplicadora crece si estamos MUY pegados al coche delante
                    float lateralImpulse = Mathf.Lerp(1.5f, 0.4f, spacingFactor);

                    result.evasionForce += transform.right * lateralImpulse;
                }
            }
        }
        return result;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, minSafeDistance);
    }
}
