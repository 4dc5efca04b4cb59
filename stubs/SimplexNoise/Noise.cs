// Stands in for the SimplexNoise library, which is not served here. It is 2D simplex noise written
// from the algorithm, with its own fixed permutation, so values differ from the original library.
using System;

namespace SimplexNoise
{
    /// <summary>
    /// 2D simplex noise, deterministic, with values in -1..1.
    /// </summary>
    public static class Noise
    {
        static readonly float F2 = (float)((Math.Sqrt(3.0) - 1.0) / 2.0);
        static readonly float G2 = (float)((3.0 - Math.Sqrt(3.0)) / 6.0);

        // 12 gradient directions: the edges of a cube, of which 2D uses x and y.
        static readonly int[] gradX = { 1, -1, 1, -1, 1, -1, 1, -1, 0, 0, 0, 0 };
        static readonly int[] gradY = { 1, 1, -1, -1, 0, 0, 0, 0, 1, -1, 1, -1 };

        // 0..255 shuffled with a fixed seed, repeated once so perm[i + 255] needs no wrap.
        static readonly int[] perm = CreatePermutation();

        static int[] CreatePermutation()
        {
            var p = new int[256];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            var random = new Random(0);
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            var result = new int[512];
            for (int i = 0; i < 512; i++)
                result[i] = p[i & 255];
            return result;
        }

        /// <summary>
        /// Noise at x, y, in -1..1.
        /// </summary>
        public static float Generate(float x, float y)
        {
            // Skew the input to find which simplex (triangle) cell the point is in.
            float s = (x + y) * F2;
            int i = (int)Math.Floor(x + s);
            int j = (int)Math.Floor(y + s);

            // Unskew the cell origin back to x, y space.
            float t = (i + j) * G2;
            float x0 = x - (i - t);
            float y0 = y - (j - t);

            // Lower or upper triangle of the cell.
            int i1, j1;
            if (x0 > y0)
            {
                i1 = 1;
                j1 = 0;
            }
            else
            {
                i1 = 0;
                j1 = 1;
            }

            float x1 = x0 - i1 + G2;
            float y1 = y0 - j1 + G2;
            float x2 = x0 - 1f + 2f * G2;
            float y2 = y0 - 1f + 2f * G2;

            int ii = i & 255;
            int jj = j & 255;
            int gi0 = perm[ii + perm[jj]] % 12;
            int gi1 = perm[ii + i1 + perm[jj + j1]] % 12;
            int gi2 = perm[ii + 1 + perm[jj + 1]] % 12;

            float n = Corner(gi0, x0, y0) + Corner(gi1, x1, y1) + Corner(gi2, x2, y2);

            // 70 scales the sum to about -1..1; the clamp keeps it inside.
            float result = 70f * n;
            if (result > 1f) return 1f;
            if (result < -1f) return -1f;
            return result;
        }

        // Contribution of one corner: radial falloff (0.5 - d²)^4 times the gradient dot offset.
        static float Corner(int gradient, float x, float y)
        {
            float t = 0.5f - x * x - y * y;
            if (t < 0f)
                return 0f;
            t *= t;
            return t * t * (gradX[gradient] * x + gradY[gradient] * y);
        }
    }
}
