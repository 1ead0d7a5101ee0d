/*
 * Moves this object along X to keep the X offset from the target that it had at start, leaving Y
 * and Z unchanged.
 */
using UnityEngine;

public class AxisFollower : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private float smoothSpeed = 0.125f;
    private float initialOffsetX;

    void Start()
    {
        if (target != null)
        {
            initialOffsetX = transform.position.x - target.position.x;
        }
    }

    void LateUpdate()
    {
        if (target == null) return;

        Vector3 desiredPosition = new Vector3(target.position.x + initialOffsetX, transform.position.y, transform.position.z);
        // A fixed fraction per frame: with 0.125, an 8-unit gap closes by 1 unit this frame.
        transform.position = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);
    }
}
