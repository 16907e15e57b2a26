/*
 * Moves the scene camera along random straight paths between points around the origin, aimed at a
 * fixed point above it. pickNewPath saves the last drawn frame, starts a fade countdown and places
 * the camera at the new start. Update waits out that countdown, then advances a 0 to 1 progress
 * value each call and picks a new path once the value reaches 1. In the main menu the camera
 * instead eases toward the path's end and looks along negative Z, and no new path is picked.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PumpkinCarving
{
    public class CameraControl
    {
        public Vector3 StartPos;
        public Vector3 EndPos;
        /// <summary>
        /// Holds a copy of the frame that was on screen when the current path was picked, resolved
        /// at 1280 by 720.
        /// </summary>
        public ResolveTexture2D lastView;

        private float maxSpeed;
        private Game1 game;
        /// <summary>
        /// Set to 1 for each new path and lowered by 0.01 per Update, so the camera holds still for
        /// 100 updates before it moves.
        /// </summary>
        public float fadeTimer;

        /// <summary>
        /// Progress from StartPos to EndPos, advanced by maxSpeed on each Update once the fade has
        /// ended.
        /// </summary>
        private float percentDone;
        private Random rand = new Random();
        public CameraControl(Game1 g)
        {
            game = g;
            lastView = new ResolveTexture2D(game.GraphicsDevice, 1280, 720, 1, SurfaceFormat.Color);
            StartPos = Vector3.Zero;
            EndPos = Vector3.Zero;
            maxSpeed = 1;
        }

        public void startFirstPass()
        {
            pickNewPath();
            game.camera.Position = StartPos;
        }
        public void pickNewPath()
        {
            // Copies the current back buffer into lastView before the camera jumps to its new
            // start.
            game.GraphicsDevice.ResolveBackBuffer(lastView);
            fadeTimer = 1;
            percentDone = 0;
            //pick new position
            float startX = 100;
            float endX = 100;
            float startZ = 100;
            float endZ = 100;
            // In the default scene, Z falls in 100 to 599.9 and X in -500 to 499.
            startZ = rand.Next(5000) * 0.1f + 100;
            endZ = rand.Next(5000) * 0.1f + 100;
            startX = rand.Next(1000) - 500;
            endX = rand.Next(1000) - 500;
            // When both X values lie on the same side of 100, each Z separately moves to the
            // negative side with even odds.
            if ((startX > 100 && endX > 100) || (startX < 100 && endX < 100))
            {
                if (rand.Next(100) < 50)
                {
                    startZ = -startZ;
                }
                if (rand.Next(100) < 50)
                {
                    endZ = -endZ;
                }
            }
            if (game.useScene == 1)
            {
                // Scene 1 uses a much smaller range: Z in -5 to 4.98 and X in -20 to 19.9.
                startZ = (rand.Next(500) * 0.02f) - 5;
                endZ = (rand.Next(500) * 0.02f) - 5;
                startX = (rand.Next(400) * 0.1f) - 20;
                endX = (rand.Next(400) * 0.1f) - 20;
                if ((startX > 5 && endX > 5) || (startX < 5 && endX < 5))
                {
                    if (rand.Next(100) < 50)
                    {
                        startZ = -startZ;
                    }
                    if (rand.Next(100) < 50)
                    {
                        endZ = -endZ;
                    }
                }
                // An X within 5 of zero, or smaller than its Z, is pushed 5 further out along its
                // own sign, so X = 3 becomes 8. Math.Sign(0) is 0, so an X of exactly 0 stays
                // where it is.
                if (Math.Abs(startX) < 5 || Math.Abs(startX) < Math.Abs(startZ))
                {
                    startX += Math.Sign(startX) * 5;
                }
                if (Math.Abs(endX) < 5 || Math.Abs(endX) < Math.Abs(endZ))
                {
                    endX += Math.Sign(endX) * 5;
                }
                // Giving endX the sign of startX keeps both ends of the path on the same side of
                // the X = 0 plane.
                if (Math.Sign(startX) != Math.Sign(endX))
                {
                    endX *= -1;
                }
            }
            
            // Heights run from 25 to 174, and scene 1 rescales them to 4.75 to 9.22.
            float startHeight = rand.Next(150) + 25;
            float endHeight = rand.Next(150) + 25;
            float lookHeight = 150;
            if (game.useScene == 1)
            {
                startHeight = startHeight * 0.03f + 4;
                endHeight = endHeight * 0.03f + 4;
                lookHeight = 5;
            }
            StartPos = new Vector3(startX, startHeight, startZ);
            EndPos = new Vector3(endX, endHeight, endZ);
            // Before halving the speed runs from 0.0005 to about 0.00743, so afterwards 0.00025 to
            // 0.0037 per Update. At the top speed a path takes about 270 updates, and at the
            // lowest 4000.
            maxSpeed = 0.007f * rand.Next(100) * 0.01f + 0.0005f;
            maxSpeed *= .5f;
            game.camera.Position = StartPos;
            game.camera.Target = new Vector3(0,lookHeight,0);
            game.camera.Up = Vector3.UnitY;
        }


        public void Update(GameTime gameTime)
        {
            // While the fade counts down, the position and target set by pickNewPath stay
            // unchanged.
            if (fadeTimer > 0)
            {
                fadeTimer -= 0.01f;
                System.Console.WriteLine(fadeTimer);
                return;
            }
            Vector3 movement = EndPos - StartPos;
            // Finishing a path picks a new one only outside the main menu, so the menu keeps the
            // last EndPos.
            if (game.guiMode != GuiMode.MainMenu)
            {
                if (percentDone >= 1)
                {
                    pickNewPath();
                    return;
                }
            }
            percentDone += maxSpeed;

            if (game.guiMode == GuiMode.MainMenu)
            {
                // Each frame closes 4 times the elapsed seconds of the remaining gap, about 6.7
                // percent at 1/60 s, so the camera slows as it nears EndPos.
                Vector3 diff = (EndPos - game.camera.Position)*4 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                game.camera.Position += diff;
                
            }
            else
            {
                game.camera.Position = StartPos + (movement * percentDone);
            }

            if (game.useScene == 1)
            {
                game.camera.Target = new Vector3(0,8,0);
            }
            else
            {
                game.camera.Target = new Vector3(0, 50, 0);
            }
            if (game.guiMode == GuiMode.MainMenu)
            {
                // The menu view ignores the scene target and looks along negative Z, slightly
                // upward, from wherever the camera is.
                game.camera.Target = game.camera.Position + new Vector3(0,11, -100);
            }
            game.camera.Up = Vector3.UnitY;
        }
    }
}
