/*
 * Defines an axis-aligned box in world space, independent of this object's transform, and gives
 * vehicles a flat pull back toward its centre once they leave it.
 */
using UnityEngine;

public class VehicleAreaBounds : MonoBehaviour
{
    public Vector3 centerPosition = Vector3.zero;
    public Vector3 areaSize = new Vector3(50f, 10f, 50f);

    public bool IsInsideBounds(Vector3 position)
    {
        Bounds areaBox = new Bounds(centerPosition, areaSize);
        return areaBox.Contains(position);
    }

    public Vector3 GetReturnForce(Vector3 position)
    {
        Vector3 dirToCenter = (centerPosition - position);
        dirToCenter.y = 0;
        // Returns zero when the position lies directly above or below the centre.
        return dirToCenter.normalized;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(centerPosition, areaSize);
    }
}
