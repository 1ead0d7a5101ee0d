/*
 * Toggles a slow-motion pause on Escape through the legacy Input class. The game keeps running at
 * slowMotionSpeed instead of stopping, the pause panel shows, and a depth-of-field override on the
 * URP Volume blurs the scene.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class SimplePause : MonoBehaviour
{
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private Volume globalVolume;
    [SerializeField] private float slowMotionSpeed = 0.1f;
    
    private DepthOfField dof;
    private bool isPaused = false;

    void Start()
    {
        // Obtenemos el componente de profundidad de campo del Volume
        if (globalVolume != null && globalVolume.profile != null)
        {
            // TryGet leaves dof null when the profile has no Depth of Field, and the blur step is
            // then skipped.
            globalVolume.profile.TryGet(out dof);
        }
        
        // Asegurarnos de que todo empieza normal
        ApplyPauseState(false);
    }

    void Update()
    {
        // Detectar la tecla ESC para pausar o reanudar
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            isPaused = !isPaused; // Alterna entre true y false
            ApplyPauseState(isPaused);
        }
    }

    private void ApplyPauseState(bool paused)
    {
        Time.timeScale = paused ? slowMotionSpeed : 1f;
        // The fixed step scales with timeScale: a timeScale of 0.1 gives 0.002 s. Physics
        // therefore takes the same number of steps per unit of scaled time, and motion stays
        // smooth in slow motion.
        Time.fixedDeltaTime = 0.02f * Time.timeScale; // Mantiene la física consistente

        if (pausePanel != null)
        {
            pausePanel.SetActive(paused);
        }

        if (dof != null)
        {
            dof.active = paused;
            // Para forzar el efecto independientemente del slider:
            dof.mode.overrideState = paused;
            dof.focusDistance.overrideState = paused;
        }
    }
}
