/*
 * Plays the same appearance effect automatically in Start and, when enableDebugKey is set, on the
 * R key. Each start destroys any copy left by an interrupted run before making a new one, and the
 * finished routine restores the material captured in Awake.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Flash de aparición del submarino: `_Progress` de 0 a 1 sobre una
/// copia de instancia del material de respawn, que se destruye al
/// terminar restaurando el material original. Se lanza en Start y,
/// con la tecla de depuración activada, con R.
/// </summary>
public class ShipRespawnManager : MonoBehaviour
{
    [SerializeField] private Renderer shipRenderer;
    [SerializeField] private Material respawnMaterial;
    [SerializeField] private float duration = 1.5f;
    [SerializeField] private string shaderProperty = "_Progress";
    [SerializeField] private bool enableDebugKey;

    private Material originalMaterial;
    private Material instanceRespawnMaterial;

    private void Awake()
    {
        if (shipRenderer == null)
        {
            shipRenderer = GetComponentInChildren<Renderer>();
        }

        if (shipRenderer != null)
        {
            originalMaterial = shipRenderer.sharedMaterial;
        }
    }

    private void Start()
    {
        PlaySpawnEffect();
    }

    private void Update()
    {
        // Polls the legacy Input class, unlike ShipScaler, which uses the Input System package.
        if (enableDebugKey && Input.GetKeyDown(KeyCode.R))
        {
            PlaySpawnEffect();
        }
    }

    public void PlaySpawnEffect()
    {
        if (shipRenderer == null || respawnMaterial == null) return;

        StopAllCoroutines();
        // Stopping the coroutine skips its own cleanup, so the copy from an interrupted run is
        // destroyed here.
        if (instanceRespawnMaterial != null) Destroy(instanceRespawnMaterial);
        StartCoroutine(AnimateSpawnRoutine());
    }

    private IEnumerator AnimateSpawnRoutine()
    {
        instanceRespawnMaterial = new Material(respawnMaterial);
        shipRenderer.material = instanceRespawnMaterial;

        float timer = 0f;

        // With a duration of zero or less the loop never runs: the copy is assigned and at once
        // replaced by the original material.
        while (timer < duration)
        {
            timer += Time.deltaTime;

            // Example: at 0.75 s of 1.5 the property is set to 0.5.
            float progress = Mathf.Clamp01(timer / duration);

            if (instanceRespawnMaterial.HasProperty(shaderProperty))
            {
                instanceRespawnMaterial.SetFloat(shaderProperty, progress);
            }

            yield return null;
        }

        shipRenderer.material = originalMaterial;
        if (instanceRespawnMaterial != null) Destroy(instanceRespawnMaterial);
    }
}
