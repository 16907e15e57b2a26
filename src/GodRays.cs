/*
 * Draws a light-shaft pass over the finished frame. The world point (0, 50, 0) is projected to
 * screen coordinates, the back buffer is copied into a texture, and that texture is redrawn full
 * screen through the loaded effect, with the point's screen position passed as lightPosition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PumpkinCarving
{
    public class GodRays
    {
        private Effect effect;
        private ResolveTexture2D backBuffer;
        public Vector3 lightPos;
        private Game1 game;
        public GodRays(Game1 g)
        {
            game = g;
            //load effect
            effect = game.Content.Load<Effect>("GodRayEffect");
            //create resolve
            backBuffer = new ResolveTexture2D(game.GraphicsDevice, 1280, 720, 1, SurfaceFormat.Color);
        }

        public void Draw()
        {
            //make screen space position of point
            Vector4 posInScreen = new Vector4(0,50,0,1);
            posInScreen = Vector4.Transform(posInScreen, game.camera.View);
            // Projecting and then dividing by W gives device coordinates in the range -1 to 1.
            posInScreen = Vector4.Transform(posInScreen, game.camera.Projection);
            //divide by w
            posInScreen /= posInScreen.W;
            //set resolve
            game.GraphicsDevice.ResolveBackBuffer(backBuffer);
            //begin shader passes
            game.spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();
            effect.Techniques[0].Passes[0].Begin();
            //convert to 0-1 value and set shader params
            posInScreen.X = posInScreen.X * .5f + .5f;
            // Together with the X line, this maps -1..1 to 0..1, so -1 becomes 0 and 0 becomes
            // 0.5.
            posInScreen.Y = posInScreen.Y * .5f + .5f;
            effect.Parameters["lightPosition"].SetValue(new Vector2(posInScreen.X, posInScreen.Y));
            //draw full screen quad with source input image
            game.spriteBatch.Draw(backBuffer, Vector2.Zero, Color.White);
            // In Immediate mode the batch sets its own shaders at Begin, so the effect pass begun
            // after it is the one that draws the sprite; the pass ends after End.
            game.spriteBatch.End();
            //end pass
            effect.Techniques[0].Passes[0].End();
            effect.End();
        }
    }
}
