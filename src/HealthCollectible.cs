/*
 * Repair pickup: heals the ship through PlayerHealth by healAmount, and is consumed only when the
 * ship has PlayerHealth and is below MaxHealth.
 */
using UnityEngine;

/// <summary>
/// Coleccionable de vida (botiquín).
/// Al ser recogido, restaura la salud del jugador solo si no está a máximo.
/// </summary>
public class HealthCollectible : CollectibleBase
{
    [Header("Vida que restaura")]
    [SerializeField] private float healAmount = 30f;

    protected override bool ApplyEffect(GameObject player)
    {
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        if (health == null)
        {
            return false;
        }

        // No recoger si ya está a vida máxima
        if (health.CurrentHealth >= health.MaxHealth)
        {
            return false;
        }

        // As with fuel, the whole pickup is used up even when the ship is only slightly damaged.
        health.Heal(healAmount);
        Debug.Log($"[HealthCollectible] Vida restaurada: +{healAmount}");
        return true;
    }
}
