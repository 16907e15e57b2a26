/*
 * Draws the wooden display stand model with a lit material. The constructor loads the model, its
 * wood texture, a lookup texture and the effects once. Each Draw call then pushes the current
 * camera matrices and two fixed lights into the effect and draws every mesh. Draw reads
 * game.camera, so the camera must already be set for the frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PumpkinCarving
{
    public class Stand
    {
        private Model stand;
        private Texture2D brdf, standWood;
        private Effect brdfEffect;
        private Effect brdfBEffect;

        Game1 game;
        public Stand(Game1 g)
        {
            game = g;
            stand = game.Content.Load<Model>("stand");
            brdf = game.Content.Load<Texture2D>("stand_brdf");
            brdfEffect = game.Content.Load<Effect>("BRDFEffect");
            brdfBEffect = game.Content.Load<Effect>("BRDFEffectB");
            standWood = game.Content.Load<Texture2D>("stand_wood");
        }

        public void Draw()
        {
            // View, projection and eye position are copied from the shared camera on every call,
            // so the stand follows any camera change without extra wiring.
            brdfBEffect.Parameters["View"].SetValue(game.camera.View);
            brdfBEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            brdfBEffect.Parameters["EyePos"].SetValue(game.camera.Position);
            brdfBEffect.Parameters["light1"].SetValue(new Vector3(-1f, 1, .6f));
            brdfBEffect.Parameters["light2"].SetValue(new Vector3(.7f, -5f, .2f));
            brdfBEffect.Parameters["light1Strength"].SetValue(1);
            brdfBEffect.Parameters["light2Strength"].SetValue(0.6f);
            brdfBEffect.Parameters["brdfScale"].SetValue(0.3f);
            brdfBEffect.Parameters["specStrength"].SetValue(0.6f);

            // The two textures are bound on the device slots rather than through effect
            // parameters, so they must stay in slots 0 and 1.
            game.GraphicsDevice.Textures[0] = standWood;
            game.GraphicsDevice.Textures[1] = brdf;

            for (int m = 0; m < stand.Meshes.Count; m++)
            {
                // Each mesh uses its own parent bone transform as World, and the effect is
                // reassigned to the first mesh part on every draw.
                brdfBEffect.Parameters["World"].SetValue(stand.Meshes[m].ParentBone.Transform);
                stand.Meshes[m].MeshParts[0].Effect = brdfBEffect;
                stand.Meshes[m].Draw();
            }
        }
    }
}
