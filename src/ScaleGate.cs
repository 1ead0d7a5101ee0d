/*
 * Lays out a wall with one opening, in both edit and play mode. Apply sizes a lower and an upper
 * block around the gap and places a thin edge strip at each rim, all in the gate's local space. It
 * runs on enable and is public, so it can be called again after values change.
 */
using UnityEngine;

// El hueco se define por su CENTRO en mundo (gapCenter) y su ALTURA (gapHeight).
// Mover o redimensionar el hueco es tan simple como cambiar esos dos valores:
// la pared de abajo y la de arriba se reacomodan solas para rodearlo.
[ExecuteAlways]
public class ScaleGate : MonoBehaviour
{
    [SerializeField] private Transform lowerBlock;
    [SerializeField] private Transform upperBlock;
    [SerializeField] private Transform lowerEdge;
    [SerializeField] private Transform upperEdge;

    [SerializeField, Min(0.2f)] private float length = 2f;
    [SerializeField, Min(0.2f)] private float depth = 10f;
    [SerializeField, Min(1f)] private float totalHeight = 64f;
    // Altura del centro del hueco, medida en el espacio local del gate (desde su base local).
    [SerializeField, Min(0f)] private float gapCenter = 3f;
    [SerializeField, Min(0.1f)] private float gapHeight = 1.15f;
    [SerializeField] private float edgeThickness = 0.12f;

    public float GapHeight => gapHeight;

    // Posición Y en mundo del centro del hueco.
    public float GapCenterWorldY => transform.TransformPoint(new Vector3(0f, gapCenter, 0f)).y;

    private void OnEnable()
    {
        Apply();
    }

    public void Apply()
    {
        float half = gapHeight * 0.5f;
        // Both limits stay within 0..totalHeight, and upperBottom never drops below lowerTop. With
        // defaults 3 and 1.15, lowerTop is 2.425 and upperBottom is 3.575.
        float lowerTop = Mathf.Clamp(gapCenter - half, 0f, totalHeight);
        float upperBottom = Mathf.Clamp(gapCenter + half, lowerTop, totalHeight);

        PlaceBlock(lowerBlock, 0f, lowerTop);
        PlaceBlock(upperBlock, upperBottom, totalHeight);

        PlaceEdge(lowerEdge, lowerTop - edgeThickness * 0.5f);
        PlaceEdge(upperEdge, upperBottom + edgeThickness * 0.5f);
    }

    private void PlaceBlock(Transform block, float bottom, float top)
    {
        if (block == null)
        {
            return;
        }

        float height = top - bottom;
        // A block shorter than 0.01 is deactivated instead of being scaled to nearly nothing, for
        // example when the gap reaches the base. It is reactivated once it has height again.
        bool visible = height > 0.01f;
        if (block.gameObject.activeSelf != visible)
        {
            block.gameObject.SetActive(visible);
        }

        if (!visible)
        {
            return;
        }

        // Position is the midpoint of the span and the Y scale is its height. With the defaults,
        // the lower block sits at y 1.2125 with a scale of 2.425.
        block.localPosition = new Vector3(0f, bottom + height * 0.5f, 0f);
        block.localRotation = Quaternion.identity;
        block.localScale = new Vector3(length, height, depth);
    }

    private void PlaceEdge(Transform edge, float y)
    {
        if (edge == null)
        {
            return;
        }

        // The edge sits 0.02 in front of the block face at -depth/2 and is 0.1 wider than the
        // wall.
        edge.localPosition = new Vector3(0f, y, -depth * 0.5f - 0.02f);
        edge.localRotation = Quaternion.identity;
        edge.localScale = new Vector3(length + 0.1f, edgeThickness, 0.05f);
    }

    private void OnDrawGizmosSelected()
    {
        // The local matrix makes the gizmo follow the gate's rotation and scale, matching where
        // Apply puts the gap.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = new Color(0.25f, 0.85f, 1f, 0.35f);
        Gizmos.DrawCube(new Vector3(0f, gapCenter, 0f), new Vector3(length, gapHeight, depth));
    }
}
