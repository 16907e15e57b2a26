/*
 * Runs the pause overlay that is drawn over the frozen carving scene. Setting Enable only starts a
 * fade, and Update then moves alpha by 0.05 per call while it reads the pad, moves the selection
 * and acts on A or B. Input is edge-detected against game.lastGamepadState, so the game must
 * refresh that state after this Update runs. Draw first copies the current back buffer, so it must
 * run after the scene has been drawn. It then draws that copy through movieEffect, followed by the
 * backdrop, the four buttons and two credit lines, all faded by the same alpha.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace PumpkinCarving
{
    public class IngameMenu
    {
        private Texture2D backdrop, noise;
        /// <summary>
        /// Overlay opacity from 0 to 1, shared by the scene filter, the backdrop and the credit
        /// text.
        /// </summary>
        public float alpha;
        /// <summary>
        /// Fade direction flags set by Enable. After any change of state, at most one of them is
        /// true.
        /// </summary>
        public bool fadeIn, fadeOut;
        /// <summary>
        /// The selected row runs from 0 to menusMax. Row 0 resumes, 1 goes to the main menu, 2
        /// toggles sound and 3 toggles music.
        /// </summary>
        private int menuItem;
        public bool enabled;
        private SpriteFont font, fontSmall;
        private Color fontColor, highlightcolor;
        Random rand = new Random();

        private Effect movieEffect;
        /// <summary>
        /// Sized to the back buffer once at construction, so it must match the size the device has
        /// when Draw runs.
        /// </summary>
        ResolveTexture2D backBuffer;

        /// <summary>
        /// This is the index of the last row, not the row count, so there are four selectable rows.
        /// </summary>
        private int menusMax = 3;
        /// <summary>
        /// buttonsN and buttonsH hold the normal and highlighted images, indexed by row.
        /// </summary>
        private List<Texture2D> buttonsN = new List<Texture2D>();
        private List<Texture2D> buttonsH = new List<Texture2D>();
        /// <summary>
        /// Holds the "on" images in pairs of normal then highlighted: sound at 0 and 1, music at 2
        /// and 3.
        /// </summary>
        private List<Texture2D> buttonsOn = new List<Texture2D>();

        private Game1 game;
        public IngameMenu(Game1 g)
        {
            game = g;
            backdrop = game.Content.Load<Texture2D>("menuBG");
            noise = game.Content.Load<Texture2D>("noise");
            font = game.Content.Load<SpriteFont>("GypsyCurse");
            fontSmall = game.Content.Load<SpriteFont>("GypsyCurseSmall");
            movieEffect = game.Content.Load<Effect>("movieEffect");

            alpha = 0;
            fontColor = new Color(0.988f, 0.796f, 0.489f, 1f);
            highlightcolor = new Color(1f, 0.91f, 0.757f, 1f);

            backBuffer = new ResolveTexture2D(game.GraphicsDevice, game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                              game.GraphicsDevice.PresentationParameters.BackBufferHeight, 1, game.GraphicsDevice.PresentationParameters.BackBufferFormat);


            buttonsN.Add(game.Content.Load<Texture2D>("returnCarving_n"));
            buttonsN.Add(game.Content.Load<Texture2D>("returnMain2_n"));
            buttonsN.Add(game.Content.Load<Texture2D>("soundOff2_n"));
            buttonsN.Add(game.Content.Load<Texture2D>("musicOff2_n"));

            buttonsH.Add(game.Content.Load<Texture2D>("returnCarving_h"));
            buttonsH.Add(game.Content.Load<Texture2D>("returnMain2_h"));
            buttonsH.Add(game.Content.Load<Texture2D>("soundOff2_h"));
            buttonsH.Add(game.Content.Load<Texture2D>("musicOff2_h"));

            buttonsOn.Add(game.Content.Load<Texture2D>("soundOn2_n"));
            buttonsOn.Add(game.Content.Load<Texture2D>("soundOn2_h"));
            buttonsOn.Add(game.Content.Load<Texture2D>("musicOn2_n"));
            buttonsOn.Add(game.Content.Load<Texture2D>("musicOn2_h"));
        }

        public bool Enable
        {
            get { return enabled; }
            // Only a real change of state starts a fade, so setting the same value twice leaves
            // the fade flags alone. The selection always resets to row 0.
            set
            {
                if (!value && enabled)
                {
                    fadeIn = false;
                    fadeOut = true;
                }
                else
                {
                    if (value && !enabled)
                    {
                        fadeIn = true;
                        fadeOut = false;
                    }
                }
                enabled = value;
                menuItem = 0;
            }
        }


        public void Update()
        {
            // Each step is 0.05, so a full fade takes 20 updates. The clamp keeps alpha at exactly
            // 1 or 0, because float steps of 0.05 do not land on the ends exactly.
            if (fadeIn && alpha < 1.0f)
            {
                alpha += 0.05f;
                if (alpha > 1)
                {
                    alpha = 1;
                }
            }
            else if (fadeOut && alpha > 0)
            {
                alpha -= 0.05f;
                if (alpha < 0)
                {
                    alpha = 0;
                }

            }

            // The move only counts when the button was released on the previous frame, so holding
            // the D-pad moves the selection once.
            if (GamePad.GetState(game.playerIndex).DPad.Up == ButtonState.Pressed &&
                game.lastGamepadState.DPad.Up == ButtonState.Released)
            {
                menuItem--;
            }
            else if (GamePad.GetState(game.playerIndex).DPad.Down == ButtonState.Pressed)
            {
                if (game.lastGamepadState.DPad.Down == ButtonState.Released)
                {
                    menuItem++;
                }
            }
            // Thumbstick input is checked on its own, so it can add to a D-pad move in the same
            // frame.
            if (game.CheckThumbstickDir(ThumbstickDir.Up, (int)game.playerIndex))
            {
                menuItem--;
            }
            if (game.CheckThumbstickDir(ThumbstickDir.Down, (int)game.playerIndex))
            {
                menuItem++;
            }

            // The selection wraps around. Moving down from row 3 goes to 0, and moving up from 0
            // goes to 3.
            if (menuItem > menusMax)
            {
                menuItem = 0;
            }
            else if (menuItem < 0)
            {
                menuItem = menusMax;
            }


            if (GamePad.GetState(game.playerIndex).Buttons.A == ButtonState.Pressed &&
                game.lastGamepadState.Buttons.A == ButtonState.Released)
            {
                AudioManager.playButton();
            // Resuming restores the polar carving camera and closes the overlay with a fade-out.
            if (menuItem == 0)
            {
                Enable = false;
                game.guiMode = GuiMode.Carve;
                game.showIngame = false;
                game.camera.PolarCamera = true;
                AudioManager.playTransition();
                game.setCarveCamera();
            }
            else if (menuItem == 1)
            {
                // The camera is moved to the main-menu position before the main menu is enabled,
                // which starts that menu's own fade-in.
                Enable = false;
                game.guiMode = GuiMode.MainMenu;
                game.camera.Position = new Vector3(0, 4, 100);
                game.showIngame = false;
                AudioManager.playTransition();

                    game.mainMenu.Enable = true;
                }
                else if (menuItem == 2)
                {
                    // Only the flag changes. Draw reads it to pick the on or off image for this
                    // row.
                    game.soundOn = !game.soundOn;
                }
                else if (menuItem == 3)
                {
                    game.musicOn = !game.musicOn;

                    // Music is muted or restored through the audio manager's volume, 0 or 1.
                    if (game.musicOn)
                    {
                        AudioManager.audioManager.SetVolume(1);
                    }
                    else
                    {
                        AudioManager.audioManager.SetVolume(0);
                    }
                }
            }
            

            // B closes the overlay but leaves guiMode as it is.
            if (GamePad.GetState(game.playerIndex).Buttons.B == ButtonState.Pressed)
            {
                if (game.lastGamepadState.Buttons.B == ButtonState.Released)
                {
                    AudioManager.playButton();
                    game.showIngame = false;
                    Enable = false;
                }
            }

        }

        public void Draw()
        {
            // Copies whatever has been drawn so far this frame, which becomes the background shown
            // behind the menu.
            game.GraphicsDevice.ResolveBackBuffer(backBuffer);
            // The batch is immediate, so it sets its own shaders at Begin and the movieEffect pass
            // begun after it sends the scene copy through that effect.
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            movieEffect.Begin();
            movieEffect.Techniques[0].Passes[0].Begin();
            movieEffect.Parameters["Alpha"].SetValue(alpha);
            // A new value every frame, found as the quotient of two random integers, so it is not
            // limited to 0 to 1.
            movieEffect.Parameters["Random"].SetValue((float)rand.Next() / rand.Next());
            movieEffect.CommitChanges();

            // Slot 0 holds the sprite's own texture, so the noise texture goes in slot 1 for the
            // effect.
            game.GraphicsDevice.Textures[1] = noise;

            game.spriteBatch.Draw(backBuffer, new Vector2(0, 0), Color.White);
            game.spriteBatch.End();

            movieEffect.Techniques[0].Passes[0].End();
            movieEffect.End();

            // A second, plain batch draws the overlay with ordinary alpha blending.
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            game.spriteBatch.Draw(backdrop, Vector2.Zero,
                        new Color(1f, 1f, 1f, alpha));

            // Only the alpha byte changes. For example, alpha 0.5 gives (byte)127.5, which is 127.
            fontColor.A = (byte)(alpha * 255f);
            highlightcolor.A = (byte)(alpha * 255f);

            // Rows are centred at x 640 and y = 290 + 70 * i, which gives 290, 360, 430 and 500.
            float y = 290;
            float h = 70;
            for (int i = 0; i < buttonsN.Count; i++)
            {
                // The sound and music rows show the "on" image while their setting is on, and the
                // off image otherwise.
                if (i == 2 || i == 3)
                {
                    if ((game.soundOn && i == 2) || (game.musicOn && i == 3))
                    {
                        int add = 0;
                        // The offset moves to the music pair. For example, row 3 selected with
                        // music on draws buttonsOn[1 + 2], which is buttonsOn[3].
                        if (i == 3)
                        {
                            add = 2;
                        }
                        if (menuItem == i)
                        {
                            // The origin is half the texture size, so the position is the button's
                            // centre.
                            game.spriteBatch.Draw(buttonsOn[1 + add], new Vector2(640, y + h * i), null, Color.White, 0, new Vector2(buttonsOn[1 + add].Width * .5f, buttonsOn[1 + add].Height * .5f), 1, SpriteEffects.None, 1);
                        }
                        else
                        {
                            game.spriteBatch.Draw(buttonsOn[0 + add], new Vector2(640, y + h * i), null, Color.White, 0, new Vector2(buttonsOn[0 + add].Width * .5f, buttonsOn[0 + add].Height * .5f), 1, SpriteEffects.None, 1);
                        }
                    }
                    else
                    {
                        if (menuItem == i)
                        {
                            game.spriteBatch.Draw(buttonsH[i], new Vector2(640, y + h * i), null, Color.White, 0, new Vector2(buttonsH[i].Width * .5f, buttonsH[i].Height * .5f), 1, SpriteEffects.None, 1);
                        }
                        else
                        {
                            game.spriteBatch.Draw(buttonsN[i], new Vector2(640, y + h * i), null, Color.White, 0, new Vector2(buttonsN[i].Width * .5f, buttonsN[i].Height * .5f), 1, SpriteEffects.None, 1);
                        }
                    }
                }
                else
                {
                    if (menuItem == i)
                    {
                        game.spriteBatch.Draw(buttonsH[i], new Vector2(640, y + h * i), null, Color.White, 0, new Vector2(buttonsH[i].Width * .5f, buttonsH[i].Height * .5f), 1, SpriteEffects.None, 1);
                    }
                    else
                    {
                        game.spriteBatch.Draw(buttonsN[i], new Vector2(640, y + h * i), null, Color.White, 0, new Vector2(buttonsN[i].Width * .5f, buttonsN[i].Height * .5f), 1, SpriteEffects.None, 1);
                    }
                }
            }

            // Each credit line is centred at x 640 by using half its measured size as the origin.
            game.spriteBatch.DrawString(fontSmall, "Art, Code, Bug Exorcisms: Sam Porter", new Vector2(640, 570), fontColor, 0, fontSmall.MeasureString("Art, Code, Bug Exorcisms: Sam Porter") * .5f, 1, SpriteEffects.None, 0);
            game.spriteBatch.DrawString(fontSmall, "Music: Alex Rowan", new Vector2(640, 605), fontColor, 0, fontSmall.MeasureString("Music: Alex Rowan") * .5f, 1, SpriteEffects.None, 0);

            game.spriteBatch.End();
        }

    }
}
