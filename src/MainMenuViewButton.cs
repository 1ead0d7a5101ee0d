/*
 * Fades a label and an arrow between a resting alpha and a hover alpha as the pointer enters and
 * leaves. A click routes to MenuPrincipal by storing it under SCENE_TO_LOAD and loading the
 * Loading scene. Pointer events only set a target alpha, and Update eases the shared alpha toward
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenuViewButton
    : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    // GameObjects (con Graphic) cuyo alpha se anima: TextPlay y ArrowButton.
    public GameObject textObject;
    public GameObject arrowObject;

    // Alpha en reposo
    public float normalAlpha = 0.5f;

    // Alpha al pasar el puntero
    public float hoverAlpha = 1f;

    public float fadeSpeed = 12f;

    private Graphic textGraphic, arrowGraphic;
    private float targetAlpha, currentAlpha;

    void Start()
    {
        // Both graphics are optional. A missing object, or one without a Graphic component, is
        // simply skipped by ApplyAlpha.
        if (textObject != null) textGraphic = textObject.GetComponent<Graphic>();
        if (arrowObject != null) arrowGraphic = arrowObject.GetComponent<Graphic>();

        currentAlpha = normalAlpha;
        targetAlpha = normalAlpha;
        ApplyAlpha(currentAlpha);
    }

    void Update()
    {
        // The 0.001 threshold stops the work once the fade has settled. With fadeSpeed 12 at 60
        // fps, each frame closes a fifth of the remaining gap.
        if (Mathf.Abs(currentAlpha - targetAlpha) > 0.001f)
        {
            currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * fadeSpeed);
            ApplyAlpha(currentAlpha);
        }
    }

    private void ApplyAlpha(float alpha)
    {
        if (textGraphic != null)
        {
            Color c = textGraphic.color;
            // Only the alpha is replaced, so the RGB color set in the scene is kept.
            textGraphic.color = new Color(c.r, c.g, c.b, alpha);
        }
        if (arrowGraphic != null)
        {
            Color c = arrowGraphic.color;
            arrowGraphic.color = new Color(c.r, c.g, c.b, alpha);
        }
    }

    // ---------- Eventos ----------
    public void OnPointerEnter(PointerEventData eventData)
    {
        targetAlpha = hoverAlpha;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        targetAlpha = normalAlpha;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PlayerPrefs.SetString("SCENE_TO_LOAD", "MenuPrincipal");
        UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
    }
}
