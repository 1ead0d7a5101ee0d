/*
 * Volume settings panel. Opening reads the three current volumes from AudioManager into the
 * sliders without triggering their callbacks. Dragging a slider applies the value live and updates
 * its percentage label, and closing asks AudioManager to save. The SFX slider also plays an
 * optional preview clip, limited by previewCooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsMenu : MenuSubPanel
{
    // ------------------------------------------------------------------
    // Panel de opciones de volumen. Habla con AudioManager para aplicar
    // y guardar los volúmenes (Master, Música y SFX).
    // Hereda de MenuSubPanel el ciclo de vida del panel (Open/Close,
    // ocultar el contenido anterior y devolver la selección).
    //
    //   - rangos de los sliders: Min Value = 0, Max Value = 1 (se fuerzan
    //     al abrir el panel)
    // ------------------------------------------------------------------

    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;

    [SerializeField] private TMP_Text masterValueText;
    [SerializeField] private TMP_Text musicValueText;
    [SerializeField] private TMP_Text sfxValueText;

    [SerializeField] private AudioClip sfxPreviewClip;
    [SerializeField] private float previewCooldown = 0.12f;
    /// <summary>
    /// Starts at -1 so the first preview always plays. Unscaled time keeps the cooldown working
    /// while the game is paused.
    /// </summary>
    private float lastPreviewTime = -1f;

    protected override void Awake()
    {
        base.Awake();
        // Listeners are added once and persist across every open. base.Awake has already wired the
        // back button to Close.
        masterSlider?.onValueChanged.AddListener(OnMasterChanged);
        musicSlider?.onValueChanged.AddListener(OnMusicChanged);
        sfxSlider?.onValueChanged.AddListener(OnSFXChanged);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        masterSlider?.onValueChanged.RemoveListener(OnMasterChanged);
        musicSlider?.onValueChanged.RemoveListener(OnMusicChanged);
        sfxSlider?.onValueChanged.RemoveListener(OnSFXChanged);
    }

    // Carga mostrando los valores reales del AudioManager. SetValueWithoutNotify
    // evita re-aplicar/re-guardar al leer.
    protected override void OnOpened()
    {
        AudioManager audio = AudioManager.Instance;
        if (audio == null)
        {
            Debug.LogWarning("[OptionsMenu] No hay AudioManager en la escena: los cambios de volumen no se aplicarán. Entra desde MenuPrincipal o añade el prefab [Core].");
        }
        // Without an AudioManager the sliders show 0.8. Slider changes then only update the
        // labels, because every AudioManager call here is null-conditional.
        SetSlider(masterSlider, masterValueText, audio != null ? audio.MasterVolume : 0.8f);
        SetSlider(musicSlider, musicValueText, audio != null ? audio.MusicVolume : 0.8f);
        SetSlider(sfxSlider, sfxValueText, audio != null ? audio.SFXVolume : 0.8f);
    }

    // Persistir al cerrar el panel, no en cada arrastre del slider
    protected override void OnClosing()
    {
        // Saving runs only through OnClosing, so Close, CloseWithoutReturn and
        // PauseUI.HidePauseMenu all save. A panel that is deactivated or destroyed by other means
        // does not save.
        AudioManager.Instance?.SaveVolumes();
    }

    private void OnMasterChanged(float value)
    {
        AudioManager.Instance?.SetMasterVolume(value);
        UpdateLabel(masterValueText, value);
    }

    private void OnMusicChanged(float value)
    {
        AudioManager.Instance?.SetMusicVolume(value);
        UpdateLabel(musicValueText, value);
    }

    // El clip de previsualización (opcional) suena al ajustar el deslizador.
    private void OnSFXChanged(float value)
    {
        AudioManager.Instance?.SetSFXVolume(value);
        UpdateLabel(sfxValueText, value);

        // With the 0.12 s cooldown, a drag that changes the value every frame at 60 fps plays the
        // clip roughly every eighth frame.
        if (sfxPreviewClip != null && Time.unscaledTime - lastPreviewTime >= previewCooldown)
        {
            lastPreviewTime = Time.unscaledTime;
            AudioManager.Instance?.PlaySFX(sfxPreviewClip, 1f);
        }
    }

    private static void SetSlider(Slider slider, TMP_Text label, float value)
    {
        if (slider == null) return;
        // The range is forced to 0..1 before the value is set, so a slider configured differently
        // in the Inspector cannot clamp the stored volume.
        slider.minValue = 0f;
        slider.maxValue = 1f;
        slider.SetValueWithoutNotify(value);
        UpdateLabel(label, value);
    }

    private static void UpdateLabel(TMP_Text label, float value)
    {
        // For example, 0.756 is shown as 76%.
        if (label != null) label.text = Mathf.RoundToInt(value * 100f) + "%";
    }
}
