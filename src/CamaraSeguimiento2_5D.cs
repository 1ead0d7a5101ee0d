/*
 * Follows the target in LateUpdate, aiming at its position plus a fixed offset plus a look-ahead
 * in the direction of its Rigidbody or Rigidbody2D velocity. The look-ahead is capped in length, Z
 * is pinned to offset.z, and the point is optionally clamped so the visible area stays inside a
 * rectangle. SmoothDamp then eases the camera toward that point, keeping its own velocity between
 * frames. The target can be found by the Player tag, and its rigidbodies are looked up only once
 * in Start, so assigning a new target later keeps the old velocity source.
 */
using UnityEngine;

/// <summary>
/// Controlador de cámara dinámico con amortiguación y corrección por inercia física.
/// Desacoplado para reaccionar automáticamente a Rigidbody 2D o 3D.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CamaraSeguimiento2_5D : MonoBehaviour
{
    [Header("Objetivo a Seguir")]
    [SerializeField] private Transform objetivo;

    [Header("Parámetros de Posicionamiento 2.5D")]
    [Tooltip("Separación geométrica para vistas de perspectiva lateral o isométrica.")]
    [SerializeField] private Vector3 offset = new Vector3(0f, 1f, -10f);

    [Header("Inercia por Velocidad (Look-Ahead)")]
    [Tooltip("Multiplicador de proyección usado en naves espaciales arcade.")]
    [SerializeField] private float factorInercia = 0.5f;
    [SerializeField] private float inerciaMaxima = 3f;

    [Header("Configuración del Lerp / SmoothDamp")]
    [SerializeField] private float tiempoSuavizado = 0.15f;

    [Header("Restricciones de Campo de Visión")]
    [SerializeField] private bool limitarCamara = true;
    [SerializeField] private Vector2 minLimites = new Vector2(-20f, -10f);
    [SerializeField] private Vector2 maxLimites = new Vector2(50f, 15f);

    private Camera camara;
    /// <summary>
    /// SmoothDamp's running velocity, which has to persist across frames for the easing to stay
    /// continuous.
    /// </summary>
    private Vector3 velocidadCamara;
    
    // Referencias a componentes de fisica acopladas al objetivo
    private Rigidbody rbJugador;
    private Rigidbody2D rb2dJugador;

    private void Start()
    {
        camara = GetComponent<Camera>();

        // Autocaptura de la nave si se colocó con el tag "Player" en escena
        if (objetivo == null)
        {
            GameObject playerObj = GameObject.FindWithTag("Player");
            if (playerObj != null) objetivo = playerObj.transform;
        }

        ObtenerRigidbodyObjetivo();
    }

    /// <summary>
    /// Extrae de forma dinámica tanto la velocidad lineal 3D como la 2D en tiempo de ejecución.
    /// </summary>
    private void ObtenerRigidbodyObjetivo()
    {
        if (objetivo != null)
        {
            rbJugador = objetivo.GetComponent<Rigidbody>();
            // Both are looked up, but the 3D body is read first in LateUpdate.
            rb2dJugador = objetivo.GetComponent<Rigidbody2D>();
        }
    }

    // Utilizamos LateUpdate en lugar de Update para garantizar que el movimiento simulado
    // del Rigidbody se haya ejecutado por completo antes de actualizar la vista gráfica.
    private void LateUpdate()
    {
        if (objetivo == null) return;

        // 1. Captura universal de la velocidad vectorial instantánea
        Vector3 velocidadActual = Vector3.zero;
        // With no rigidbody the velocity stays zero and there is no look-ahead.
        if (rbJugador != null)
        {
            velocidadActual = rbJugador.linearVelocity;
        }
        else if (rb2dJugador != null)
        {
            velocidadActual = rb2dJugador.linearVelocity;
        }

        // 2. Cálculo de la compensación de la inercia en el espacio 2D/3D
        Vector3 inerciaCalculada = velocidadActual * factorInercia;
        
        // Limitar la magnitud del vector de inercia para prevenir mareos en vista lateral
        inerciaCalculada = Vector3.ClampMagnitude(inerciaCalculada, inerciaMaxima);

        // 3. Posición destino compuesta
        Vector3 posicionDestino = objetivo.position + offset + inerciaCalculada;
        // Example: target at (4,2,0), offset (0,1,-10) and velocity (10,0,0) give a look-ahead of
        // (5,0,0), which is capped to length 3, so the destination is (7,3,-10). Z always ends up
        // at offset.z, whatever the target's depth.
        posicionDestino.z = offset.z; // Mantenemos el eje Z estrictamente fijo para la perspectiva 2.5D

        // 4. Restricciones espaciales absolutas
        if (limitarCamara)
        {
            posicionDestino = RestringirALimites(posicionDestino);
        }

        // 5. Interpolación soberana amortiguada (SmoothDamp es preferible a Lerp para seguimiento cinemático)
        transform.position = Vector3.SmoothDamp(transform.position, posicionDestino, ref velocidadCamara, tiempoSuavizado);
    }

    private Vector3 RestringirALimites(Vector3 pos)
    {
        // Half extents of the view: orthographicSize is half the visible height, and the width
        // follows from the aspect ratio.
        float altura = camara.orthographicSize;
        float anchura = altura * camara.aspect;

        // Si la cámara es en Perspectiva en lugar de Ortográfica, recalculamos el campo de visión percibido
        if (!camara.orthographic)
        {
            // In perspective, half the height is the distance to the target's plane times
            // tan(fov/2): a distance of 10 with a 60° FOV gives about 5.77, and about 10.26 wide
            // at 16:9.
            altura = Mathf.Abs(pos.z - objetivo.position.z) * Mathf.Tan(camara.fieldOfView * 0.5f * Mathf.Deg2Rad);
            anchura = altura * camara.aspect;
        }

        // Restricciones horizontales
        float limiteIzquierdo = minLimites.x + anchura;
        // The bounds shrink by the half width so the view edges stay inside: with x bounds of
        // -20..50 and a half width of 10.26, the camera x is clamped to -9.74..39.74.
        float limiteDerecho = maxLimites.x - anchura;
        
        // Restricciones verticales
        float limiteInferior = minLimites.y + altura;
        float limiteSuperior = maxLimites.y - altura;

        // Si la vista controlada excede físicamente el tamaño total del mapa, encuadrar al centro absoluto
        if (limiteIzquierdo > limiteDerecho)
        {
            // If the view is wider than the bounds, the camera is centered on them instead.
            pos.x = (minLimites.x + maxLimites.x) * 0.5f;
        }
        else
        {
            pos.x = Mathf.Clamp(pos.x, limiteIzquierdo, limiteDerecho);
        }

        if (limiteInferior > limiteSuperior)
        {
            pos.y = (minLimites.y + maxLimites.y) * 0.5f;
        }
        else
        {
            pos.y = Mathf.Clamp(pos.y, limiteInferior, limiteSuperior);
        }

        return pos;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // Draws the bounds as a box on the z = 0 plane.
        Vector3 centro = new Vector3((minLimites.x + maxLimites.x) * 0.5f, (minLimites.y + maxLimites.y) * 0.5f, 0f);
        Vector3 tamaño = new Vector3(maxLimites.x - minLimites.x, maxLimites.y - minLimites.y, 1f);
        Gizmos.DrawWireCube(centro, tamaño);
    }
}
