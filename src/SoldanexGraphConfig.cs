/*
 * Asset of grid and gizmo settings for a graph. A graph without one uses a fresh instance with
 * these field defaults: grid length 1, no shift, gizmo size 0.2, red nodes, cyan edges. When
 * mIsUseLocal is set, the grid length is measured in the graph's local units rather than world
 * units.
 */
using UnityEngine;

public sealed class SoldanexGraphConfig : ScriptableObject
{
    public bool mIsGrid;
    public float mGridLength = 1f;
    public float mGridShift;
    public float mNodeGizmoSize = 0.2f;
    public bool mIsUseLocal;

    public Color mNodeColor = Color.red;
    public Color mEdgeColor = Color.cyan;

    public static SoldanexGraphConfig CreateDefault()
    {
        return ScriptableObject.CreateInstance<SoldanexGraphConfig>();
    }

    public bool GetIsGrid()
    {
        return mIsGrid;
    }

    public float GetGridLength()
    {
        return mGridLength;
    }

    public float GetGridShift()
    {
        return mGridShift;
    }

    public Color GetNodeColor()
    {
        return mNodeColor;
    }

    public Color GetEdgeColor()
    {
        return mEdgeColor;
    }

    public float GetNodeGizmoSize()
    {
        return mNodeGizmoSize;
    }

    public bool GetIsUseLocal()
    {
        return mIsUseLocal;
    }
}
