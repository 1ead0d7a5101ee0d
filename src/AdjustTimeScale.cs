/*
 * Scrolling the mouse wheel changes Time.timeScale in steps of 0.1, between about 0.1 and 1. The
 * rounded value is written to this object's TextMeshPro text when one is present.
 */
using UnityEngine;
using System;
using TMPro;

public class AdjustTimeScale : MonoBehaviour
{
    private TextMeshProUGUI textMesh;

    private void Start()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
    }
    private void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") > 0f)
        {
            if (Time.timeScale < 1f)
            {
                Time.timeScale += 0.1f;
            }
            
            // Scaling the physics step with timeScale keeps 50 physics steps per real second; for
            // example, at 0.5 the step is 0.01.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale, 2);
            }
        }
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
        {
            if (Time.timeScale > 0.15f)
            {
                Time.timeScale -= 0.1f;
            }

            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale, 2);
            }
        }
    }

    /// <summary>
    /// Puts speed and physics step back to their defaults on quit.
    /// </summary>
    private void OnApplicationQuit()
    {
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }

}
