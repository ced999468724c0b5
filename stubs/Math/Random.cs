// Stand-in for UnityEngine.Random (Unity engine): pseudo-random numbers.
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random sRng = new System.Random();


        /// <summary>Float in [0, 1], both ends included.</summary>
        public static float value => (float)(sRng.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
