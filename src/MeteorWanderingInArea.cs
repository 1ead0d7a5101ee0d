/*
 * Moves a meteor forward at a constant speed. It steers toward a random wander point on a circle
 * ahead and spins about a random axis for looks. Once it leaves the box of the first AreaBounds
 * found, a push back along each crossed axis is added to the steering and it turns three times
 * faster. Without an AreaBounds, it wanders with no limit.
 */
using UnityEngine;

public class MeteorWanderingInArea : MonoBehaviour
{
    public float speed = 3f; // Velocidad de movimiento
    public float circleDistance = 4f; // Distancia de proyección de los círculos
    public float circleRadius = 2f; // Radio de los círculos
    public float changeRate = 1f; // Velocidad de cambio del ángulo (aleatorio)
    public float rotationSpeed = 30f; // Velocidad de auto-rotación (en grados/segundo)
    public float boundaryForce = 8f; // Fuerza para regresar al área

    private float wanderAngle;
    private Vector3 rotationAxis; // Eje aleatorio de rotación
    private AreaBounds areaBounds; // Referencia al área de colisión
    /// <summary>
    /// Set on the first frame outside and cleared on return, so the wander angle is reset once per
    /// exit rather than every frame.
    /// </summary>
    private bool isOut = false; // Detecta si está fuera o estaba fuera

    void Start()
    {
        // Inicializar el ángulo de wandering, eje de rotación y buscar el AreaBounds
        wanderAngle = Random.Range(0f, 360f);
        rotationAxis = Random.onUnitSphere; // Eje completamente aleatorio
        areaBounds = FindAnyObjectByType<AreaBounds>(); // Búsqueda compatible
    }

    void Update()
    {
        // Detectar si el objeto está fuera del área
        Vector3 boundaryCorrection = GetBoundaryCorrection();

        // Si está saliéndose del área por primera vez, cambiar la dirección inmediatamente
        if (boundaryCorrection != Vector3.zero)
        {
            if (!isOut) // Solo cambiar dirección una vez al salir
            {
                // Calcular hacia dónde debe apuntar
                Vector3 directionToCenter = (areaBounds.transform.position - transform.position).normalized;

                // Establecer el nuevo ángulo de wander basado en la dirección hacia el centro
                wanderAngle = Mathf.Atan2(directionToCenter.y, directionToCenter.x) * Mathf.Rad2Deg;

                isOut = true; // Marcar que ya cambió la dirección
            }
        }
        else
        {
            isOut = false; // Reiniciar cuando vuelva a estar dentro
        }

        // Calcular la fuerza de wandering + corrección de límites
        Vector3 wanderForce = GetWanderForce() + boundaryCorrection;
        Vector3 desiredDirection = wanderForce.normalized;

        // Suavizar la rotación hacia la dirección deseada
        if (desiredDirection != Vector3.zero)
        {
            // Si está fuera del área, hace un giro más rápido
            Quaternion targetRotation = Quaternion.LookRotation(desiredDirection);
            // Unlike rotationSpeed, which the self-spin below uses in degrees per second, turnRate
            // is a Slerp rate: about 0.1 of the remaining turn per frame at 60 fps when outside.
            float turnRate = isOut ? 6f : 2f; // Giro rápido cuando está fuera, suave cuando está dentro
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * turnRate);
        }

        // Aplicar movimiento hacia adelante
        transform.position += transform.forward * speed * Time.deltaTime;

        // Aplicar auto-rotación sobre un eje aleatorio
        transform.Rotate(rotationAxis, rotationSpeed * Time.deltaTime, Space.Self);
    }

    Vector3 GetWanderForce()
    {
        // Cambiar el ángulo de wander suavemente
        wanderAngle += Random.Range(-changeRate, changeRate);

        // Calcular el centro del círculo delante del objeto
        Vector3 circleCenter = transform.forward * circleDistance;

        // Calcular la posición en el círculo usando el ángulo de wander
        Vector3 offset = new Vector3(
            Mathf.Cos(wanderAngle * Mathf.Deg2Rad),
            Mathf.Sin(wanderAngle * Mathf.Deg2Rad),
            Mathf.Sin((wanderAngle * 0.5f) * Mathf.Deg2Rad) // Añadir variación en Z
        ) * circleRadius;

        // Devolver la dirección hacia el objetivo en el círculo
        return (circleCenter + offset).normalized;
    }

    Vector3 GetBoundaryCorrection()
    {
        if (areaBounds == null)
            return Vector3.zero;

        Vector3 correction = Vector3.zero;
        Vector3 minBounds = areaBounds.GetMinBounds();
        Vector3 maxBounds = areaBounds.GetMaxBounds();

        // Corrección en X
        if (transform.position.x < minBounds.x)
            correction.x = 1f;
        else if (transform.position.x > maxBounds.x)
            correction.x = -1f;

        // Corrección en Y
        if (transform.position.y < minBounds.y)
            correction.y = 1f;
        else if (transform.position.y > maxBounds.y)
            correction.y = -1f;

        // Corrección en Z
        if (transform.position.z < minBounds.z)
            correction.z = 1f;
        else if (transform.position.z > maxBounds.z)
            correction.z = -1f;

        return correction * boundaryForce;
    }

    // Dibujar gizmos en el editor para visualizar el wandering y la auto-rotación
    void OnDrawGizmosSelected()
    {
        // Dibujar el círculo de proyección
        Vector3 circleCenter = transform.position + transform.forward * circleDistance;
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(circleCenter, circleRadius);

        // Dibujar la dirección deseada
        Vector3 offset = new Vector3(
            Mathf.Cos(wanderAngle * Mathf.Deg2Rad),
            Mathf.Sin(wanderAngle * Mathf.Deg2Rad),
            Mathf.Sin((wanderAngle * 0.5f) * Mathf.Deg2Rad)
        ) * circleRadius;

        Gizmos.color = Color.green;
        // Shows the same circle point GetWanderForce uses, from the current wanderAngle, without
        // advancing it.
        Gizmos.DrawLine(transform.position, circleCenter + offset * 1f);
    }
}
