/*
 * Update eases the fields rotation and distance toward the Rotation and Distance properties,
 * places the camera on a circle around the vertical axis at a fixed height, aimed at a point 50
 * up, and marks the pumpkin's depth data dirty on every frame the camera moves. ForceCamUpdate
 * jumps straight to the goal instead. Projection takes its aspect ratio from game.Resolution and
 * needs Initialize to have set FarPlane.
 */
using System;
using Microsoft.Xna.Framework;

namespace PumpkinCarving
{
    //looks from Position at Target; while PolarCamera is set it orbits the pumpkin,
    //easing rotation and distance toward Rotation and Distance
    public class Camera
    {
        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }
        public Vector3 Up { get; set; }
        public float FarPlane { get; set; }

        public bool PolarCamera { get; set; }
        public float Rotation { get; set; }
        public float Distance { get; set; }
        /// <summary>
        /// The lower-case fields hold the current eased values, and the properties hold the goal.
        /// </summary>
        public float rotation;
        public float distance;
        public bool transitioning;

        private const float height = 75;
        private const float easeSpeed = 8;
        private Game1 game;

        public Camera(Game1 g)
        {
            game = g;
        }

        public void Initialize()
        {
            Up = Vector3.UnitY;
            FarPlane = 30000;
        }

        public Matrix View
        {
            get { return Matrix.CreateLookAt(Position, Target, Up); }
        }

        public Matrix Projection
        {
            get { return Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, game.Resolution.X / game.Resolution.Y, 1, FarPlane); }
        }

        public void Update(GameTime gameTime)
        {
            // Not orbiting, or already at the goal: the camera stays put and the pumpkin is not
            // marked dirty.
            if (!PolarCamera || (rotation == Rotation && distance == Distance))
            {
                transitioning = false;
                return;
            }
            // At 60 frames a second the step is 1/60 × 8 ≈ 0.13, so each frame closes about 13% of
            // the remaining gap. A frame longer than 1/8 s reaches the goal at once.
            float step = Math.Min(1, (float)gameTime.ElapsedGameTime.TotalSeconds * easeSpeed);
            rotation += (Rotation - rotation) * step;
            distance += (Distance - distance) * step;
            // Without this snap the easing would only approach the goal and never equal it, so
            // transitioning would not clear.
            if (Math.Abs(Rotation - rotation) < .001f && Math.Abs(Distance - distance) < .01f)
            {
                rotation = Rotation;
                distance = Distance;
            }
            transitioning = rotation != Rotation || distance != Distance;
            moveOnOrbit();

            //the depth and uv targets no longer match the view
            game.pumpkin.depthDirty = true;
            game.pumpkin.depthDataDirty = true;
        }

        public void ForceCamUpdate()
        {
            rotation = Rotation;
            distance = Distance;
            transitioning = false;
            moveOnOrbit();
        }

        private void moveOnOrbit()
        {
            // Rotation is in radians around the Y axis, and the orbit lies in the X-Z plane at
            // height 75.
            Position = new Vector3(distance * (float)Math.Cos(rotation), height, distance * (float)Math.Sin(rotation));
            Target = new Vector3(0, 50, 0);
            Up = Vector3.UnitY;
        }
    }
}
