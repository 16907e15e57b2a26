/*
 * Holds one segment of a cut line: its UV end points, colour, owning cutout and links to the
 * neighbouring segments. It also measures how close a 2D point lies to the segment in UV space.
 * Both measures first reject a point outside the segment's bounding box by returning
 * float.MaxValue, so a far point never wins a smallest-value comparison.
 */
namespace PumpkinCarving
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class LineSegment
    {
        public UVVector3 start;
        public UVVector3 end;
        public Color color;
        public Cutout parent;
        public LineSegment previous;
        public LineSegment next;

        /// <summary>
        /// Uses Heron's formula on the triangle formed by the end points and the point, and returns
        /// that triangle's area. For example, a (0,0), b (6,8) and point (3,0) give sides 3, about
        /// 8.544 and 10, and an area of 12.
        /// </summary>
        public float getDistance2(Vector2 point)
        {
            if (start == null || end == null)
                return float.MaxValue;

            if (point.X < start.uv.X && point.X < end.uv.X || point.X > start.uv.X && point.X > end.uv.X || point.Y < start.uv.Y && point.Y < end.uv.Y || point.Y > start.uv.Y && point.Y > end.uv.Y)
                return float.MaxValue;

            Vector2 a, b, c;

            a = start.uv;
            b = end.uv;
            c = point;

            float A, B, C, S;

            A = (c - a).Length();
            B = (c - b).Length();
            C = (a - b).Length();

            S = (A + B + C) / 2;

            S = (S - A) * (S - B) * (S - C) * S;

            S = (float)Math.Sqrt(Math.Max(S, 0));

            return S;
        }

        // Trinangle algo
        public float getDistance(Vector2 point)
        {
            if (start == null || end == null)
                return float.MaxValue;

            float threshold = .001f;
            // The .001 margin stops rounding from rejecting a point that lies on an exactly
            // horizontal or vertical segment.
            if (point.X < start.uv.X - threshold && point.X < end.uv.X - threshold || 
                point.X > start.uv.X + threshold && point.X > end.uv.X + threshold || 
                point.Y < start.uv.Y - threshold && point.Y < end.uv.Y - threshold || 
                point.Y > start.uv.Y + threshold && point.Y > end.uv.Y + threshold)
                return float.MaxValue;

            Vector2 A, B, C;

            A = start.uv;
            B = end.uv;
            C = point;

            Vector3 AB = new Vector3(A.X - B.X, A.Y - B.Y, 0);
            Vector3 CA = new Vector3(C.X - A.X, C.Y - A.Y, 0);

            // The length of the cross product is twice the triangle's area, and dividing it by the
            // base gives the point's distance to the line. For example, start (0,0), end (4,2) and
            // point (2,0) give a length of 4 over a base of about 4.472, which is about 0.894.
            Vector3 cross = Vector3.Cross(CA, AB);


            float area = cross.Length();

            float baseLength = (end.uv - start.uv).Length();

            return area / baseLength;
        }
    }
}
