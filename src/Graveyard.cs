/*
 * Loads the graveyard models once and swaps each mesh's pipeline BasicEffect for a shared custom
 * effect, keeping the original texture in a MeshTexture so it can be bound again at draw time.
 * Update slowly turns the 300 fog sprites around the origin. Draw renders the scene each frame in
 * a fixed order: sky, opaque ground and tombstones, wind-swayed trees, then with alpha blending on
 * the fire, hedges, transparent foliage and fog, and finally the pumpkin. The fog angle and radius
 * lists are filled together in the constructor, indexed in step, and shared by Update and Draw.
 */
namespace PumpkinCarving
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class Graveyard
    {
        Model skybox;
        /// <summary>
        /// Meshes from the transparent model; they are drawn with the wind effect after blending
        /// has been turned on.
        /// </summary>
        List<MeshTexture> alpha;
        List<MeshTexture> scene;
        List<MeshTexture> trees;
        List<MeshTexture> hedge;
        Model fog;
        Effect sceneEffect;
        Effect skyboxEffect;
        Effect treeEffect;
        Texture2D nightSky;
        Random rand = new Random();

        Game1 game;
        /// <summary>
        /// Parallel to fogDistance, with one entry per fog sprite: the sprite's current angle
        /// around the origin, in radians.
        /// </summary>
        List<float> fogRotation;
        /// <summary>
        /// X is the sprite's orbit radius and Y its height, so the same index in both lists
        /// describes one sprite.
        /// </summary>
        List<Vector2> fogDistance;
        Texture2D fog1;
        Texture2D fog2;
        Texture2D fog3;
        Effect fogEffect;
        Model fire;
        Effect fireEffect;
        Texture2D fireTex;


        public Graveyard(Game1 g)
        {
            game = g;

            Model graveyard = game.Content.Load<Model>("graveyard");
            Model graveyardTrees = game.Content.Load<Model>("graveyardTrees");
            skybox = game.Content.Load<Model>("skybox");
            Model graveyardTransparent = game.Content.Load<Model>("graveyardTransparent");

            sceneEffect = game.Content.Load<Effect>("WitchSceneEffect");
            skyboxEffect = game.Content.Load<Effect>("SelfIllumEffect");
            treeEffect = game.Content.Load<Effect>("WindyEffect");

            skybox.Meshes[0].MeshParts[0].Effect = skyboxEffect;

            fireEffect = game.Content.Load<Effect>("FireEffect");
            
            fire = Game1.game.Content.Load<Model>("graveyardFire");
            fire.Meshes[0].MeshParts[0].Effect = fireEffect;
            fireTex = game.Content.Load<Texture2D>("fire");
            fire.Meshes[0].MeshParts[0].Effect = fireEffect;

            Model bushes = game.Content.Load<Model>("graveyardBushes");
            hedge = new List<MeshTexture>();
            // At this point each mesh still has the BasicEffect from the content pipeline, so its
            // texture is copied out before the effect is replaced below. The cast throws if a
            // model was built with another effect type, and only the first mesh part's texture and
            // effect are used.
            foreach (ModelMesh m in bushes.Meshes)
            {
                MeshTexture temp = new MeshTexture();

                temp.mesh = m;
                temp.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                hedge.Add(temp);
            }
            for (int i = 0; i < hedge.Count; i++)
                hedge[i].mesh.MeshParts[0].Effect = sceneEffect;

            alpha = new List<MeshTexture>();
            foreach (ModelMesh m in graveyardTransparent.Meshes)
            {
                MeshTexture temp = new MeshTexture();

                temp.mesh = m;
                temp.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                alpha.Add(temp);
            }
            for (int i = 0; i < alpha.Count; i++)
                alpha[i].mesh.MeshParts[0].Effect = treeEffect;

            scene = new List<MeshTexture>();
            foreach (ModelMesh m in graveyard.Meshes)
            {
                MeshTexture temp = new MeshTexture();

                temp.mesh = m;
                temp.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                scene.Add(temp);
            }
            for (int i = 0; i < scene.Count; i++)
                scene[i].mesh.MeshParts[0].Effect = sceneEffect;

            trees = new List<MeshTexture>();
            foreach (ModelMesh m in graveyardTrees.Meshes)
            {
                MeshTexture temp = new MeshTexture();

                temp.mesh = m;
                temp.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                trees.Add(temp);
            }

            for (int i = 0; i < trees.Count; i++)
                trees[i].mesh.MeshParts[0].Effect = treeEffect;

            nightSky = game.Content.Load<Texture2D>("nightSky");

            fogRotation = new List<float>();
            fogDistance = new List<Vector2>();
            List<float> distances = new List<float>();
            // Gives 300 radii from 20 to 79.94: Next(1000) returns 0 to 999, which is multiplied
            // by .001 and by 60, and then 20 is added. For example, 500 gives 50.
            for (int i = 0; i < 300; i++)
                distances.Add(rand.Next(1000) * .001f * 60 + 20);
            // Sorted ascending and read backwards, so the fog lists hold the outermost sprite
            // first and Draw lays down the fog from the outside in.
            distances.Sort();
            for (int i = distances.Count - 1; i >= 0; i--)
            {
                // The start angle is 0 to 6.27 radians (Next(628) * .01), and the height is -2 to
                // 2.95 (Next(100) * .05 - 2).
                fogRotation.Add(rand.Next(628) * .01f);
                fogDistance.Add(new Vector2(distances[i], rand.Next(100) * .01f * 5 - 2));
            }

            fog = game.Content.Load<Model>("fog");
            fog1 = game.Content.Load<Texture2D>("fog1");
            fog2 = game.Content.Load<Texture2D>("fog2");
            fog3 = game.Content.Load<Texture2D>("fog3");
            fogEffect = game.Content.Load<Effect>("FogEffect");
            fog.Meshes[0].MeshParts[0].Effect = fogEffect;
        }

        public void Update(GameTime gametime)
        {
            for (int i = 0; i < fogRotation.Count; i++)
            {
                // The step is fixed per call and not scaled by gametime, so the drift speed
                // follows how often Update runs. The wrap keeps each steadily falling angle
                // between -2π and 2π.
                fogRotation[i] -= .0005f;
                if (fogRotation[i] < -MathHelper.TwoPi)
                    fogRotation[i] += MathHelper.TwoPi;
            }
        }

        public void Draw(GameTime gameTime)
        {
            Matrix world = Matrix.Identity;

            game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            // With culling off, both sides of every face are drawn, so flat or single-sided
            // geometry shows from any angle.
            game.GraphicsDevice.RenderState.CullMode = CullMode.None;

            Vector3 light1 = new Vector3(-100, 400, -1600);
            Vector3 light2 = new Vector3(5000, 150, -50000);

            // Because world is the identity, each mesh is placed only by its parent bone's own
            // transform.
            skyboxEffect.Parameters["World"].SetValue(world * skybox.Meshes[0].ParentBone.Transform);
            skyboxEffect.Parameters["View"].SetValue(game.camera.View);
            skyboxEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            // The replaced effects no longer carry the mesh texture, so the right texture is bound
            // to device slot 0 just before each draw.
            game.GraphicsDevice.Textures[0] = nightSky;
            skybox.Meshes[0].Draw();

            // These lighting values are set once here and also apply to the hedges, which are
            // drawn later with the same effect.
            sceneEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            sceneEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            sceneEffect.Parameters["EyePos"].SetValue(Game1.game.camera.Position);
            sceneEffect.Parameters["specStrength"].SetValue(0);
            sceneEffect.Parameters["light1"].SetValue(light1);
            sceneEffect.Parameters["light1Range"].SetValue(1000);
            sceneEffect.Parameters["light2"].SetValue(light2);
            sceneEffect.Parameters["skyLightDir"].SetValue(new Vector3(-2, 1, -1));
            sceneEffect.Parameters["light2Range"].SetValue(500);
            sceneEffect.Parameters["light1Strength"].SetValue(1);
            sceneEffect.Parameters["light2Strength"].SetValue(1);
            for (int i = 0; i < scene.Count; i++)
            {
                sceneEffect.Parameters["World"].SetValue(world * scene[i].mesh.ParentBone.Transform);
                sceneEffect.CommitChanges();

                game.GraphicsDevice.Textures[0] = scene[i].texture;
                scene[i].mesh.Draw();
            }

            treeEffect.Parameters["View"].SetValue(game.camera.View);
            treeEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            treeEffect.Parameters["light1"].SetValue(new Vector3(-1, 1, .6f));
            treeEffect.Parameters["light2"].SetValue(new Vector3(.7f, -1, .2f));

            treeEffect.Parameters["light1Strength"].SetValue(1.0f);
            treeEffect.Parameters["light2Strength"].SetValue(0.2f);
            treeEffect.Parameters["brdfScale"].SetValue(.25f);
            treeEffect.Parameters["windScale"].SetValue(.015f);
            treeEffect.Parameters["windStrength"].SetValue(1);
            // Time is scaled per effect: doubled for the tree sway, tripled for the fire and left
            // as is for the fog.
            treeEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds * 2);
            for (int i = 0; i < trees.Count; i++)
            {
                treeEffect.Parameters["World"].SetValue(world * trees[i].mesh.ParentBone.Transform);
                treeEffect.CommitChanges();

                game.GraphicsDevice.Textures[0] = trees[i].texture;
                trees[i].mesh.Draw();
            }

            // Blending stays on for everything after this point, including the pumpkin, because
            // this method never turns it off.
            game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;

            fireEffect.Parameters["World"].SetValue(fire.Meshes[0].ParentBone.Transform);
            fireEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            fireEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            // The colour is RGBA orange at full alpha.
            fireEffect.Parameters["time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds * 3);
            fireEffect.Parameters["color"].SetValue(new Vector4(1, .5f, 0, 1));
            Game1.game.GraphicsDevice.Textures[0] = fireTex;
            fire.Meshes[0].Draw();


            for (int i = 0; i < hedge.Count; i++)
            {
                sceneEffect.Parameters["World"].SetValue(world * hedge[i].mesh.ParentBone.Transform);
                sceneEffect.CommitChanges();

                game.GraphicsDevice.Textures[0] = hedge[i].texture;
                hedge[i].mesh.Draw();
            }

            for (int i = 0; i < alpha.Count; i++)
            {
                // These values replace the tree wind settings for the transparent meshes. The tree
                // block sets the tree values again at the start of the next Draw.
                treeEffect.Parameters["windScale"].SetValue(.01f);
                treeEffect.Parameters["windStrength"].SetValue(2);
                treeEffect.Parameters["World"].SetValue(world * alpha[i].mesh.ParentBone.Transform);
                treeEffect.CommitChanges();

                game.GraphicsDevice.Textures[0] = alpha[i].texture;
                alpha[i].mesh.Draw();
            }

            fogEffect.Parameters["View"].SetValue(game.camera.View);
            fogEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            fogEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            // With depth writes off, the overlapping translucent sprites do not hide one another,
            // but they are still depth-tested against the scene drawn before them. Writes are
            // restored after the loop.
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            for (int i = 0; i < fogDistance.Count; i++)
            {
                // Converts polar to Cartesian: the angle and radius place the sprite in the XY
                // plane, and Y of fogDistance becomes Z.
                Vector3 pos = new Vector3((float)Math.Cos(fogRotation[i]) * fogDistance[i].X, (float)Math.Sin(fogRotation[i]) * fogDistance[i].X, fogDistance[i].Y);

                // Cycles the three fog textures by index, so each texture covers about a third of
                // the sprites.
                if (i % 3 == 0)
                    game.GraphicsDevice.Textures[0] = fog1;
                else if (i % 3 == 1)
                    game.GraphicsDevice.Textures[0] = fog2;
                else
                    game.GraphicsDevice.Textures[0] = fog3;
                // The sprite is scaled by 2, spun about Z at ten times its orbit angle, then moved
                // to its orbit position. For example, angle 0, radius 50 and height 1 put it at
                // (50, 0, 1) with no spin.
                fogEffect.Parameters["World"].SetValue(Matrix.CreateScale(2) *
                    Matrix.CreateRotationZ(fogRotation[i] * 10) *
                    Matrix.CreateTranslation(pos) * fog.Meshes[0].ParentBone.Transform);
                fog.Meshes[0].Draw();
            }
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            // The pumpkin is drawn last with an identity world, so it sits at the centre of the
            // fog ring.
            game.pumpkin.DrawSimple(gameTime, Matrix.Identity);
        }
    }
}
