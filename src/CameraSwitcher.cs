/*
 * Toggles between two camera objects with the C key, keeping exactly one of them active, and
 * starts in the third-person view.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraSwitcher : MonoBehaviour
{
    public GameObject fpsCamera;
    public GameObject tpsCamera;
    private bool isFPS = false;

    void Start()
    {
        UpdateCameras();
    }

    void Update()
    {
        if (Keyboard.current.cKey.wasPressedThisFrame)
        {
            isFPS = !isFPS;
            UpdateCameras();
        }
    }

    void UpdateCameras()
    {
        fpsCamera.SetActive(isFPS);
        tpsCamera.SetActive(!isFPS);
    }
}
