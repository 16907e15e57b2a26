/*
 * Builds and draws the porch scene: a skybox, BRDF-lit porch meshes, lightmapped porch meshes,
 * wind-animated trees, alpha-blended porch_alpha meshes and 300 orbiting fog sprites. The
 * constructor loads models, captures each mesh's imported BasicEffect texture before replacing
 * that part's effect, and generates random fog placements once. Update turns every fog sprite by a
 * fixed step, and Draw renders opaque passes first, blended geometry next and the game's pumpkin
 * last. Effects loaded under asset names also loaded elsewhere come from the content manager's
 * cache, so Draw sets their parameters again each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PumpkinCarving
{
    public class Porch
    {
        Model skybox;
        /// <summary>
        /// Mesh and captured-texture pairs, one list per pass; alpha is drawn with blending after
        /// the opaque lists.
        /// </summary>
        List<MeshTexture> alpha, porch, trees, porchLightmapped;
        Model fog;
        Effect porchEffect, skyboxEffect, treeEffect, lightmapEffect;
        Texture2D porchBRDF, nightSky, porchLightmap;
        
        Game1 game;

        /// <summary>
        /// fogRotation[i] and fogDistance[i] describe the same sprite: its angle around the Z axis,
        /// and a Vector2 of orbit radius X and height Y.
        /// </summary>
        List<float> fogRotation;
        List<Vector2> fogDistance;
        Texture2D fog1, fog2, fog3;
        Effect fogEffect;
        /// <summary>
        /// Default-constructed, so the seed is time-based and fog placement differs between runs.
        /// </summary>
        Random rand = new Random();
        
        public Porch(Game1 g)
        {
            game = g;

            Model porchLight = game.Content.Load<Model>("porch");
            Model porchLightmapd = game.Content.Load<Model>("porch_lightmapped");
            Model treesModel = game.Content.Load<Model>("trees");
            skybox = game.Content.Load<Model>("skybox");
            Model porchAlpha = game.Content.Load<Model>("porch_alpha");

            
            trees = new List<MeshTexture>();
                        
            porchEffect = game.Content.Load<Effect>("BRDFEffectB");
            lightmapEffect = game.Content.Load<Effect>("BRDFLightmapEffect");
            skyboxEffect = game.Content.Load<Effect>("SelfIllumEffect");

            treeEffect = game.Content.Load<Effect>("WindyEffect");
            skybox.Meshes[0].MeshParts[0].Effect = skyboxEffect;

            alpha = new List<MeshTexture>();
            // The texture is read before the effect is swapped below, since the cast to
            // BasicEffect only works on the imported effect.
            foreach (ModelMesh m in porchAlpha.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                alpha.Add(mt);
            }
            for (int i = 0; i < alpha.Count; i++)
            {
                // The porch_alpha meshes share treeEffect with the trees so they sway too; Draw
                // gives them their own wind values.
                alpha[i].mesh.MeshParts[0].Effect = treeEffect;
            }
            
            porch = new List<MeshTexture>();
            foreach (ModelMesh m in porchLight.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                porch.Add(mt);
            }
            for (int i = 0; i < porch.Count; i++)
            {
                porch[i].mesh.MeshParts[0].Effect = porchEffect;
            }

            porchLightmapped = new List<MeshTexture>();
            foreach (ModelMesh m in porchLightmapd.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                porchLightmapped.Add(mt);
            }
            for (int i = 0; i < porchLightmapped.Count; i++)
            {
                porchLightmapped[i].mesh.MeshParts[0].Effect = lightmapEffect;
            }

            foreach (ModelMesh m in treesModel.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                trees.Add(mt);
            }
            for (int i = 0; i < trees.Count; i++)
            {
                trees[i].mesh.MeshParts[0].Effect = treeEffect;
            }
            

            // The porch reuses the field's BRDF lookup texture asset.
            porchBRDF = game.Content.Load<Texture2D>("fieldBRDF");
            nightSky = game.Content.Load<Texture2D>("nightSky");
            porchLightmap = game.Content.Load<Texture2D>("porch_lightmap");



            fogRotation = new List<float>();
            fogDistance = new List<Vector2>();

            List<float> distances = new List<float>();
            // rand.Next(1000) yields 0 to 999, so each radius lies from 20 to 79.94; for example
            // 500 gives 0.5 * 60 + 20 = 50.
            for (int i = 0; i < 300; i++)
            {
                distances.Add(rand.Next(1000) * 0.001f * 60 + 20);
            }
            // Sorting ascending and then walking backwards stores sprites farthest from the origin
            // first, so Draw paints them outer to inner and nearer blended sprites can cover
            // farther ones while depth writes are off.
            distances.Sort();
            for (int i = distances.Count - 1; i >= 0; i--)
            {
                // Angle from 0 to 6.27 radians, just under one full turn, in steps of 0.01.
                fogRotation.Add(rand.Next(628) * 0.01f);
                // Height from -2 to 2.95; for example Next(100) = 40 gives 0.4 * 5 - 2 = 0.
                fogDistance.Add(new Vector2(distances[i], rand.Next(100) * 0.01f * 5 - 2.0f));
            }

            fog = game.Content.Load<Model>("fog");
            fog1 = game.Content.Load<Texture2D>("fog1");
            fog2 = game.Content.Load<Texture2D>("fog2");
            fog3 = game.Content.Load<Texture2D>("fog3");
            fogEffect = game.Content.Load<Effect>("FogEffect");
            // Only the first part of the single fog mesh uses FogEffect; Draw redraws that one
            // mesh once per sprite.
            fog.Meshes[0].MeshParts[0].Effect = fogEffect;
            
        }

                
        public void Update(GameTime gametime)
        {
            for (int i = 0; i < fogRotation.Count; i++)
            {
                // Each call subtracts a fixed 0.0005 radians regardless of elapsed time, so drift
                // speed follows the update rate. When an angle falls below -2π, adding 2π brings
                // it back near zero, keeping angles within about -2π to 2π.
                fogRotation[i] -= 0.0005f;
                if (fogRotation[i] < -MathHelper.TwoPi) fogRotation[i] += MathHelper.TwoPi;
            }
        }

        public void Draw(GameTime gameTime)
        {
            // Depth testing on and culling off for the skybox and all porch, tree and fog geometry
            // that follows.
            game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            game.GraphicsDevice.RenderState.CullMode = CullMode.None;
            
            skyboxEffect.Parameters["World"].SetValue(skybox.Meshes[0].ParentBone.Transform);
            skyboxEffect.Parameters["View"].SetValue(game.camera.View);
            skyboxEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            game.GraphicsDevice.Textures[0] = nightSky;
            skybox.Meshes[0].Draw();
            
            porchEffect.Parameters["View"].SetValue(game.camera.View);
            porchEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            porchEffect.Parameters["light1"].SetValue(new Vector3(-1.0f, 1.0f, 0.6f));
            // The porch light2 points more steeply downward (-5 in Y) and is stronger at 0.6 than
            // in the tree pass; specStrength is set only for the porch and lightmapped passes.
            porchEffect.Parameters["light2"].SetValue(new Vector3(0.7f, -5.0f, 0.2f));
            porchEffect.Parameters["light1Strength"].SetValue(1);
            porchEffect.Parameters["light2Strength"].SetValue(0.6f);
            porchEffect.Parameters["brdfScale"].SetValue(0.3f);
            porchEffect.Parameters["specStrength"].SetValue(0.6f);
            game.GraphicsDevice.Textures[1] = porchBRDF;

            for (int i = 0; i < porch.Count; i++)
            {
                porchEffect.Parameters["World"].SetValue(porch[i].mesh.ParentBone.Transform);
                porchEffect.CommitChanges();
                game.GraphicsDevice.Textures[0] = porch[i].texture;
                porch[i].mesh.Draw();
            }

            lightmapEffect.Parameters["View"].SetValue(game.camera.View);
            lightmapEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            lightmapEffect.Parameters["light1"].SetValue(new Vector3(-1.0f, 1.0f, 0.6f));
            lightmapEffect.Parameters["light2"].SetValue(new Vector3(0.7f, -5.0f, 0.2f));
            lightmapEffect.Parameters["light1Strength"].SetValue(1);
            lightmapEffect.Parameters["light2Strength"].SetValue(0.6f);
            lightmapEffect.Parameters["brdfScale"].SetValue(0.3f);
            lightmapEffect.Parameters["specStrength"].SetValue(0.6f);
            game.GraphicsDevice.Textures[1] = porchBRDF;
            // Slot 2 carries the baked lightmap, alongside the diffuse in slot 0 and the BRDF
            // lookup in slot 1.
            game.GraphicsDevice.Textures[2] = porchLightmap;
            for (int i = 0; i < porchLightmapped.Count; i++)
            {
                lightmapEffect.Parameters["World"].SetValue(porchLightmapped[i].mesh.ParentBone.Transform);
                lightmapEffect.CommitChanges();
                game.GraphicsDevice.Textures[0] = porchLightmapped[i].texture;
                porchLightmapped[i].mesh.Draw();
            }
            
            treeEffect.Parameters["View"].SetValue(game.camera.View);
            treeEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            treeEffect.Parameters["light1"].SetValue(new Vector3(-1.0f, 1.0f, 0.6f));
            treeEffect.Parameters["light2"].SetValue(new Vector3(0.7f, -1.0f, 0.2f));
            treeEffect.Parameters["light1Strength"].SetValue(1.0f);
            treeEffect.Parameters["light2Strength"].SetValue(0.2f);
            treeEffect.Parameters["brdfScale"].SetValue(0.25f);
            treeEffect.Parameters["windScale"].SetValue(0.015f);
            treeEffect.Parameters["windStrength"].SetValue(1);
            // Tree time runs at twice game time, so the trees sway faster than the fog animation,
            // which gets unscaled seconds.
            treeEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds * 2.0f);
            for (int i = 0; i < trees.Count; i++)
            {
                treeEffect.Parameters["World"].SetValue(trees[i].mesh.ParentBone.Transform);
                treeEffect.CommitChanges();
                game.GraphicsDevice.Textures[0] = trees[i].texture;
                trees[i].mesh.Draw();
            }

            // Standard alpha blending (source × alpha + destination × (1 − alpha)) is enabled here
            // and not disabled in this method, so the fog and the pumpkin also draw blended.
            game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                                    
            
            for (int i = 0; i < alpha.Count; i++)
            {
                // Wind values are overwritten inside the loop, so the porch_alpha meshes move with
                // scale 0.01 and strength 2 rather than the trees' 0.015 and 1; the next Draw
                // restores the tree values before the tree pass.
                treeEffect.Parameters["windScale"].SetValue(0.01f);
                treeEffect.Parameters["windStrength"].SetValue(2);
                treeEffect.Parameters["World"].SetValue(alpha[i].mesh.ParentBone.Transform);
                treeEffect.CommitChanges();
                game.GraphicsDevice.Textures[0] = alpha[i].texture;
                alpha[i].mesh.Draw();
            }
                        
            fogEffect.Parameters["View"].SetValue(game.camera.View);
            fogEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            fogEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            // Depth writes are off so overlapping fog sprites do not hide each other, while depth
            // testing still hides fog behind solid geometry; writes are restored before the
            // pumpkin draws.
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            for (int i = 0; i < fogDistance.Count; i++)
            {
                // The sprite orbits the Z axis: at angle 0 with distance (50, 0) the offset is
                // (50, 0, 0), and at π/2 it is about (0, 50, 0).
                Vector3 fogoffset = new Vector3((float)Math.Cos(fogRotation[i]) * fogDistance[i].X, (float)Math.Sin(fogRotation[i]) * fogDistance[i].X, fogDistance[i].Y);
                // Sprites cycle through the three fog textures by index, so each texture covers
                // every third sprite.
                if (i % 3 == 0)
                {
                    game.GraphicsDevice.Textures[0] = fog1;
                }
                else if (i % 3 == 1)
                {
                    game.GraphicsDevice.Textures[0] = fog2;
                }
                else
                {
                    game.GraphicsDevice.Textures[0] = fog3;
                }

                // XNA multiplies row vectors left to right: the quad is doubled in size, spun
                // about its own Z axis ten times faster than it orbits, moved to its orbit offset,
                // then placed by the fog mesh's bone transform.
                fogEffect.Parameters["World"].SetValue(Matrix.CreateScale(2) * Matrix.CreateRotationZ(fogRotation[i] * 10) * Matrix.CreateTranslation(fogoffset) * fog.Meshes[0].ParentBone.Transform);
                fog.Meshes[0].Draw();
            }
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            game.pumpkin.DrawSimple(gameTime, Matrix.Identity);
        }
    }
}
