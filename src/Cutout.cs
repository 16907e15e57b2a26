/*
 * Holds a carved outline as LineSegment objects kept both in list order and as a doubly linked
 * chain, where each segment's start is the same UVVector3 object as the previous segment's end.
 * addPoint grows it: the first point makes a start-only segment, the second fills that segment's
 * end, and later points append segments chained from the last end. When the cutter allows
 * insertion, a point is instead spliced in after cutter.insertSegment. Before a point is added,
 * testTris rebuilds the outline as a polygon in UV space and rejects the point if triangulation
 * throws ApplicationException. getPoints and getUVPoints flatten the chain to one point per
 * vertex, and removal, dragging, export and drawing all work through that flat list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PumpkinCarving
{
    //Represents a sillouette, basically a big loop of lines in 3d space

    public class Cutout
    {
        /// <summary>
        /// List order matches chain order, and addPoint keeps both in step. removePoint rebuilds
        /// the list from scratch.
        /// </summary>
        public List<LineSegment> segments;
        private Game1 game;
        public bool active;

        /// <summary>
        /// Position and UV of the dragged point, captured when a drag begins in moveActivePoint.
        /// </summary>
        public Vector3 lastPos;
        public Vector2 lastUV;

        /// <summary>
        /// Created on the first Draw, because it needs the graphics device.
        /// </summary>
        private VertexDeclaration vertDec;
        public Color baseColor = Color.Black;
        public Color activeColor = Color.White;
        /// <summary>
        /// Index in the flat point list of the point being dragged, or -1 when no point is being
        /// dragged. It is only chosen on a first move.
        /// </summary>
        public int pointMoving;
        //Constructor
        public Cutout(Game1 g)
        {
            game = g;
            segments = new List<LineSegment>();
        }

        //Returns points structure for export 
        public CutoutData getCutoutData()
        {
            // The two lists run in parallel: index n of points and index n of uvs describe the
            // same vertex.
            CutoutData data;
            data.points = new List<Vector3>();
            data.uvs = new List<Vector2>();
            List<UVVector3> list = getUVPoints();
            for (int n = 0; n < list.Count; n++)
            {
                data.points.Add(list[n].position);
                data.uvs.Add(list[n].uv);
            }

            return data;
        }

        //draw our cutout
        public void Draw(Matrix mat)
        {
            // Depth testing is turned off so the outline draws over the pumpkin surface, and it is
            // not turned back on here.
            game.GraphicsDevice.RenderState.DepthBufferEnable = false;

            if (vertDec == null)
            {
                vertDec = new VertexDeclaration(game.GraphicsDevice, VertexPositionColor.VertexElements);
            }

            //make sure we have pts to draw
            if (segments.Count == 0) return;

            //draw lines connecting them
            VertexPositionColor[] linePts = getVerts().ToArray();
            //make sure we should be drawing this
            if (linePts.Length == 0) return;

            // getUVPoints resets every point's color to black, so highlightNearest must come after
            // it to recolor one point.
            List<UVVector3> posList = getUVPoints();
            if (active) posList = highlightNearest(ref posList);


            //draw pts
            VertexPositionColor[] playerPts = new VertexPositionColor[posList.Count];
            for (int n = 0; n < posList.Count; n++)
            {
                playerPts[n].Position = posList[n].position;
                playerPts[n].Color = posList[n].color;
            }

            //setup matrix
            game.pumpkin.effect.Begin();
            game.pumpkin.effect.Techniques[0].Passes[0].Begin();
            // The world matrix comes from the caller; view and projection come from the camera.
            game.pumpkin.effect.Parameters["World"].SetValue(mat);
            game.pumpkin.effect.Parameters["View"].SetValue(game.camera.View);
            game.pumpkin.effect.Parameters["Projection"].SetValue(game.camera.Projection);
            game.pumpkin.effect.CommitChanges();

            game.GraphicsDevice.VertexDeclaration = vertDec;
            game.GraphicsDevice.RenderState.PointSize = 5;

            // A null end on the first segment means only one point exists, so only the point list
            // is drawn.
            if (segments[0].end != null)
                game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, linePts, 0, linePts.Length / 2);
            game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, playerPts, 0, playerPts.Length);
            game.pumpkin.effect.Techniques[0].Passes[0].End();
            game.pumpkin.effect.End();
        }

        /// <summary>
        /// Averages the flat point list, for example (0,0,0), (2,0,0), (2,2,0) gives (4/3, 2/3, 0).
        /// With no segments, Count is 0 and the float division gives NaN components.
        /// </summary>
        public Vector3 findCenter()
        {
            List<Vector3> points = getPoints();
            Vector3 ctr = Vector3.Zero;
            for (int n = 0; n < points.Count; n++)
                ctr += points[n];
            ctr /= points.Count;
            return ctr;
        }

        //Gets vertic representation of our cutout
        public List<VertexPositionColor> getVerts()
        {
            // Walks the list by index, stopping after the first segment whose next is null.
            // Appended segments end the chain with a null next.
            if (segments.Count == 0) return null;
            List<VertexPositionColor> verts = new List<VertexPositionColor>();
            int idx = 0;

            do
            {
                if (segments[idx].start != null)
                    verts.Add(new VertexPositionColor(segments[idx].start.position, segments[idx].color));
                if (segments[idx].end != null)
                    verts.Add(new VertexPositionColor(segments[idx].end.position, segments[idx].color));
                idx++;
            } while (segments[idx - 1].next != null);
            return verts;
        }

        //update to remove an entire point
        public void removePoint(int pt)
        {
            // Rebuilds by replaying addPoint with filling set, which skips the insert path but
            // still runs testTris per point. A point whose polygon fails to triangulate during the
            // replay is dropped. Rebuilt segments take baseColor.
            List<UVVector3> points = getUVPoints();
            points.RemoveAt(pt);

            segments.Clear();
            for (int n = 0; n < points.Count; n++)
            {
                addPoint(points[n].position, points[n].uv, true);
            }
        }

        /// <summary>
        /// With two or fewer existing points, any position is accepted. Otherwise the candidate UV
        /// is placed at idx in the flat list (appended if idx is negative), z is set to 0, and the
        /// result is triangulated. For example, with four points and idx 2, the candidate becomes
        /// vertex 2 of five.
        /// </summary>
        public bool testTris(Vector2 uv, int idx)
        {
            List<UVVector3> points = getUVPoints();
            if (points.Count > 2)
            {
                List<Vector3> pts = new List<Vector3>();
                int n;
                for (n = 0; n < points.Count; n++)
                    pts.Add(new Vector3(points[n].uv, 0));
                if (idx >= 0) pts.Insert(idx, new Vector3(uv, 0));
                else pts.Add(new Vector3(uv, 0));
                Polygon poly = new Polygon(pts);
                try
                {
                    Triangulation2D.Triangulate(poly);
                }
                catch (ApplicationException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same test, applied to the given list as it stands, with no candidate added.
        /// </summary>
        public bool testTris(List<UVVector3> points)
        {
            if (points.Count > 2)
            {
                List<Vector3> pts = new List<Vector3>();
                int n;
                for (n = 0; n < points.Count; n++)
                    pts.Add(new Vector3(points[n].uv, 0));
                Polygon poly = new Polygon(pts);
                try
                {
                    Triangulation2D.Triangulate(poly);
                }
                catch (ApplicationException)
                {
                    return false;
                }
            }
            return true;
        }

        //Add a single point
        public void addPoint(Vector3 pos, Vector2 uv, bool filling)
        {
            
            // Splice path: segment k running A to B becomes A to P, and a new segment P to B goes
            // in at k+1. In the flat list, segment k's end is point k+1, which is why testTris is
            // called with insertSegment + 1.
            if (game.cutter.canInsert && filling == false && segments.Count > 1)
            {
                if (!testTris(uv, game.cutter.insertSegment + 1))
                {
                    return;
                }

                LineSegment newSeg = new LineSegment();
                newSeg.start = new UVVector3(pos, uv);
                newSeg.end = segments[game.cutter.insertSegment].end;
                newSeg.next = segments[game.cutter.insertSegment].next;
                
                segments[game.cutter.insertSegment].end = newSeg.start;
                segments[game.cutter.insertSegment].next = newSeg;
                newSeg.previous = segments[game.cutter.insertSegment];
                // Re-links the following segment's back pointer to the new segment, if a following
                // segment exists.
                if(game.cutter.insertSegment < segments.Count-1)
                    segments[game.cutter.insertSegment + 1].previous = newSeg;
                segments.Insert(game.cutter.insertSegment+1, newSeg);

                game.cutter.checkInsert();
                return;
            }

            if (!testTris(uv, -1))
            {
                return;
            }

            LineSegment curSegment = new LineSegment();

            //if this is our first point, set end and exit function
            if (segments.Count > 0)
            {
                // The second point fills in the end of the start-only first segment.
                if (segments[0].end == null)
                {
                    segments[0].end = new UVVector3();
                    segments[0].end.position = pos;
                    segments[0].end.uv = uv;
                    return;
                }
            }

            if (segments.Count > 0)
            {
                curSegment.end = new UVVector3();
                curSegment.end.position = pos;
                curSegment.end.uv = uv;

                //setup connecting lines
                curSegment.color = baseColor;
                // Sharing the last end object means later edits to that vertex show up in both
                // segments.
                curSegment.start = segments[segments.Count - 1].end;
                curSegment.parent = this;
                curSegment.previous = segments[segments.Count - 1];
                segments[segments.Count - 1].next = curSegment;
                segments.Add(curSegment);
                return;
            }

            //No start/end pts...
            curSegment.start = new UVVector3();
            // First point: a segment with only a start, so the list holds one segment and one
            // point.
            curSegment.start.position = pos;
            curSegment.start.uv = uv;

            curSegment.parent = this;
            segments.Add(curSegment);
        }

        //return a list of points in this cutout
        public List<Vector3> getPoints()
        {
            // Returns the first start plus every non-null end, so N complete segments give N+1
            // points.
            List<Vector3> pts = new List<Vector3>();
            if (segments.Count > 0)
            {
                pts.Add(segments[0].start.position);
                for (int n = 0; n < segments.Count; n++)
                {
                    if (segments[n].end != null)
                        pts.Add(segments[n].end.position);
                }
            }
            return pts;
        }

        /// <summary>
        /// Returns the shared UVVector3 objects themselves, so changing them changes the outline.
        /// Each call also resets every returned point's color to black, and the loop stops at the
        /// first null end.
        /// </summary>
        public List<UVVector3> getUVPoints()
        {
            List<UVVector3> pts = new List<UVVector3>();
            if (segments.Count > 0)
            {
                //first element
                pts.Add(segments[0].start);
                pts[0].color = Color.Black;

                //setup our list of lines by connecting the existing ones...
                for (int n = 0; n < segments.Count; n++)
                {
                    if (segments[n].end == null) break;
                    pts.Add(segments[n].end);
                    pts[n+1].color = Color.Black;
                }
            }
            return pts;
        }

        //moves the 'active' point when the mouse is near, and the first update is true
        //puts the point at the position
        public void moveActivePoint(Vector3 position, bool firstMove)
        {
            //only move the first point with the player distance
            int idx = -1;
            // On a first move, picks the nearest point by squared distance to game.worldMouse. It
            // only becomes pointMoving if that squared distance is below Cutter.moveLength. Later
            // calls keep moving that same point.
            float closestDist = float.MaxValue;
            List<Vector3> pts = getPoints();

            //calculate closest pt if this is our first update
            if (firstMove)
            {
                pointMoving = -1;
                for (int n = 0; n < pts.Count; n++)
                {
                    float dist = (pts[n] - game.worldMouse).LengthSquared();
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        idx = n;
                    }
                }

                if (closestDist < Cutter.moveLength)
                {
                    pointMoving = idx;
                }
            }

            //updates the point
            if (pointMoving != -1)
            {
                List<UVVector3> pts2 = getUVPoints();
                if (firstMove)
                {
                    lastPos = pts2[idx].position;
                    lastUV = pts2[idx].uv;
                }

                // These objects are shared with the segments, so this write already moves the
                // vertex. The branches below also set it through the segment fields.
                pts2[pointMoving].position = game.worldMouse;
                pts2[pointMoving].uv = game.worldUV;

                //set endpts
                if (idx == 0)
                {
                    segments[0].start.position = game.worldMouse;
                    segments[0].start.uv = game.worldUV;
                }
                else if (pointMoving == segments.Count)
                {
                    segments[segments.Count - 1].end.position = game.worldMouse;
                    segments[segments.Count - 1].end.uv = game.worldUV;
                }
                else if (pointMoving != 0)
                {
                    segments[pointMoving - 1].end.position = game.worldMouse;
                    segments[pointMoving].start.position = game.worldMouse;
                    segments[pointMoving - 1].end.uv = game.worldUV;
                    segments[pointMoving].start.uv = game.worldUV;
                }
            }
        }

        /// <summary>
        /// Colors the point nearest the world mouse red, or blue while gamepad X is held, but only
        /// if its squared distance is under 1.5. The list passed in is changed in place and
        /// returned.
        /// </summary>
        public List<UVVector3> highlightNearest(ref List<UVVector3> points)
        {
            int idx = -1;
            float closestDist = float.MaxValue;

            for (int n = 0; n < points.Count; n++)
            {
                float dist = (points[n].position - game.worldMouse).LengthSquared();
                if (dist < closestDist)
                {
                    closestDist = dist;
                    idx = n;
                }
            }
            Color closeColor = Color.Red;
            if (GamePad.GetState(game.playerIndex).Buttons.X == ButtonState.Pressed)
            {
                closeColor = Color.Blue;
            }
            if (closestDist < 1.5f && idx != -1)
                points[idx].color = closeColor;
            return points;
        }
    }
}
