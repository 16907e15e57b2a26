using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PumpkinCarving
{
    //depth of field: the scenes draw colour into colorRT and depth into depthRT, and Draw puts the
    //colour on the screen through its effect, blurred more the farther a pixel lies from the focus
    public class DoF
    {
        public RenderTarget2D colorRT, depthRT;
        Effect effect;
        Game1 game;

        public DoF(Game1 g)
        {
            game = g;
        }

        public void Initialize()
        {
            PresentationParameters pp = game.GraphicsDevice.PresentationParameters;
            colorRT = new RenderTarget2D(game.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
            depthRT = new RenderTarget2D(game.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Color);
            effect = game.Content.Load<Effect>("DoFEffect");
        }

        public void Draw(GameTime gameTime, float blurStrength)
        {
            game.GraphicsDevice.Textures[1] = depthRT.GetTexture();
            effect.Parameters["BlurStrength"].SetValue(blurStrength);
            effect.Parameters["PixelSize"].SetValue(new Vector2(1f / game.Resolution.X, 1f / game.Resolution.Y));

            game.spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            effect.Begin();
            effect.Techniques[0].Passes[0].Begin();
            game.spriteBatch.Draw(colorRT.GetTexture(), Vector2.Zero, Color.White);
            game.spriteBatch.End();
            effect.Techniques[0].Passes[0].End();
            effect.End();
        }
    }
}
