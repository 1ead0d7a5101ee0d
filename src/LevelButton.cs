/*
 * Drives one level-select button. LevelManager calls SetState with 0, 1 or 2 to pick which child
 * visuals are shown. On an unlocked button, pointer events shrink it, reveal the hover art and
 * play a sound once per hover, and Update eases the scale toward the chosen target every frame. A
 * click maps the GameObject's exact name to a level scene. It stores that scene under
 * SCENE_TO_LOAD in PlayerPrefs and then opens the Loading scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class LevelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    // Los GameObjects que seleccionaremos en el "Board"
    public GameObject borderIncomplete;
    public GameObject borderComplete;
    public GameObject borderHover;
    public GameObject backgroundBlocked;
    public GameObject backgroundPlay;    
    public GameObject spanCompleted;    
    
    public float scaleFactor = 0.9f; // Escala al 90%
    public float transitionSpeed = 10f; // Velocidad de la animación

    /// <summary>
    /// Captured in Start, so whatever scale the button has before Start becomes the rest size that
    /// hover and exit return to.
    /// </summary>
    private Vector3 initialScale;
    private Vector3 targetScale;

    public AudioClip hoverClip;
    private AudioSource audioSource;
    /// <summary>
    /// Blocks the hover clip from replaying until OnPointerExit clears it. It is set only when the
    /// clip actually plays.
    /// </summary>
    private bool hoverPlayed = false;

    private int currentState;   // Guardamos el estado recibido desde LevelManager
    /// <summary>
    /// Defaults to false, so until SetState runs the button reacts to hover and click as if
    /// unlocked.
    /// </summary>
    private bool isLocked;      // Indica si el nivel está bloqueado o no

    private void Start()
    {
        //Animacion de Escala
        initialScale = transform.localScale;
        // The target starts equal to the current scale, so Update changes nothing visible until
        // the first hover.
        targetScale = initialScale;

        //SFX
        audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// The Lerp factor is deltaTime × transitionSpeed. At 60 fps with speed 10 that is about 0.17,
    /// so each frame closes roughly a sixth of the remaining gap. The approach slows near the
    /// target, and a frame longer than 0.1 s makes the factor pass 1, which Lerp clamps into an
    /// instant snap.
    /// </summary>
    private void Update()
    {
        // Aquí ocurre la magia de las animaciones de escala: 
        // con esto logramos una animación fluida y sin usar Coroutines.
        transform.localScale = Vector3.Lerp(
            transform.localScale,
            targetScale,
            Time.deltaTime * transitionSpeed
        );
    }

    /// <summary>
    /// Cambia visualmente el 'tag' del botón según su estado (0=Blocked, 1=Uncompleted, 2=Completed)
    /// </summary>
    public void SetState(int state)
    {
        // Every visual, including the hover art, is switched off first, so repeated calls never
        // leave a previous state's objects on. A value other than 0, 1 or 2 leaves everything
        // hidden and the button unlocked.
        currentState = state;
        isLocked = (state == 0);

        // 1) Apagamos todos los GameObjects inicialmente
        borderIncomplete.SetActive(false);
        borderComplete.SetActive(false);
        borderHover.SetActive(false);
        backgroundBlocked.SetActive(false);
        spanCompleted.SetActive(false);
        backgroundPlay.SetActive(false);
        
        // 2) Activamos solo el que corresponde a esta "tag" o estado
        switch (state)
        {
            // Significa bloqueado
            case 0:
                backgroundBlocked.SetActive(true);
                break;
            // Significa Sin Completar
            case 1:
                borderIncomplete.SetActive(true);
                break;
            // Significa Completado
            case 2:
                borderComplete.SetActive(true);
                spanCompleted.SetActive(true);
                break;
        }

    }

    // EVENTOS HOVER Y CLICK
    // ==========================
    // Evento de pasar el mouse por encima del botón
    public void OnPointerEnter(PointerEventData eventData)
    {
        // A locked button gets no hover art, scale change or sound. OnPointerExit is not gated,
        // but for a locked button it only resets things that are already off.
        if (isLocked) return; // Si está bloqueado, no pasa nada
        
        // Animamos la escala del botón
        borderHover.SetActive(true);
        backgroundPlay.SetActive(true);
        // With scaleFactor 0.9 and a starting scale of 1, Update eases the button toward 0.9.
        targetScale = initialScale * scaleFactor;

        // Sonido de Hover
        if (!hoverPlayed && audioSource != null && hoverClip != null)
        {
            audioSource.PlayOneShot(hoverClip);
            hoverPlayed = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Runs for locked and unlocked buttons alike. It restores the rest scale and re-arms the
        // sound for the next enter.
        borderHover.SetActive(false);
        backgroundPlay.SetActive(false);
        targetScale = initialScale;
        hoverPlayed = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Evitar click si está bloqueado
        if (isLocked) return;
        
        // Ejecutar la Acción
        EjecutarAccion();      
    }

    // ==========================
    // Métodos para llamar a las escenas dependiendo el botón actual
    // ==========================
    private void EjecutarAccion()
    {
        // The scene is chosen by the exact GameObject name, for example "Button - Level 3" loads
        // Nivel3. A renamed button falls into the warning branch and loads nothing.
        switch (gameObject.name) {
        case "Button - Level 1":
                CargarConLoading("Nivel1");
                break;
        case "Button - Level 2":
                CargarConLoading("Nivel2");
                break;
        case "Button - Level 3":
                CargarConLoading("Nivel3");
                break;
        case "Button - Level 4":
                CargarConLoading("Nivel4");
                break;
        case "Button - Level 5":
                CargarConLoading("Nivel5");
                break;
        case "Button - Level 6":
                CargarConLoading("Nivel6");
                break;
        case "Button - Level 7":
                CargarConLoading("Nivel7");
                break;
        case "Button - Level 8":
                CargarConLoading("Nivel8");
                break;
        case "Button - Level 9":
                CargarConLoading("Nivel9");
                break;
            
        default:
                Debug.LogWarning("Este botón no tiene una escena asignada: " + gameObject.name);
                break;
        }
    }

    //Cargo con loading
    private void CargarConLoading(string escenaDestino)
    {
        // Guardamos la escena que queremos cargar en PlayerPrefs.
        PlayerPrefs.SetString("SCENE_TO_LOAD", escenaDestino);
        // Cargamos primero la escena "Loading".
        SceneManager.LoadScene("Loading");
    }
}
