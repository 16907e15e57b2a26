using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SkinnedModel;

namespace PumpkinCarving
{
    public class WitchScene
    {
        //initializes and handles the witch scene's draw needs and general graphics
        
        Model witch;
        Model fire;
        Model cauldron;
        Model skybox;
        AnimationPlayer witchAnim;
        Texture2D fireTex;
        Texture2D nightSky;
        


        //Effects
        Effect sceneEffect;
        Effect witchEffect;
        Effect glowEffect;
        Effect fireEffect;
        Effect skyboxEffect;
        Effect transparentEffect;

        Model eyes;
        Texture2D eyeTex;
        /// <summary>
        /// time before flicker
        /// </summary>
        List<float> eyeTimer = new List<float>();
        /// <summary>
        /// Determine if eye should be on or off
        /// </summary>
        List<bool> eyeOn = new List<bool>();
        Random rand = new Random();


        Model fog;
        List<float> fogRotation;
        List<Vector2> fogDistance;
        Texture2D fog1;
        Texture2D fog2;
        Texture2D fog3;
        Effect fogEffect;

        public float randLight1;
        public float randLight2;

        /// <summary>
        /// list of texture and mesh combos in the transparent mask
        /// </summary>
        List<MeshTexture> transparent = new List<MeshTexture>();
        /// <summary>
        /// list of texture and mesh combos for the regular scene
        /// </summary>
        List<MeshTexture> mainScene = new List<MeshTexture>();
        public WitchScene()
        {
            nightSky = Game1.game.Content.Load<Texture2D>("nightSky");
            fireTex = Game1.game.Content.Load<Texture2D>("fire");
            eyes = Game1.game.Content.Load<Model>("eyes");
            eyeTex = Game1.game.Content.Load<Texture2D>("eyeTex");
            sceneEffect = Game1.game.Content.Load<Effect>("WitchSceneEffect");
            witchEffect = Game1.game.Content.Load<Effect>("SkinnedEffect");
            glowEffect = Game1.game.Content.Load<Effect>("CauldronEffect");
            skyboxEffect = Game1.game.Content.Load<Effect>("SelfIllumEffect");
            transparentEffect = Game1.game.Content.Load<Effect>("TransparentEffect");
            fireEffect = Game1.game.Content.Load<Effect>("FireEffect");
            skybox = Game1.game.Content.Load<Model>("skybox");
            skybox.Meshes[0].MeshParts[0].Effect = skyboxEffect;

            //breakdown the model into texture and mask for redrawing texture later
            Model sceneModel = Game1.game.Content.Load<Model>("witchScene");
            for (int i = 0; i < sceneModel.Meshes.Count; ++i)
            {
                MeshTexture m = new MeshTexture();
                m.mesh = sceneModel.Meshes[i];
                m.texture = ((BasicEffect)sceneModel.Meshes[i].MeshParts[0].Effect).Texture;
                m.mesh.MeshParts[0].Effect = sceneEffect;
                mainScene.Add(m);
            }

            Model transparentModel = Game1.game.Content.Load<Model>("witch_Transparent");
            for (int i = 0; i < transparentModel.Meshes.Count; ++i)
            {
                MeshTexture m = new MeshTexture();
                m.mesh = transparentModel.Meshes[i];
                m.texture = ((BasicEffect)transparentModel.Meshes[i].MeshParts[0].Effect).Texture;
                m.mesh.MeshParts[0].Effect = transparentEffect;
                transparent.Add(m);
            }

            witch = Game1.game.Content.Load<Model>("witch_animated");
            SkinningData data = witch.Tag as SkinningData;
            witchAnim = new AnimationPlayer(data);
            witchAnim.StartClip(data.AnimationClips["stir"]);
            witch.Meshes[0].MeshParts[0].Effect = witchEffect;

            //non main scene drawables
            cauldron = Game1.game.Content.Load<Model>("witch_cauldronGlow");
            fire = Game1.game.Content.Load<Model>("witch_fire");
            fire.Meshes[0].MeshParts[0].Effect = fireEffect;
            cauldron.Meshes[0].MeshParts[0].Effect = glowEffect;

            fogRotation = new List<float>();
            fogDistance = new List<Vector2>();
            List<float> distances = new List<float>();
            //randomize the fog positions
            for (int i = 0; i < 300; ++i)
            {
                distances.Add(rand.Next(1000) * .001f * 60 + 20);
            }
            //sort for transparency reasons
            distances.Sort();
            for (int i = distances.Count - 1; i >= 0; --i)
            {
                fogRotation.Add(rand.Next(628) * .01f);
                fogDistance.Add(new Vector2(distances[i], rand.Next(100) * .01f * 5 - 2f));
            }
            fog = Game1.game.Content.Load<Model>("fog");
            fog1 = Game1.game.Content.Load<Texture2D>("fog1");
            fog2 = Game1.game.Content.Load<Texture2D>("fog2");
            fog3 = Game1.game.Content.Load<Texture2D>("fog3");
            fogEffect = Game1.game.Content.Load<Effect>("FogEffect");
            fog.Meshes[0].MeshParts[0].Effect = fogEffect;

            //Eyeshake
            for (int i = 0; i < eyes.Meshes.Count; ++i)
            {
                eyeTimer.Add((rand.Next(100) * .01f) * 5);
                eyeOn.Add(rand.Next(100) % 2 == 0);
            }
            
        }

        //draw the scene
        //This area is kind of a massive method, since I wound up changing some things around last minute
        public void Draw(GameTime gameTime)
        {
            //process the fog first, move all of the fog back in linear space to its next spot
            for (int i = 0; i < fogRotation.Count; ++i)
            {
                fogRotation[i] -= .0005f;
                if (fogRotation[i] < -MathHelper.TwoPi)
                    fogRotation[i] += MathHelper.TwoPi;
            }
            //set depty buffer to true
            Game1.game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            //set color and depth render targets
            Game1.game.GraphicsDevice.SetRenderTarget(0, Game1.game.dof.colorRT);
            Game1.game.GraphicsDevice.SetRenderTarget(1, Game1.game.dof.depthRT);

            Vector3 light1 = new Vector3(100, 0, -500);
            Vector3 light2 = new Vector3(50, 150, -500);

            //draw skybox
            skyboxEffect.Parameters["World"].SetValue(skybox.Meshes[0].ParentBone.Transform);
            skyboxEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            skyboxEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            Game1.game.GraphicsDevice.Textures[0] = nightSky;
            skybox.Meshes[0].Draw();

            //set effect params
            sceneEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            sceneEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            sceneEffect.Parameters["EyePos"].SetValue(Game1.game.camera.Position);
            sceneEffect.Parameters["specStrength"].SetValue(0);
            sceneEffect.Parameters["light1"].SetValue(light1);
            sceneEffect.Parameters["light1Range"].SetValue(1000);
            sceneEffect.Parameters["light2"].SetValue(light2);
            sceneEffect.Parameters["skyLightDir"].SetValue(new Vector3(-2, 1, -1));
            sceneEffect.Parameters["light2Range"].SetValue(500);
            sceneEffect.Parameters["light1Strength"].SetValue(randLight1 * .5f + .5f);
            sceneEffect.Parameters["light2Strength"].SetValue(randLight2 * .5f + .5f);
            //draw the main scene
            for (int i = 0; i < mainScene.Count; ++i)
            {
                sceneEffect.Parameters["World"].SetValue(mainScene[i].mesh.ParentBone.Transform * Matrix.CreateRotationY(3.14f));
                Game1.game.GraphicsDevice.Textures[0] = mainScene[i].texture;
                mainScene[i].mesh.Draw();
            }
            //update skin transforms for animations
            witchAnim.Update(gameTime.ElapsedGameTime, true, Matrix.CreateScale(100) * Matrix.CreateRotationY(3.14f));
            //randomize lights
            randLight1 = randLight1 * .8f + rand.Next(100) * .01f * .2f;
            randLight2 = randLight2 * .8f + rand.Next(100) * .01f * .2f;


            witchEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            witchEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            witchEffect.Parameters["EyePos"].SetValue(Game1.game.camera.Position);
            witchEffect.Parameters["specStrength"].SetValue(0);
            witchEffect.Parameters["light1"].SetValue(light1);
            witchEffect.Parameters["light1Range"].SetValue(1000);
            witchEffect.Parameters["light2"].SetValue(light2);
            witchEffect.Parameters["skyLightDir"].SetValue(new Vector3(-2, 1, -1));
            witchEffect.Parameters["light2Range"].SetValue(500);
            witchEffect.Parameters["light1Strength"].SetValue(randLight1 * .5f + .5f);
            witchEffect.Parameters["light2Strength"].SetValue(randLight2 * .5f + .5f);
            witchEffect.Parameters["Bones"].SetValue(witchAnim.GetSkinTransforms());
            //draw the animated witch
            witch.Meshes[0].Draw();

            //draw the eyes
            //each eye flickers on and off on its own random timer
            for (int i = 0; i < eyes.Meshes.Count; ++i)
            {
                eyeTimer[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (eyeTimer[i] < 0)
                {
                    eyeTimer[i] = rand.Next(4, 7);
                    eyeOn[i] = !eyeOn[i];
                }
                if (eyeOn[i] == false)
                    continue;
                //self illum redefinition
                ((BasicEffect)eyes.Meshes[i].MeshParts[0].Effect).Texture = eyeTex;
                ((BasicEffect)eyes.Meshes[i].MeshParts[0].Effect).TextureEnabled = true;
                ((BasicEffect)eyes.Meshes[i].MeshParts[0].Effect).World = eyes.Meshes[i].ParentBone.Transform  * Matrix.CreateRotationY(3.14f);
                ((BasicEffect)eyes.Meshes[i].MeshParts[0].Effect).View = Game1.game.camera.View;
                ((BasicEffect)eyes.Meshes[i].MeshParts[0].Effect).Projection = Game1.game.camera.Projection;
                eyes.Meshes[i].Draw();
            }
            //set to cull state to none so both faces of the transparent geometry are drawn
            Game1.game.GraphicsDevice.RenderState.CullMode = CullMode.None;

            //draw mask
            Game1.game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            Game1.game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            Game1.game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            transparentEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            transparentEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            transparentEffect.Parameters["EyePos"].SetValue(Game1.game.camera.Position);
            transparentEffect.Parameters["light1"].SetValue(light1);
            transparentEffect.Parameters["light1Range"].SetValue(1000);
            transparentEffect.Parameters["light2"].SetValue(light2);
            transparentEffect.Parameters["skyLightDir"].SetValue(new Vector3(-2, 1, -1));
            transparentEffect.Parameters["light2Range"].SetValue(500);
            transparentEffect.Parameters["light1Strength"].SetValue(randLight1 * .5f + .5f);
            transparentEffect.Parameters["light2Strength"].SetValue(randLight2 * .5f + .5f);
            for (int i = 0; i < transparent.Count; ++i)
            {
                transparentEffect.Parameters["World"].SetValue(Matrix.CreateTranslation(new Vector3(0, 0, -.35f)) * transparent[i].mesh.ParentBone.Transform * Matrix.CreateRotationY(3.14f));
                Game1.game.GraphicsDevice.Textures[0] = transparent[i].texture;
                transparent[i].mesh.Draw();
            }

            //cauldron glow, additive rendering
            Game1.game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            Game1.game.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            glowEffect.Parameters["World"].SetValue(cauldron.Meshes[0].ParentBone.Transform * Matrix.CreateRotationY(3.14f));
            glowEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            glowEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            glowEffect.Parameters["time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            glowEffect.Parameters["color"].SetValue(new Vector4(0, .5f, 0, 1f));
            glowEffect.Parameters["EyePos"].SetValue(Game1.game.camera.Position);
            cauldron.Meshes[0].Draw(); 

            //and draw fire that constantly cycles up with time; rising flame like affect because of the way flames work
            fireEffect.Parameters["World"].SetValue(fire.Meshes[0].ParentBone.Transform * Matrix.CreateRotationY(3.14f));
            fireEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            fireEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            fireEffect.Parameters["time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds * 3f);
            fireEffect.Parameters["color"].SetValue(new Vector4(1, .5f, 0, 1f));
            Game1.game.GraphicsDevice.Textures[0] = fireTex;
            fire.Meshes[0].Draw();

            //back to  regularly scheduled draw methods
            Game1.game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            Game1.game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;


            Game1.game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            Game1.game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            Game1.game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            //draw fog last
            //set effect parameters
            fogEffect.Parameters["View"].SetValue(Game1.game.camera.View);
            fogEffect.Parameters["Projection"].SetValue(Game1.game.camera.Projection);
            //set the time parameter for post texture scrolling
            fogEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            //disable the depth buffer writes for improved alpha rendering
            Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            for (int i = 0; i < fogDistance.Count; ++i)
            {
                //get Polar system positioning from first dimension giving distance and second dimension starting height
                Vector3 pos = new Vector3((float)Math.Cos(fogRotation[i]) * fogDistance[i].X, (float)Math.Sin(fogRotation[i]) * fogDistance[i].X, fogDistance[i].Y);
                //loop texture patterns every 3
                if (i % 3 == 0)
                    Game1.game.GraphicsDevice.Textures[0] = fog1;
                else if (i % 3 == 1)
                    Game1.game.GraphicsDevice.Textures[0] = fog2;
                else if (i % 3 == 2)
                    Game1.game.GraphicsDevice.Textures[0] = fog3;
                //spin them as they rotate about the witch/caudron area. Set proper transform, and texture
                fogEffect.Parameters["World"].SetValue(Matrix.CreateScale(2) * Matrix.CreateRotationZ(fogRotation[i] * 10) * Matrix.CreateTranslation(pos) * fog.Meshes[0].ParentBone.Transform);
                fog.Meshes[0].Draw();
            }
            Game1.game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;


            //draw pumpkin in it's very ownly special way from the pumpkin room
            //made the method a public override in the pumpkin class so this would work dandy with a world transform for dof
            //hiding the pumpkin at a distance
            Game1.game.pumpkin.DrawSimple(gameTime, Matrix.Identity);

            //reset the render target and draw the dof
            Game1.game.GraphicsDevice.SetRenderTarget(0, null);
            Game1.game.GraphicsDevice.SetRenderTarget(1, null);
            Game1.game.dof.Draw(gameTime, 2f);
            
        }
    }
}
