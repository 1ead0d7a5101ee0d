/*
 * Trigger pickup that, when a collider tagged Player enters, sets that collider's transform to a
 * fixed local scale, switches its active child particle systems to hierarchy scaling, and destroys
 * itself so it applies once.
 */
using UnityEngine;

/// <summary>
/// Pickup puntual de cambio de tamaño: recoges para cambiar la escala
/// local del jugador una vez (no es un estado temporal). No confundir
/// con ShipScaler, que es la mecánica de encogimiento principal (tamaño
/// grande/pequeño con tecla/pad y bloqueo si no cabe).
/// </summary>
public class ScalePowerUp : MonoBehaviour
{
    [SerializeField] private Vector3 newScale = new Vector3(0.5f, 0.5f, 0.5f);

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Scales the object that owns the touching collider, which may be a child rather than
            // the ship's root.
            other.transform.localScale = newScale;
            // Las partículas se escalan con toda la jerarquía, para que
            // las estelas acompañen al nuevo tamaño (como en ShipScaler.cs).
            foreach (ParticleSystem ps in other.GetComponentsInChildren<ParticleSystem>())
            {
                var main = ps.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
            Destroy(gameObject);
        }
    }
}
