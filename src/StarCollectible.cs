/*
 * Star pickup: adds starsToAdd stars and pointsToAdd points to the ship's PlayerScore.
 */
using UnityEngine;

/// <summary>
/// Estrella recolectable.
/// - Actualiza el marcador del HUD (estrellas + puntos).
/// - Aumenta el contador de estrellas recogidas en esta partida.
/// </summary>
public class StarCollectible : CollectibleBase
{
    [Header("Estrella — Datos")]
    [SerializeField] private int starsToAdd = 1;
    [SerializeField] private int pointsToAdd = 100;

    protected override bool ApplyEffect(GameObject player)
    {
        PlayerScore score = player.GetComponent<PlayerScore>();
        if (score == null)
        {
            return false;
        }

        // Unlike fuel and repairs there is no cap check, so a star is always consumed once the
        // player object has a PlayerScore.
        score.AddStars(starsToAdd);
        score.AddPoints(pointsToAdd);
        Debug.Log($"[StarCollectible] ¡Estrella recogida! +{starsToAdd} estrellas, +{pointsToAdd} puntos.");
        return true;
    }
}
