using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PumpkinCarving
{
    public class GhostVortex
    {
        //manages the vortex of 30 ghosts that swirl around the main area
        Model ghost;
        Effect ghostEffect;
        Texture2D ghost1Texture;
        Texture2D ghost2Texture;
        Texture2D ghost3Texture;
        List<float> distance;
        List<float> rotations;
        List<float> alphas;
        List<float> heights;
        Random rand = new Random();
        Game1 game;
        public GhostVortex(Game1 g)
        {
            game = g;
            ghost = game.Content.Load<Model>("ghost");
            ghostEffect = game.Content.Load<Effect>("GhostEffect");
            ghost1Texture = game.Content.Load<Texture2D>("ghost1");
            ghost2Texture = game.Content.Load<Texture2D>("ghost2");
            ghost3Texture = game.Content.Load<Texture2D>("ghost3");

            //change to ghost effect
            ghost.Meshes[0].MeshParts[0].Effect = ghostEffect;
            distance = new List<float>();
            rotations = new List<float>();
            List<float> tempdist = new List<float>();
            List<float> temprot = new List<float>();
            alphas = new List<float>();
            heights = new List<float>();
            //create all of the ghosts at semi random values (how the ghosts are initially located)
            for (int i = 0; i < 30; ++i)
            {
                tempdist.Add(rand.Next(300) * .1f + 20);
                temprot.Add(rand.Next(628) * .01f);
                alphas.Add(rand.Next(100) * .01f * .25f + .5f);
                heights.Add(rand.Next(100) * .01f * 5 + 7f);
            }
            float max = float.MaxValue;
            int index = 0;
            //sort the ghosts to be in order of distance, so that the farthest one is drawn first
            while (tempdist.Count > 0)
            {
                max = float.MinValue;
                for (int i = 0; i < tempdist.Count; ++i)
                {
                    if (tempdist[i] > max)
                    {
                        index = i;
                        max = tempdist[i];
                    }
                }
                distance.Add(tempdist[index]);
                rotations.Add(temprot[index]);
                tempdist.RemoveAt(index);
                temprot.RemoveAt(index);
            }
        }

        /// <summary>
        /// Update the ghost positions on a circular path
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            //move the ghosts on a circular path, continually adjust their rotation to keep them positionally feasible
            for (int i = 0; i < rotations.Count; ++i)
            {
                rotations[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds * .1f;
                if (rotations[i] < -MathHelper.TwoPi)
                    rotations[i] += MathHelper.TwoPi;
            }
        }
        /// <summary>
        /// Draws the ghost vortex with alpha blending and no culling
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw(GameTime gameTime)
        {
            //make transparent
            game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            game.GraphicsDevice.RenderState.CullMode = CullMode.None;
            //set effect parameters
            ghostEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            ghostEffect.Parameters["View"].SetValue(game.camera.View);
            ghostEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            Vector3 pos = Vector3.Zero;
            //draw this rendition of the ghost once for each of the 30 ghost slots
            pos.Y = 5;
            for (int i = 0; i < distance.Count; ++i)
            {
                //Texture mapping, cycles through the three ghost textures
                if (i % 3 == 0)
                    game.GraphicsDevice.Textures[0] = ghost1Texture;
                else if (i % 3 == 1)
                    game.GraphicsDevice.Textures[0] = ghost2Texture;
                else
                    game.GraphicsDevice.Textures[0] = ghost3Texture;
                //cheap Polar system
                pos.X = (float)Math.Cos(rotations[i]) * distance[i];
                pos.Z = (float)Math.Sin(rotations[i]) * distance[i];
                //moves the position along the Y axis
                pos.Y = heights[i];
                ghostEffect.Parameters["rotation"].SetValue(rotations[i]);
                ghostEffect.Parameters["alpha"].SetValue(alphas[i]);
                //get the transform, rotated along the Y axis -  faced so as to look like they are animate objects
                ghostEffect.Parameters["World"].SetValue(Matrix.CreateRotationY(-rotations[i] + (MathHelper.PiOver2 + MathHelper.Pi)) * Matrix.CreateTranslation(pos) * ghost.Meshes[0].ParentBone.Transform);
                //draw the updated version
                ghost.Meshes[0].Draw();
            }
        }
    }
}
