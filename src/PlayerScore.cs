/*
 * Counts collected stars, capped at totalStarsInLevel, and a point total with no cap, raising an
 * event after every accepted change. ResetScore sets both to zero and raises both events.
 */
using System;
using UnityEngine;

/// <summary>
/// Gestiona el contador de estrellas recolectadas y los puntos del jugador.
/// </summary>
public class PlayerScore : MonoBehaviour
{
    [Header("Score Settings")]
    [SerializeField] private int totalStarsInLevel = 3;

    public int CurrentStars { get; private set; }
    public int TotalStars => totalStarsInLevel;
    public int CurrentPoints { get; private set; }

    public event Action<int, int> OnStarsChanged;
    public event Action<int> OnPointsChanged;

    public void AddStars(int amount = 1)
    {
        if (amount <= 0) return;

        // Example: with 3 stars in the level and 2 collected, AddStars(5) leaves the count at 3.
        CurrentStars = Mathf.Min(CurrentStars + amount, totalStarsInLevel);
        OnStarsChanged?.Invoke(CurrentStars, totalStarsInLevel);
        Debug.Log($"[PlayerScore] Estrellas: {CurrentStars}/{totalStarsInLevel}");
    }

    public void AddPoints(int amount)
    {
        if (amount <= 0) return;

        // Non-positive amounts were rejected above, so the total only grows until ResetScore.
        CurrentPoints += amount;
        OnPointsChanged?.Invoke(CurrentPoints);
    }

    public void ResetScore()
    {
        CurrentStars = 0;
        CurrentPoints = 0;
        OnStarsChanged?.Invoke(CurrentStars, totalStarsInLevel);
        OnPointsChanged?.Invoke(CurrentPoints);
    }
}
