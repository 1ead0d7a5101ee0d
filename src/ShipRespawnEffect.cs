/*
 * Plays an appearance effect on request: TriggerRespawn swaps the renderer to a fresh copy of the
 * respawn material, a coroutine drives a float shader property from 0 to 1 over duration, and the
 * material captured in Awake is put back at the end.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Efecto visual de resurrección del submarino: anima la propiedad del
/// shader de 0 a 1 en una copia del material de respawn y al terminar
/// restaura el material original.
/// </summary>
public class ShipRespawnEffect : MonoBehaviour
{
    [SerializeField] private Renderer shipRenderer;
    [SerializeField] private Material respawnMaterial;
    [SerializeField] private float duration = 1.5f;
    [SerializeField] private string shaderProperty = "_Progress";

    private Material originalMaterial;
    private Material instanceRespawnMaterial;

    private void Awake()
    {
        // Si no se asigna en el inspector, busca el renderer en los hijos
        if (shipRenderer == null)
        {
            shipRenderer = GetComponentInChildren<Renderer>();
        }

        if (shipRenderer != null)
        {
            // Read before any swap, so later restores return to the material the renderer started
            // with.
            originalMaterial = shipRenderer.sharedMaterial;
        }
    }

    public void TriggerRespawn()
    {
        if (shipRenderer == null || respawnMaterial == null) return;

        // A second call restarts the effect from 0 instead of running two loops on the same
        // renderer.
        StopAllCoroutines();
        // La copia de una animación cortada se destruye aquí, ya que su rutina no llega al final.
        if (instanceRespawnMaterial != null) Destroy(instanceRespawnMaterial);
        StartCoroutine(AnimateRespawnRoutine());
    }

    private IEnumerator AnimateRespawnRoutine()
    {
        // Instanciamos el material solo cuando se lanza el efecto.
        instanceRespawnMaterial = new Material(respawnMaterial);
        shipRenderer.material = instanceRespawnMaterial;

        float timer = 0f;

        while (timer < duration)
        {
            // Scaled time: with time scale 0 the timer never advances and the copy stays on.
            timer += Time.deltaTime;
            
            // Calculamos el progreso (0 = invisible, 1 = visible)
            float progress = Mathf.Clamp01(timer / duration);
            
            // Actualizamos la propiedad del material (por defecto el nombre en el shader es _Progress)
            if (instanceRespawnMaterial.HasProperty(shaderProperty))
            {
                // If the shader lacks the property, the copy is still shown for the full duration,
                // only without animation.
                instanceRespawnMaterial.SetFloat(shaderProperty, progress);
            }

            yield return null;
        }

        // Al terminar, restauramos el material original y destruimos el de instancia
        shipRenderer.material = originalMaterial;
        Destroy(instanceRespawnMaterial);
    }
}
