/*
 * Keeps health between 0 and maxHealth and handles damage, healing and a single death. TakeDamage
 * subtracts and notifies listeners, and unless told to ignore invincibility it also opens a timed
 * immunity window and flashes the ship's material. Ignoring invincibility both gets past an open
 * window and skips opening a new one, which lets PlayerFuel drain health continuously. When health
 * reaches zero, Die runs once: it shows the explosion, plays its sound, hides the ship, disables
 * colliders, sets the game to GameOver and raises OnPlayerDied. After that, TakeDamage and Heal
 * have no effect.
 */
using System;
using UnityEngine;

/// <summary>
/// Gestiona el ciclo de vida de la salud del jugador, la inmunidad tras daño (parpadeo)
/// y dispara la activación de la partícula de explosión y la ocultación del modelo 3D al morir.
/// </summary>
public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float startHealth = 100f;

    [Header("Invincibility Settings")]
    [SerializeField] private float invincibilityDuration = 1.5f;

    [Header("Visual Feedback")]
    [SerializeField] private Renderer shipRenderer;
    [SerializeField] private Color damageFlashColor = Color.red;
    [SerializeField] private int flashCount = 3;
    [SerializeField] private float flashDuration = 0.1f;

    [Header("Explosion VFX")]
    [Tooltip("Arrastre aquí su GameObject hijo que contiene el sistema de partículas de explosión.")]
    [SerializeField] private GameObject explosionChildObject;
    
    [Tooltip("Arrastre aquí el modelo 3D principal de la nave para ocultarlo visualmente al morir.")]
    [SerializeField] private GameObject shipVisualModel;

    [Header("Death Audio")]
    [SerializeField] private AudioClip explosionClip;

    public float CurrentHealth { get; private set; }
    public float MaxHealth => maxHealth;
    /// <summary>
    /// Set only in Die and never cleared in this class.
    /// </summary>
    public bool IsDead { get; private set; }

    public event Action<float, float> OnHealthChanged;
    public event Action OnPlayerDied;

    /// <summary>
    /// True only while InvincibilityRoutine is waiting.
    /// </summary>
    private bool isInvincible;
    /// <summary>
    /// Captured once in Awake, and every flash cycle returns the material to this color.
    /// </summary>
    private Color originalColor;
    private Coroutine flashCoroutine;

    private void Awake()
    {
        CurrentHealth = Mathf.Clamp(startHealth, 0f, maxHealth);

        if (shipRenderer == null)
        {
            // Falls back to the first Renderer on this object or its children.
            shipRenderer = GetComponentInChildren<Renderer>();
        }

        if (shipRenderer != null)
        {
            // Reading .material gives this renderer its own material instance, so flashes recolor
            // only this ship.
            originalColor = shipRenderer.material.color;
        }

        // Asegura que la explosión comience inactiva al iniciar la escena
        if (explosionChildObject != null)
        {
            explosionChildObject.SetActive(false);
        }
    }

    public void TakeDamage(float amount, bool ignoreInvincibility = false)
    {
        if (IsDead) return;
        if (amount <= 0f) return;
        // Example: a hit at 0 s opens a 1.5 s window, so a normal hit at 1 s is ignored while the
        // fuel drain still lands.
        if (!ignoreInvincibility && isInvincible) return;

        CurrentHealth = Mathf.Max(CurrentHealth - amount, 0f);
        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);

        if (!ignoreInvincibility)
        {
            StartInvincibility();
            // Restarting the flash stops two routines from fighting over the material color.
            if (flashCoroutine != null) StopCoroutine(flashCoroutine);
            flashCoroutine = StartCoroutine(FlashRoutine());
        }

        // Die comes after OnHealthChanged, so listeners see 0 health before OnPlayerDied.
        if (CurrentHealth <= 0f)
        {
            Die();
        }
    }

    public void Heal(float amount)
    {
        if (IsDead) return;
        if (amount <= 0f) return;

        CurrentHealth = Mathf.Min(CurrentHealth + amount, maxHealth);
        OnHealthChanged?.Invoke(CurrentHealth, maxHealth);
    }

    private void Die()
    {
        // Guards against running the death sequence twice.
        if (IsDead) return;

        IsDead = true;
        Debug.Log("[PlayerHealth] ¡Nave destruida!");

        // --- 1. ACTIVAR PARTÍCULA DE EXPLOSIÓN ---
        if (explosionChildObject != null)
        {
            // Desacoplar temporalmente para evitar copiar la rotación visual inclinada de la nave
            explosionChildObject.transform.SetParent(null); 
            // Activated only after it has been detached, so it is not switched off together with
            // shipVisualModel later in this method.
            explosionChildObject.SetActive(true);

            ParticleSystem ps = explosionChildObject.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
            }
        }

        // --- 2. SONIDO DE EXPLOSIÓN ---
        if (explosionClip != null)
        {
            // 1.0f de escala de volumen mantiene el nivel normal personalizado de tu diseño original
            AudioManager.Instance?.PlaySFX(explosionClip, 1f);
        }

        // --- 3. OCULTAR LA NAVE VISIBLEMENTE ---
        if (shipVisualModel != null)
        {
            // Oculta el modelo 3D y todas sus partículas acopladas de propulsión de golpe
            shipVisualModel.SetActive(false);
        }
        else if (shipRenderer != null)
        {
            // Alternativa nativa: inhabilita solo el renderizador del mesh
            shipRenderer.enabled = false;
        }

        // --- 4. INHABILITAR FÍSICAS Y COLISIONES ---
        Collider[] allColliders = GetComponentsInChildren<Collider>();
        // Turning off colliders on this object and its children stops further hits and triggers
        // after death.
        foreach (Collider col in allColliders)
        {
            col.enabled = false;
        }

        // --- 5. NOTIFICAR MUERTE ---
        GameManager.Instance?.SetState(GameState.GameOver);
        // The game state is already GameOver when subscribers such as PlayerFuel react.
        OnPlayerDied?.Invoke();
    }

    private void StartInvincibility()
    {
        if (isInvincible) return;
        StartCoroutine(InvincibilityRoutine());
    }

    private System.Collections.IEnumerator InvincibilityRoutine()
    {
        isInvincible = true;
        // Waits in scaled time, so the window stretches or freezes with Time.timeScale.
        yield return new WaitForSeconds(invincibilityDuration);
        isInvincible = false;
    }

    private System.Collections.IEnumerator FlashRoutine()
    {
        if (shipRenderer == null) yield break;

        Material mat = shipRenderer.material;
        // Each cycle lasts two flashDurations, so the defaults give 3 × 0.2 s = 0.6 s, always
        // ending on the original color.
        for (int i = 0; i < flashCount; i++)
        {
            mat.color = damageFlashColor;
            yield return new WaitForSeconds(flashDuration);
            mat.color = originalColor;
            yield return new WaitForSeconds(flashDuration);
        }
        // Cleared so the next TakeDamage does not try to stop a routine that has already finished.
        flashCoroutine = null;
    }
}
