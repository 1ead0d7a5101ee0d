/*
 * At start, creates meteorCount meteors just beyond a random edge of the camera view, at a set
 * depth. Each gets a random uniform scale, an optional wander speed that is higher for smaller
 * meteors, and a heading toward the centre of the view at that same depth.
 */
using UnityEngine;

public class MeteorSpawnerWander : MonoBehaviour
{
    [Header("Configuración de Spawn")]
    public GameObject meteorPrefab; // Tu prefab de meteorito
    public int meteorCount = 10; // Cuántos meteoritos generar
    public Camera mainCamera;
    public float distanceFromCamera = 10f; // Distancia desde la cámara para spawnear

    [Header("Configuración de Escala")]
    public float minScale = 0.1f; // Escala mínima de meteoritos
    public float maxScale = 0.7f; // Escala máxima de meteoritos

    [Header("Configuración de Velocidad")]
    public bool adjustSpeedByScale = true;
    public float minSpeed = 1.5f; // Velocidad mínima
    public float maxSpeed = 5f; // Velocidad máxima

    void Start()
    {
        // Falls back to the camera tagged MainCamera, since spawning needs a camera.
        if (mainCamera == null)
            mainCamera = Camera.main;

        SpawnMeteors();
    }

    void SpawnMeteors()
    {
        for (int i = 0; i < meteorCount; i++)
        {
            // Posición aleatoria fuera de la pantalla
            Vector3 spawnPosition = GetRandomPositionOutsideScreen();

            // Crear meteorito
            GameObject meteor = Instantiate(meteorPrefab, spawnPosition, Quaternion.identity);

            // Escala aleatoria
            float randomScale = Random.Range(minScale, maxScale);
            meteor.transform.localScale = Vector3.one * randomScale;

            // Ajustar velocidad según escala (opcional)
            if (adjustSpeedByScale)
            {
                MeteorWanderingInArea meteorWandering = meteor.GetComponent<MeteorWanderingInArea>();
                if (meteorWandering != null)
                {
                    // Meteoritos más pequeños = más rápidos
                    // Meteoritos más grandes = más lentos
                    float scaleInverse = Mathf.InverseLerp(minScale, maxScale, randomScale);
                    // InverseLerp maps the scale to 0..1, and the reversed Lerp turns that into a
                    // speed. With the defaults, scale 0.4 maps to 0.5 and a speed of 3.25. The
                    // smallest scale gets 5 and the largest gets 1.5.
                    meteorWandering.speed = Mathf.Lerp(maxSpeed, minSpeed, scaleInverse);
                }
            }

            // Orientar el meteorito hacia el centro de la escena
            Vector3 directionToCenter = (mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, distanceFromCamera)) - spawnPosition).normalized;
            // Setting forward replaces the identity rotation given by Instantiate.
            meteor.transform.forward = directionToCenter;
        }
    }

    Vector3 GetRandomPositionOutsideScreen()
    {
        // Elegir un lado aleatorio de la pantalla (0: izq, 1: der, 2: arriba, 3: abajo)
        float viewportX = 0;
        float viewportY = 0;

        // Random.Range with ints excludes the upper bound, so side is 0 to 3.
        int side = Random.Range(0, 4);

        switch (side)
        {
            case 0: // Izquierda
                // An offset of 0.1 to 0.2 viewport units past the edge keeps the spawn just off
                // screen. Along the edge, the position is anywhere from 0 to 1.
                viewportX = Random.Range(-0.2f, -0.1f);
                viewportY = Random.Range(0f, 1f);
                break;
            case 1: // Derecha
                viewportX = Random.Range(1.1f, 1.2f);
                viewportY = Random.Range(0f, 1f);
                break;
            case 2: // Arriba
                viewportX = Random.Range(0f, 1f);
                viewportY = Random.Range(1.1f, 1.2f);
                break;
            case 3: // Abajo
                viewportX = Random.Range(0f, 1f);
                viewportY = Random.Range(-0.2f, -0.1f);
                break;
        }

        // The viewport z is a distance from the camera in world units, so every meteor starts
        // distanceFromCamera ahead.
        Vector3 viewportPosition = new Vector3(viewportX, viewportY, distanceFromCamera);
        return mainCamera.ViewportToWorldPoint(viewportPosition);
    }
}
