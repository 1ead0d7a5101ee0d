/*
 * Shows the game-over panel from either of two triggers: the death event of the object tagged
 * Player, found in Start, or the GameManager state change. Showing it hides another panel, frees
 * the cursor and writes the stars collected over the total. OnDestroy removes both subscriptions;
 * if both events fire, the panel is simply shown again with the same values.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Panel de Game Over: se muestra cuando el jugador muere
/// (PlayerHealth.OnPlayerDied) o cuando el GameManager pasa al estado
/// GameOver. Oculta el panel indicado, deja el cursor visible y muestra
/// la puntuación final (estrellas conseguidas sobre el total).
/// </summary>
public class GameOverUI : MonoBehaviour
{
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private GameObject panelToHide;
    [SerializeField] private TextMeshProUGUI starsResultText;

    private PlayerScore playerScore;
    private PlayerHealth playerHealth;

    private void Awake()
    {
        // Hidden in Awake, so it is already off before any Start can show it.
        gameOverPanel?.SetActive(false);
    }

    private void Start()
    {
        GameObject playerObj = GameObject.FindWithTag("Player");
        if (playerObj != null)
        {
            playerScore = playerObj.GetComponent<PlayerScore>();
            playerHealth = playerObj.GetComponent<PlayerHealth>();

            if (playerHealth != null)
            {
                playerHealth.OnPlayerDied += ShowGameOver;
            }
        }

        // Subscribed even when no player is found, so a GameOver state still shows the panel.
        GameManager.OnGameStateChanged += OnGameStateChanged;
    }

    private void OnDestroy()
    {
        GameManager.OnGameStateChanged -= OnGameStateChanged;
        if (playerHealth != null)
        {
            playerHealth.OnPlayerDied -= ShowGameOver;
        }
    }

    private void OnGameStateChanged(GameState newState)
    {
        if (newState == GameState.GameOver)
        {
            ShowGameOver();
        }
    }

    private void ShowGameOver()
    {
        if (panelToHide != null)
        {
            panelToHide.SetActive(false);
        }
        gameOverPanel?.SetActive(true);
        // Cursor visible para poder pulsar los botones del panel.
        if (ScreenManager.Instance != null)
        {
            // ScreenManager sets the cursor when it exists; otherwise the cursor is unlocked and
            // shown directly.
            ScreenManager.Instance.SetCursor(ScreenManager.CursorStyle.Visible);
        }
        else
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        if (starsResultText != null && playerScore != null)
        {
            // For example, 3 of 10 stars gives "3 / 10"; the text stays as it was if the label or
            // the score component is missing.
            starsResultText.text = $"{playerScore.CurrentStars} / {playerScore.TotalStars}";
        }

        Debug.Log("[GameOverUI] Panel de Game Over mostrado.");
    }
}
