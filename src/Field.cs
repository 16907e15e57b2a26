/*
 * Builds and draws a night field scene. The constructor loads the skybox, field, scarecrow cloth
 * and cornstalk models, keeps each mesh's imported texture, and swaps in custom shader effects.
 * Draw renders the meshes in a fixed order with the same lighting values for each pass. Update
 * only advances the owned GhostVortex, which Draw renders after the static geometry and before the
 * game's pumpkin at the identity transform. Camera view and projection are read from the game on
 * every Draw, so Field keeps no camera state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PumpkinCarving
{
    public class Field
    {
        Model skybox;
        /// <summary>
        /// Each entry pairs a mesh with the texture its imported BasicEffect carried, because that
        /// effect is replaced and its texture would otherwise no longer be reachable.
        /// </summary>
        List<MeshTexture> field, fieldAlpha, scarecrowCloth, cornstalks;
        Effect fieldEffect, scarecrowEffect, skyboxEffect, cornEffect;
        Texture2D scarecrowDiffuse, scarecrowNormal, fieldBRDF, nightSky;
        Game1 game;
        GhostVortex vortex;
        
        public Field(Game1 g)
        {
            game = g;

            Model fields = game.Content.Load<Model>("field");
            Model fieldsAlpha = game.Content.Load<Model>("fieldAlpha");
            Model scarecrow = game.Content.Load<Model>("scarecrowCloth");
            Model corn = game.Content.Load<Model>("cornstalks");
      
            skybox = game.Content.Load<Model>("skybox");

            scarecrowEffect = game.Content.Load<Effect>("BRDFEffect");
            fieldEffect = game.Content.Load<Effect>("BRDFEffectB");
            skyboxEffect = game.Content.Load<Effect>("SelfIllumEffect");
            cornEffect = game.Content.Load<Effect>("WindyEffect");
            
            // Only the first part of the first skybox mesh gets the self-illuminated effect, and
            // Draw draws only that mesh.
            skybox.Meshes[0].MeshParts[0].Effect = skyboxEffect;
            
            field = new List<MeshTexture>();
            fieldAlpha = new List<MeshTexture>();
            scarecrowCloth = new List<MeshTexture>();
            // The texture must be read while the part still holds its imported BasicEffect; once
            // the following loop swaps the effect, the same cast would throw an
            // InvalidCastException. Only MeshParts[0] of each mesh is read and replaced, so any
            // further parts keep their imported effect.
            foreach (ModelMesh m in fields.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                field.Add(mt);
            }
            for (int i = 0; i < field.Count; i++)
            {
                field[i].mesh.MeshParts[0].Effect = fieldEffect;
            }

            foreach (ModelMesh m in fieldsAlpha.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                fieldAlpha.Add(mt);
            }
            for (int i = 0; i < fieldAlpha.Count; i++)
            {
                fieldAlpha[i].mesh.MeshParts[0].Effect = fieldEffect;
            }

            // Same capture-then-swap order as above, with the scarecrow shader that also reads a
            // normal map.
            foreach (ModelMesh m in scarecrow.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                scarecrowCloth.Add(mt);
            }
            for (int i = 0; i < scarecrowCloth.Count; i++)
            {
                scarecrowCloth[i].mesh.MeshParts[0].Effect = scarecrowEffect;
            }

            cornstalks = new List<MeshTexture>();
            // Cornstalks get the wind shader, which Draw feeds with elapsed time.
            foreach (ModelMesh m in corn.Meshes)
            {
                MeshTexture mt = new MeshTexture();
                mt.mesh = m;
                mt.texture = ((BasicEffect)m.MeshParts[0].Effect).Texture;
                cornstalks.Add(mt);
            }
            for (int i = 0; i < cornstalks.Count; i++)
            {
                cornstalks[i].mesh.MeshParts[0].Effect = cornEffect;
            }
                        
            scarecrowDiffuse = game.Content.Load<Texture2D>("scarecrow_diffuse");
            scarecrowNormal = game.Content.Load<Texture2D>("scarecrow_normal");
            fieldBRDF = game.Content.Load<Texture2D>("fieldBRDF");

            nightSky = game.Content.Load<Texture2D>("nightSky");

            vortex = new GhostVortex(game);
        }

        public void Update(GameTime gametime)
        {
            vortex.Update(gametime);
        }

        public void Draw(GameTime gameTime)
        {
            // Culling is off for the skybox, field and corn so both faces of their polygons
            // render; depth testing stays on so nearer surfaces hide farther ones.
            game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            game.GraphicsDevice.RenderState.CullMode = CullMode.None;
            
            skyboxEffect.Parameters["World"].SetValue(skybox.Meshes[0].ParentBone.Transform);
            skyboxEffect.Parameters["View"].SetValue(game.camera.View);
            skyboxEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            // Slot 0 carries the diffuse texture in every pass; each loop below rebinds it per
            // mesh.
            game.GraphicsDevice.Textures[0] = nightSky;
            skybox.Meshes[0].Draw();

            // Field, corn and scarecrow all get the same lights: light1 at strength 1.0 and a
            // dimmer light2 from below at 0.2, with brdfScale 0.25.
            fieldEffect.Parameters["View"].SetValue(game.camera.View);
            fieldEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            fieldEffect.Parameters["light1"].SetValue(new Vector3(-1.0f, 1.0f, 0.6f));
            fieldEffect.Parameters["light2"].SetValue(new Vector3(0.7f, -1.0f, 0.2f));
            fieldEffect.Parameters["light1Strength"].SetValue(1.0f);
            fieldEffect.Parameters["light2Strength"].SetValue(0.2f);
            fieldEffect.Parameters["brdfScale"].SetValue(0.25f);
            // Slot 1 holds the BRDF lookup texture for the whole field pass.
            game.GraphicsDevice.Textures[1] = fieldBRDF;

            for (int i = 0; i < field.Count; i++)
            {
                fieldEffect.Parameters["World"].SetValue(field[i].mesh.ParentBone.Transform);
                // CommitChanges pushes the per-mesh World matrix to the effect before the mesh is
                // drawn.
                fieldEffect.CommitChanges();
                game.GraphicsDevice.Textures[0] = field[i].texture;
                field[i].mesh.Draw();
            }

            cornEffect.Parameters["View"].SetValue(game.camera.View);
            cornEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            cornEffect.Parameters["light1"].SetValue(new Vector3(-1.0f, 1.0f, 0.6f));
            cornEffect.Parameters["light2"].SetValue(new Vector3(0.7f, -1.0f, 0.2f));
            cornEffect.Parameters["light1Strength"].SetValue(1.0f);
            cornEffect.Parameters["light2Strength"].SetValue(0.2f);
            cornEffect.Parameters["brdfScale"].SetValue(0.25f);
            // Time is total elapsed game seconds as a float, so the sway phase keeps advancing
            // from game start; 90.5 seconds in sets Time to 90.5.
            cornEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            cornEffect.Parameters["windScale"].SetValue(0.004f);
            cornEffect.Parameters["windStrength"].SetValue(20);
            for (int i = 0; i < cornstalks.Count; i++)
            {
                cornEffect.Parameters["World"].SetValue(cornstalks[i].mesh.ParentBone.Transform);
                cornEffect.CommitChanges();
                game.GraphicsDevice.Textures[0] = cornstalks[i].texture;
                cornstalks[i].mesh.Draw();
            }

            // Back-face culling is turned on only here and stays on afterwards, so the vortex and
            // pumpkin drawn below inherit CullCounterClockwiseFace until the next Draw resets it.
            game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            scarecrowEffect.Parameters["View"].SetValue(game.camera.View);
            scarecrowEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            scarecrowEffect.Parameters["light1"].SetValue(new Vector3(-1.0f, 1.0f, 0.6f));
            scarecrowEffect.Parameters["light2"].SetValue(new Vector3(0.7f, -1.0f, 0.2f));
            scarecrowEffect.Parameters["light1Strength"].SetValue(1.0f);
            scarecrowEffect.Parameters["light2Strength"].SetValue(0.2f);
            scarecrowEffect.Parameters["brdfScale"].SetValue(0.25f);            
            // The scarecrow shader reads four slots: 0 and 3 both get the mesh's own texture, 1
            // the normal map and 2 the BRDF lookup shared with the field.
            game.GraphicsDevice.Textures[1] = scarecrowNormal;
            game.GraphicsDevice.Textures[2] = fieldBRDF;
            
            for (int i = 0; i < scarecrowCloth.Count; i++)
            {
                scarecrowEffect.Parameters["World"].SetValue(scarecrowCloth[i].mesh.ParentBone.Transform);
                game.GraphicsDevice.Textures[0] = scarecrowCloth[i].texture;
                game.GraphicsDevice.Textures[3] = scarecrowCloth[i].texture;
                scarecrowCloth[i].mesh.Draw();
            }
            // The vortex and pumpkin draw last, over the finished scene, with depth testing still
            // on.
            vortex.Draw(gameTime);
            game.pumpkin.DrawSimple(gameTime, Matrix.Identity);
        }
    }
}
