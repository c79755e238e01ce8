/*
 * Returns the fraction of a hex covered by water: the summed area of the water mesh's triangles
 * divided by the area of a regular hex. An empty triangle list gives 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PRISAREN.OSMMesh
{
    public class WaterCoverageCalculator
    {
        
        public static float Calculate(List<Vector2> waterVerticesList, List<int> waterTrianglesList)
        {

            // Find total area of triangles
            float totalTriangleArea = 0f;
            for (int i = 2; i < waterTrianglesList.Count; i += 3)
            {

                Vector2 a = waterVerticesList[waterTrianglesList[i - 2]];
                Vector2 b = waterVerticesList[waterTrianglesList[i - 1]];
                Vector2 c = waterVerticesList[waterTrianglesList[i]];
                // The absolute cross product is twice the triangle's area whatever its winding, so
                // the sum is halved once on return.
                totalTriangleArea += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y));

            }

            // Divide with area of hex of same shape
            float hexArea = HexGridMath.HEX_RADIUS / 360f * (HexGridMath.HEX_RADIUS / 360f) * (2 * 1.299038f);
            return totalTriangleArea / 2f / hexArea;

        }

    }

}
