using UnityEngine;

public static class SoldanexVec
{
    /// <summary>Samples per control-point segment in CalcSmoothPath.</summary>
    public const int cSmoothDivision = 10;

    /// <summary>
    /// Where the line through line_pos along line_dir meets the plane; a line parallel to the
    /// plane gives line_pos.
    /// </summary>
    public static Vector3 CalcIntersectPlaneLine(Vector3 plane_pos, Vector3 plane_normal, Vector3 line_pos, Vector3 line_dir)
    {
        float denom = Vector3.Dot(line_dir, plane_normal);
        if (Mathf.Abs(denom) < 1e-6f)
        {
            return line_pos;
        }
        float t = Vector3.Dot(plane_pos - line_pos, plane_normal) / denom;
        return line_pos + line_dir * t;
    }

    /// <summary>Interpolates from -> to at the 0..1 rate t, eased in and out (as eIpType.Auto).</summary>
    public static Vector3 CalcIpLerp(Vector3 from, Vector3 to, float t)
    {
        return from + (to - from) * SoldanexMath.RateSmooth(t);
    }

    /// <summary>
    /// Samples of the smooth curve through all control points (a Catmull-Rom spline, straight
    /// beyond the ends), first and last sample on the end points.
    /// </summary>
    public static Vector3[] CalcSmoothPath(Vector3[] cps)
    {
        if (cps.Length < 2)
        {
            return (Vector3[])cps.Clone();
        }
        int count = (cps.Length - 1) * cSmoothDivision + 1;
        var path = new Vector3[count];
        for (int i = 0; i < count; ++i)
        {
            path[i] = CalcSmoothPos(cps, (float)i / (count - 1));
        }
        return path;
    }

    /// <summary>
    /// The point at t (0..1) on CalcSmoothPath's curve; each segment between control points takes
    /// an equal share of t.
    /// </summary>
    public static Vector3 CalcSmoothPos(Vector3[] cps, float t)
    {
        int n = cps.Length;
        if (n == 0) return Vector3.zero;
        if (n == 1) return cps[0];
        int seg_num = n - 1;
        float ft = Mathf.Clamp01(t) * seg_num;
        int seg = Mathf.Min(Mathf.FloorToInt(ft), seg_num - 1);
        float u = ft - seg;
        var p1 = cps[seg];
        var p2 = cps[seg + 1];
        // Missing neighbours are mirrored, so the curve leaves each end straight.
        var p0 = seg > 0 ? cps[seg - 1] : p1 * 2 - p2;
        var p3 = seg + 2 < n ? cps[seg + 2] : p2 * 2 - p1;
        float u2 = u * u;
        float u3 = u2 * u;
        return 0.5f * (p1 * 2
            + (p2 - p0) * u
            + (p0 * 2 - p1 * 5 + p2 * 4 - p3) * u2
            + (p1 * 3 - p0 - p2 * 3 + p3) * u3);
    }

    public static eDirection GetDirectionXY(Vector2 v)
    {
        return DirUtil.VectorXyToDir(new Vector3(v.x, v.y, 0));
    }

    /// <summary>Each axis snapped to the nearest multiple of grid_unit.</summary>
    public static Vector3 GetNearGridCenter(Vector3 pos, float grid_unit)
    {
        return new Vector3(
            SoldanexMath.GetNearGridCenter(pos.x, grid_unit),
            SoldanexMath.GetNearGridCenter(pos.y, grid_unit),
            SoldanexMath.GetNearGridCenter(pos.z, grid_unit));
    }

    /// <summary>Length of the polyline through the points.</summary>
    public static float GetPathLength(Vector3[] path)
    {
        float length = 0;
        for (int i = 1; i < path.Length; ++i)
        {
            length += (path[i] - path[i - 1]).magnitude;
        }
        return length;
    }

    public static void GetUnitXy(out Vector3 unit_x, out Vector3 unit_y, Quaternion rot)
    {
        unit_x = rot * Vector3.right;
        unit_y = rot * Vector3.up;
    }

    /// <summary>The rotated axes in the order z (forward), y (up), x (right).</summary>
    public static void GetUnitXyz(out Vector3 unit_z, out Vector3 unit_y, out Vector3 unit_x, Quaternion rot)
    {
        unit_z = rot * Vector3.forward;
        unit_y = rot * Vector3.up;
        unit_x = rot * Vector3.right;
    }

    public static void GetUnitZ(out Vector3 unit_z, Quaternion rot)
    {
        unit_z = rot * Vector3.forward;
    }

    /// <summary>Foot of the perpendicular from v onto the line along axis: v projected on axis.</summary>
    public static Vector3 GetVFoot(Vector3 v, Vector3 axis)
    {
        float sqr = axis.sqrMagnitude;
        if (sqr < 1e-12f)
        {
            return Vector3.zero;
        }
        return axis * (Vector3.Dot(v, axis) / sqr);
    }

    public static bool IsNearOne(Vector3 v, float epsilon)
    {
        return SoldanexMath.IsNear(v.x, 1, epsilon) && SoldanexMath.IsNear(v.y, 1, epsilon) && SoldanexMath.IsNear(v.z, 1, epsilon);
    }

    public static bool IsNearZero(Vector3 v, float epsilon)
    {
        return Mathf.Abs(v.x) <= epsilon && Mathf.Abs(v.y) <= epsilon && Mathf.Abs(v.z) <= epsilon;
    }

    /// <summary>As IsNearZero, and a near-zero v is set to exactly zero.</summary>
    public static bool IsNearZero(ref Vector3 v, float epsilon)
    {
        if (IsNearZero(v, epsilon))
        {
            v = Vector3.zero;
            return true;
        }
        return false;
    }

    /// <summary>Nearest point to pos on the segment from-to; sqr_mag is its squared distance.</summary>
    public static Vector3 ProjectPointToSegment(Vector3 pos, Vector3 from, Vector3 to, out float sqr_mag)
    {
        var seg = to - from;
        float seg_sqr = seg.sqrMagnitude;
        float t = seg_sqr > 0 ? Mathf.Clamp01(Vector3.Dot(pos - from, seg) / seg_sqr) : 0;
        var ret = from + seg * t;
        sqr_mag = (pos - ret).sqrMagnitude;
        return ret;
    }

    /// <summary>Angle of v from +x toward +y in degrees, -180..180.</summary>
    public static float SignedAngle(Vector2 v)
    {
        return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
    }

    /// <summary>Angle of v on the XZ plane from +x toward +z in degrees, -180..180.</summary>
    public static float SignedAngleXz(Vector3 v)
    {
        return Mathf.Atan2(v.z, v.x) * Mathf.Rad2Deg;
    }
}
