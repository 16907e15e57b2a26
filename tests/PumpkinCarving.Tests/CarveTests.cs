/*
 * Builds outlines from scripted cursor moves and button presses, then checks the points each
 * outline keeps, as fractions of the 1280 by 720 screen, and how many triangles the pumpkin holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class CarveTests
    {
        // the corners of a square, from the cursor's start at the screen's centre
        static readonly Vector2 p0 = new Vector2(520, 240), p1 = new Vector2(760, 240), p2 = new Vector2(760, 480), p3 = new Vector2(520, 480);

        /// <summary>
        /// Moves are relative to the cursor, so the four A presses fall on p0 to p3 in turn and
        /// leave the cursor on p3.
        /// </summary>
        static TestGame Square()
        {
            return TestGame.Carving()
                .Play(TestGame.Move(-120, -120)).Play("A", "")
                .Play(TestGame.Move(240, 0)).Play("A", "")
                .Play(TestGame.Move(0, 240)).Play("A", "")
                .Play(TestGame.Move(-240, 0)).Play("A", "");
        }

        static List<Vector2> UVs(Cutout cutout)
        {
            return cutout.getUVPoints().Select(p => p.uv).ToList();
        }

        /// <summary>
        /// Example: p0 (520, 240) gives (0.40625, 0.3333).
        /// </summary>
        static Vector2 UV(Vector2 pixel)
        {
            return new Vector2(pixel.X / 1280, pixel.Y / 720);
        }

        [Fact]
        public void FourPressesAtFourCursorPlacesMakeAnOutlineOfFourPointsAndTwoTriangles()
        {
            TestGame game = Square();
            game.RunAll();

            Assert.Equal(p3, game.mousePos);
            Assert.Single(game.cutter.cutouts);
            Assert.Equal(new[] { UV(p0), UV(p1), UV(p2), UV(p3) }, UVs(game.cutter.cutouts[0]));
            // Four points give two triangles; in each test here an outline of n points gives n -
            // 2.
            Assert.Equal(2, game.pumpkin.triangles.Count);
        }

        [Fact]
        public void APumpkinWithNoOutlinesGivesTheScreenItsDepthBufferBack()
        {
            TestGame game = TestGame.Carving();
            game.RunAll();

            // Reflection reads the private field, and the test fails if the device still holds
            // that buffer after the run.
            object projected = typeof(Pumpkin).GetField("projectedDSB", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.pumpkin);
            Assert.NotSame(projected, game.GraphicsDevice.DepthStencilBuffer);
        }

        [Fact]
        public void PressOnASegmentInsertsAPointThere()
        {
            // From p3 the move lands on (640, 240), midway along p0-p1, so the new point goes
            // between them.
            TestGame game = Square().Play(TestGame.Move(120, -240)).Play("A", "");
            game.RunAll();

            Assert.Equal(new[] { UV(p0), UV(new Vector2(640, 240)), UV(p1), UV(p2), UV(p3) }, UVs(game.cutter.cutouts[0]));
            Assert.Equal(3, game.pumpkin.triangles.Count);
        }

        [Fact]
        public void BRemovesTheNearestPoint()
        {
            TestGame game = Square().Play(TestGame.Move(240, -240)).Play("B", "");
            game.RunAll();

            Assert.Equal(new[] { UV(p0), UV(p2), UV(p3) }, UVs(game.cutter.cutouts[0]));
            Assert.Single(game.pumpkin.triangles);
        }

        [Fact]
        public void DragKeepsItsPointUnlessItMakesTheOutlineCrossItself()
        {
            // The numbers fit 6 pixels a held step, so 20 steps left and 60 down take the cursor
            // from p1 to (640, 600); there edge p0-p1 would cut p2-p3 at (600, 480), so the point
            // must still be p1.
            TestGame game = Square().Play(TestGame.Move(240, -240))
                .Play("X", "X LeftThumb=-1,0 RightTrigger=1 *20", "X LeftThumb=0,-1 RightTrigger=1 *60", "");
            game.Then(() => Assert.Equal(UV(p1), UVs(game.cutter.cutouts[0])[1]));
            // The move brings the cursor from (640, 600) back to p1; six steps right then give
            // (796, 240), where the outline crosses nothing.
            game.Play(TestGame.Move(120, -360)).Play("X", "X LeftThumb=1,0 RightTrigger=1 *6", "");
            game.RunAll();

            Assert.Equal(UV(new Vector2(796, 240)), UVs(game.cutter.cutouts[0])[1]);
            Assert.Equal(2, game.pumpkin.triangles.Count);
        }

        [Fact]
        public void YStartsAnotherOutlineAndADragKeepsEveryOutlineInTheCutMask()
        {
            // The second outline is (880, 240), (1000, 240), (1000, 360), a triangle, so the mask
            // holds 2 + 1 = 3 triangles.
            TestGame game = Square().Play("Y", "")
                .Play(TestGame.Move(360, -240)).Play("A", "")
                .Play(TestGame.Move(120, 0)).Play("A", "")
                .Play(TestGame.Move(0, 120)).Play("A", "");
            game.Then(() =>
            {
                Assert.Equal(2, game.cutter.cutouts.Count);
                Assert.Equal(3, game.cutter.cutouts[1].getPoints().Count);
                Assert.Equal(3, game.pumpkin.triangles.Count);
            });
            // Ten steps of LeftThumb=0,-1 move the grabbed third point 60 pixels down, from (1000,
            // 360) to (1000, 420), and the first outline's triangles must stay.
            game.Play("X", "X LeftThumb=0,-1 RightTrigger=1 *10", "");
            game.RunAll();

            Assert.Equal(UV(new Vector2(1000, 420)), UVs(game.cutter.cutouts[1])[2]);
            Assert.Equal(3, game.pumpkin.triangles.Count);
        }
    }
}
