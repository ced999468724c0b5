using UnityEngine;

public static class SoldanexGizmos
{
    /// <summary>A text label at a world position; labels are drawn by the editor only, so none is drawn at run time.</summary>
    public static void DrawLabel(Vector3 position, string text, int font_size)
    {
    }

    /// <summary>Gizmos line between two points given in trans's local space.</summary>
    public static void DrawLocalLine(Transform trans, Vector3 local_from, Vector3 local_to)
    {
        Gizmos.DrawLine(trans.TransformPoint(local_from), trans.TransformPoint(local_to));
    }
}
