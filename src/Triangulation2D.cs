/*
 * Triangulate first rejects outlines whose non-adjacent edges cross, then takes the winding from
 * the signed area. It repeatedly cuts off a convex corner whose triangle holds no other remaining
 * point, until three points are left. Only X and Y are tested, and the points are returned
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PumpkinCarving
{
    //cuts an outline into triangles of its own points by clipping ears
    public class Triangulation2D
    {
        public Triangulation2D()
        {
        }

        /// <summary>
        /// Throws ApplicationException when the outline's edges cross or no ear is left to clip.
        /// </summary>
        public static List<Vector3[]> Triangulate(Polygon poly)
        {
            List<Vector3> points = poly.points;
            int n = points.Count;
            for (int i = 0; i < n; i++)
            {
                // Starting at i + 2 skips the neighbouring edge, which shares a point with edge i.
                for (int j = i + 2; j < n; j++)
                {
                    // The last edge closes back to point 0, so it is adjacent to the first edge.
                    if (i == 0 && j == n - 1)
                    {
                        continue;
                    }
                    // The test is strict, so edges that only touch or lie along each other pass.
                    if (crosses(points[i], points[(i + 1) % n], points[j], points[(j + 1) % n]))
                    {
                        throw new ApplicationException("The outline crosses itself.");
                    }
                }
            }

            float area = 0;
            for (int i = 0; i < n; i++)
            {
                // The shoelace sum gives twice the signed area. For the square (0,0), (1,0),
                // (1,1), (0,1) the terms are 0, 1, 1, 0, giving 2 and a winding of +1
                // (counterclockwise).
                area += points[i].X * points[(i + 1) % n].Y - points[(i + 1) % n].X * points[i].Y;
            }
            // A zero area gives a winding of 0. No corner then passes the convexity test, so an
            // outline of more than three points throws.
            float winding = Math.Sign(area);

            List<Vector3> left = new List<Vector3>(points);
            List<Vector3[]> triangles = new List<Vector3[]>();
            while (left.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < left.Count && ear == -1; i++)
                {
                    Vector3 a = left[(i + left.Count - 1) % left.Count];
                    Vector3 b = left[i];
                    Vector3 c = left[(i + 1) % left.Count];
                    // A corner is convex when its turn has the outline's own sign.
                    if (turn(a, b, c) * winding > 0 && !containsOther(left, a, b, c))
                    {
                        ear = i;
                        triangles.Add(new Vector3[] { a, b, c });
                    }
                }
                if (ear == -1)
                {
                    throw new ApplicationException("The outline cannot be cut into triangles.");
                }
                // Removing b makes a and c neighbours for the next search.
                left.RemoveAt(ear);
            }
            // Fewer than three points give an empty list.
            if (left.Count == 3)
            {
                triangles.Add(left.ToArray());
            }
            return triangles;
        }

        private static float turn(Vector3 a, Vector3 b, Vector3 c)
        {
            // The Z of the cross product of a→b and a→c: positive when a, b, c turn left.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool crosses(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            return turn(a, b, c) * turn(a, b, d) < 0 && turn(c, d, a) * turn(c, d, b) < 0;
        }

        //true when a point other than the corners lies inside or on the triangle
        private static bool containsOther(List<Vector3> points, Vector3 a, Vector3 b, Vector3 c)
        {
            float sign = Math.Sign(turn(a, b, c));
            foreach (Vector3 p in points)
            {
                // Comparison is by value, so a repeated copy of a corner elsewhere in the list is
                // skipped as well.
                if (p == a || p == b || p == c)
                {
                    continue;
                }
                // Using >= 0 counts a point lying on an edge as inside, which rejects that ear.
                if (turn(a, b, p) * sign >= 0 && turn(b, c, p) * sign >= 0 && turn(c, a, p) * sign >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
