/*
 * Holds this object at an offset in the target's local space, smoothing the position each physics
 * step but copying the target's rotation exactly.
 */
using UnityEngine;

public class FirstPersonCameraFollow : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 offset;
    [SerializeField] private float smoothTime;
    private Vector3 currentVelocity = Vector3.zero;

    void FixedUpdate()
    {
        if (target == null) return;

        Vector3 desiredPosition = target.TransformPoint(offset);

        transform.position = Vector3.SmoothDamp(transform.position, desiredPosition, ref currentVelocity, smoothTime);

        transform.rotation = target.rotation;
    }
}
