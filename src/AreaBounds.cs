/*
 * Defines an axis-aligned box centred on this object's position, ignoring rotation and scale, and
 * draws it as a wire gizmo. With the default size, min is position minus (12.5, 7.5, 30).
 */
using UnityEngine;

public class AreaBounds : MonoBehaviour
{
    public Vector3 boundsSize = new Vector3(25f, 15f, 60f);
    public Color gizmoColor = Color.cyan;

    public Vector3 GetMinBounds()
    {
        return transform.position - (boundsSize / 2f);
    }

    public Vector3 GetMaxBounds()
    {
        return transform.position + (boundsSize / 2f);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = gizmoColor;
        Gizmos.DrawWireCube(transform.position, boundsSize);
    }
}
