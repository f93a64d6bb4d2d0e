/*
 * Serializable basin terrain grid holding a land kind and a height per cell, plus the seeded
 * generator that fills it. Generate derives each cell's height from its elliptical distance to the
 * centre, three terraces, a mountain rim and a river cut, then classifies the cell. Variation
 * gives smooth deterministic noise through Lattice and Hash, so the same seed and size give the
 * same map. ContinuousGround samples heights between cells.
 */
using System;
using UnityEngine;

namespace DralaRo
{
    // 盆地の地形：2.5m 区画ごとの地目と高さ。StudySave.terrain と Resources/MountainTownBasin に保存される形。
    [Serializable]
    public sealed class InnBasinTerrain
    {
        /// <summary>
        /// cells and heights are indexed x + z * width.
        /// </summary>
        public int width, depth, seed;
        public bool basin;
        public int generation, landscapeVersion, roadZ, hamletX, hamletZ;
        public float basinRadius = 1f, mountainRise;
        public BasinLandKind[] cells;
        public float[] heights;

        // 平らな盆地の底から三段の段丘が上がり、外周で山になる。片側を川が流れる。
        public static InnBasinTerrain Generate(int seed, int width, int depth)
        {
            float Smooth(float v) => v * v * (3f - 2f * v);
            var random = new System.Random(seed);
            // The random phase bends the river, and side puts it on the −X or +X half.
            float phase = (float)random.NextDouble() * Mathf.PI * 2f, side = random.Next(2) == 0 ? -1f : 1f;
            var t = new InnBasinTerrain
            {
                width = width, depth = depth, seed = seed, basin = true, generation = 1, landscapeVersion = 1, roadZ = -1,
                hamletX = width / 2 - 4, hamletZ = depth / 2 - 4, mountainRise = 6f + (float)random.NextDouble() * 3f,
                cells = new BasinLandKind[width * depth], heights = new float[width * depth],
            };
            // Half extents of the basin in metres.
            float halfX = width * InnLandscape.Pitch * 0.5f, halfZ = depth * InnLandscape.Pitch * 0.5f;
            for (int z = 0; z < depth; z++)
            for (int x = 0; x < width; x++)
            {
                // Cell centre offset from the grid centre, in metres.
                float X = (x - (width - 1) * 0.5f) * InnLandscape.Pitch, Z = (z - (depth - 1) * 0.5f) * InnLandscape.Pitch;
                // Normalised elliptical distance: 0 at the centre and 1 at the middle of each
                // edge, with ±0.04 of noise.
                float r = Mathf.Sqrt(X * X / (halfX * halfX) + Z * Z / (halfZ * halfZ)) + (t.Variation(x, z) - 0.5f) * 0.08f;
                // terrace is 0 inside r 0.45 and reaches 3 at r 0.8; step is capped at 2. Example:
                // r 0.66 gives terrace 1.8 and step 1.
                float terrace = Mathf.Clamp01((r - 0.45f) / 0.35f) * 3f; int step = Mathf.Min(2, (int)terrace);
                // Continuing r 0.66: the fraction 0.8 maps to 0.333, smoothed to 0.259, so h =
                // 1.259 × 0.6 ≈ 0.76 m.
                float h = (step + Smooth(Mathf.Clamp01((terrace - step - 0.7f) / 0.3f))) * 0.6f; // 段の面は0.6mずつ、縁だけが上がる
                // The rim rises between r 0.8 and 1.02 by mountainRise (6–9 m) scaled 0.75–1.25 by
                // noise.
                h += Smooth(Mathf.Clamp01((r - 0.8f) / 0.22f)) * t.mountainRise * (0.75f + t.Variation(x + 40, z - 40) * 0.5f);
                h += (t.Variation(x - 17, z + 23) - 0.5f) * 0.12f;
                // Distance to a river line at X = ±(26 ± 5) m, wavy along Z, minus a 2.8 m
                // half-width.
                float river = Mathf.Abs(X - side * (26f + Mathf.Sin(Z * 0.06f + phase) * 5f)) - 2.8f;
                // Cells with river ≤ -1 sit at -0.95 m, blending to full land height by river 2.2.
                h = Mathf.Lerp(-0.95f, h, Smooth(Mathf.Clamp01((river + 1f) / 3.2f)));
                int index = x + z * width;
                t.heights[index] = h;
                // First match wins: water below -0.32 m, mountain above 2.3 m, fertile inside r
                // 0.45, forest where the noise exceeds 0.55, otherwise meadow.
                t.cells[index] = h < -0.32f ? BasinLandKind.Water : h > 2.3f ? BasinLandKind.Mountain : r < 0.45f ? BasinLandKind.Fertile
                    : t.Variation(x + 11, z + 7) > 0.55f ? BasinLandKind.Forest : BasinLandKind.Meadow;
            }
            return t;
        }

        // 区画座標（0〜width-1, 0〜depth-1）の間を線形に補う地面の高さ。外側は縁の高さ。
        public float ContinuousGround(float x, float z)
        {
            x = Mathf.Clamp(x, 0f, width - 1); z = Mathf.Clamp(z, 0f, depth - 1);
            // x0 is capped at width-2 so x0+1 stays in range; at x = width-1 this gives fx = 1.
            // Width and depth must be at least 2.
            int x0 = Mathf.Min((int)x, width - 2), z0 = Mathf.Min((int)z, depth - 2);
            float fx = x - x0, fz = z - z0;
            float H(int cx, int cz) => heights[cx + cz * width];
            return Mathf.Lerp(Mathf.Lerp(H(x0, z0), H(x0 + 1, z0), fx), Mathf.Lerp(H(x0, z0 + 1), H(x0 + 1, z0 + 1), fx), fz);
        }

        // 種で決まる滑らかなゆらぎ（0〜1）。約7区画と3区画の二つの細かさを重ねる。
        public float Variation(float x, float z) => Lattice(x / 7f, z / 7f, 0) * 0.7f + Lattice(x / 3f, z / 3f, 1) * 0.3f;

        float Lattice(float x, float z, int octave)
        {
            // Smoothstep-weighted bilinear blend of hashed values at the four surrounding integer
            // corners.
            int ix = Mathf.FloorToInt(x), iz = Mathf.FloorToInt(z);
            float fx = x - ix, fz = z - iz;
            fx = fx * fx * (3f - 2f * fx); fz = fz * fz * (3f - 2f * fz);
            return Mathf.Lerp(Mathf.Lerp(Hash(ix, iz, octave), Hash(ix + 1, iz, octave), fx), Mathf.Lerp(Hash(ix, iz + 1, octave), Hash(ix + 1, iz + 1, octave), fx), fz);
        }

        float Hash(int x, int z, int octave)
        {
            unchecked
            {
                // Mixes seed, corner and octave by multiplying and xoring, then scrambles the
                // bits.
                uint h = (uint)seed * 0x9E3779B1u ^ (uint)x * 0x85EBCA6Bu ^ (uint)z * 0xC2B2AE35u ^ (uint)(octave + 1) * 0x27D4EB2Fu;
                h ^= h >> 15; h *= 0x2C1B3C6Du; h ^= h >> 12; h *= 0x297A2D39u; h ^= h >> 15;
                // The low 24 bits divided by 2^24−1 give a value from 0 to 1 inclusive.
                return (h & 0xFFFFFF) / 16777215f;
            }
        }
    }
}
