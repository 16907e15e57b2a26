/*
 * Drives the game with scripted pad input and checks the camera as it eases after the right stick,
 * turns to face a newly selected outline, and moves toward the main menu's chosen item.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class CameraTests
    {
        [Fact]
        public void RightStickTurnsTheCameraByEasingAndPointsArePickedOnlyOnceItStops()
        {
            TestGame game = TestGame.Carving();
            // The A press comes while the camera is still easing, and the first check expects it
            // to add no point.
            game.Play("RightThumb=1,0", "A", "");
            game.Then(() =>
            {
                Assert.True(game.camera.transitioning);
                Assert.InRange(game.camera.rotation, 1.58f, 1.71f);
                Assert.Empty(game.cutter.cutouts[0].getPoints());
            });
            // After 60 more steps the ease is expected to have ended, so the next A adds the
            // outline's single point; Rotation holds the end angle, and rotation must equal it.
            game.Play("*60", "A", "");
            game.RunAll();

            Assert.Equal(1.72f, game.camera.Rotation, 4);
            Assert.Equal(game.camera.Rotation, game.camera.rotation);
            Assert.False(game.camera.transitioning);
            Assert.Equal(1.72f, (float)Math.Atan2(game.camera.Position.Z, game.camera.Position.X), 4);
            Assert.Single(game.cutter.cutouts[0].getPoints());
        }

        [Fact]
        public void SelectingAnotherOutlineTurnsTheCameraToFaceItsCentre()
        {
            TestGame game = TestGame.Carving()
                .Play(TestGame.Move(-120, -120)).Play("A", "").Play(TestGame.Move(240, 0)).Play("A", "").Play(TestGame.Move(0, 240)).Play("A", "")
                .Play("Y", "").Play(TestGame.Move(120, 0)).Play("A", "").Play(TestGame.Move(120, 0)).Play("A", "").Play(TestGame.Move(0, -120)).Play("A", "")
                .Play("RightShoulder", "*60");
            game.RunAll();

            Vector3 centre = game.cutter.cutouts[0].findCenter();
            float facing = (float)Math.Atan2(centre.Z, centre.X);
            Assert.Equal(0, game.cutter.CurrentSegment);
            // atan2 gives -π to π while rotation is expected in 0 to 2π, so a negative facing such
            // as -0.5 is compared as 5.78; the position check compares raw atan2 on both sides and
            // needs no wrap.
            Assert.Equal(facing < 0 ? facing + MathHelper.TwoPi : facing, game.camera.rotation, 4);
            Assert.Equal(Math.Atan2(centre.Z, centre.X), Math.Atan2(game.camera.Position.Z, game.camera.Position.X), 3);
        }

        [Fact]
        public void MainMenuCameraMovesTowardTheSelectedItemsSpot()
        {
            TestGame game = new TestGame();
            game.Play(TestGame.toMainMenu).Play("DPadUp", "*60");
            game.RunAll();

            Assert.InRange((game.camera.Position - new Vector3(20, 4, 50)).Length(), 0, 1);
        }
    }
}
