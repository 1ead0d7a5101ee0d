/*
 * Each frame, draws a two-point beam from puntoInicio along its forward axis that ends at the
 * first hit on capasAfectadas within distanciaMaxima, or at full length if nothing is hit, and
 * scrolls the beam's texture sideways. Hitting a collider tagged Player only logs a message.
 */
using UnityEngine;

public class Laser3D : MonoBehaviour
{
    private LineRenderer lineRenderer;

    [Header("Parámetros del Láser")]
    public float distanciaMaxima = 50f; 
    public float velocidadTextura = 5f; 

    [Header("Colisión y Origen")]
    public Transform puntoInicio;      
    public LayerMask capasAfectadas;   

    private void Start()
    {
        // SetPosition later writes indices 0 and 1, so the LineRenderer on this object needs at
        // least two positions.
        lineRenderer = GetComponent<LineRenderer>();
    }

    private void Update()
    {
        DispararLaser();
        AnimarTextura();
    }

    private void DispararLaser()
    {
        lineRenderer.SetPosition(0, puntoInicio.position);

        Vector3 direccion = puntoInicio.forward;

        // Física 3D (Raycast)
        if (Physics.Raycast(puntoInicio.position, direccion, out RaycastHit hit3D, distanciaMaxima,capasAfectadas))
        {
            lineRenderer.SetPosition(1, hit3D.point);

            // The tag is read from the collider that was hit, which may be a child of the player
            // rather than its root.
            if (hit3D.collider.CompareTag("Player"))
            {
                Debug.Log("¡El láser tocó al jugador!");
            }
        }
        else
        {
            Vector3 puntoFinal = puntoInicio.position + (direccion * distanciaMaxima);
            lineRenderer.SetPosition(1, puntoFinal);
        }
    }

    private void AnimarTextura()
    {
        // The offset grows with Time.time, so at velocidadTextura 5 the texture slides 5 units per
        // second, toward negative X.
        float offsetX = Time.time * velocidadTextura;
        lineRenderer.material.SetTextureOffset("_BaseMap", new Vector2(-offsetX, 0));
    }
}
