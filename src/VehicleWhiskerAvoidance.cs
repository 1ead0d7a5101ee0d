/*
 * Senses obstacles with three rays from the car's origin: one straight ahead and two turned
 * ±whiskerAngle about the vertical axis. The hits become a unit sideways push. HasObstacleAhead is
 * the yes/no test, and GetAvoidanceForce repeats the casts to weigh each hit by closeness.
 * lastAvoidSide remembers the last clear choice of side, so a blind frontal hit keeps turning the
 * same way.
 */
using UnityEngine;

// Antenas de esquiva
public class VehicleWhiskerAvoidance : MonoBehaviour
{
    [Header("Sensores de Antenas")]
    public float centerRayLength = 8f;
    public float sideRayLength = 8f;
    public float whiskerAngle = 35f;
    public LayerMask obstacleMask;

    [Header("Memoria de Maniobra")]
    [SerializeField] private float lastAvoidSide = 1f;

    public bool HasObstacleAhead()
    {
        bool isBlockedFront = Physics.Raycast(transform.position, transform.forward, centerRayLength, obstacleMask);
        bool isBlockedLeft = Physics.Raycast(transform.position, Quaternion.Euler(0f, -whiskerAngle, 0f) * transform.forward, sideRayLength, obstacleMask);
        bool isBlockedRight = Physics.Raycast(transform.position, Quaternion.Euler(0f, whiskerAngle, 0f) * transform.forward, sideRayLength, obstacleMask);

        // Any single hit is enough; distances do not matter here.
        return isBlockedFront || isBlockedRight || isBlockedLeft;
    }

    public Vector3 GetAvoidanceForce()
    {
        Vector3 accumulatedForce = Vector3.zero;
        bool isBlockedSide = false;
        float directionBalance = 0f;

        // 1. Rayo Frontal Central: Impulso en la dirección de la normal del muro frontal
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hitF, centerRayLength, obstacleMask))
        {
            // Closer hits weigh more: a wall 3 units away gives 0.5 and one at 0.75 gives 2; the
            // 0.1 floor caps the power at 15.
            float frontalPower = 1.5f / Mathf.Max(hitF.distance, 0.1f);
            accumulatedForce += hitF.normal * frontalPower;

            // Balance horizontal para decidir en frontales ciegos
            float relativeSide = Vector3.Dot(hitF.normal, transform.right);
            // Example: a normal with dot -0.6 against transform.right, at power 0.5, adds 0.3 and
            // favours turning toward +right.
            directionBalance += -relativeSide * frontalPower; 
        }

        // 2. Antena Lateral (ángulo negativo)
        Vector3 rayDirLeft = Quaternion.Euler(0f, -whiskerAngle, 0f) * transform.forward;
        if (Physics.Raycast(transform.position, rayDirLeft, out RaycastHit hitL, sideRayLength, obstacleMask))
        {
            float sidePowerLeft = 1.0f / Mathf.Max(hitL.distance, 0.1f);
            // Side hits use 1 instead of 1.5, so at equal distance they count two thirds of a
            // frontal hit.
            accumulatedForce += transform.right * sidePowerLeft; 
            directionBalance += sidePowerLeft; 
            isBlockedSide = true;
        }

        // 3. Antena Lateral (ángulo positivo)
        Vector3 rayDirRight = Quaternion.Euler(0f, whiskerAngle, 0f) * transform.forward;
        if (Physics.Raycast(transform.position, rayDirRight, out RaycastHit hitR, sideRayLength, obstacleMask))
        {
            float sidePowerRight = 1.0f / Mathf.Max(hitR.distance, 0.1f);
            accumulatedForce -= transform.right * sidePowerRight; // Empuje hacia la izquierda
            directionBalance -= sidePowerRight; 
            isBlockedSide = true;
        }

        // --- COMPORTAMIENTO TOMA DE DECISIÓN DE GIRO ---
        if (Mathf.Abs(directionBalance) > 0.05f)
        {
            lastAvoidSide = Mathf.Sign(directionBalance);
        }

        // The fallback push is added when neither angled ray hit, so a frontal-only hit always
        // gets a unit push toward lastAvoidSide on top of the wall normal. It is also added when
        // the summed force nearly cancels, as with two equal side hits.
        if (!isBlockedSide || accumulatedForce.sqrMagnitude < 0.05f)
        {
            accumulatedForce += transform.right * lastAvoidSide * 1.0f; // Maniobra de escuadra segura
        }

        // Normalized, so the caller's avoidanceWeight alone sets the strength.
        return accumulatedForce.normalized;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawRay(transform.position, transform.forward * centerRayLength);
        Gizmos.DrawRay(transform.position, Quaternion.Euler(0f, -whiskerAngle, 0f) * transform.forward * sideRayLength);
        Gizmos.DrawRay(transform.position, Quaternion.Euler(0f, whiskerAngle, 0f) * transform.forward * sideRayLength);
    }
}
