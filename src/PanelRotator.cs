/*
 * Endlessly rocks a UI panel around its Y axis: Awake records the starting angles, and Update
 * swings Y by a sine of game time.
 */
using UnityEngine;

public class PanelRotator : MonoBehaviour
{
    [SerializeField]
    private float maxAngle = 5f; // Rotación hacia los lados

    [SerializeField]
    private float speed = 2f; // Velocidad del balanceo

    private RectTransform rectTransform;
    private Vector3 initialRotation;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        initialRotation = rectTransform.localEulerAngles;
    }

    private void Update()
    {
        // Sine spans -1 to 1, so Y stays within the initial Y ± maxAngle. Time.time is scaled
        // time, so the swing freezes when timeScale is 0.
        float oscillation = Mathf.Sin(Time.time * speed);
        float yRotation = initialRotation.y + oscillation * maxAngle;
        rectTransform.localRotation = Quaternion.Euler(
            initialRotation.x,
            yRotation,
            initialRotation.z
        );
    }
}
