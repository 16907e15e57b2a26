/*
 * Renders a night forest that scrolls without end around a galloping horse and rider, writing
 * colour and depth into the depth-of-field targets and then handing them to the depth-of-field
 * pass. The constructor must run first: it loads every model, swaps each BasicEffect for a custom
 * shader while keeping the mesh's texture, finds the rider's hand bone and starts both animation
 * clips. Update advances the animations, the fog angles and two scroll offsets. Draw reads those
 * offsets to place two copies of the forest tile one after the other, and binds textures through
 * device sampler slots just before each draw.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
#endregion

namespace PumpkinCarving
{

    public class Forest
    {
        /// <summary>
        /// Pairs a mesh with the texture its imported BasicEffect carried, because that texture
        /// must be captured before the effect is replaced. List entries are struct copies, but mesh
        /// is a reference, so setting an effect through a copy changes the shared mesh.
        /// </summary>
        public struct MeshTexture {
            public ModelMesh mesh;
            public Texture2D texture;
			public Vector3 trans;
        }

        /// <summary>
        /// Opaque forest meshes, drawn before any blending is switched on.
        /// </summary>
        List<MeshTexture> forest = new List<MeshTexture>();
        /// <summary>
        /// Meshes drawn after the opaque pass with alpha blending, no depth writes and no culling.
        /// </summary>
        List<MeshTexture> transparent = new List<MeshTexture>();
        Model horse;
        Model horseman;
        Model bridal;
        Random rand = new Random();
        Effect effect;
        Effect rayEffect;
        Texture2D forestGlow;
        Texture2D raysTexture;
        MeshTexture rays;

        AnimationPlayer horseAnim;
        AnimationPlayer horsemanAnim;

        Texture2D horseDiffuse;
        Texture2D horseNormal;
        Texture2D horseSpecular;

        Texture2D horsemanDiffuse;
        Texture2D horsemanNormal;
        Texture2D horsemanSpecular;

        Model skybox;
        Texture2D sky;
        Effect skyEffect;
        Effect sceneEffect;

        public float randLight1 = 0;
        public float randLight2 = 0;
        Vector3 light1 = new Vector3(100, 0, -500);
        Vector3 light2 = new Vector3(50,150, -500);
        /// <summary>
        /// Y scroll offsets of the two forest copies. offset2 starts above the 8240 limit, so the
        /// first Update snaps it to -8240, which puts the copies 8240 units apart.
        /// </summary>
        Vector3 offset1 = new Vector3(0,0,0);
        Vector3 offset2 = new Vector3(0,8300,0);

        Model fog;
        List<float> fogRotation;
        List<Vector2> fogDistance;
        Texture2D fog1;
        Texture2D fog2;
        Texture2D fog3;
        Effect fogEffect;

        /// <summary>
        /// Index into horseman.Bones of the bone that carries the pumpkin. It stays 0, the root,
        /// when no bone name matches.
        /// </summary>
        int handBone;

        public Forest()
        {
			sceneEffect = Game1.game.Content.Load<Effect>("ForestEffect");
			rayEffect = Game1.game.Content.Load<Effect>("TextureEffect");

			// All textures are read in this loop, and the effects are replaced only in the next
			// one, because after the swap the BasicEffect cast would throw.
			Model transparentModel = Game1.game.Content.Load<Model>("forest_transparent");
			for (int i = 0; i < transparentModel.Meshes.Count; i++)
			{
				MeshTexture m = new MeshTexture();
				m.mesh = transparentModel.Meshes[i];
				// Only the first mesh part of each mesh is read. Any other parts keep their
				// original effect.
				m.texture = ((BasicEffect)transparentModel.Meshes[i].MeshParts[0].Effect).Texture;
				transparent.Add(m);
			}

			for (int i = 0; i < transparent.Count; i++)
			{
				transparent[i].mesh.MeshParts[0].Effect = sceneEffect;
			}

            Model rayModel = Game1.game.Content.Load<Model>("ray");
            rays = new MeshTexture();
            rays.mesh = rayModel.Meshes[0];
            rays.texture = ((BasicEffect)rayModel.Meshes[0].MeshParts[0].Effect).Texture;
            rays.mesh.MeshParts[0].Effect = rayEffect;

			forestGlow = Game1.game.Content.Load<Texture2D>("forestGlow");

            Model forestModel = Game1.game.Content.Load<Model>("forest");
			for (int i = 0; i < forestModel.Meshes.Count; i++)
			{
				MeshTexture m = new MeshTexture();
				m.mesh = forestModel.Meshes[i];
				m.texture = ((BasicEffect)forestModel.Meshes[i].MeshParts[0].Effect).Texture;
                // The texture is read on the line above, before this swap, which keeps the same
                // read-then-replace order.
                m.mesh.MeshParts[0].Effect = sceneEffect;
				forest.Add(m);
			}

            bridal = Game1.game.Content.Load<Model>("bridal");

            horse = Game1.game.Content.Load<Model>("horse");
            horseman = Game1.game.Content.Load<Model>("horseman");

            horseDiffuse = Game1.game.Content.Load<Texture2D>("horse_diffuse");
            horseNormal = Game1.game.Content.Load<Texture2D>("horse_normals");
            horseSpecular = Game1.game.Content.Load<Texture2D>("horse_specular");

            horsemanDiffuse = Game1.game.Content.Load<Texture2D>("horseman_diffuse");
            horsemanNormal = Game1.game.Content.Load<Texture2D>("horseman_normals");
            horsemanSpecular = Game1.game.Content.Load<Texture2D>("horseman_specular");

            effect = Game1.game.Content.Load<Effect>("NormalSkinnedEffect");
            skyEffect = Game1.game.Content.Load<Effect>("SelfIllumEffect");

            sky = Game1.game.Content.Load<Texture2D>("nightSky");
            skybox = Game1.game.Content.Load<Model>("skybox");
            skybox.Meshes[0].MeshParts[0].Effect = skyEffect;

            horse.Meshes[0].MeshParts[0].Effect = effect;
            for (int i = 0; i < horseman.Meshes.Count; i++)
            {
                horseman.Meshes[i].MeshParts[0].Effect = effect;
            }

			// The search starts at 1, so the root bone is never tested. The first bone whose name
			// contains the text wins.
			for (int i = 1; i < horseman.Bones.Count; i++)
			{
				if (horseman.Bones[i].Name != null && horseman.Bones[i].Name.Contains("Bone08_mirrored_"))
				{
					handBone = i;
					break;
				}
			}
            // The skinned model processor stores SkinningData in Tag. If it is absent, the as-cast
            // yields null and the next line throws. The clip names "run" and "ride" must exist, or
            // the dictionary lookup throws.
            SkinningData data = horse.Tag as SkinningData;
            horseAnim = new AnimationPlayer(data);
            horseAnim.StartClip(data.AnimationClips["run"]);

            data = horseman.Tag as SkinningData;
            horsemanAnim = new AnimationPlayer(data);
            horsemanAnim.StartClip(data.AnimationClips["ride"]);

            fogRotation = new List<float>();
            fogDistance = new List<Vector2>();
            List<float> dists = new List<float>();
            // Each distance is rand.Next(1000) * 0.001 * 60 + 20, in the range 20 to 79.94. For
            // example, 500 gives 0.5 * 60 + 20 = 50.
            for (int i = 0; i < 300; i++)
            {

                dists.Add((rand.Next(1000) * 0.001f * 60f) + 20);
            }
            dists.Sort();

            // Walking the sorted list backwards stores the distances farthest first. Each entry
            // gets a random angle from 0 to 6.27 radians and a Y value from -2 to 2.95; for
            // example, 40 gives 40 * 0.01 * 5 - 2 = 0.
            for (int i = dists.Count - 1; i >= 0; i--)
            {
                fogRotation.Add(rand.Next(628) * 0.01f);
                fogDistance.Add(new Vector2(dists[i], (rand.Next(100) * 0.01f * 5f) - 2));
            }

            fog = Game1.game.Content.Load<Model>("fog");
            fog1 = Game1.game.Content.Load<Texture2D>("fog1");
            fog2 = Game1.game.Content.Load<Texture2D>("fog2");
            fog3 = Game1.game.Content.Load<Texture2D>("fog3");
            fogEffect = Game1.game.Content.Load<Effect>("FogEffect");

            fog.Meshes[0].MeshParts[0].Effect = fogEffect;
        }

        public void Update(GameTime gameTime)
        {
            // The horse's root is moved by (-2.25, 9, 2.3). The rider's player uses Identity, so
            // its model space is left as it is.
            horseAnim.Update(gameTime.ElapsedGameTime, true, Matrix.CreateTranslation(new Vector3(-2.25f, 9f, 2.3f)));
            horsemanAnim.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);

            for (int i = 0; i < fogRotation.Count; i++)
            {
                // Each call turns the angle by a fixed 0.0005, not by elapsed time. Below -2π it
                // wraps back by one full turn.
                fogRotation[i] -= 0.0005f;
                if (fogRotation[i] < -MathHelper.TwoPi)
                {
                    fogRotation[i] += MathHelper.TwoPi;
                }
            }

            // Both copies advance 600 units per second. Passing 8240 sends a copy back to -8240,
            // behind the other one. For example, when offset1 passes 8240, offset2 is near 0, so
            // offset1 reappears 8240 units behind it.
            offset1.Y += 600 * (float)gameTime.ElapsedGameTime.TotalSeconds;
            offset2.Y += 600 * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (offset1.Y > 8240)
            {
                offset1.Y = -8240;
            }
            if (offset2.Y > 8240)
            {
                offset2.Y = -8240;
            }
        }

        public void Draw(GameTime gameTime)
        {
            // Scene colour goes to target 0 and depth to target 1, and the depth-of-field pass
            // reads both at the end of Draw.
            Game1.game.GraphicsDevice.SetRenderTarget(0, Game1.game.dof.colorRT);
            Game1.game.GraphicsDevice.SetRenderTarget(1, Game1.game.dof.depthRT);

            // The glow image is drawn first at a fixed 1280 by 720, so everything after it lands
            // on top.
            Game1.game.spriteBatch.Begin();
            Game1.game.spriteBatch.Draw(forestGlow, new Rectangle(0, 0, 1280, 720), Color.White);
            Game1.game.spriteBatch.End();

			// Scale 20, then a shift of 175 along Z, shared by the sky and both forest copies.
			Matrix worldMat = Matrix.CreateScale(20) * Matrix.CreateTranslation(new Vector3(0, 0, 175));

            // The sky mesh is scaled by 100 before worldMat scales it by 20 again, a combined
            // factor of 2000.
            skyEffect.Parameters["World"].SetValue(Matrix.CreateScale(100) * skybox.Meshes[0].ParentBone.Transform * worldMat);
            skyEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            skyEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            Game1.game.GraphicsDevice.Textures[0] = sky;
            skybox.Meshes[0].Draw();

            Game1.game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            Game1.game.GraphicsDevice.RenderState.AlphaTestEnable = false;

            Game1.game.GraphicsDevice.RenderState.ReferenceAlpha = 128;
            
            // Wrap addressing lets forest UVs outside 0 to 1 repeat the texture.
            Game1.game.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            Game1.game.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            sceneEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            sceneEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            sceneEffect.Parameters["EyePos"].SetValue(Game1.game.camera.Position);
            sceneEffect.Parameters["specStrength"].SetValue(0);
            sceneEffect.Parameters["light1"].SetValue(light1);
            sceneEffect.Parameters["light1Range"].SetValue(1000);
            sceneEffect.Parameters["light2"].SetValue(light2);
			sceneEffect.Parameters["skyLightDir"].SetValue(new Vector3(1.0f, 0.25f, 0.5f));
            sceneEffect.Parameters["light2Range"].SetValue(500);
            sceneEffect.Parameters["light1Strength"].SetValue(0);
            sceneEffect.Parameters["light2Strength"].SetValue(0);
            sceneEffect.Parameters["fogStrength"].SetValue(2);
            sceneEffect.Parameters["fogPow"].SetValue(2.5f);

            for (int i = 0; i < forest.Count; i++)
            {
                // With XNA's row vectors, worldMat applies first and the offset second, so the
                // scroll is in scaled units and is not multiplied by 20. The mesh's bone transform
                // applies last.
                sceneEffect.Parameters["World"].SetValue(worldMat * Matrix.CreateTranslation(offset1) * forest[i].mesh.ParentBone.Transform);
                Game1.game.GraphicsDevice.Textures[0] = forest[i].texture;
                sceneEffect.CommitChanges();
                forest[i].mesh.Draw();

				// The same mesh and bound texture are drawn again for the second copy. Only World
				// changes.
				sceneEffect.Parameters["World"].SetValue(worldMat * Matrix.CreateTranslation(offset2) * forest[i].mesh.ParentBone.Transform);
				sceneEffect.CommitChanges();
				forest[i].mesh.Draw();
            }

			Game1.game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			Game1.game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			Game1.game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

			Game1.game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

			Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
			Game1.game.GraphicsDevice.RenderState.AlphaTestEnable = false;

			Game1.game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
			Game1.game.GraphicsDevice.RenderState.CullMode = CullMode.None;
            // By this point blending is SourceAlpha over InverseSourceAlpha, and depth writes are
            // off, so the see-through meshes blend without hiding each other. Culling is off so
            // that both faces show.
            sceneEffect.Parameters["fogStrength"].SetValue(0.15f);
			for (int i = 0; i < transparent.Count; i++)
			{
                sceneEffect.Parameters["World"].SetValue(worldMat * Matrix.CreateTranslation(offset1) * transparent[i].mesh.ParentBone.Transform);
                Game1.game.GraphicsDevice.Textures[0] = transparent[i].texture;
				transparent[i].mesh.Draw();

                sceneEffect.Parameters["World"].SetValue(worldMat * Matrix.CreateTranslation(offset2) * transparent[i].mesh.ParentBone.Transform);
				transparent[i].mesh.Draw();
			}
			// Culling and depth writes are restored before the solid characters are drawn.
			Game1.game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
			Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            // Slots 0, 1 and 2 hold diffuse, normal and specular maps. The horse and rider share
            // one effect, so only these slots and Bones change between them.
            Game1.game.GraphicsDevice.Textures[0] = horseDiffuse;
            Game1.game.GraphicsDevice.Textures[1] = horseNormal;
            Game1.game.GraphicsDevice.Textures[2] = horseSpecular;
            effect.Parameters["EyePos"].SetValue(Game1.game.camera.Position);
            effect.Parameters["View"].SetValue(Game1.game.camera.View);
            effect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            effect.Parameters["Bones"].SetValue(horseAnim.GetSkinTransforms());

            horse.Meshes[0].Draw();
            ((BasicEffect)bridal.Meshes[0].MeshParts[0].Effect).TextureEnabled = true;
            ((BasicEffect)bridal.Meshes[0].MeshParts[0].Effect).World = Matrix.CreateRotationX(-1.57f) * Matrix.CreateTranslation(new Vector3(-2.2f, 9.2f, 2.2f));
            ((BasicEffect)bridal.Meshes[0].MeshParts[0].Effect).View = Game1.game.camera.View;
            ((BasicEffect)bridal.Meshes[0].MeshParts[0].Effect).Projection = Game1.game.camera.Projection;
            bridal.Meshes[0].Draw();
            Game1.game.GraphicsDevice.Textures[0] = horsemanDiffuse;
            Game1.game.GraphicsDevice.Textures[1] = horsemanNormal;
            Game1.game.GraphicsDevice.Textures[2] = horsemanSpecular;
            // EyePos, View and Projection set for the horse still hold, so the rider needs only
            // its own bone palette and textures.
            effect.Parameters["Bones"].SetValue(horsemanAnim.GetSkinTransforms());
            horseman.Meshes[0].Draw();

			Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
			// The pumpkin is scaled and turned (4 radians about Y, π about X) and nudged into the
			// palm. It is then multiplied by the hand bone's animated world transform, so it
			// follows the rider's hand every frame.
			Game1.game.pumpkin.DrawSimple(gameTime, Matrix.CreateScale(.015f) * Matrix.CreateRotationY(4f) * Matrix.CreateRotationX(3.14f) * Matrix.CreateTranslation(new Vector3(-.2f, -.02f, -.15f)) * horsemanAnim.GetWorldTransforms()[handBone]);
			Game1.game.GraphicsDevice.RenderState.AlphaBlendEnable = false;

			// The targets are released so that the depth-of-field pass can read them.
			Game1.game.GraphicsDevice.SetRenderTarget(0, null);
			Game1.game.GraphicsDevice.SetRenderTarget(1, null);
			Game1.game.dof.Draw(gameTime, 2);
        }
    }
}
