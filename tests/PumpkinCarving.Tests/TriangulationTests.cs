/*
 * Checks that triangulation covers a concave outline of either winding exactly with triangles of
 * its own corners, and that a self-crossing outline raises ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class TriangulationTests
    {
        /// <summary>
        /// Shoelace area over X and Y, ignoring Z, made positive so both windings give the same
        /// value.
        /// </summary>
        static float Area(IList<Vector3> p)
        {
            float area = 0;
            for (int i = 0; i < p.Count; i++)
            {
                area += p[i].X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * p[i].Y;
            }
            return Math.Abs(area) / 2;
        }

        [Fact]
        public void ConcaveOutlineInEitherWindingIsCoveredExactlyByTrianglesOfItsPoints()
        {
            // an arrow head whose notch at (2, 1) points inward
            List<Vector3> arrow = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 3, 0), new Vector3(2, 1, 0), new Vector3(0, 3, 0) };
            // The arrow's shoelace terms sum to 0 + 12 - 2 + 6 + 0 = 16, so both windings need
            // triangles totalling 8 to four decimal places. Five corners give three triangles.
            foreach (List<Vector3> outline in new[] { arrow, Enumerable.Reverse(arrow).ToList() })
            {
                List<Vector3[]> triangles = Triangulation2D.Triangulate(new Polygon(outline));

                Assert.Equal(3, triangles.Count);
                Assert.All(triangles, t => Assert.All(t, corner => Assert.Contains(corner, outline)));
                Assert.Equal(Area(outline), triangles.Sum(t => Area(t)), 4);
            }
        }

        [Fact]
        public void CrossingOutlineThrows()
        {
            // Edges (0,0)-(2,2) and (2,0)-(0,2) cross at (1,1).
            List<Vector3> bowTie = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(2, 2, 0), new Vector3(2, 0, 0), new Vector3(0, 2, 0) };

            Assert.Throws<ApplicationException>(() => Triangulation2D.Triangulate(new Polygon(bowTie)));
        }
    }
}
