// Stand-in for the Unity engine: Random (Range, value, points in and on the unit sphere), seedable so runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random(0);

        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        // 0..1, both ends included.
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);

        public static float Range(float min, float max) => min + (max - min) * value;

        // max is excluded; an empty range gives min.
        public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min;

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = insideUnitSphere;
                    if (p.sqrMagnitude > 1e-4f)
                    {
                        return p.normalized;
                    }
                }
            }
        }
    }
}
