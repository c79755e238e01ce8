/*
 * Points are produced lazily. Samples yields a random first point, then repeatedly picks a random
 * active point and tries up to ATTEMPTS candidates in the ring around it. It yields the first
 * candidate that lies inside the rectangle and keeps at least the radius from every stored sample.
 * A point with no valid candidate leaves the active list, and generation ends when that list is
 * empty. The grid holds at most one sample per cell, so IsFarEnough only checks a 5x5 block of
 * cells.
 */
using System.Collections.Generic;
using UnityEngine;

// Random points in a width x height rectangle, no two closer than radius (Bridson's algorithm).
public class PoissonDiscSampler
{
    const int ATTEMPTS = 30; // candidates tried around a sample before it is dropped

    float width;
    float height;
    float radius2;
    float cellSize;
    Vector2?[,] grid;
    List<Vector2> activeSamples = new List<Vector2>();

    public PoissonDiscSampler(float width, float height, float radius)
    {
        this.width = width;
        this.height = height;
        radius2 = radius * radius;
        // A cell's diagonal equals the radius, so two samples can never share a cell; for example,
        // width 10 and radius 1 give cellSize ≈ 0.707 and 15 columns.
        cellSize = radius / Mathf.Sqrt(2);
        grid = new Vector2?[Mathf.CeilToInt(width / cellSize), Mathf.CeilToInt(height / cellSize)];
    }

    public IEnumerable<Vector2> Samples()
    {
        yield return AddSample(new Vector2(Random.value * width, Random.value * height));

        while (activeSamples.Count > 0)
        {
            // Min guards against Random.value being exactly 1, which would give an index past the
            // end.
            int i = Mathf.Min((int)(Random.value * activeSamples.Count), activeSamples.Count - 1);
            Vector2 sample = activeSamples[i];

            bool found = false;
            for (int j = 0; j < ATTEMPTS; ++j)
            {
                // uniform in the ring between radius and 2 * radius
                float angle = 2 * Mathf.PI * Random.value;
                // r² is drawn uniformly from radius² to 4·radius², which spreads candidates evenly
                // by area instead of bunching them near the inner edge.
                float r = Mathf.Sqrt(Random.value * 3 * radius2 + radius2);
                Vector2 candidate = new Vector2(sample.x + r * Mathf.Cos(angle), sample.y + r * Mathf.Sin(angle));

                if (candidate.x >= 0 && candidate.x < width && candidate.y >= 0 && candidate.y < height && IsFarEnough(candidate))
                {
                    found = true;
                    yield return AddSample(candidate);
                    break;
                }
            }

            if (!found)
            {
                // The point is swapped with the last one and removed, which avoids shifting the
                // list; order does not matter because picks are random.
                activeSamples[i] = activeSamples[activeSamples.Count - 1];
                activeSamples.RemoveAt(activeSamples.Count - 1);
            }
        }
    }

    bool IsFarEnough(Vector2 sample)
    {
        int gx = (int)(sample.x / cellSize);
        int gy = (int)(sample.y / cellSize);
        // Two cells each way reach 2·cellSize ≈ 1.41·radius, which covers every cell that could
        // hold a sample within the radius; the ranges are clamped at the grid edges.
        int xmin = Mathf.Max(gx - 2, 0);
        int ymin = Mathf.Max(gy - 2, 0);
        int xmax = Mathf.Min(gx + 2, grid.GetLength(0) - 1);
        int ymax = Mathf.Min(gy + 2, grid.GetLength(1) - 1);

        for (int y = ymin; y <= ymax; y++)
        {
            for (int x = xmin; x <= xmax; x++)
            {
                if (grid[x, y].HasValue)
                {
                    float dx = grid[x, y].Value.x - sample.x;
                    float dy = grid[x, y].Value.y - sample.y;
                    // The comparison is strict, so a sample exactly one radius away is accepted.
                    if (dx * dx + dy * dy < radius2)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    Vector2 AddSample(Vector2 sample)
    {
        activeSamples.Add(sample);
        grid[(int)(sample.x / cellSize), (int)(sample.y / cellSize)] = sample;
        return sample;
    }
}
