/*
 * Each Draw copies whatever the frame holds into sceneCopy and runs it through three effects in
 * turn, each pass drawn by drawThrough as one sprite over the whole target. The two half-size
 * targets take turns: extract writes brightTarget, the horizontal blur writes blurTarget, and the
 * vertical blur writes back into brightTarget, which the combine pass lays over the back buffer.
 * LoadContent must run before Draw, because it loads the effects and sizes the targets from the
 * back buffer as it is at that moment.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    //adds a glow to what the frame has drawn so far: the parts brighter than the threshold are
    //taken at half size, blurred across and then down, and laid back over the scene
    public class BloomComponent : DrawableGameComponent
    {
        /// <summary>
        /// Taps run from -7 to +7 around the centre, since 15 / 2 is 7 in integer division.
        /// </summary>
        const int blurTaps = 15;

        SpriteBatch spriteBatch;
        Effect extractEffect, blurEffect, combineEffect;
        ResolveTexture2D sceneCopy;
        /// <summary>
        /// Half the back buffer's size in each direction, reused every frame.
        /// </summary>
        RenderTarget2D brightTarget, blurTarget;
        int halfWidth, halfHeight;

        public BloomSettings Settings { get; set; }

        public BloomComponent(Game game)
            : base(game)
        {
            Settings = BloomSettings.PresetSettings[0];
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            extractEffect = Game.Content.Load<Effect>("BloomExtract");
            blurEffect = Game.Content.Load<Effect>("GaussianBlur");
            combineEffect = Game.Content.Load<Effect>("BloomCombine");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            sceneCopy = new ResolveTexture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
            halfWidth = pp.BackBufferWidth / 2;
            halfHeight = pp.BackBufferHeight / 2;
            brightTarget = new RenderTarget2D(GraphicsDevice, halfWidth, halfHeight, 1, pp.BackBufferFormat);
            blurTarget = new RenderTarget2D(GraphicsDevice, halfWidth, halfHeight, 1, pp.BackBufferFormat);
        }

        public override void Draw(GameTime gameTime)
        {
            // Only what was drawn before this component's Draw reaches the glow.
            GraphicsDevice.ResolveBackBuffer(sceneCopy);

            extractEffect.Parameters["BloomThreshold"].SetValue(Settings.bloomThreshold);
            drawThrough(sceneCopy, brightTarget, extractEffect);

            // One texel of the half-size target in texture coordinates: for a 1280-wide back
            // buffer, halfWidth is 640 and the taps step by 1/640.
            setBlur(new Vector2(1f / halfWidth, 0));
            drawThrough(brightTarget.GetTexture(), blurTarget, blurEffect);
            setBlur(new Vector2(0, 1f / halfHeight));
            // Reads blurTarget and writes brightTarget, so no pass reads the target it draws into.
            drawThrough(blurTarget.GetTexture(), brightTarget, blurEffect);

            combineEffect.Parameters["BloomIntensity"].SetValue(Settings.bloomIntensity);
            combineEffect.Parameters["BaseIntensity"].SetValue(Settings.baseIntensity);
            combineEffect.Parameters["BloomSaturation"].SetValue(Settings.bloomSaturation);
            combineEffect.Parameters["BaseSaturation"].SetValue(Settings.baseSaturation);
            // SpriteBatch binds the blurred glow to sampler 0, and the full-size scene goes to
            // sampler 1 for the combine effect to mix in.
            GraphicsDevice.Textures[1] = sceneCopy;
            // A null target draws to the back buffer.
            drawThrough(brightTarget.GetTexture(), null, combineEffect);
        }

        //weights of a normal curve over taps on either side of the centre, one texel apart, summing to one
        void setBlur(Vector2 texel)
        {
            float[] weights = new float[blurTaps];
            Vector2[] offsets = new Vector2[blurTaps];
            float sum = 0;
            for (int i = 0; i < blurTaps; i++)
            {
                int tap = i - blurTaps / 2;
                // The division is in float because its divisor is float. With the preset
                // blurAmount of 3, tap ±3 weighs exp(-9/18) ≈ 0.61 and tap ±7 weighs exp(-49/18) ≈
                // 0.066 before normalising.
                weights[i] = (float)Math.Exp(-tap * tap / (2 * Settings.blurAmount * Settings.blurAmount));
                offsets[i] = texel * tap;
                sum += weights[i];
            }
            for (int i = 0; i < blurTaps; i++)
            {
                // The weights now sum to one, so the blur spreads the glow without brightening or
                // darkening it.
                weights[i] /= sum;
            }
            blurEffect.Parameters["SampleWeights"].SetValue(weights);
            blurEffect.Parameters["SampleOffsets"].SetValue(offsets);
        }

        void drawThrough(Texture2D source, RenderTarget2D target, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(0, target);
            // Immediate mode with no blending lets the effect pass begun next replace
            // SpriteBatch's shader and overwrite the target.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();
            effect.Techniques[0].Passes[0].Begin();
            if (target == null)
            {
                // Rebuilds the full back-buffer size from the halves.
                spriteBatch.Draw(source, new Rectangle(0, 0, halfWidth * 2, halfHeight * 2), Color.White);
            }
            else
            {
                // On the extract pass this shrinks the full-size sceneCopy into the half-size
                // target.
                spriteBatch.Draw(source, new Rectangle(0, 0, halfWidth, halfHeight), Color.White);
            }
            spriteBatch.End();
            effect.Techniques[0].Passes[0].End();
            effect.End();
        }
    }
}
