/*
 * Fuel pickup: passes fuelAmount to the ship's PlayerFuel, and counts as collected only when the
 * ship has a PlayerFuel whose tank is not already full.
 */
using UnityEngine;

/// <summary>
/// Coleccionable de combustible.
/// Al ser recogido, añade fuel al jugador solo si no está lleno.
/// Se coloca en un GameObject con un Collider en modo Trigger y el tag "Player" en la nave.
/// </summary>
public class FuelCollectible : CollectibleBase
{
    [Header("Combustible que otorga")]
    [SerializeField] private float fuelAmount = 30f;

    protected override bool ApplyEffect(GameObject player)
    {
        PlayerFuel fuel = player.GetComponent<PlayerFuel>();
        if (fuel == null)
        {
            return false;
        }

        // No recoger si ya está lleno
        if (fuel.CurrentFuel >= fuel.MaxFuel)
        {
            return false;
        }

        // The pickup is consumed even when the tank is nearly full; any part of fuelAmount beyond
        // the tank's room is left to AddFuel.
        fuel.AddFuel(fuelAmount);
        Debug.Log($"[FuelCollectible] Combustible añadido: +{fuelAmount}");
        return true;
    }
}
