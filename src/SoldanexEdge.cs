/*
 * An edge between two graph nodes, shaped by local-space control points. CheckNode pins the first
 * point to mFrom and the last to mTo. Movement, direction, nearest-point search and the line
 * renderer all use the smoothed path that SoldanexVec builds from these points. Progress along the
 * edge is a normalized time from 0 to 1, measured from mFrom; travel toward mFrom uses 1 - t.
 */
using System.Collections.Generic;
using UnityEngine;
using iTween = Mocha.Common.ITweenPlus;

public class SoldanexEdge : MonoBehaviour
{
    /// <summary>
    /// Local-space control points; index 0 is the mFrom end and the last index is the mTo end.
    /// There must be at least two, which RecoveryNode restores.
    /// </summary>
    public List<Vector3> mCp = new List<Vector3> { Vector3.zero, Vector3.zero };
    public int mCpCount;
    public bool initialized;
    [SerializeField]
    private SoldanexGraph mGraph;
    public SoldanexNode mFrom;
    public SoldanexNode mTo;

    private void OnEnable()
    {
        RefleshLine();
    }

    public void Init(SoldanexGraph graph)
    {
        mGraph = graph;
    }

    public void SetGraph(SoldanexGraph graph)
    {
        mGraph = graph;
    }

    /// <summary>
    /// Returns a world-space copy and leaves mCp unchanged.
    /// </summary>
    public Vector3[] TransformNodes()
    {
        var cp = mCp.ToArray();
        for (var i = 0; i < cp.Length; i++)
        {
            cp[i] = transform.TransformPoint(cp[i]);
        }
        return cp;
    }

    private void RecoveryNode()
    {
        // Restores two zero points so that the indexes 0 and Count - 1 in CheckNode are valid.
        if (mCp == null || mCp.Count < 2)
        {
            mCp = new List<Vector3>()
            {
                Vector3.zero,
                Vector3.zero
            };
        }
    }

    public void CheckNode()
    {
        RecoveryNode();
        if (mFrom)
            mCp[0] = transform.InverseTransformPoint(mFrom.transform.position);
        if (mTo)
            mCp[mCp.Count - 1] = transform.InverseTransformPoint(mTo.transform.position);
    }

    /// <summary>
    /// Returns the other end of the edge; if from is neither end, it logs an error and returns
    /// null.
    /// </summary>
    public SoldanexNode GetOpponent(SoldanexNode from)
    {
        if (mFrom == from)
            return mTo;

        if (mTo == from)
            return mFrom;

        Debug.LogError(from + " is not " + gameObject + "'s Node");

        return null;
    }

    /// <summary>
    /// Heading when leaving fromNode, taken from the first two smoothed points, or from the last
    /// two reversed for mTo. Any node other than mTo counts as the mFrom side. Only x and z are
    /// used, so height is ignored.
    /// </summary>
    public float GetDirectionAngle(SoldanexNode fromNode)
    {
        var path = SoldanexVec.CalcSmoothPath(mCp.ToArray());

        var current_idx = 0;
        var next_idx = 1;

        if (fromNode == mTo)
        {
            current_idx = path.Length - 1;
            next_idx = path.Length - 2;
        }

        var current_pos = transform.TransformPoint(path[current_idx]);
        var next_pos = transform.TransformPoint((path[next_idx]));

        var dir2d = (next_pos - current_pos).normalized;

        return SoldanexVec.SignedAngle(new Vector2(dir2d.x, dir2d.z));
    }

    public Vector3 GetNextPos(SoldanexNode to, float normalTime, float speed,
        out float nextNormalTime, out bool isEnd)
    {
        bool is_toward_from = false;

        if (to == mFrom)
        {
            is_toward_from = true;
        }
        var length = SoldanexVec.GetPathLength(SoldanexVec.CalcSmoothPath(mCp.ToArray()));
        // Speed is in local path units per call. Example: length 10, time 0.95 and speed 0.1 give
        // 0.96; speed 1 gives 1.05, which sets isEnd and clamps to 1. A negative speed moves
        // backward.
        var next_normalTime = normalTime + (speed / length);

        // Landing exactly on 0 or 1 does not set isEnd; only overshooting does.
        if (next_normalTime > 1.0f || next_normalTime < 0.0f) //進みきってしまったら
        {
            isEnd = true;
        }
        else
        {
            isEnd = false;
        }

        nextNormalTime = Mathf.Clamp(next_normalTime, 0.0f, 1.0f);

        var calc_time = nextNormalTime;
        // Heading to mFrom, the returned time counts progress toward mFrom, so the path is sampled
        // at 1 - t.
        if (is_toward_from)
        {
            calc_time = 1.0f - calc_time;
        }
        return transform.TransformPoint(SoldanexVec.CalcSmoothPos(mCp.ToArray(), calc_time));
    }

    public Vector3 GetCurrentPos(SoldanexNode to, float normalTime)
    {
        // Like GetNextPos, moving toward mFrom measures time from mTo.
        return transform.TransformPoint(SoldanexVec.CalcSmoothPos(mCp.ToArray(), to == mFrom ? 1.0f - normalTime : normalTime));
    }

    public void RefleshLine()
    {
        // Does nothing on objects without a LineRenderer; the points written are the smoothed
        // local-space points.
        var lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer)
        {
            var cp = SoldanexVec.CalcSmoothPath(mCp.ToArray());
            lineRenderer.positionCount = cp.Length;
            for (var i = 0; i < cp.Length; i++)
            {
                lineRenderer.SetPosition(i, cp[i]);
            }
        }
    }

    void OnDrawGizmos()
    {
        DrawGizmo(false);
    }

    void OnDrawGizmosSelected()
    {
        DrawGizmo(true);
    }

    private void DrawGizmo(bool isSelected)
    {
        Color gc = mGraph.GetConfig().GetEdgeColor();
        // Edges are drawn more opaque when selected: alpha 0.7 against 0.4.
        var color = new Color(gc.r, gc.g, gc.b, isSelected ? 0.7f : 0.4f);
        if (enabled)
        {
            if (IsStraight())
            {
                Gizmos.color = color;
                SoldanexGizmos.DrawLocalLine(transform, mCp[0], mCp[1]);
            }
            else
            {
                if (mCp.Count > 0)
                {
                    iTween.DrawPath(TransformNodes(), color);
                }
            }
        }
    }

    private bool IsStraight()
    {
        return mCp.Count == 2;
    }

    /// <summary>
    /// Length of the raw control polyline, not of the smoothed path; the graph's route search uses
    /// it as the edge cost.
    /// </summary>
    public float CalcPathLength()
    {
        return SoldanexVec.GetPathLength(mCp.ToArray());
    }

    public SoldanexGraph GetGraph()
    {
        return mGraph;
    }

    public Vector3 CalcNearPos(Vector3 pos, out float sqrMag)
    {
        // Checks each straight piece of the smoothed path that GetNextPos travels.
        var path = SoldanexVec.CalcSmoothPath(mCp.ToArray());
        var ret = pos;
        sqrMag = float.MaxValue;
        // sqrMag is a squared world distance. A path with fewer than two points leaves pos
        // returned with float.MaxValue.
        for (var i = 0; i < path.Length - 1; i++)
        {
            var from = transform.TransformPoint(path[i]);
            var to = transform.TransformPoint(path[i + 1]);
            float sqr_mag;
            var near = SoldanexVec.ProjectPointToSegment(pos, from, to, out sqr_mag);
            if (sqr_mag < sqrMag)
            {
                sqrMag = sqr_mag;
                ret = near;
            }
        }
        return ret;
    }
}
