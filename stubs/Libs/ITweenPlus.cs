// Replacement for Mocha.Common.ITweenPlus (Mocha's iTween helper): draws a smooth path through points with the Gizmos stand-in.
using UnityEngine;

namespace Mocha.Common
{
    public static partial class ITweenPlus
    {
        const int cStepsPerSpan = 16;

        /// <summary>Draws a Catmull-Rom curve passing through every point, in the given colour.</summary>
        public static void DrawPath(Vector3[] path, Color color)
        {
            if (path == null || path.Length < 2) return;
            Gizmos.color = color;
            var prev = path[0];
            for (int i = 0; i < path.Length - 1; i++)
            {
                var p0 = path[i == 0 ? 0 : i - 1];
                var p1 = path[i];
                var p2 = path[i + 1];
                var p3 = path[i + 2 < path.Length ? i + 2 : i + 1];
                for (int s = 1; s <= cStepsPerSpan; s++)
                {
                    var next = CatmullRom(p0, p1, p2, p3, (float)s / cStepsPerSpan);
                    Gizmos.DrawLine(prev, next);
                    prev = next;
                }
            }
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
