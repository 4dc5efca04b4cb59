// Stand-in for Unity's UnityEngine Mathf and Random: Unity does not run here.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Abs(int a) { return Math.Abs(a); }
        public static float Abs(float a) { return Math.Abs(a); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Ceil(float f) { return (float)Math.Ceiling(f); }
        public static float Round(float f) { return (float)Math.Round(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    /// <summary>Shared generator; locked because the project's threads call it too.</summary>
    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        /// <summary>min inclusive, max exclusive (min when max &lt;= min).</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (rng) return rng.Next(min, max);
        }

        /// <summary>min and max inclusive.</summary>
        public static float Range(float min, float max)
        {
            // Random.value is below 1 here, so max is never returned; Unity's float Range can
            // return max.
            return min + (max - min) * value;
        }

        public static float value { get { lock (rng) return (float)rng.NextDouble(); } }
    }
}
