/*
 * Runs the in-game carve menu overlay, a vertical list of seven buttons: showoff, new pumpkin,
 * save, load, sound, music and return to main. Update first steps the fade alpha. It then reads
 * gamepad presses against game.lastGamepadState. The buy screen or the new-pumpkin confirmation,
 * when active, takes all input ahead of menu navigation and selection. Saving is asynchronous
 * through the Guide: finishSave filters the typed name and either saves or chains
 * finishSaveMessagebox for an overwrite prompt, handing the name over in tempName. Draw copies the
 * already rendered frame, redraws it through movieEffect at the fade alpha, and then draws the
 * buttons and any overlay on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PumpkinCarving
{
    /// <summary>
    /// State here is shared between Update, Draw and the Guide callbacks, and all game-wide effects
    /// go through the Game1 instance given to the constructor.
    /// </summary>
    public class CarveMenu
    {
        /// <summary>
        /// Full-screen image drawn behind the buttons, tinted by the fade alpha.
        /// </summary>
        Texture2D backdrop;
        /// <summary>
        /// Bound to texture slot 1 for movieEffect while the copied frame is drawn.
        /// </summary>
        Texture2D noise;
        /// <summary>
        /// Fade level from 0 to 1, moved 0.05 per Update and fed to the shader and the backdrop
        /// tint.
        /// </summary>
        public float alpha;
        public bool fadeIn, fadeOut, enabled;
        Random rand = new Random();
        Effect movieEffect;
        /// <summary>
        /// Copy target for the frame drawn before this menu, sized to the back buffer when the menu
        /// is built.
        /// </summary>
        ResolveTexture2D backBuffer;
        Game1 game;
        /// <summary>
        /// Selected entry, from 0 to menusMax, using the same order as the button lists.
        /// </summary>
        int menuItem;
        SpriteFont font, fontSmall;
        Color fontColor;
        Color highlightcolor;
        Color unavailableColor;
        /// <summary>
        /// Normal textures, indexed like menuItem; for sound and music these are the "off" images.
        /// </summary>
        List<Texture2D> buttons = new List<Texture2D>();
        List<Texture2D> buttonsHL = new List<Texture2D>();
        /// <summary>
        /// Disabled look; only save and load load their own _d textures, the rest repeat the normal
        /// ones.
        /// </summary>
        List<Texture2D> buttonsD = new List<Texture2D>();
        /// <summary>
        /// Holds sound on normal/highlight at 0 and 1, and music on normal/highlight at 2 and 3;
        /// Draw picks among them with an offset.
        /// </summary>
        List<Texture2D> buttonsOn = new List<Texture2D>();
        Texture2D startNew;
        /// <summary>
        /// While true, Update only handles the new-pumpkin confirmation and Draw overlays startNew.
        /// </summary>
        bool confirmNew;

        /// <summary>
        /// While true, Update only handles the trial buy screen and Draw shows buyText in place of
        /// the menu.
        /// </summary>
        bool showBuyScreen;
        Texture2D buyScreen;

        /// <summary>
        /// Carries the filtered name from finishSave to finishSaveMessagebox, because the message
        /// box callback gets no name of its own.
        /// </summary>
        string tempName;

        /// <summary>
        /// Highest menuItem; moving past either end wraps to the other end.
        /// </summary>
        int menusMax=6;
        /// <summary>
        /// The setter changes the fade flags only when the value actually changes, but it resets
        /// the selection to 0 on every set, even a repeated one.
        /// </summary>
        public bool Enable
        {
            get
            {
                return enabled;
            }
            set
            {
                if (!value && enabled)
                {
                    fadeIn = false;
                    fadeOut = true;
                }
                else if (value && !enabled)
                {
                    fadeIn = true;
                    fadeOut = false;
                }
                enabled = value;
                menuItem = 0;
            }
        }
        /// <summary>
        /// The order of the Add calls fixes which texture each menuItem index shows, so all four
        /// lists must keep that order.
        /// </summary>
        public CarveMenu(Game1 g)
        {
            game = g;
            backdrop = game.Content.Load<Texture2D>("menuBG");
            noise = game.Content.Load<Texture2D>("noise");
            font = game.Content.Load<SpriteFont>("GypsyCurse");
            fontSmall = game.Content.Load<SpriteFont>("GypsyCurseSmall");
            movieEffect = game.Content.Load<Effect>("movieEffect");

            alpha = 0;
            fontColor = new Color(.988f, .796f, .489f, 1);
            unavailableColor = new Color(.494f, .398f, .2445f, 1);
            highlightcolor = new Color(1, .91f, .757f, 1);
            // Width, height and format match the back buffer, so ResolveBackBuffer in Draw can
            // copy into it.
            backBuffer = new ResolveTexture2D(game.GraphicsDevice, game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                game.GraphicsDevice.PresentationParameters.BackBufferHeight, 1,
                game.GraphicsDevice.PresentationParameters.BackBufferFormat);

            buttons.Add(game.Content.Load<Texture2D>("showoff_n"));
            buttons.Add(game.Content.Load<Texture2D>("newPumpkin_n"));
            buttons.Add(game.Content.Load<Texture2D>("savePumpkin_n"));
            buttons.Add(game.Content.Load<Texture2D>("loadPumpkin_n"));
            buttons.Add(game.Content.Load<Texture2D>("soundOff_n"));
            buttons.Add(game.Content.Load<Texture2D>("musicOff_n"));
            buttons.Add(game.Content.Load<Texture2D>("returnMain_n"));

            buttonsHL.Add(game.Content.Load<Texture2D>("showoff_h"));
            buttonsHL.Add(game.Content.Load<Texture2D>("newPumpkin_h"));
            buttonsHL.Add(game.Content.Load<Texture2D>("savePumpkin_h"));
            buttonsHL.Add(game.Content.Load<Texture2D>("loadPumpkin_h"));
            buttonsHL.Add(game.Content.Load<Texture2D>("soundOff_h"));
            buttonsHL.Add(game.Content.Load<Texture2D>("musicOff_h"));
            buttonsHL.Add(game.Content.Load<Texture2D>("returnMain_h"));

            buttonsD.Add(game.Content.Load<Texture2D>("showoff_n"));
            buttonsD.Add(game.Content.Load<Texture2D>("newPumpkin_n"));
            buttonsD.Add(game.Content.Load<Texture2D>("savePumpkin_d"));
            buttonsD.Add(game.Content.Load<Texture2D>("loadPumpkin_d"));
            buttonsD.Add(game.Content.Load<Texture2D>("soundOff_n"));
            buttonsD.Add(game.Content.Load<Texture2D>("musicOff_n"));
            buttonsD.Add(game.Content.Load<Texture2D>("returnMain_n"));

            buttonsOn.Add(game.Content.Load<Texture2D>("soundOn_n"));
            buttonsOn.Add(game.Content.Load<Texture2D>("soundOn_h"));
            buttonsOn.Add(game.Content.Load<Texture2D>("musicOn_n"));
            buttonsOn.Add(game.Content.Load<Texture2D>("musicOn_h"));

            startNew = game.Content.Load<Texture2D>("startNewPumpkin");
            buyScreen = game.Content.Load<Texture2D>("buyText");
        }

        /// <summary>
        /// Callback for BeginShowKeyboardInput. A null result means the keyboard was cancelled, and
        /// the menu is closed without saving.
        /// </summary>
        public void finishSave(IAsyncResult result)
        {
            string name = Guide.EndShowKeyboardInput(result);
            if (name == null)
            {
                game.showCarveMenu = false;
                Enable = false;
            }
            else
            {
                //check if the string has any bad characters
                string val = name;
                // Rebuilds the name from only the characters this font can draw, so any character
                // the font lacks is dropped.
                name = "";
                for (int i = 0; i < val.Length; i++)
                {
                    if (font.Characters.Contains(val[i]) == true)
                        name += val[i];
                }
                // Caps the name at 30 characters; the file name is then the name plus ".crv".
                if (name.Length > 30)
                {
                    name = name.Substring(0, 30);
                }

                String tempFile = name + ".crv";//also max of 30 characters
                bool doesExist = false;
                // Linear scan of the game's known file names for an exact match of the new file
                // name.
                for (int i = 0; i < game.filenames.filenames.Count; i++)
                {
                    if (game.filenames.filenames[i].CompareTo(tempFile) == 0)
                        doesExist = true;
                }
                if (doesExist)//already exists, do a confirmation with a message box.
                {
                    List<string> buttons = new List<string>();
                    buttons.Add("Yes, Replace it.");
                    buttons.Add("No, Keep the old one");
                    // Stored for finishSaveMessagebox, which decides after the user answers.
                    tempName = name;
                    //wait for it to not display
                    while (Guide.IsVisible == true) { }
                    // Button 0, "Yes", is the default, and the user's answer arrives in
                    // finishSaveMessagebox.
                    Guide.BeginShowMessageBox("Carving Exists",
                        "A Carving with this name already exists. Do you want to replace it?",
                        buttons, 0, MessageBoxIcon.Warning, finishSaveMessagebox, null);
                }
                else
                {
                    // A name that filtering left empty gets a numbered default; with four known
                    // files it becomes "pumpkin4".
                    if (name == "")
                    {
                        name = "pumpkin" + game.filenames.filenames.Count.ToString();
                    }
                    game.cutter.Save(name, false);
                }
            }
        }

        /// <summary>
        /// The result is null when the box is dismissed, and null compared with 0 is false, so a
        /// dismissal counts as "No".
        /// </summary>
        public void finishSaveMessagebox(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);
            if (choice == 0)//pressed yes
            {
                // Same numbered default as in finishSave, for a name that filtering emptied.
                if (tempName == "")
                {
                    tempName = "pumpkin" + game.filenames.filenames.Count.ToString();
                }
                game.cutter.Save(tempName, false);
            }
            else
            {
                // Any answer but "Yes" closes the menu and leaves the existing carving untouched.
                game.showCarveMenu = false;
                Enable = false;
            }
        }

        /// <summary>
        /// Called once per frame. Each button check fires only on the frame a button is pressed
        /// while game.lastGamepadState still shows it released.
        /// </summary>
        public void Update()
        {
            // Starting from 0, about twenty calls bring alpha to 1, and the clamp absorbs float
            // overshoot; fading out is the mirror case.
            if (fadeIn && alpha < 1)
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

            // The buy screen takes all input: A opens the Marketplace and B dismisses it.
            if (showBuyScreen)
            {
                if (GamePad.GetState(game.playerIndex).Buttons.A == ButtonState.Pressed &&
                    game.lastGamepadState.Buttons.A == ButtonState.Released)
                {
                    AudioManager.playButton();
                    try
                    {
                        // ShowMarketplace throws GamerPrivilegeException when the profile may not
                        // buy, and the catch then raises game.showCantBuy instead.
                        Guide.ShowMarketplace(game.playerIndex);
                        this.showBuyScreen = false;
                    }
                    catch (GamerPrivilegeException)
                    {
                        game.showCantBuy = true;
                        this.showBuyScreen = false;
                    }

                }
                if (GamePad.GetState(game.playerIndex).Buttons.B == ButtonState.Pressed &&
                  game.lastGamepadState.Buttons.B == ButtonState.Released)
                {
                    AudioManager.playButton();
                    this.showBuyScreen = false;
                }
            }
            else if (this.confirmNew)
            {
                if (GamePad.GetState(game.playerIndex).Buttons.A == ButtonState.Pressed &&
                    game.lastGamepadState.Buttons.A == ButtonState.Released)
                {
                    AudioManager.playButton();
                    // Confirming replaces the cutter with a fresh one, closes the menu and
                    // re-triangulates the pumpkin with 0. B just returns to the menu.
                    game.cutter = new Cutter(game);
                    game.showCarveMenu = false;
                    this.confirmNew = false;
                    Enable = false;
                    game.pumpkin.Triangulate(0);
                }
                if (GamePad.GetState(game.playerIndex).Buttons.B == ButtonState.Pressed &&
                  game.lastGamepadState.Buttons.B == ButtonState.Released)
                {
                    AudioManager.playButton();
                    this.confirmNew = false;
                }
            }
            else
            {
                //Navigate menu items.
                if (GamePad.GetState(game.playerIndex).DPad.Up == ButtonState.Pressed &&
                    game.lastGamepadState.DPad.Up == ButtonState.Released)
                {
                    menuItem--;
                    // With no saved files, index 3 (load) is skipped, so Up from 4 lands on 2 and
                    // Down from 2 lands on 4.
                    if (menuItem == 3 && game.filenames.filenames.Count == 0)
                    {
                        menuItem--;
                    }
                }

                else if (GamePad.GetState(game.playerIndex).DPad.Down == ButtonState.Pressed &&
                    game.lastGamepadState.DPad.Down == ButtonState.Released)
                {
                    menuItem++;
                    if (menuItem == 3 && game.filenames.filenames.Count == 0)
                    {
                        menuItem++;
                    }
                }
                // The thumbstick checks are separate ifs from the d-pad, so a d-pad press and a
                // thumbstick flick in the same frame both move the selection.
                if (game.CheckThumbstickDir(ThumbstickDir.Up, (int)game.playerIndex))
                {
                    menuItem--;
                    if (menuItem == 3 && game.filenames.filenames.Count == 0)
                    {
                        menuItem--;
                    }
                }
                if (game.CheckThumbstickDir(ThumbstickDir.Down, (int)game.playerIndex))
                {
                    menuItem++;
                    if (menuItem == 3 && game.filenames.filenames.Count == 0)
                    {
                        menuItem++;
                    }
                }

                // Wrapping runs after the skip checks, for example Down from 6 gives 7 and becomes
                // 0, and Up from 0 gives -1 and becomes 6.
                if (menuItem > menusMax)
                {
                    menuItem = 0;
                }
                else if (menuItem < 0)
                {
                    menuItem = menusMax;
                }

                //Select a menu item when A is pressed
                if (GamePad.GetState(game.playerIndex).Buttons.A == ButtonState.Pressed &&
                    game.lastGamepadState.Buttons.A == ButtonState.Released &&
                    Guide.IsVisible == false)
                {
                    // The A check also needs Guide.IsVisible to be false, so the menu does not act
                    // while a keyboard or message box dialog is open.
                    AudioManager.playButton();
                    if (menuItem == 0)  //Startgame when showoff mode pressed
                    {
                        // Entry 0 works as a toggle: in showoff mode it returns to the main menu
                        // camera, and otherwise it enters showoff.
                        if (game.guiMode == GuiMode.Showoff)
                        {
                            Enable = false;
                            game.guiMode = GuiMode.MainMenu;
                            game.camera.Position = new Vector3(0, 4, 100);
                            AudioManager.playTransition();
                        }
                        else
                        {
                            Enable = false;
                            game.guiMode = GuiMode.Showoff;
                            game.showCarveMenu = false;
                            // rand.Next() is never negative, so the scene index is always 0, 1 or
                            // 2.
                            game.useScene = rand.Next()%3;
                            AudioManager.playTransition();
                        }
                    }
                    else if (menuItem == 1)//new pumpkin
                    {
                        confirmNew = true;
                    }
                    else if (menuItem == 2)//save
                    {
                        // In trial mode, save opens the buy screen instead of the name keyboard.
                        if (Guide.IsTrialMode == true)//show the buy menu
                        {
                            this.showBuyScreen = true;
                        }
                        else
                        {
                            // Returns at once; the typed name is handled in finishSave when the
                            // keyboard closes.
                            Guide.BeginShowKeyboardInput(game.playerIndex, "Enter Pumpkin Name", 
                                "Enter a Name for this Carving. 30 Characters Max.", "", finishSave, null);
                        }
                    }
                    else if (menuItem == 3 && game.filenames.filenames.Count > 0)//Load
                    {
                        // Loads the first known file into a new cutter and keeps the current one
                        // in game.backupCutter. game.currentLoad = 0 records which file index is
                        // shown.
                        Enable = false;
                        game.showLoading = true;
                        game.guiMode = GuiMode.Carve;

                        game.backupCutter = game.cutter;
                        game.cutter = new Cutter(game);
                        game.cutter.Load(game.filenames.filenames[0]);

                        game.currentLoad = 0;

                        game.showCarveMenu = false;
                    }
                    else if (menuItem == 4)//soundtoggle
                    {
                        // The sound and music toggles each flip their own flag and then set the
                        // same audioManager volume to 1 or 0 from that flag alone.
                        game.soundOn = !game.soundOn;
                        if (game.soundOn)
                        {
                            AudioManager.audioManager.SetVolume(1f);
                        }
                        else
                        {
                            AudioManager.audioManager.SetVolume(0f);
                        }
                    }
                    else if (menuItem == 5)//musictoggle
                    {
                        game.musicOn = !game.musicOn;
                        if (game.musicOn)
                        {
                            AudioManager.audioManager.SetVolume(1f);
                        }
                        else
                        {
                            AudioManager.audioManager.SetVolume(0f);
                        }
                    }
                    else if (menuItem == 6)//return to main
                    {
                        // Unlike the showoff toggle, this also turns on the main menu so it fades
                        // in.
                        Enable = false;
                        game.showCarveMenu = false;
                        game.guiMode = GuiMode.MainMenu;
                        game.camera.Position = new Vector3(0, 4, 100);
                        game.mainMenu.Enable = true;
                        AudioManager.playTransition();
                    }
                }


                //Check for back button
                if (GamePad.GetState(game.playerIndex).Buttons.B == ButtonState.Pressed &&
                    game.lastGamepadState.Buttons.B == ButtonState.Released)
                {
                    // B closes the menu from normal navigation.
                    AudioManager.playButton();
                    game.showCarveMenu = false;
                    Enable = false;
                }
            }
        }

        /// <summary>
        /// Must run after the scene for this frame is drawn, because it begins by copying the back
        /// buffer and redraws that image through movieEffect.
        /// </summary>
        public void Draw()
        {
            //take the back buffer and draw it through the movie effect
            game.GraphicsDevice.ResolveBackBuffer(backBuffer);
            // Immediate sort mode sends each sprite as soon as it is drawn, so the effect pass
            // begun next applies to the backBuffer draw.
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            movieEffect.Begin();
            movieEffect.Techniques[0].Passes[0].Begin();

            // The effect parameters are set and committed before the draw so that this frame's
            // draw uses them.
            movieEffect.Parameters["Alpha"].SetValue(alpha);
            // A new random ratio of two non-negative integers each frame, so the value can range
            // from 0 to very large.
            movieEffect.Parameters["Random"].SetValue((float)rand.Next() / rand.Next());
            movieEffect.CommitChanges();
            // Slot 0 is the sprite texture set by spriteBatch, so the noise goes in slot 1 as a
            // second input.
            game.GraphicsDevice.Textures[1] = noise;
            
            game.spriteBatch.Draw(backBuffer,
                new Vector2(0, 0),
                Color.White);
            // The sprite batch ends before the pass and the effect end, so the draw is sent while
            // the pass is still active.
            game.spriteBatch.End();
            movieEffect.Techniques[0].Passes[0].End();
            movieEffect.End();

            // A second batch with the default pipeline draws the menu itself without the effect.
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // The buy screen replaces the whole menu rather than sitting over it.
            if (showBuyScreen)
            {
                game.spriteBatch.Draw(buyScreen, Vector2.Zero, Color.White);
            }
            else
            {
                // write Menu if it's enabled
                game.spriteBatch.Draw(backdrop,
                    new Vector2(0, 0),
                    new Color(1, 1, 1, alpha));
                // The alpha byte follows the fade; for example, alpha 0.5 gives 127.
                fontColor.A = (byte)(alpha * 255);
                highlightcolor.A = (byte)(alpha * 255);

                // Button i is centred at x 640 and y = 250 + 60·i, so return-main (i = 6) sits at
                // y 610; each origin is half the texture size.
                float initial = 250;
                float step = 60;
                for (int i = 0; i < buttons.Count; i++)
                {
                    // Load shows normal and highlight images only when files exist and the game is
                    // not in trial mode; otherwise it shows the disabled texture even when
                    // selected.
                    if (i == 3)
                    {
                        if (game.filenames.filenames.Count > 0 && Guide.IsTrialMode==false)
                        {
                            if (menuItem == i)
                            {
                                game.spriteBatch.Draw(buttonsHL[i],
                                new Vector2(640, initial + step * i),
                                null, Color.White, 0.0f,
                                new Vector2(buttonsHL[i].Width * .5f, buttonsHL[i].Height * .5f),
                                1.0f, SpriteEffects.None, 1.0f);
                            }
                            else
                            {
                                game.spriteBatch.Draw(buttons[i],
                                new Vector2(640, initial + step * i),
                                null, Color.White, 0.0f,
                                new Vector2(buttons[i].Width * .5f, buttons[i].Height * .5f),
                                1.0f, SpriteEffects.None, 1.0f);
                            }
                        }
                        else//nothing to load yet, or they're in trial mode.
                        {
                            game.spriteBatch.Draw(buttonsD[i],
                            new Vector2(640, initial + step * i),
                            null, Color.White, 0.0f,
                            new Vector2(buttonsD[i].Width * .5f, buttonsD[i].Height * .5f),
                            1.0f, SpriteEffects.None, 1.0f);
                        }
                    }
                    else if (i == 4 || i == 5)//toggle music/sound
                    {
                        // When the flag is on, the "on" textures are used: offset 0 for sound and
                        // 2 for music, plus 1 for highlight, so selected music uses index 3.
                        if ((game.soundOn==true && i==4) ||
                            (game.musicOn == true && i==5))
                        {
                            int offset = 0;
                            if (i == 5)
                                offset = 2;
                            if (menuItem == i)
                            {
                                game.spriteBatch.Draw(buttonsOn[1+offset],
                                    new Vector2(640, initial + step * i),
                                    null, Color.White, 0.0f,
                                    new Vector2(buttonsOn[1+offset].Width * .5f, buttonsOn[1+offset].Height * .5f),
                                    1.0f, SpriteEffects.None, 1.0f);
                            }
                            else
                            {
                                game.spriteBatch.Draw(buttonsOn[offset],
                                    new Vector2(640, initial + step * i),
                                    null, Color.White, 0.0f,
                                    new Vector2(buttonsOn[offset].Width * .5f, buttonsOn[offset].Height * .5f),
                                    1.0f, SpriteEffects.None, 1.0f);
                            }
                        }
                        else
                        {
                            // With the flag off, the regular lists supply the "off" images.
                            if (menuItem == i)
                            {
                                game.spriteBatch.Draw(buttonsHL[i],
                                new Vector2(640, initial + step * i),
                                null, Color.White, 0.0f,
                                new Vector2(buttonsHL[i].Width * .5f, buttonsHL[i].Height * .5f),
                                1.0f, SpriteEffects.None, 1.0f);
                            }
                            else
                            {
                                game.spriteBatch.Draw(buttons[i],
                                new Vector2(640, initial + step * i),
                                null, Color.White, 0.0f,
                                new Vector2(buttons[i].Width * .5f, buttons[i].Height * .5f),
                                1.0f, SpriteEffects.None, 1.0f);
                            }
                        }
                    }
                    else
                    {
                        // The remaining entries (0, 1, 2 and 6) only switch between normal and
                        // highlight.
                        if (menuItem == i)
                        {
                            game.spriteBatch.Draw(buttonsHL[i],
                                new Vector2(640, initial + step * i),
                                null, Color.White, 0.0f,
                                new Vector2(buttonsHL[i].Width * .5f, buttonsHL[i].Height * .5f),
                                1.0f, SpriteEffects.None, 1.0f);
                        }
                        else
                        {
                            game.spriteBatch.Draw(buttons[i],
                            new Vector2(640, initial + step * i),
                            null, Color.White, 0.0f,
                            new Vector2(buttons[i].Width * .5f, buttons[i].Height * .5f),
                            1.0f, SpriteEffects.None, 1.0f);
                        }
                    }
                }
            }
            // The confirmation image goes in the same batch after the menu, so it appears on top
            // of it.
            if (confirmNew)
            {
                game.spriteBatch.Draw(startNew, Vector2.Zero, Color.White);
            }
            game.spriteBatch.End();
        }
    }
}
