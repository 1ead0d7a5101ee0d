/*
 * Menu button behaviour driven by the event system. Hovering selects the button; selection swaps
 * the text material, enlarges the text, shows a rocket and plays a hover sound, and deselection
 * reverses all of it. Clicking or submitting runs an action chosen by the GameObject's name: load
 * the level menu, open a sub-panel, quit or resume.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class BotonEspacial : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IDeselectHandler, IPointerClickHandler, ISubmitHandler
{
    public bool seleccionarAlInicio;
    public TextMeshProUGUI miTexto;
    public GameObject miCohete;
    public Material matNoSelect;
    public Material matSelect;
    private AudioSource miAudioSource;
    public AudioClip clipHover;
    public AudioClip clipClick;

    public MenuSubPanel panelDestino;
    public GameObject panelMenu;

    void Start()
    {
        if(seleccionarAlInicio)
        {
            // Selection waits one frame, so by then miAudioSource has been assigned below and the
            // hover sound can play.
            StartCoroutine(SeleccionarTarde());
        }else{
            miTexto.fontSharedMaterial = matNoSelect;
        }

        miAudioSource = GetComponent<AudioSource>();
    }

    private IEnumerator SeleccionarTarde()
    {
        yield return null;
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover goes through selection, so mouse and keyboard share the OnSelect visuals, and the
        // previously selected button is deselected.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(miTexto != null)
        {
            miTexto.fontSharedMaterial = matSelect;
            miTexto.fontSize = 42;
        }

        if(miCohete != null)
        {
            miCohete.SetActive(true);
        }

        if(miAudioSource != null && clipHover != null)miAudioSource.PlayOneShot(clipHover);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if(miTexto != null)
        {
            miTexto.fontSharedMaterial = matNoSelect;
            miTexto.fontSize = 38;
        }

        if(miCohete != null)
        {
            miCohete.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        EjecutarAccion();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        EjecutarAccion();
    }

    private void AbrirSubpanel()
    {
        if (panelDestino == null)
        {
            Debug.LogWarning("El botón " + gameObject.name + " no tiene asignado 'panelDestino'.");
            return;
        }

        if (miAudioSource != null && clipClick != null) miAudioSource.PlayOneShot(clipClick);

        panelDestino.Open(panelMenu, gameObject);
    }

    private void CargarConLoading(string escenaDestino)
    {
        // This is the same PlayerPrefs key the loading scene reads; it is written before the load
        // so the value is there when that scene starts.
        PlayerPrefs.SetString("SCENE_TO_LOAD", escenaDestino);
        SceneManager.LoadScene("Loading");
    }

    private void EjecutarAccion()
    {
        // Actions match the exact GameObject name, so a renamed button falls through to the
        // default warning and does nothing.
        switch(gameObject.name)
        {
            case "Button - Jugar":
                CargarConLoading("MenuNiveles");
                break;

            case "Button - Opciones":
            case "Button - Creditos":
                AbrirSubpanel();
                break;
            
            case "Button - Salir":
                Debug.Log("Cerrando el juego!");
                // Application.Quit has no effect in the editor, so the log line is the only
                // visible result there.
                Application.Quit();
                break;

            case "Btn_Resume":
                if (ScreenManager.Instance != null)
                {
                    ScreenManager.Instance.ResumeGame();
                }
                break;

            default:
                Debug.LogWarning("Este boton no tiene caso asignado: " + gameObject.name);
                break;
        }
    }
}
