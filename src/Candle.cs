/*
 * Draws a wax candle and an animated flame at a world matrix the caller gives. The wax uses its
 * own shader, lit by the pumpkin's candle strength. The flame is added on top with additive
 * blending and is driven by total game time.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace PumpkinCarving
{
    class Candle
    {
        Model candle;
        Model flame;

        Texture2D candleTexture;
        Texture2D flameBRDF;

        Effect waxEffect;
        Effect flameEffect;

        Game1 game;

        public Candle(Game1 g)
        {
            game = g;
            candle = game.Content.Load<Model>("candleBase");
            flame = game.Content.Load<Model>("candleFlame");

            candleTexture = game.Content.Load<Texture2D>("candle");
            
            waxEffect = game.Content.Load<Effect>("WaxEffect");
            flameEffect = game.Content.Load<Effect>("FlameEffect");

            candle.Meshes[0].MeshParts[0].Effect = waxEffect;
            flame.Meshes[0].MeshParts[0].Effect = flameEffect;

            flameBRDF = game.Content.Load<Texture2D>("flameBRDF");
        }

        public void Draw(GameTime gameTime, Matrix worldMat)
        {

            // The mesh's own bone transform applies first, then the caller's placement.
            waxEffect.Parameters["World"].SetValue(candle.Meshes[0].ParentBone.Transform * worldMat);
            waxEffect.Parameters["View"].SetValue(game.camera.View);
            waxEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            waxEffect.Parameters["CandleStrength"].SetValue(game.pumpkin.candleStrength);
            game.GraphicsDevice.Textures[0] = candleTexture;
            // Commit pushes the parameters set above before the mesh draws.
            waxEffect.CommitChanges();
            candle.Meshes[0].Draw();

			// One/One blending adds the flame's colour to what is already drawn, so it can only
			// brighten. This state stays enabled when Draw returns.
			game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			game.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			game.GraphicsDevice.RenderState.SourceBlend = Blend.One;

            // When useScene is 1, the flame is drawn at 0.05 strength instead of 1.
            if (game.useScene == 1)
            {
                flameEffect.Parameters["strength"].SetValue(0.05f);
            }
            else
            {
                flameEffect.Parameters["strength"].SetValue(1f);
            }
            flameEffect.Parameters["World"].SetValue(flame.Meshes[0].ParentBone.Transform * worldMat);
            flameEffect.Parameters["View"].SetValue(game.camera.View);
            flameEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            flameEffect.Parameters["EyePos"].SetValue(game.camera.Position);
            // Total seconds rather than elapsed time, so the flame animation keeps going across
            // frames without stored state.
            flameEffect.Parameters["Time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            game.GraphicsDevice.Textures[0] = flameBRDF;
            flameEffect.CommitChanges();
            flame.Meshes[0].Draw();
        }
    }
}
