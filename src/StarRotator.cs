/*
 * Turns the object about its local Y axis at rotationSpeed degrees per second, every frame.
 */
using UnityEngine;

public class StarRotator : MonoBehaviour
{
    [Header("Configuración de Rotación")]
    public float rotationSpeed = 0.8f; // velocidad moderada

    void Update()
    {
        // Rota eje Y
        transform.Rotate(0f, rotationSpeed * Time.deltaTime, 0f);
    }
}
