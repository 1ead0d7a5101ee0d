/*
 * Keeps one music and sound-effect controller alive across scenes. Awake enforces a single
 * Instance, routes its own sources to the Music and SFX mixer groups and loads saved volumes;
 * Start then pushes those volumes to the mixer as decibels and starts the menu music. Music
 * changes come from GameManager state events and always crossfade between two sources, flipping
 * which one counts as active. Any scene source left without an output group is sent to the SFX
 * group at start and after each scene load, and RouteToSFX does the same for sources created in
 * code.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// AudioManager - Singleton global que centraliza la música y efectos sonoros del juego.
/// Usa AudioMixerGroups (Master/Music/SFX) y expone los volúmenes como exposed parameters
/// (MasterVol, MusicVol, SFXVol) para que el OptionsMenu pueda controlar cada bus por separado.
/// Garantiza que persista entre escenas (DontDestroyOnLoad) y cambia la música según el GameState.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioManager : MonoBehaviour
{
    // Parámetros expuestos del AudioMixer (nombres usados en el Inspector del mixer).
    private const string MASTER_VOL_PARAM = "MasterVol";
    /// <summary>
    /// These names must match the exposed parameters on the mixer asset; AudioMixer.SetFloat on an
    /// unknown name returns false and changes nothing.
    /// </summary>
    private const string MUSIC_VOL_PARAM = "MusicVol";
    private const string SFX_VOL_PARAM = "SFXVol";

    // Claves de PlayerPrefs para persistir los volúmenes entre sesiones.
    private const string MASTER_PREF = "VOL_MASTER";
    /// <summary>
    /// PlayerPrefs keys, kept separate from the mixer parameter names.
    /// </summary>
    private const string MUSIC_PREF = "VOL_MUSIC";
    private const string SFX_PREF = "VOL_SFX";
    /// <summary>
    /// A linear 0.8 converts to about -1.9 dB.
    /// </summary>
    private const float DEFAULT_VOLUME = 0.8f;

    /// <summary>
    /// Patrón Singleton.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    [Header("Audio Mixer")]
    [SerializeField] private AudioMixer audioMixer;

    [Header("Music Sources (Crossfade)")]
    [SerializeField, Tooltip("Fuentes para la música de fondo. Se cruza el audio salvo duplicados.")]
    private AudioSource musicSource1;
    [SerializeField] private AudioSource musicSource2;

    [Header("SFX Sources")]
    [SerializeField, Tooltip("Fuente para los efectos sonoros (clics, impactos, explosiones, teletipo).")]
    private AudioSource sfxSource;

    [Header("Audio Clips")]
    [SerializeField] private AudioClip menuMusicClip;
    [SerializeField] private AudioClip gameplayMusicClip;

    [Header("Mixer Groups")]
    [SerializeField, Tooltip("AudioMixerGroup 'Music' del AudioMixer.")]
    private AudioMixerGroup musicGroup;
    [SerializeField, Tooltip("AudioMixerGroup 'SFX' del AudioMixer.")]
    private AudioMixerGroup sfxGroup;

    [Header("Crossfade Settings")]
    [SerializeField] private float crossfadeDuration = 1.5f;

    public float MasterVolume { get; private set; } = DEFAULT_VOLUME;
    public float MusicVolume { get; private set; } = DEFAULT_VOLUME;
    public float SFXVolume { get; private set; } = DEFAULT_VOLUME;

    /// <summary>
    /// True while musicSource1 is the audible source; it flips only at the end of a completed
    /// crossfade.
    /// </summary>
    private bool musicSource1IsActive = true;
    /// <summary>
    /// Handle to the running crossfade, so that a new PlayMusic call can stop it.
    /// </summary>
    private Coroutine activeCrossfade;

    private void Awake()
    {
        // Persistencia y Singleton
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Any later copy destroys itself and returns before touching sources or settings, so
            // only the first instance persists.
            Destroy(gameObject);
            return;
        }

        // Enrutar las fuentes de música y SFX a sus buses del mixer por si el Inspector
        // se dejó el grupo de salida vacío.
        ResolveMixerGroups();
        // Groups are resolved first because AssignGroup skips a null group. These calls replace
        // any group the sources already had, unlike RouteToSFX, which only fills empty ones.
        AssignGroup(musicSource1, musicGroup);
        AssignGroup(musicSource2, musicGroup);
        AssignGroup(sfxSource, sfxGroup);
        // La fuente ambiental del propio AudioManager también pertenece al bus SFX.
        AssignGroup(GetComponent<AudioSource>(), sfxGroup);

        // Cargar los volúmenes guardados (o valores por defecto la primera vez).
        MasterVolume = PlayerPrefs.GetFloat(MASTER_PREF, DEFAULT_VOLUME);
        // GetFloat returns the 0.8 default until a setter has stored a value.
        MusicVolume = PlayerPrefs.GetFloat(MUSIC_PREF, DEFAULT_VOLUME);
        SFXVolume = PlayerPrefs.GetFloat(SFX_PREF, DEFAULT_VOLUME);
    }

    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled or destroyed
        // instance off these static events.
        GameManager.OnGameStateChanged += HandleGameStateChanged;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        GameManager.OnGameStateChanged -= HandleGameStateChanged;
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        // Aplicar los volúmenes guardados al mixer y arrancar la música del menú.
        ApplyMixerVolume(MASTER_VOL_PARAM, MasterVolume);
        ApplyMixerVolume(MUSIC_VOL_PARAM, MusicVolume);
        ApplyMixerVolume(SFX_VOL_PARAM, SFXVolume);

        // Routes sources already in the scene; OnSceneLoaded repeats this for every scene loaded
        // later.
        RouteSceneAudioSources();

        PlayMenuMusic();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        RouteSceneAudioSources();
    }

    /// <summary>
    /// Enruta una fuente recién creada (ej. por código) al bus de SFX si aún no
    /// tiene ningún bus asignado. Uso: AudioManager.RouteToSFX(miAudioSource).
    /// </summary>
    public static void RouteToSFX(AudioSource source)
    {
        // Does nothing when no AudioManager exists or the source is null, and sources that already
        // have a group keep it.
        if (Instance == null || source == null) return;
        if (source.outputAudioMixerGroup == null)
        {
            source.outputAudioMixerGroup = Instance.sfxGroup;
        }
    }

    /// <summary>
    /// Escenas de gameplay (FlightLevel, Instructions...) suelen llevar sus propias
    /// fuentes de audio (motor, laser, ambientales por cámara, billboards)
    /// creadas directamente en la escena. Las que nazcan sin grupo de salida asignado
    /// se enrutan al bus de SFX para evitar el warning de "no output audio mixer group".
    /// </summary>
    private void RouteSceneAudioSources()
    {
        if (sfxGroup == null) return;

        // Inactive objects are included, so sources on disabled GameObjects are routed too; any
        // source that already has a group is left alone.
        AudioSource[] allSources = Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Include);
        foreach (AudioSource s in allSources)
        {
            if (s.outputAudioMixerGroup == null)
            {
                s.outputAudioMixerGroup = sfxGroup;
            }
        }
    }

    /// <summary>
    /// Localiza los AudioMixerGroups Music y SFX dentro del mixer por nombre.
    /// </summary>
    private void ResolveMixerGroups()
    {
        // FindGroup uses audioMixer directly, so this guard must come first; groups set in the
        // Inspector are kept.
        if (audioMixer == null) return;

        if (musicGroup == null) musicGroup = FindGroup("Music");
        if (sfxGroup == null) sfxGroup = FindGroup("SFX");
    }

    private AudioMixerGroup FindGroup(string groupName)
    {
        // FindMatchingGroups usa el subpath, así que filtramos por el nombre plano.
        AudioMixerGroup[] groups = audioMixer.FindMatchingGroups(groupName);
        // Only a group whose own name equals groupName is accepted; other results of the subpath
        // search are skipped.
        foreach (AudioMixerGroup g in groups)
        {
            if (g.name == groupName) return g;
        }
        Debug.LogWarning($"[AudioManager] No se encontró el grupo '{groupName}' en el AudioMixer.");
        // A null result leaves the group unset, and AssignGroup and RouteSceneAudioSources then
        // skip it.
        return null;
    }

    private static void AssignGroup(AudioSource source, AudioMixerGroup group)
    {
        if (source != null && group != null)
        {
            source.outputAudioMixerGroup = group;
        }
    }

    /// <summary>
    /// Decide qué música sonar según el estado actual del juego.
    /// </summary>
    private void HandleGameStateChanged(GameState newState)
    {
        // States other than these three leave the current music playing.
        switch (newState)
        {
            case GameState.MainMenu:
            case GameState.LevelSelect:
                PlayMenuMusic();
                break;
            case GameState.Playing:
                PlayGameplayMusic();
                break;
        }
    }

    public void PlayMenuMusic()
    {
        // An unassigned clip leaves the current music untouched instead of fading to silence.
        if (menuMusicClip == null) return;
        PlayMusic(menuMusicClip);
    }

    public void PlayGameplayMusic()
    {
        if (gameplayMusicClip == null) return;
        PlayMusic(gameplayMusicClip);
    }

    /// <summary>
    /// Reproduce un clip de música con crossfade desde la fuente activa hacia la otra.
    /// Si el clip ya se está reproduciendo (o entrando en un crossfade), no hace nada.
    /// </summary>
    public void PlayMusic(AudioClip clip)
    {
        AudioSource current = musicSource1IsActive ? musicSource1 : musicSource2;
        // Mientras dura un crossfade, la música se dirige a la fuente entrante.
        if (activeCrossfade != null) current = musicSource1IsActive ? musicSource2 : musicSource1;

        // Only the source the music is heading to is compared, so asking for the clip it already
        // plays or fades in is a no-op.
        if (current.clip == clip && current.isPlaying)
        {
            return;
        }

        if (activeCrossfade != null)
        {
            // An interrupted fade leaves musicSource1IsActive unflipped, so the new fade reuses
            // the same pair: the clip fading in on the incoming source is replaced, and the
            // outgoing source fades from its current volume.
            StopCoroutine(activeCrossfade);
        }

        activeCrossfade = StartCoroutine(CrossfadeRoutine(clip));
    }

    /// <summary>
    /// Reproduce un efecto sonoro puntual a través de la fuente SFX.
    /// Útil para llamar desde eventos de botón (OnClick) o scripts de gameplay.
    /// </summary>
    public void PlaySFX(AudioClip clip, float volumeScale = 1f)
    {
        if (clip == null || sfxSource == null) return;
        // volumeScale is applied on top of sfxSource.volume and the SFX bus level.
        sfxSource.PlayOneShot(clip, volumeScale);
    }

    /// <summary>
    /// Ajusta el volumen maestro con un valor lineal (0..1) y lo guarda en PlayerPrefs.
    /// </summary>
    public void SetMasterVolume(float linearValue)
    {
        // The clamp keeps out-of-range input within 0..1 before it is converted and stored.
        MasterVolume = Mathf.Clamp01(linearValue);
        ApplyMixerVolume(MASTER_VOL_PARAM, MasterVolume);
        // SetFloat keeps the value in memory; SaveVolumes calls PlayerPrefs.Save to write it to
        // disk.
        PlayerPrefs.SetFloat(MASTER_PREF, MasterVolume);
    }

    /// <summary>
    /// Ajusta el volumen de la música con un valor lineal (0..1) y lo guarda en PlayerPrefs.
    /// </summary>
    public void SetMusicVolume(float linearValue)
    {
        MusicVolume = Mathf.Clamp01(linearValue);
        ApplyMixerVolume(MUSIC_VOL_PARAM, MusicVolume);
        PlayerPrefs.SetFloat(MUSIC_PREF, MusicVolume);
    }

    /// <summary>
    /// Ajusta el volumen de los efectos sonoros con un valor lineal (0..1) y lo guarda en PlayerPrefs.
    /// </summary>
    public void SetSFXVolume(float linearValue)
    {
        SFXVolume = Mathf.Clamp01(linearValue);
        ApplyMixerVolume(SFX_VOL_PARAM, SFXVolume);
        PlayerPrefs.SetFloat(SFX_PREF, SFXVolume);
    }

    /// <summary>
    /// Guarda manualmente los volúmenes en PlayerPrefs (útil al cerrar el panel de ajustes).
    /// </summary>
    public void SaveVolumes()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Convierte el volumen lineal (0..1) a decibelios (-80dB..0dB) y lo aplica al
    /// parámetro expuesto del AudioMixer. Si no hay mixer asignado, solo avisa por consola.
    /// </summary>
    private void ApplyMixerVolume(string parameterName, float linearValue)
    {
        if (audioMixer == null)
        {
            Debug.LogWarning("[AudioManager] AudioMixer no asignado en el Inspector.");
            return;
        }

        // dB = 20 * log10(linear); usamos un piso pequeño para evitar log10(0).
        float dB = Mathf.Log10(Mathf.Clamp(linearValue, 0.0001f, 1f)) * 20f;
        // Examples: 1 gives 0 dB, 0.8 about -1.9 dB, 0.5 about -6 dB, and 0 is clamped to 0.0001,
        // giving -80 dB.
        audioMixer.SetFloat(parameterName, dB);
    }

    private IEnumerator CrossfadeRoutine(AudioClip newClip)
    {
        AudioSource outgoing = musicSource1IsActive ? musicSource1 : musicSource2;
        AudioSource incoming = musicSource1IsActive ? musicSource2 : musicSource1;

        // The incoming source starts silent and playing before any fading happens.
        incoming.clip = newClip;
        incoming.loop = true;
        incoming.volume = 0f;
        incoming.Play();

        float elapsed = 0f;
        // The outgoing source fades from its current volume, which matters after an interrupted
        // fade.
        float startVolume = outgoing.volume;

        while (elapsed < crossfadeDuration)
        {
            // Unscaled time keeps the fade running even when Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / crossfadeDuration);

            outgoing.volume = Mathf.Lerp(startVolume, 0f, t);
            // The incoming source always ends at a source volume of 1; the overall level is set by
            // the mixer buses.
            incoming.volume = Mathf.Lerp(0f, 1f, t);

            yield return null;
        }

        // Clearing the clip leaves the old source empty and ready to be the incoming source of the
        // next fade.
        outgoing.Stop();
        outgoing.clip = null;
        incoming.volume = 1f;

        // Flipped only after a completed fade, which makes the incoming source the one PlayMusic
        // compares against.
        musicSource1IsActive = !musicSource1IsActive;
        activeCrossfade = null;
    }
}
