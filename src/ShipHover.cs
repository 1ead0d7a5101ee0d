/*
 * Bobs the object up and down around its starting position, spins it about its Y axis, and pulses
 * the emission of a named child's material between two brightness levels.
 */
using UnityEngine;

public class ShipHover : MonoBehaviour
{
    [Header("Configuración Flotado")]
    public float amplitud = 0.5f;
    public float velocidad = 1f;

    [Header("Rotación")]
    public float rotationSpeed = 5f;

    [Header("Objetivo")]
    public string nombreDelHijo = "spacestation.023_low";

    [Header("Control de Luz")]
    public Color colorLuz = Color.white;

    [Range(0.1f, 5f)]
    public float brilloMin = 1f; // Intensidad mínima

    [Range(0.5f, 10f)]
    public float brilloMax = 2f; // Intensidad máxima

    [Range(0.5f, 5f)]
    public float velocidadLuz = 2f; // Velocidad del parpadeo

    private Vector3 posInicial;
    private Material materialLuz;

    void Start()
    {
        posInicial = transform.position;

        // Buscamos al hijo
        Transform luz = transform.Find(nombreDelHijo);

        if (luz != null)
        {
            Renderer r = luz.GetComponent<Renderer>();

            if (r != null)
            {
                materialLuz = r.material;

                // Activamos emisión en el material
                materialLuz.EnableKeyword("_EMISSION");
            }
        }
        else
        {
            Debug.LogError("¡No encontré al hijo! Revisa el nombre en el Inspector.");
        }
    }

    void Update()
    {
        // 1. Flotación
        float nuevaY = posInicial.y + Mathf.Sin(Time.time * velocidad) * amplitud;
        transform.position = new Vector3(posInicial.x, nuevaY, posInicial.z);

        // 2. Rotación sobre su propio eje
        transform.Rotate(0f, rotationSpeed * Time.deltaTime, 0f);

        // 3. Parpadeo de la luz
        if (materialLuz != null)
        {
            // PingPong runs t from 0 to 1 and back, taking 1/velocidadLuz seconds each way. At the
            // default of 2, that is half a second up and half a second down.
            float t = Mathf.PingPong(Time.time * velocidadLuz, 1f);
            float intensidad = Mathf.Lerp(brilloMin, brilloMax, t);

            materialLuz.SetColor("_EmissionColor", colorLuz * intensidad);
        }
    }
}
