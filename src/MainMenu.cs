/*
 * Runs the game's main menu: the constructor loads the menu's textures, models and highlight
 * effect, Update is called each frame to read the gamepad and change the game's mode, and Draw
 * renders the 3D menu scene for the current selection. Update and Draw share menuItem, whose
 * meaning depends on trial mode. Button presses count only on the frame they go down, by comparing
 * the live pad state with game.lastGamepadState. An idle countdown (showoffTimer) starts the
 * Showoff mode automatically when no input arrives. Draw moves the camera target to the selected
 * item and draws that item's glowing highlight mesh.
 */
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


namespace PumpkinCarving
{
    public class MainMenu
    {
        #region Members

        /// <summary>
        /// One generator serves the mask timer, the random showoff file and the random pattern.
        /// </summary>
        private Random rand = new Random();

        Texture2D backdrop;
        /// <summary>
        /// Moves by 0.05 per Update while fadeIn or fadeOut is set, clamped to 0..1, so a full fade
        /// takes 20 frames.
        /// </summary>
        float alpha = 0;
        /// <summary>
        /// The Enable setter sets fadeIn and fadeOut only when enabled actually changes.
        /// </summary>
        public bool fadeIn = false, fadeOut = false, enabled = false;
        Game1 game;
        VertexPositionTexture[] verts;
        VertexDeclaration vertDec;

        /// <summary>
        /// Trial mode has items 0 carve, 1 showoff, 2 buy, 3 help, 4 exit; the full game has 0
        /// carve, 1 showoff, 2 help, 3 exit.
        /// </summary>
        int menuItem = 0;
        /// <summary>
        /// Recomputed every Update: 4 in trial mode, 3 otherwise, so the wrap-around follows the
        /// current mode.
        /// </summary>
        int menusMax = 3;

        public SpriteFont font, fontSmall;
        public Color fontColor;
        private Color highlightcolor;
        /// <summary>
        /// Seconds of idle time before Showoff starts by itself; it starts at 20, and input or a
        /// triggered showoff sets it to 60.
        /// </summary>
        private float showoffTimer;

        /// <summary>
        /// While the help overlay is open, B or Back only closes it and A only closes it.
        /// </summary>
        private bool showHelp = false;
        private Texture2D helpBG;
        private Texture2D backdrop2;

        private Model model;
        private Model transparent;
        private Model select;
        private Model grass;
        private Model buy;
        private Model buySelect;
        private Texture2D edgeDarken;

        /// <summary>
        /// Order is straight, left, right, up; pMask indexes this list.
        /// </summary>
        public List<Texture2D> pumpkinMasks = new List<Texture2D>();
        /// <summary>
        /// Seconds until a new random mask is picked.
        /// </summary>
        private float pumpkinTimer = 7;
        public int pMask = 0;

        private Effect selectEffect;
        #endregion


        /// <summary>
        /// Enable = true below sets fadeIn, because enabled starts false, and it also sets menuItem
        /// to 0.
        /// </summary>
        public MainMenu(Game1 g)
        {
            game = g;
            backdrop = game.Content.Load<Texture2D>("MainMenuBG");
            font = game.Content.Load<SpriteFont>("GypsyCurse");
            fontSmall = game.Content.Load<SpriteFont>("GypsyCurseSmall");
            alpha = 0;

            // Corners span -1..1 in X and Y, with texture V 0 at y = -1 and 1 at y = 1.
            verts = new VertexPositionTexture[4];
            verts[0].Position = new Vector3(1, -1, 0);
            verts[1].Position = new Vector3(-1, -1, 0);
            verts[2].Position = new Vector3(1, 1, 0);
            verts[3].Position = new Vector3(-1, 1, 0);

            verts[0].TextureCoordinate = new Vector2(1, 0);
            verts[1].TextureCoordinate = new Vector2(0, 0);
            verts[2].TextureCoordinate = new Vector2(1, 1);
            verts[3].TextureCoordinate = new Vector2(0, 1);

            fontColor = new Color(0.988f, 0.796f, 0.489f, 1f);
            highlightcolor = new Color(1f, 0.91f, 0.757f, 1f);

            Enable = true;

            showoffTimer = 20;

            helpBG = game.Content.Load<Texture2D>("help");
            model = g.Content.Load<Model>("mainMenu");
            buy = g.Content.Load<Model>("mainMenu_buy");
            buySelect = g.Content.Load<Model>("mainMenu_buy_select");
            transparent = g.Content.Load<Model>("mainMenu_transparent");
            select = g.Content.Load<Model>("mainMenu_select");
            grass = g.Content.Load<Model>("mainMenu_grass");
            // Replaces the MainMenuBG texture loaded above, so Draw shows this one.
            backdrop = g.Content.Load<Texture2D>("menuBackground");
            backdrop2 = g.Content.Load<Texture2D>("menuBackground2");
            selectEffect = g.Content.Load<Effect>("SelectEffect");
            edgeDarken = g.Content.Load<Texture2D>("edgeDarken");
            pumpkinMasks.Add(g.Content.Load<Texture2D>("pumpkinMask_straight"));
            pumpkinMasks.Add(g.Content.Load<Texture2D>("pumpkinMask_left"));
            pumpkinMasks.Add(g.Content.Load<Texture2D>("pumpkinMask_right"));
            pumpkinMasks.Add(g.Content.Load<Texture2D>("pumpkinMask_up"));
            pMask = 0;
            // Every select mesh shares selectEffect, so Draw sets View, Projection, World and time
            // once for whichever mesh is highlighted; each mesh needs at least one part.
            for (int a = 0; a < select.Meshes.Count; a++)
                select.Meshes[a].MeshParts[0].Effect = selectEffect;

            buySelect.Meshes[0].MeshParts[0].Effect = selectEffect;
        }

        /// <summary>
        /// The setter sets menuItem back to 0 every time, even when the value does not change.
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



        #region Logic

        public void Update(GameTime gameTime)
        {
            // rand.Next(40, 80) * 0.1f gives 4.0 to 7.9 seconds; for example, 55 gives 5.5 seconds
            // before the next mask change.
            pumpkinTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (pumpkinTimer <= 0)
            {
                pumpkinTimer = rand.Next(40, 80) * 0.1f;
                pMask = rand.Next(pumpkinMasks.Count);
            }

            // The pumpkin is updated every menu frame, whatever state the menu is in.
            game.pumpkin.Update(gameTime);
            // The idle countdown pauses while the can't-buy message, the in-game screen or the
            // exit state is active.
            if (!game.showCantBuy && !game.showIngame && game.guiMode != GuiMode.Exit)
            {
                showoffTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (showoffTimer <= 0)
                {
                    // With several saved files one is picked at random; with one file it is used;
                    // with none, c stays -1, nothing is loaded, and Showoff still starts with a
                    // random pattern from 0 to 7.
                    int c = -1;
                    if (game.filenames.filenames.Count > 1)
                        c = rand.Next(game.filenames.filenames.Count);
                    else if (game.filenames.filenames.Count == 1)
                        c = 0;
                    if (c != -1)
                        game.cutter.Load(game.filenames.filenames[c]);
                    Enable = false;
                    game.guiMode = GuiMode.Showoff;
                    game.pumpkin.includedPattern = true;
                    game.pumpkin.activePattern = rand.Next(8);
                    showoffTimer = 60;
                }
            }

            if (Guide.IsTrialMode)
                menusMax = 4;
            else
                menusMax = 3;

            // When help is open, this check leaves the mode alone; the later block closes help, so
            // one press never both closes help and leaves the menu.
            if ((GamePad.GetState(game.playerIndex).Buttons.B == ButtonState.Pressed &&
                 game.lastGamepadState.Buttons.B == ButtonState.Released) ||
                (GamePad.GetState(game.playerIndex).Buttons.Back == ButtonState.Pressed &&
                 game.lastGamepadState.Buttons.Back == ButtonState.Released))
            {
                if (!showHelp && game.guiMode != GuiMode.Exit)
                {
                    game.guiMode = GuiMode.Splash;
                    AudioManager.playButton();
                }
            }



            // Only one direction runs per frame; fadeIn takes priority if both flags were set.
            if (fadeIn && alpha < 1.0f)
            {
                alpha += 0.05f;
                if (alpha > 1.0f)
                {
                    alpha = 1.0f;
                }
            }
            else if (fadeOut && alpha > 0.0f)
            {
                alpha -= 0.05f;
                if (alpha < 0.0f)
                {
                    alpha = 0.0f;
                }
            }

            // Up raises the index and Down lowers it; the D-pad and the thumbstick are read
            // separately, so both in one frame move it by two.
            int lastItem = menuItem;
            if ((GamePad.GetState(game.playerIndex).DPad.Up == ButtonState.Pressed && game.lastGamepadState.DPad.Up == ButtonState.Released))
                menuItem += 1;
            else if ((GamePad.GetState(game.playerIndex).DPad.Down == ButtonState.Pressed && game.lastGamepadState.DPad.Down == ButtonState.Released))
                menuItem -= 1;

            if (game.CheckThumbstickDir(ThumbstickDir.Up, (int)game.playerIndex))
                menuItem += 1;
            if (game.CheckThumbstickDir(ThumbstickDir.Down, (int)game.playerIndex))
                menuItem -= 1;

            // Any change in selection restarts the 60-second idle countdown.
            if (lastItem != menuItem)
            {
                showoffTimer = 60;
            }

            // Wraps both ways: in trial mode, Up from 4 gives 5 and then 0, and Down from 0 gives
            // -1 and then 4.
            if (menuItem > menusMax)
            {
                menuItem = 0;
            }
            else if (menuItem < 0)
            {
                menuItem = menusMax;
            }

            if ((GamePad.GetState(game.playerIndex).Buttons.B == ButtonState.Pressed &&
                 game.lastGamepadState.Buttons.B == ButtonState.Released) ||
                (GamePad.GetState(game.playerIndex).Buttons.Back == ButtonState.Pressed &&
                 game.lastGamepadState.Buttons.Back == ButtonState.Released))
            {
                if (showHelp)
                {
                    showHelp = false;
                    AudioManager.playButton();
                }
            }

            // A always plays the button sound and restarts the idle countdown; with help open it
            // only closes help and skips the menu action.
            if (GamePad.GetState(game.playerIndex).Buttons.A == ButtonState.Pressed &&
                game.lastGamepadState.Buttons.A == ButtonState.Released)
            {
                AudioManager.playButton();
                showoffTimer = 60;
                if (showHelp)
                {
                    showHelp = false;
                    return;
                }
                else
                if (menuItem == 0)
                {
                    // Starting carving disables the menu, which sets fadeOut, before switching the
                    // mode and the camera.
                    Enable = false;
                    game.guiMode = GuiMode.Carve;
                    AudioManager.playTransition();
                    game.setCarveCamera();
                }
                else if (menuItem == 1)
                {
                    // Uses the same file choice as the idle showoff, and also sets inShowoff,
                    // turns off the polar camera and starts the camera's first pass.
                    int c = -1;
                    if (game.filenames.filenames.Count > 1)
                        c = rand.Next(game.filenames.filenames.Count);
                    else if (game.filenames.filenames.Count == 1)
                        c = 0;
                    if (c != -1)
                        game.cutter.Load(game.filenames.filenames[c]);
                    Enable = false;
                    game.inShowoff = true;
                    game.camera.PolarCamera = false;
                    game.cameraControl.startFirstPass();
                    game.guiMode = GuiMode.Showoff;
                    AudioManager.playTransition();
                }
                else if (menuItem == 2)
                {
                    // In trial mode item 2 opens the marketplace; a GamerPrivilegeException sets
                    // showCantBuy, which also pauses the idle countdown. In the full game item 2
                    // is help.
                    if (Guide.IsTrialMode)
                    {
                        try
                        {
                            Guide.ShowMarketplace(game.playerIndex);
                        }
                        catch (Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException)
                        {
                            game.showCantBuy = true;
                        }
                    }
                    else
                    {
                        showHelp = true;
                    }
                }
                else if (menuItem == 3)
                {
                    // Item 3 is help in trial mode and exit in the full game.
                    if (Guide.IsTrialMode)
                    {
                        {
                            showHelp = true;
                        }
                    }
                    else
                    {
                        {
                            game.guiMode = GuiMode.Exit;
                        }
                    }
                }
                else if (menuItem == 4)
                {
                    // menusMax reaches 4 only in trial mode, so this case is reached only there.
                    game.guiMode = GuiMode.Exit;
                }
            }



        }
        #endregion

        #region Draw
        /// <summary>
        /// Draw order matters: the 2D background first, then opaque models, the pumpkin,
        /// transparent models, the additive highlight and finally the 2D overlays.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            game.spriteBatch.Begin();
            game.spriteBatch.Draw(backdrop, Vector2.Zero, Color.White);


            // cloudTextures and cloudPositions are read by the same index, so cloudPositions needs
            // at least as many entries.
            for (int a = 0; a < game.cloudTextures.Count; a++)
            {
                game.spriteBatch.Draw(game.cloudTextures[a], game.cloudPositions[a], Color.White);
            }

            game.spriteBatch.Draw(backdrop2, Vector2.Zero, Color.White);
            game.spriteBatch.End();

            // The camera target follows the selection; exit uses (17, 4, -200) in both modes,
            // while help uses different targets in trial and full modes.
            if (menuItem == 0)
            {
                game.cameraControl.EndPos = new Vector3(0, 4, 100);
            }
            else if (menuItem == 1)
            {
                game.cameraControl.EndPos = new Vector3(20, 4, 50);
            }
            else if (menuItem == 2)
            {
                if (Guide.IsTrialMode)
                {
                    game.cameraControl.EndPos = new Vector3(2, 4, -25);
                }
                else
                {
                    game.cameraControl.EndPos = new Vector3(-1, 4, -100);
                }
            }
            else if (menuItem == 3)
            {
                if (Guide.IsTrialMode)
                {
                    game.cameraControl.EndPos = new Vector3(-12, 10, -120);
                }
                else
                {
                    game.cameraControl.EndPos = new Vector3(17, 4, -200);
                }
            }
            else if (menuItem == 4)
            {
                game.cameraControl.EndPos = new Vector3(17, 4, -200);
            }



            // Every menu model below uses the same world rotation of -1.57 radians about X.
            game.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            game.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            for (int a = 0; a < model.Meshes.Count; a++)
            {
                ((BasicEffect)model.Meshes[a].MeshParts[0].Effect).EnableDefaultLighting();
                ((BasicEffect)model.Meshes[a].MeshParts[0].Effect).View = game.camera.View;
                ((BasicEffect)model.Meshes[a].MeshParts[0].Effect).Projection = game.camera.Projection;
                ((BasicEffect)model.Meshes[a].MeshParts[0].Effect).World = Matrix.CreateRotationX(-1.57f);
                model.Meshes[a].Draw();
            }

            // The buy sign is drawn only in trial mode, matching the extra menu item.
            if (Guide.IsTrialMode)
            {
                ((BasicEffect)buy.Meshes[0].MeshParts[0].Effect).EnableDefaultLighting();
                ((BasicEffect)buy.Meshes[0].MeshParts[0].Effect).View = game.camera.View;
                ((BasicEffect)buy.Meshes[0].MeshParts[0].Effect).Projection = game.camera.Projection;
                ((BasicEffect)buy.Meshes[0].MeshParts[0].Effect).World = Matrix.CreateRotationX(-1.57f);
                buy.Meshes[0].Draw();
            }

            // Ambient 0.2 and diffuse 0.4 are set after EnableDefaultLighting, so they replace its
            // values and the grass is drawn darker.
            for (int a = 0; a < grass.Meshes.Count; a++)
            {
                ((BasicEffect)grass.Meshes[a].MeshParts[0].Effect).View = game.camera.View;
                ((BasicEffect)grass.Meshes[a].MeshParts[0].Effect).Projection = game.camera.Projection;
                ((BasicEffect)grass.Meshes[a].MeshParts[0].Effect).World = Matrix.CreateRotationX(-1.57f);
                ((BasicEffect)grass.Meshes[a].MeshParts[0].Effect).EnableDefaultLighting();
                ((BasicEffect)grass.Meshes[a].MeshParts[0].Effect).AmbientLightColor = Vector3.One * .2f;
                ((BasicEffect)grass.Meshes[a].MeshParts[0].Effect).DirectionalLight0.DiffuseColor = Vector3.One * .4f;
                grass.Meshes[a].Draw();
            }

            // Draws the shared pumpkin at one eighth scale at (10, 0, 50).
            game.pumpkin.Draw(gameTime, Matrix.CreateScale(0.125f) * Matrix.CreateTranslation(10, 0, 50));
            
            // Transparent meshes use standard alpha blending and are drawn after the opaque
            // geometry.
            game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            for (int a = 0; a < transparent.Meshes.Count; a++)
            {
                ((BasicEffect)transparent.Meshes[a].MeshParts[0].Effect).View = game.camera.View;
                ((BasicEffect)transparent.Meshes[a].MeshParts[0].Effect).Projection = game.camera.Projection;
                ((BasicEffect)transparent.Meshes[a].MeshParts[0].Effect).World = Matrix.CreateRotationX(-1.57f);
                transparent.Meshes[a].Draw();
            }
            // Destination Blend.One makes the highlight below add its color onto what is already
            // drawn.
            game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            game.GraphicsDevice.RenderState.DestinationBlend = Blend.One;



            // Culling is turned off and depth writes are disabled for the highlight; both are
            // restored after it is drawn.
            selectEffect.Parameters["View"].SetValue(game.camera.View);
            selectEffect.Parameters["Projection"].SetValue(game.camera.Projection);
            game.GraphicsDevice.RenderState.CullMode = CullMode.None;
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            selectEffect.Parameters["time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            // Maps menuItem to a select mesh: in trial mode 2 gives 5, the buySelect model, 3
            // gives 3 and 4 gives 2; in the full game 2 gives 3 and 3 gives 2. Mesh 2 thus
            // highlights exit and mesh 3 highlights help in both modes, so select needs at least
            // four meshes.
            int item = menuItem;
            {
                if (Guide.IsTrialMode)
                {
                    if (menuItem == 2)
                    {
                        item = 5;
                    }
                    else if (menuItem == 3)
                    {
                        item = 3;
                    }
                    else if (menuItem == 4)
                    {
                        item = 2;
                    }
                }
                else
                {
                    if (menuItem == 2)
                    {
                        item = 3;
                    }
                    else if (menuItem == 3)
                    {
                        item = 2;
                    }
                }
            }

            selectEffect.Parameters["World"].SetValue(Matrix.CreateRotationX(-1.57f));
            if (item == 5)
            {
                buySelect.Meshes[0].Draw();
            }
            else
            {
                select.Meshes[item].Draw();
            }
            game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;


            // Alpha blending is switched off here; SpriteBlendMode.AlphaBlend sets its own
            // blending for the sprites that follow.
            game.GraphicsDevice.RenderState.AlphaBlendEnable = false;

            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // The edge-darkening overlay covers the whole scene, and help is drawn above it when
            // open.
            game.spriteBatch.Draw(edgeDarken, Vector2.Zero, Color.White);
            if (showHelp)
            {
                game.spriteBatch.Draw(helpBG, Vector2.Zero, Color.White);
            }
            game.spriteBatch.End();

        }
        #endregion
    }
}
