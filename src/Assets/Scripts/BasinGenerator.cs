/*
 * Builds, loads and checks a 64 by 48 grid of terrain heights and land kinds. Generate draws its
 * random parameters from the seed in a fixed order. It then collects river and road line segments,
 * and scores every cell against those segments, two wobbly ellipses and a central oval. That score
 * blends the cell's height toward a sunken water level. Legacy prefers stored JSON over
 * generation, and Validate rejects stored data whose size, heights or kinds fall outside fixed
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DralaRo
{
    public static class InnBasinGenerator
    {
        public const int Version = 2;

        public static InnBasinTerrain Legacy()
        {
            // When the resource is absent, the fallback generator runs with the shared seed
            // instead of this class's Generate.
            TextAsset saved = Resources.Load<TextAsset>("MountainTownBasin");
            return saved != null
                ? JsonUtility.FromJson<InnBasinTerrain>(saved.text)
                : InnBasinTerrain.Generate(InnLandscape.Seed, 64, 48);
        }

        public static InnBasinTerrain Generate(int seed)
        {
            // Smoothstep, 3v² − 2v³: 0 and 1 map to themselves with flat ends, and 0.5 maps to
            // 0.5.
            float Smooth(float v) => v * v * (3f - 2f * v);
            float Segment(Vector2 p, Vector2 a, Vector2 b)
            {
                Vector2 ab = b - a;
                // Projects p onto the line through a and b, clamps to the segment and returns the
                // distance to that nearest point.
                return Vector2.Distance(p, a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude));
            }
            var terrain = new InnBasinTerrain
            {
                width = 64,
                depth = 48,
                seed = seed,
                basin = true,
                generation = 3,
                landscapeVersion = Version,
                roadZ = -1,
                hamletX = 28,
                hamletZ = 20,
                cells = new BasinLandKind[3072],
                heights = new float[3072],
            };

            // Every random draw below happens in a fixed order, so one seed always yields the same
            // terrain; adding or reordering a draw changes all later values.
            var random = new System.Random(seed);
            float phase = (float)random.NextDouble() * Mathf.PI * 2f;
            float side = random.Next(2) == 0 ? -1f : 1f;
            float bend = 4f + (float)random.NextDouble() * 5f;
            float N(float x, float z, int salt) => terrain.Variation(x + salt * 3.17f, z - salt * 1.91f);
            float RiverX(float z)
            {
                float axis = 37f + Mathf.Sin(z * 0.074f + phase) * bend + Mathf.Sin(z * 0.19f - phase) * 2f;
                float t = (z + 3f) / 30f;
                float outside = 31f * Mathf.Sqrt(Mathf.Max(0f, 1f - t * t)) + 7f;
                return side * Mathf.Max(axis, outside);
            }
            float Lake(float X, float Z, float cx, float cz, float rx, float rz, int salt)
            {
                float x = (X - cx) / rx, z = (Z - cz) / rz, angle = Mathf.Atan2(z, x);
                // Roughly the distance to a wavy ellipse edge, scaled by the smaller radius;
                // negative inside the ellipse and positive outside.
                return (Mathf.Sqrt(x * x + z * z) - 1f - (Mathf.Sin(angle * 3f + phase + salt) * 0.070f + Mathf.Sin(angle * 5f - phase) * 0.035f)) * Mathf.Min(rx, rz);
            }

            float fieldSide = random.Next(2) == 0 ? -1f : 1f;
            var segments = new List<(Vector2 a, Vector2 b, float width)>();
            // Chains 2.5-unit pieces from z = −65 to 65, each with a width between 3 and 4.4 that
            // varies along z.
            for (float z = -65f; z < 65f; z += 2.5f)
                segments.Add((new Vector2(RiverX(z), z), new Vector2(RiverX(z + 2.5f), z + 2.5f), 3f + (Mathf.Sin(z * 0.08f + phase) + 1f) * 0.7f));

            float bridgeLakeZ = fieldSide * (18f + (float)random.NextDouble() * 9f);
            float bridgeLakeX = RiverX(bridgeLakeZ), bridgeRx = 10f + (float)random.NextDouble() * 4f, bridgeRz = 8f + (float)random.NextDouble() * 4f;
            float pondX = -side * (38f + (float)random.NextDouble() * 5f), pondZ = -3f + fieldSide * (25f + (float)random.NextDouble() * 5f);
            float pondRx = 7f + (float)random.NextDouble() * 3f, pondRz = 6f + (float)random.NextDouble() * 3f;
            var road = new[] { new Vector2(pondX, pondZ), new Vector2(pondX, -3f + fieldSide * 36f), new Vector2(-side * 22f, -3f + fieldSide * 39f), new Vector2(0f, -3f + fieldSide * 38f), new Vector2(side * 23f, -3f + fieldSide * 35f), new Vector2(RiverX(-3f + fieldSide * 31f), -3f + fieldSide * 31f) };
            // The road segments join the same list as the river, so they also lower the terrain
            // along their path.
            for (int i = 1; i < road.Length; i++) segments.Add((road[i - 1], road[i], 2.8f));

            for (int z = 0; z < 48; z++)
            for (int x = 0; x < 64; x++)
            {
                // Row-major index; 64 × 48 = 3072 matches the array sizes.
                int index = x + z * 64;
                // Offsets by 31.5 and 23.5 so the grid centre sits at world origin.
                float X = (x - 31.5f) * InnLandscape.Pitch, Z = (z - 23.5f) * InnLandscape.Pitch;
                float nx = X / StudyRules.BasinHalfWidth, nz = Z / StudyRules.BasinHalfDepth, radius = Mathf.Sqrt(nx * nx + nz * nz), angle = Mathf.Atan2(nz, nx);
                float mountainStart = 0.79f + Mathf.Sin(angle * 3f + phase) * 0.065f + (N(x, z, 4) - 0.5f) * 0.070f;
                // Mountains rise with smoothstep over radius from the noisy mountainStart to 0.23
                // beyond it, reaching roughly 4 to 11.7 in height.
                float mountain = Smooth(Mathf.Clamp01((radius - mountainStart) / 0.23f)) * (5.5f + N(x, z, 7) * 5f + Mathf.Sin(angle * 2f - phase) * 1.2f);
                float oval = Mathf.Sqrt(X * X / (31f * 31f) + (Z + 3f) * (Z + 3f) / (30f * 30f));
                float shoreDistance = oval - (1f + (N(x, z, 11) - 0.5f) * 0.13f);
                float floor = Mathf.Max((0.18f + N(x, z, 9) * 0.85f) * Smooth(Mathf.Clamp01(shoreDistance / 0.48f)), mountain);
                var point = new Vector2(X, Z);
                float water = float.PositiveInfinity;
                // The water field is the smallest signed distance to any segment, minus that
                // segment's width, so it is negative inside a channel.
                foreach (var segment in segments) water = Mathf.Min(water, Segment(point, segment.a, segment.b) - segment.width);
                water = Mathf.Min(water, Lake(X, Z, bridgeLakeX, bridgeLakeZ, bridgeRx, bridgeRz, 0));
                water = Mathf.Min(water, Lake(X, Z, pondX, pondZ, pondRx, pondRz, 2));
                // Where oval < 1.08 this term is positive and dominates, keeping water out of the
                // inner basin; at oval = 1 it is 1.76.
                water = Mathf.Max(water, (1.08f - oval) * 22f);
                // water ≤ −1 gives height −0.95, and water ≥ 2.2 keeps the floor unchanged.
                floor = Mathf.Lerp(-0.95f, floor, Smooth(Mathf.Clamp01((water + 1f) / 3.2f)));
                terrain.heights[index] = floor;
                // Below −0.32 the cell is water and above 2.3 mountain; otherwise noise picks
                // meadow or fertile.
                terrain.cells[index] = floor < -0.32f ? BasinLandKind.Water : floor > 2.3f ? BasinLandKind.Mountain : N(x, z, 16) > 0.48f ? BasinLandKind.Meadow : BasinLandKind.Fertile;
            }
            return terrain;
        }

        public static void Validate(InnBasinTerrain t)
        {
            if (t == null || t.width != 64 || t.depth != 48 || !t.basin ||
                t.basinRadius < 0.99f || t.basinRadius > 1.01f || t.heights == null ||
                t.cells == null || t.heights.Length != 3072 || t.cells.Length != 3072)
                throw new InvalidDataException("保存されている盆地の地形データが不正です。");
            // Each stored height must be finite and within −20 to 60, and each kind's integer
            // value within 0 to 4.
            for (int i = 0; i < t.heights.Length; i++)
                if (float.IsNaN(t.heights[i]) || float.IsInfinity(t.heights[i]) || t.heights[i] < -20f || t.heights[i] > 60f || (int)t.cells[i] < 0 || (int)t.cells[i] > 4)
                    throw new InvalidDataException("保存されている盆地の高さまたは地目が不正です。");
        }
    }
}
