/*
 * Converts between latitude/longitude in degrees and a pointy-top hex grid stored in offset
 * coordinates (x, y), where odd rows sit half a hex east, and between offset and axial (q, r)
 * coordinates. Row latitudes are spaced by 1.5 hex radii times the cosine of the latitude.
 * Initialize caches those row latitudes once in a table that LatForY and yForLat read, so it must
 * run before any latitude conversion. Longitude maps linearly to x. On top of these conversions
 * sit a square-grid line rasteriser for paths, a flood fill that finds the cells a path encloses,
 * and neighbour enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Utility static class for Hex grid calculations.
/// </summary>
public static class HexGridMath
{
    public static float MIN_SCALE = 10f;
    public static float MAX_SCALE = 200000f;

    public static float HEX_RADIUS = 0.003f; // center to corner, in degrees.
    /// <summary>
    /// Static initialisers run in textual order, so HEX_RADIUS must stay declared above this field
    /// and the next two. r·cos 30° gives about 0.002598 degrees, which is half the east-west
    /// distance between neighbouring centres in a row.
    /// </summary>
    public static float SIDE_RADIUS = sideRadiusForRadius(HEX_RADIUS); // side to side, in degrees.
    /// <summary>
    /// r·sin 30°, which is 0.0015 degrees for the current radius.
    /// </summary>
    public static float CENTER_TO_MID_CORNER_Y = centerToMidCornerYForRadius(HEX_RADIUS); // center to the corner on the side, in degrees also.
    /// <summary>
    /// Number of powers of three the side radius needs to span 180 degrees: 180 / 0.002598 ≈ 69282,
    /// whose base-3 log is about 10.15, so the value is 11.
    /// </summary>
    public static int RESOLUTION_COUNT = Mathf.CeilToInt(Mathf.Log(180f / SIDE_RADIUS) / Mathf.Log(3f));

    public static float LOWEST_LAT = -85f;
    public static float HIGHEST_LAT = 85f;

    public static float LAT_ORIGIN = 0f;
    /// <summary>
    /// Longitude of column x = 0. LonForXY adds it and xForYAtLon subtracts it.
    /// </summary>
    public static float LON_ORIGIN = 11.4f;
    public static float LAT_LINEAR_CORRECTION = 1.0000155239636743592f;

    public static void Initialize()
    {
        // The table is built only once, and later calls keep it.
        if (preCalculatedYToLat != null)
        {
            return;
        }

        List<float> preCalculations = new List<float>();
        // Each step moves one row north by 1.5 hex radii times cos(latitude), so rows get closer
        // in degrees toward the pole. Entry 0 is row 0 at LAT_ORIGIN, and the table stops below 89
        // degrees, where yForPositiveLat switches to oldYForLat.
        for (float lat = LAT_ORIGIN; lat < 89; lat += Mathf.Cos(Mathf.PI * lat / 180) * HEX_RADIUS * 1.5f)
        {
            preCalculations.Add(lat);
        }
        preCalculatedYToLat = preCalculations.ToArray();
    }

    #region LatLon - XY

    public static void XYToLatLon(int x, int y, out float lat, out float lon)
    {
        lat = LatForY(y);
        lon = LonForXY(x, y);
    }

    public static void LatLonToXY(float lat, float lon, out int x, out int y)
    {
        y = yForLat(lat);
        x = xForYAtLon(y, lon);
    }

    /// <summary>
    /// Starts from the same rounded guess as LatLonToXY, then compares the target's distance to the
    /// guessed centre and to the centres of its six neighbours, keeping the nearest. The
    /// comparisons are strict, so ties keep the earlier candidate. Only one ring is checked, so the
    /// result is the guess or one of its neighbours.
    /// </summary>
    public static void PreciseLatLonToXY(float lat, float lon, out int x, out int y)
    {
        y = yForLat(lat);
        x = xForYAtLon(y, lon);

        float candidateLat, candidateLon;
        XYToLatLon(x, y, out candidateLat, out candidateLon);

        // Check if this is the closest one
        float bestDistance = LatLonMath.LatLonDistance(candidateLat, candidateLon, lat, lon);
        int bestX = x;
        int bestY = y;

        // top left
        float distance = LatLonMath.LatLonDistance(LatForY(y + 1), candidateLon - SIDE_RADIUS, lat, lon);
        if (distance < bestDistance)
        {
            bestDistance = distance;
            // Parity picks the index. From an even row, the cell half a column west in the odd row
            // above is x - 1; from an odd row it is x. Negative odd rows give y % 2 == -1 and so
            // take the odd branch.
            if (y % 2 == 0)
            {
                bestX = x - 1;
                bestY = y + 1;
            }
            else
            {
                bestX = x;
                bestY = y + 1;
            }
        }

        // top right
        distance = LatLonMath.LatLonDistance(LatForY(y + 1), candidateLon + SIDE_RADIUS, lat, lon);
        if (distance < bestDistance)
        {
            bestDistance = distance;
            if (y % 2 == 0)
            {
                bestX = x;
                bestY = y + 1;
            }
            else
            {
                bestX = x + 1;
                bestY = y + 1;
            }
        }

        // left
        distance = LatLonMath.LatLonDistance(candidateLat, candidateLon - 2 * SIDE_RADIUS, lat, lon);
        if (distance < bestDistance)
        {
            bestDistance = distance;
            bestX = x - 1;
            bestY = y;
        }

        // right
        distance = LatLonMath.LatLonDistance(candidateLat, candidateLon + 2 * SIDE_RADIUS, lat, lon);
        if (distance < bestDistance)
        {
            bestDistance = distance;
            bestX = x + 1;
            bestY = y;
        }

        // bottom left
        distance = LatLonMath.LatLonDistance(LatForY(y - 1), candidateLon - SIDE_RADIUS, lat, lon);
        if (distance < bestDistance)
        {
            bestDistance = distance;
            if (y % 2 == 0)
            {
                bestX = x - 1;
                bestY = y - 1;
            }
            else
            {
                bestX = x;
                bestY = y - 1;
            }
        }

        // bottom right
        distance = LatLonMath.LatLonDistance(LatForY(y - 1), candidateLon + SIDE_RADIUS, lat, lon);
        if (distance < bestDistance)
        {
            bestDistance = distance;
            if (y % 2 == 0)
            {
                bestX = x;
                bestY = y - 1;
            }
            else
            {
                bestX = x + 1;
                bestY = y - 1;
            }
        }

        x = bestX;
        y = bestY;
    }

    /// <summary>
    /// latlon.x is the latitude and latlon.y the longitude, as in the other Vector2 overloads.
    /// </summary>
    public static Point PreciseLatLonToQR(Vector2 latlon)
    {
        int x, y;
        PreciseLatLonToXY(latlon.x, latlon.y, out x, out y);

        int q, r;
        xyToqr(x, y, out q, out r);
        return new Point(q, r);
    }

    /// <summary>
    /// Rounded conversion without the neighbour check, returning offset coordinates.
    /// </summary>
    public static Point LatLonToXY(Vector2 latlon)
    {
        int y = yForLat(latlon.x);
        int x = xForYAtLon(y, latlon.y);
        return new Point(x, y);
    }

    public static Point LatLonToQR(Vector2 latlon)
    {
        int y = yForLat(latlon.x);
        int x = xForYAtLon(y, latlon.y);

        int q, r;
        xyToqr(x, y, out q, out r);
        return new Point(q, r);
    }

    #endregion

    #region LatLON - Y

    private static float[] preCalculatedYToLat;

    /// <summary>
    /// Reads the cached table when |targetY| is below its length. Negative rows are mirrored
    /// because the spacing depends only on cos(lat), which is even. Rows beyond the table fall back
    /// to stepping from the origin. Before Initialize runs, the table is null and this throws.
    /// </summary>
    public static float LatForY(int targetY)
    {
        if (targetY >= 0 && targetY < preCalculatedYToLat.Length)
        {
            return preCalculatedYToLat[targetY];
        }

        if (targetY < 0 && targetY > -preCalculatedYToLat.Length)
        {
            return -preCalculatedYToLat[-targetY];
        }

        return _LatForY(targetY);
    }

    private static float _LatForY(int targetY)
    {
        float lat = LAT_ORIGIN;

        // Walks one row at a time toward targetY, north for positive and south for negative, using
        // the same spacing rule as Initialize. The cost grows with |targetY|.
        for (int y = 0; targetY >= 0 ? y < targetY : y > targetY ; y += (targetY >= 0 ? 1 : -1))
        {
            lat += (targetY >= 0 ? 1 : -1) * Mathf.Cos(Mathf.PI * lat / 180) * HEX_RADIUS * 1.5f;
        }

        return lat;
    }

    public static float LonForXY(int x, int y)
    {
        // For x = 2, y = 1: 11.4 + 2 * 0.005196 + 0.002598 ≈ 11.4130.
        float lon = LON_ORIGIN + (x) * SIDE_RADIUS * 2;

        // Abs is needed because the C# remainder keeps the sign, so y = -1 gives -1.
        if (Mathf.Abs(y % 2) == 1)
        {
            lon += SIDE_RADIUS;
        }

        return lon;
    }

    #endregion

    #region Converters

    public static float centerToMidCornerYForRadius(float r)
    {
        return r * Mathf.Sin((float)Math.PI / 6);
    }

    public static float sideRadiusForRadius(float r)
    {
        return r * Mathf.Cos((float)Math.PI / 6);
    }

    public static float radiusForSideRadius(float sideRadius)
    {
        return sideRadius / Mathf.Cos((float)Math.PI / 6);
    }

    public static int yForLat(float lat)
    {
        // Non-positive latitudes are mirrored onto the positive table, so lat = 0 gives row 0.
        if (lat > 0) {
            return yForPositiveLat(lat);
        }
        else
        {
            return -yForPositiveLat(-lat);
        }
    }

    private static int yForPositiveLat(float lat)
    {
        // The cached table ends below 89 degrees.
        if (lat > 89)
        {
            // Precision is not functional anymore, so we use the approx value.
            return oldYForLat(lat);
        }

        int min = 0;
        int max = preCalculatedYToLat.Length - 1;
        // Binary search keeps table[min] <= lat and narrows until min and max are adjacent. The
        // return line then picks whichever of the two row latitudes is nearer.
        while (min + 1 < max)
        {
            int candidate = (max + min) / 2;
            float val = preCalculatedYToLat[candidate];
            if (lat < val)
            {
                max = candidate;
            }
            else
            {
                min = candidate;
            }
        }

        // Example: with table[min] = 0.1000 and table[max] = 0.1045, a latitude of 0.1030 is
        // 0.0030 above min and 0.0015 below max, so max is returned.
        return lat - preCalculatedYToLat[min] < preCalculatedYToLat[max] - lat ? min : max;
    }

    /// <summary>
    /// Counts spacing steps, starting 0.75 radii from the origin, until the running latitude passes
    /// lat. The number of steps taken is the row.
    /// </summary>
    private static int oldYForLat(float lat)
    {
        float currentLat = LAT_ORIGIN;

        int y = 0;
        if (lat >= 0)
        {
            currentLat += HEX_RADIUS * 0.75f; // First center.
            while (currentLat < lat)
            {
                currentLat += Mathf.Cos(Mathf.PI * currentLat / 180) * HEX_RADIUS * 1.5f;
                y++;
            }
        }
        else
        {
            currentLat -= HEX_RADIUS * 0.75f; // First center.
            while (currentLat > lat)
            {
                currentLat -= Mathf.Cos(Mathf.PI * currentLat / 180) * HEX_RADIUS * 1.5f;
                y--;
            }
        }

        return y;
    }

    public static int xForYAtLon(int y, float lon)
    {
        // Inverse of LonForXY: column widths from the origin, minus the half-column shift on odd
        // rows, rounded to the nearest column. For y = 1 and lon = 11.4130: 0.0130 / 0.005196 ≈
        // 2.5, and minus 0.5 gives column 2.
        float precalculatedValue = (lon - LON_ORIGIN) / (SIDE_RADIUS * 2);

        if (Mathf.Abs(y % 2) == 1)
        {
            precalculatedValue -= 0.5f;
        }

        return Mathf.RoundToInt(precalculatedValue);
    }

    #endregion

    #region xyqr

    /// <summary>
    /// Axial to offset for shifted rows: x = q + floor(r / 2). C# integer division truncates toward
    /// zero, so negative r uses (-r + 1) / 2 instead. For r = -3, q = 5 this gives x = 5 - 2 = 3,
    /// where plain r / 2 would give 4.
    /// </summary>
    public static void qrToxy(int q, int r, out int x, out int y)
    {
        if (r >= 0)
        {
            x = q + r / 2;
            y = r;
        }
        else
        {
            x = q - (-r + 1) / 2;
            y = r;
        }
    }

    public static Point qrToxy(int q, int r)
    {
        int x, y;
        qrToxy(q, r, out x, out y);
        return new Point(x, y);
    }

    /// <summary>
    /// Exact inverse of qrToxy: q = x - floor(y / 2). For x = 3, y = -3 this gives q = 3 + 2 = 5.
    /// </summary>
    public static void xyToqr(int x, int y, out int q, out int r)
    {
        if (y >= 0)
        {
            q =  x - y / 2;
            r = y;
        }
        else
        {
            q = x + (-y + 1) / 2;
            r = y;
        }
    }

    #endregion

    #region Interpolation

    /// <summary>
    /// Interpolates the specified grid on a 2D array.
    /// </summary>
    /// <param name="x1">The first x coordinate.</param>
    /// <param name="y1">The first y coordinate.</param>
    /// <param name="x2">The second x coordinate.</param>
    /// <param name="y2">The second y coordinate.</param>
    public static List<Point> GridInterpolation(int x1, int y1, int x2, int y2)
    {
        // Identical endpoints give a single point.
        if (x1 == x2 && y1 == y2)
        {
            return new List<Point> { new Point(x1, y1) };
        }

        List<Point> points = new List<Point>();
        int dx = x2 - x1;
        int dy = y2 - y1;
        int ax = Mathf.Abs(dx);
        int ay = Mathf.Abs(dy);

        // Steps one cell at a time along the longer axis and spreads the shorter-axis steps over
        // it. Each cross step emits two points with the same major coordinate, so consecutive
        // points always share an edge of the square grid. For (0,0)→(3,1): ax = 3, ay = 1, three
        // dots per step, giving (0,0), (1,0), (2,0), (2,1), (3,1).
        if (ax >= ay)
        {
            // offsetX starts as ax % ay; while it is positive, a run may take one extra dot before
            // its cross step. When ay == 0 the line is straight, and currentY == y2 keeps every
            // iteration in the first branch.
            int offsetX = ay == 0 ? 0 : ax % ay;
            int dotsPerStepX = ay == 0 ? ax : ax / ay;
            int currentDotCount = 0;

            int currentY = y1;
            for (int x = 0; x <= ax; x++)
            {
                if (currentDotCount < dotsPerStepX - 1 || (currentDotCount == dotsPerStepX - 1 && offsetX > 0) || currentY == y2)
                {
                    points.Add(new Point(x1 + (int)Mathf.Sign(dx) * x, currentY));
                    currentDotCount++;
                }
                else
                {
                    #region DiagonalMove
                    points.Add(new Point(x1 + (int)Mathf.Sign(dx) * x, currentY));
                    points.Add(new Point(x1 + (int)Mathf.Sign(dx) * x, currentY + (int)Mathf.Sign(dy)));
                    offsetX--;
                    currentDotCount = 0;
                    currentY += (int)Mathf.Sign(dy);
                    #endregion
                }
            }
        }
        else
        {
            // Mirror of the branch above with the axes swapped, stepping along y.
            int offsetY = ax == 0 ? 0 : ay % ax;
            int dotsPerStepY = ax == 0 ? ay : ay / ax;
            int currentDotCount = 0;

            int currentX = x1;
            for (int y = 0; y <= ay; y++)
            {
                if (currentDotCount < dotsPerStepY - 1 || (currentDotCount == dotsPerStepY - 1 && offsetY > 0) || currentX == x2)
                {
                    points.Add(new Point(currentX, y1 + (int)Mathf.Sign(dy) * y));
                    currentDotCount++;
                }
                else
                {
                    #region DiagonalMove
                    points.Add(new Point(currentX, y1 + (int)Mathf.Sign(dy) * y));
                    points.Add(new Point(currentX + (int)Mathf.Sign(dx), y1 + (int)Mathf.Sign(dy) * y));
                    offsetY--;
                    currentDotCount = 0;
                    currentX += (int)Mathf.Sign(dx);
                    #endregion
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Concatenates the rasterised segment between each consecutive pair of points. Points shared
    /// by adjacent segments are not removed. A one-point path is returned as the same list
    /// instance, not a copy.
    /// </summary>
    public static List<Point> PathGridInterpolation(List<Point> path, bool loop)
    {
        if (path.Count == 0)
        {
            return new List<Point>();
        }

        // Works with 1 neighbour too.
        if (path.Count == 1)
        {
            return path;
        }

        List<Point> answer = new List<Point>();
        for(int i = 0; i < path.Count - 1; ++i)
        {
            answer.AddRange(GridInterpolation(path[i].x, path[i].y, path[i+1].x, path[i+1].y));
        }

        if (loop)
        {
            // Closes the ring by joining the last point back to the first.
            answer.AddRange(GridInterpolation(path[path.Count - 1].x, path[path.Count - 1].y, path[0].x, path[0].y));
        }

        return answer;
    }
    #endregion

    #region YPath To X

    /// <summary>
    /// Conversion hooks for YPathToX: the first maps an input item to axial (q, r) packed in a
    /// Point, and the second builds an output item from q and r.
    /// </summary>
    public delegate Point TypeToQRCallback<X>(X x);
    public delegate X QRToTypeCallback<X>(int q, int r);

    /// <summary>
    /// Marks the path cells, after Distinct, as walls in an axial (q, r) array and flood-fills the
    /// empty cells reachable from a corner outside them. It returns the path cells, plus every cell
    /// the fill could not reach as holes enclosed by the path. The fill moves only along ±q and ±r,
    /// which are four of the six hex directions.
    /// </summary>
    private static Tuple<List<X>, List<X>> YPathToX<Y, X>(List<Y> ypath, TypeToQRCallback<Y> typeToQRCallback, QRToTypeCallback<X> qrToTypeCallback)
    {
        List<Point> qrPath = ypath.ConvertAll(a => typeToQRCallback(a));
        qrPath = new List<Point>(qrPath.Distinct());

        if(qrPath.Count == 0)
        {
            return new Tuple<List<X>, List<X>>(new List<X>(), new List<X>());
        }

        int minQ = qrPath[0].x;
        int maxQ = qrPath[0].x;
        int minR = qrPath[0].y;
        int maxR = qrPath[0].y;

        foreach (var qr in qrPath)
        {
            minQ = minQ > qr.x ? qr.x : minQ;
            maxQ = maxQ < qr.x ? qr.x : maxQ;

            minR = minR > qr.y ? qr.y : minR;
            maxR = maxR < qr.y ? qr.y : maxR;
        }

        // The box grows by one on each side, and the array by three more. With the +1 index
        // offset, the path's extreme cells land at index 2 and at width - 3, leaving two empty
        // rows and columns on every side. This guarantees that (0, 0) is outside the path and that
        // the fill can go all the way around it.
        minQ -= 1;
        maxQ += 1;

        minR -= 1;
        maxR += 1;

        int width = maxQ - minQ + 3; // we add two more on each side for a secure margin.
        int heigth = maxR - minR + 3; // we add two more on each side for a secure margin.

        // Cell values: 0 empty, 1 path, 2 reached from outside.
        int[,] map = new int[width, heigth];
        foreach (var qr in qrPath)
        {
            map[qr.x - minQ + 1, qr.y - minR + 1] = 1;
        }

        Stack<Point> stack = new Stack<Point>();
        stack.Push(new Point(0, 0));

        while (stack.Count > 0)
        {
            Point p = stack.Pop();
            // Cells are marked when popped. A cell may be pushed more than once before that, but
            // once marked it is never pushed again, so the loop ends.
            map[p.x, p.y] = 2;

            if (p.x > 0 && map[p.x - 1, p.y] == 0)
            {
                stack.Push(new Point(p.x - 1, p.y));
            }
            if (p.x < width - 1 && map[p.x + 1, p.y] == 0)
            {
                stack.Push(new Point(p.x + 1, p.y));
            }
            if (p.y > 0 && map[p.x, p.y - 1] == 0)
            {
                stack.Push(new Point(p.x, p.y - 1));
            }
            if (p.y < heigth - 1 && map[p.x, p.y + 1] == 0)
            {
                stack.Push(new Point(p.x, p.y + 1));
            }
        }

        List<X> path = new List<X>();
        List<X> holes = new List<X>();

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < heigth; y++)
            {
                if (map[x, y] == 0)
                {
                    // minQ - 1 + x undoes the +1 index offset used when marking, giving back the
                    // real q (and likewise r).
                    holes.Add(qrToTypeCallback(minQ - 1 + x, minR - 1 + y));
                }
            }
        }

        path = qrPath.ConvertAll(p => qrToTypeCallback(p.x, p.y));

        return new Tuple<List<X>, List<X>>(path, holes);
    }

    public static Tuple<List<Point>, List<Point>> XYPathToXY(List<Point> xyPath)
    {
        return YPathToX(xyPath, v =>
        {
            int q, r;
            xyToqr(v.x, v.y, out q, out r);
            return new Point(q, r);
        }, qrToxy);
    }

    /// <summary>
    /// HexModel cells are read through their x and y offset coordinates, the same way as points.
    /// </summary>
    public static Tuple<List<Point>, List<Point>> HexPathToXY(List<HexModel> hexPath)
    {
        return YPathToX(hexPath, v =>
        {
            int q, r;
            xyToqr(v.x, v.y, out q, out r);
            return new Point(q, r);
        }, qrToxy);
    }

    #endregion

    #region XY

    /// <summary>
    /// The six cells around (x, y), listed around the hex starting from a cell in row y + 1. Row
    /// parity picks the column offsets because alternate rows are shifted. Negative odd y gives y %
    /// 2 == -1 and takes the odd branch.
    /// </summary>
    public static IEnumerable<Point> GetNeighbours(int x, int y)
    {
        if (y % 2 == 0)
        {
            yield return new Point(x, y + 1);
            yield return new Point(x + 1, y);
            yield return new Point(x, y - 1);
            yield return new Point(x - 1, y - 1);
            yield return new Point(x - 1, y);
            yield return new Point(x - 1, y + 1);
        }
        else
        {
            yield return new Point(x, y + 1);
            yield return new Point(x + 1, y + 1);
            yield return new Point(x + 1, y);
            yield return new Point(x + 1, y - 1);
            yield return new Point(x, y - 1);
            yield return new Point(x - 1, y);
        }
    }

    /// <summary>
    /// The twelve cells exactly two steps away: three in each of rows y ± 2, two in each of rows y
    /// ± 1 and two in row y. Column offsets depend on parity, as in GetNeighbours.
    /// </summary>
    public static IEnumerable<Point> GetSecondNeighbours(int x, int y)
    {
        if (y % 2 == 0)
        {
            yield return new Point(x, y - 2);
            yield return new Point(x + 1, y - 2);
            yield return new Point(x + 1, y - 1);
            yield return new Point(x + 2, y);
            yield return new Point(x + 1, y + 1);
            yield return new Point(x + 1, y + 2);
            yield return new Point(x, y + 2);
            yield return new Point(x - 1, y + 2);
            yield return new Point(x - 2, y + 1);
            yield return new Point(x - 2, y);
            yield return new Point(x - 2, y - 1);
            yield return new Point(x - 1, y - 2);
        }
        else
        {
            yield return new Point(x, y - 2);
            yield return new Point(x + 1, y - 2);
            yield return new Point(x + 2, y - 1);
            yield return new Point(x + 2, y);
            yield return new Point(x + 2, y + 1);
            yield return new Point(x + 1, y + 2);
            yield return new Point(x, y + 2);
            yield return new Point(x - 1, y + 2);
            yield return new Point(x - 1, y + 1);
            yield return new Point(x - 2, y);
            yield return new Point(x - 1, y - 1);
            yield return new Point(x - 1, y - 2);
        }
    }
    #endregion

}
