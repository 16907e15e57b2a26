/*
 * Runs a pumpkin-carving game: the class sets up the camera, pumpkin, cutter, menus, scenes and
 * audio, then drives a gamepad-only state machine keyed on guiMode (Splash, MainMenu, Carve,
 * Showoff, Exit) in Update and draws the matching view in Draw. Startup is split so the splash
 * shows first: LoadContent loads only the splash, the first Draw paints it and then calls
 * LoadEverythingElse, and Update does nothing until that sets doneLoading. In carve mode the
 * cursor is mapped onto the pumpkin through CPU copies of its depth and UV buffers, which are
 * re-read only after the pumpkin marks them dirty. Saved carvings are browsed, loaded and deleted
 * through filenames, currentLoad, backupCutter and the storage manager's asynchronous callbacks.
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
using System.IO;

using Microsoft.Xna.Framework.Storage;

namespace PumpkinCarving
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;

        /// <summary>
        /// Active carving; Update and finishDeleteCarving swap it for backupCutter or for whatever
        /// Load puts in it, and the pumpkin is re-triangulated per cutout after each change.
        /// </summary>
        public Cutter cutter;

        /// <summary>
        /// Cursor in back-buffer pixels, kept within 0..Resolution on both axes and moved in whole
        /// pixels from the left stick.
        /// </summary>
        public Vector2 mousePos;
        Texture2D mouseTexture;

        public Pumpkin pumpkin;

        public Camera camera;

        public Vector2 Resolution = new Vector2(1280, 720);

        /// <summary>
        /// CPU copy of the pumpkin's depth render target, one float per back-buffer pixel, indexed
        /// as x + y * Resolution.X.
        /// </summary>
        float[] pixels;
        Color[] normals;

        /// <summary>
        /// CPU copy of the pumpkin's UV render target, same size and indexing as pixels; the entry
        /// under the cursor becomes worldUV.
        /// </summary>
        public Vector2[] uvs;
        public Vector2 worldUV;

        /// <summary>
        /// Previous frame's input states, compared against the current state to act only on the
        /// frame a button goes down or up.
        /// </summary>
        MouseState lastState;
        public float camRot;
        float dist = 150;

        /// <summary>
        /// World-space point on the pumpkin under the cursor, found by unprojecting the cursor with
        /// its sampled depth.
        /// </summary>
        public Vector3 worldMouse;
        public Vector3 worldMouseNormal;

        public Texture2D background;
        public Texture2D backgroundFront;
        public Texture2D ui;
        public bool musicOn = true;
        public bool soundOn = true;

        Effect cursorEffect;
        VertexPositionColorTexture[] mouseVerts;

        IngameMenu ingameMenu;
        CarveMenu carveMenu;
        public MainMenu mainMenu;
        Graveyard graveyard;

        public bool inShowoff = false;

        BloomPostprocess.BloomComponent bloom;
        Random rand = new Random();

        public CameraControl cameraControl;

        public Effect FadeEffect;
        /// <summary>
        /// Showoff scene index: 0 witch scene, 1 forest, anything else graveyard; starts random in
        /// 0..2 and the A button cycles it.
        /// </summary>
        public int useScene;

        VertexDeclaration vertDec;

        /// <summary>
        /// Receives the resolved back buffer during a showoff fade so the fade effect can blend it
        /// with the previous view.
        /// </summary>
        ResolveTexture2D resolver;

        Texture2D exitBG;
        Texture2D cantBuyBG;
       
        public StorageDeviceManager storageManager;
        public PlayerIndex playerIndex;

        public GuiMode guiMode;
        public bool showCantBuy = false;

        public bool showLoading = false;
        Texture2D loadOverlay;
        Texture2D loadArrows;

        /// <summary>
        /// Index into filenames.filenames of the carving shown while browsing saved carvings.
        /// </summary>
        public int currentLoad;

        public PumpkinFilenames filenames;

        /// <summary>
        /// Carving to return to when browsing is cancelled with B or the last saved carving is
        /// deleted.
        /// </summary>
        public Cutter backupCutter;

        Texture2D splash;

        /// <summary>
        /// Parallel lists: entry i of each describes one drifting cloud and they must stay the same
        /// length, since the cloud loops index all three with the same i.
        /// </summary>
        public List<Vector2> cloudPositions;
        public List<Texture2D> cloudTextures;
        public List<float> cloudSpeeds;

        public PumpkinPatch patch;


        /// <summary>
        /// Static reference to the running game, set in the constructor, so other code can reach it
        /// without being handed an instance.
        /// </summary>
        public static Game1 game;
        Forest forest;

        /// <summary>
        /// Auto-repeat counters shared by every CheckThumbstickDir call: firstCounter is the delay
        /// before repeating starts, secondCounter the spacing between repeats, both reset to 32
        /// when the stick is centred.
        /// </summary>
        float firstCounter = 32;
        float secondCounter = 32;
        /// <summary>
        /// Lets the first Draw show the splash before the slow content load in LoadEverythingElse
        /// runs.
        /// </summary>
        bool firstDraw = true;

        public WitchScene witchScene;
        public DoF dof;

        /// <summary>
        /// Update returns at once until this is true, because the menus, clouds and scenes it uses
        /// are created in LoadEverythingElse.
        /// </summary>
        public bool doneLoading = false;

        public GamePadState lastGamepadState;

        public bool showIngame;
        public bool showCarveMenu;
        /// <summary>
        /// Set after a carving is deleted so the changed filename list is written back to storage.
        /// </summary>
        public bool needToSaveFilenames;

        public Game1()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            // Back buffer is 1280x720 to match Resolution; the per-pixel arrays below and the
            // resolve texture use the same size.
            graphics.PreferredBackBufferHeight = (int)Resolution.Y;
            graphics.PreferredBackBufferWidth = (int)Resolution.X;
            graphics.ApplyChanges();

            pumpkin = new Pumpkin(this);
            // Depth flags stay false until LoadEverythingElse sets them, so no depth readback is
            // tried before the pumpkin's content exists.
            pumpkin.depthDataDirty = false;
            pumpkin.depthDirty = false;

            Content.RootDirectory = "Content";

            // One entry per back-buffer pixel: 1280 * 720 = 921600 entries each.
            pixels = new float[(int)(Resolution.X * Resolution.Y)];
            normals = new Color[(int)(Resolution.X * Resolution.Y)];
            uvs = new Vector2[(int)(Resolution.X * Resolution.Y)];

            inShowoff = false;
            bloom = new BloomPostprocess.BloomComponent(this);

            storageManager = new StorageDeviceManager(this);
            // The storage manager is a game component, so it is updated and drawn with the game;
            // the gamer-services component it relies on for device prompts is added next.
            Components.Add(storageManager);

            Components.Add(new GamerServicesComponent(this));
               
            game = this;
        }

        protected override void Initialize()
        {
            camera = new Camera(this);
            camera.Initialize();

            camera.Up = Vector3.UnitY;

            // With camRot 0 and dist 150 this gives (150, 75, 0); later in this method the
            // position is replaced with (0, 4, 100).
            camera.Position = new Vector3(dist * (float)Math.Cos(camRot), 75, dist * (float)Math.Sin(camRot));
            camera.Target = new Vector3(0, 50, 0);
            camera.Distance = 150;
            camera.distance = 150;
            // 1.57 is about pi/2, the rotation setCarveCamera also resets to.
            camera.Rotation = 1.57f;
            camera.rotation = 1.57f;
            camera.PolarCamera = true;

            mousePos = new Vector2(640, 360);

            pumpkin.Initialize();

            cutter = new Cutter(this);

            bloom.Initialize();
            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[0];
            bloom.Visible = true;
            cameraControl = new CameraControl(this);
            // base.Initialize at the end of this method calls LoadContent, which switches the mode
            // to Splash, so the game actually starts on the splash screen.
            guiMode = GuiMode.MainMenu;

            game.camera.Position = new Vector3(0, 4, 100);
            // Picks the first showoff scene at random: 0, 1 or 2.
            useScene = rand.Next() % 3;

            dof = new DoF(this);
            dof.Initialize();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            splash = Content.Load<Texture2D>("splash");
            // Only the splash is loaded here so it can be shown quickly; the first Draw loads
            // everything else.
            guiMode = GuiMode.Splash;
        }

        /// <summary>
        /// Loads all remaining content and builds the menus, scenes and clouds. Called once from
        /// the first Draw, after the splash has been drawn; setting doneLoading at the end is what
        /// lets Update start running.
        /// </summary>
        public void LoadEverythingElse()
        {
            pumpkin.LoadContent();
            mouseTexture = Content.Load<Texture2D>("cursor");
            background = Content.Load<Texture2D>("background");
            backgroundFront = Content.Load<Texture2D>("backgroundFront");
            ui = Content.Load<Texture2D>("ui");

            cursorEffect = Content.Load<Effect>("ColoredTextureEffect");
            FadeEffect = Content.Load<Effect>("FadeEffect");
            exitBG = Content.Load<Texture2D>("exitBG");
            cantBuyBG = Content.Load<Texture2D>("cantBuy");

            mouseVerts = new VertexPositionColorTexture[4];

            // Same 1280x720 size as the back buffer so ResolveBackBuffer can copy a full frame
            // into it for the showoff fade.
            resolver = new ResolveTexture2D(GraphicsDevice, 1280, 720, 1, SurfaceFormat.Color);

            for (int i = 0; i < 4; i++)
            {
                mouseVerts[i].Color = Color.White;
            }

            // Cursor quad spans -1..1 in x and y at z 0, with texture coordinates mapping each
            // corner to a corner of the texture.
            mouseVerts[0].Position = new Vector3(1, -1, 0);
            mouseVerts[1].Position = new Vector3(-1, -1, 0);
            mouseVerts[2].Position = new Vector3(1, 1, 0);
            mouseVerts[3].Position = new Vector3(-1, 1, 0);

            mouseVerts[0].TextureCoordinate = new Vector2(1, 0);
            mouseVerts[1].TextureCoordinate = new Vector2(0, 0);
            mouseVerts[2].TextureCoordinate = new Vector2(1, 1);
            mouseVerts[3].TextureCoordinate = new Vector2(0, 1);

            ingameMenu = new IngameMenu(this);
            carveMenu = new CarveMenu(this);
            mainMenu = new MainMenu(this);
            graveyard = new Graveyard(this);
            forest = new Forest();
            witchScene = new WitchScene();
            patch = new PumpkinPatch(this);

            

            // Marks the pumpkin's depth and UV data stale so it re-renders them and Update reads
            // them back before the cursor is used.
            pumpkin.depthDataDirty = true;
            pumpkin.depthDirty = true;

            AudioManager.Initialize(this, "", "", "");

            // Four clouds at random x in 0..1279 and fixed heights; the texture and speed lists
            // below are filled in the same order.
            cloudPositions = new List<Vector2>();
            cloudPositions.Add(new Vector2(rand.Next(1280), 100));
            cloudPositions.Add(new Vector2(rand.Next(1280), 140));
            cloudPositions.Add(new Vector2(rand.Next(1280), 200));
            cloudPositions.Add(new Vector2(rand.Next(1280), 120));

            cloudTextures = new List<Texture2D>();
            cloudTextures.Add(Content.Load<Texture2D>("cloud1"));
            cloudTextures.Add(Content.Load<Texture2D>("cloud2"));
            cloudTextures.Add(Content.Load<Texture2D>("cloud3"));
            cloudTextures.Add(Content.Load<Texture2D>("cloud4"));
            cloudSpeeds = new List<float>();
            // rand.Next(5, 30) gives 5..29, so every cloud drifts left at 5 to 29 pixels per
            // second.
            cloudSpeeds.Add(-rand.Next(5,30));
            cloudSpeeds.Add(-rand.Next(5,30));
            cloudSpeeds.Add(-rand.Next(5,30));
            cloudSpeeds.Add(-rand.Next(5,30));


            loadOverlay = Content.Load<Texture2D>("loadBG");
            loadArrows = Content.Load<Texture2D>("loadArrows");

            // Set last so Update cannot run against half-built state.
            doneLoading = true;
        }

        /// <summary>
        /// Puts the camera back in the carving view (polar, rotation pi/2, distance 150), applies
        /// it at once with ForceCamUpdate, and marks the pumpkin's depth data stale so the cursor
        /// lookup is rebuilt for the new view.
        /// </summary>
        public void setCarveCamera()
        {
            camera.PolarCamera = true;
            camera.Rotation = 1.57f;
            camera.rotation = 1.57f;
            camera.Distance = 150;
            camera.distance = 150;

            camera.ForceCamUpdate();

            pumpkin.depthDataDirty = true;
            pumpkin.depthDirty = true;
        }

        protected override void UnloadContent()
        {
        }
        /// <summary>
        /// Reports whether the left stick counts as pushed in one direction this call. It fires on
        /// entry, when the stick passes 0.5 while the previous frame's reading was still inside
        /// 0.4, and fires again as auto-repeat once secondCounter reaches 0. The counters advance
        /// only on calls that do not return true, and they are shared across directions, so repeat
        /// timing depends on how many calls Update makes per frame. The player argument is not
        /// read; playerIndex is used.
        /// </summary>
        public bool CheckThumbstickDir(ThumbstickDir dir, int player)
        {
            // Threshold of 0.5 to count as pushed, compared with 0.4 on the previous frame, so a
            // stick resting near 0.5 cannot flicker on and off.
            float deadMaxZ = .5f;
            float deadMaxZneg = .4f;

            float counterMax = 32;

            if (GamePad.GetState(playerIndex).IsConnected)
            {
                if (dir == ThumbstickDir.Up)
                {
                    if (GamePad.GetState(playerIndex).ThumbSticks.Left.Y > deadMaxZ)
                    {
                        if (lastGamepadState.ThumbSticks.Left.Y < deadMaxZneg || secondCounter <= 0)
                        {
                            return true;
                        }
                    }
                }
                if (dir == ThumbstickDir.Down)
                {
                    if (GamePad.GetState(playerIndex).ThumbSticks.Left.Y < -deadMaxZ)
                    {
                        if (lastGamepadState.ThumbSticks.Left.Y > -deadMaxZneg || secondCounter <= 0)
                        {
                            return true;
                        }
                    }
                }
                if (dir == ThumbstickDir.Left)
                {
                    if (GamePad.GetState(playerIndex).ThumbSticks.Left.X < -deadMaxZ)
                    {
                        if (lastGamepadState.ThumbSticks.Left.X > -deadMaxZneg || secondCounter <= 0)
                        {
                            return true;
                        }
                    }
                }
                if (dir == ThumbstickDir.Right)
                {
                    if (GamePad.GetState(playerIndex).ThumbSticks.Left.X > deadMaxZ)
                    {
                        if (lastGamepadState.ThumbSticks.Left.X < deadMaxZneg || secondCounter <= 0)
                        {
                            return true;
                        }
                    }
                }
                // Stick inside the 0.5 dead square on both axes: restart the repeat delay.
                if (GamePad.GetState(playerIndex).ThumbSticks.Left.Y <= deadMaxZ &&
                    GamePad.GetState(playerIndex).ThumbSticks.Left.Y >= -deadMaxZ &&
                    GamePad.GetState(playerIndex).ThumbSticks.Left.X <= deadMaxZ &&
                    GamePad.GetState(playerIndex).ThumbSticks.Left.X >= -deadMaxZ)
                {
                    firstCounter = counterMax;
                    secondCounter = counterMax;
                }
                else
                {
                    // Stick held: count down firstCounter first, then count secondCounter down to
                    // 0 (where the direction checks fire) and wrap it back to 32 once it goes
                    // below 0.
                    firstCounter--;
                    if (firstCounter <= 0)
                    {
                        secondCounter--;
                        if (secondCounter < 0)
                        {
                            secondCounter = counterMax;
                        }
                    }  
                }
            }
            return false;
        }

        /// <summary>
        /// Handles input for the current guiMode, then the overlay menus, then stores this frame's
        /// input for edge detection and updates the pumpkin, cutter, camera, audio and bloom. Each
        /// mode branch acts only on button transitions by comparing against lastGamepadState.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {

            if (!doneLoading)
            {
                return;
            }


            bool hasMoved = false;

            // Camera paths run behind both the main menu and the showoff scenes.
            if (guiMode == GuiMode.MainMenu || guiMode == GuiMode.Showoff)
            {
                cameraControl.Update(gameTime);
            }
            if (guiMode == GuiMode.Showoff && !hasMoved)
            {
                // No real carving (no cutouts, or one with fewer than two segments): show one of 8
                // built-in patterns instead, picked once until includedPattern is cleared by the
                // menu or carve modes.
                if(cutter.cutouts.Count == 0 || (cutter.cutouts.Count == 1 && cutter.cutouts[0].segments.Count < 2))
                {
                    if (!pumpkin.includedPattern)
                    {
                        pumpkin.includedPattern = true;
                        pumpkin.activePattern = rand.Next(8);
                    }
                }


                hasMoved = true;
                // Only the forest and graveyard get per-frame updates here; scene 0 has no Update
                // call.
                if (useScene == 1)
                {
                    forest.Update(gameTime);
                }
                else if (useScene == 2)
                {
                    graveyard.Update(gameTime);
                }

                // A advances the scene 0 -> 1 -> 2 -> 0 while the ingame menu is closed, starts a
                // new camera path and rerolls the built-in pattern if one is in use.
                if (GamePad.GetState(playerIndex).Buttons.A == ButtonState.Pressed && lastGamepadState.Buttons.A == ButtonState.Released && !showIngame)
                {
                    useScene++;
                    if (useScene >= 3)
                    {
                        useScene = 0;
                    }
                    cameraControl.pickNewPath();
                    if(pumpkin.includedPattern)
                    {
                        pumpkin.activePattern = rand.Next(8);
                    }
                }

                // Start toggles the ingame menu; showIngame and ingameMenu.Enable are kept equal.
                if (GamePad.GetState(playerIndex).Buttons.Start == ButtonState.Pressed &&
                    lastGamepadState.Buttons.Start == ButtonState.Released)
                {
                    if (showIngame == false)
                    {
                        showIngame = true;
                        ingameMenu.Enable = true;
                    }
                    else
                    {
                        showIngame = false;
                        ingameMenu.Enable = false;
                    }
                }

                if (GamePad.GetState(playerIndex).Buttons.X == ButtonState.Pressed &&
                    lastGamepadState.Buttons.X == ButtonState.Released)
                {
                    AudioManager.audioManager.NextSong();
                }
            }
            else if(guiMode == GuiMode.Splash) 
            {
                //Wait for somebody to press Start...
                if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed || GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
                {
                    playerIndex = PlayerIndex.One;
                    filenames = new PumpkinFilenames();
                    filenames.filenames = new List<string>();
                    cutter.LoadFilenames();
                    guiMode = GuiMode.MainMenu;
                    game.camera.Position = new Vector3(0, 4, 100);
                    storageManager.showDeviceSelector = true;

                }
                else if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Two).Buttons.A == ButtonState.Pressed)
                {
                    playerIndex = PlayerIndex.Two;
                    filenames = new PumpkinFilenames();
                    filenames.filenames = new List<string>();
                    cutter.LoadFilenames();
                    guiMode = GuiMode.MainMenu;
                    game.camera.Position = new Vector3(0, 4, 100);
                    storageManager.showDeviceSelector = true;

                }
                else if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Three).Buttons.A == ButtonState.Pressed)
                {
                    playerIndex = PlayerIndex.Three;
                    filenames = new PumpkinFilenames();
                    filenames.filenames = new List<string>();
                    cutter.LoadFilenames();
                    guiMode = GuiMode.MainMenu;
                    game.camera.Position = new Vector3(0, 4, 100);
                    storageManager.showDeviceSelector = true;

                }
                else if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Four).Buttons.A == ButtonState.Pressed)
                {
                    playerIndex = PlayerIndex.Four;
                    filenames = new PumpkinFilenames();
                    filenames.filenames = new List<string>();
                    cutter.LoadFilenames();
                    guiMode = GuiMode.MainMenu;
                    game.camera.Position = new Vector3(0, 4, 100);
                    storageManager.showDeviceSelector = true;

                }
            }
            else if (guiMode == GuiMode.Carve && !showCarveMenu && !hasMoved)
            {
                pumpkin.includedPattern = false;
                hasMoved = true;
                patch.Update(gameTime);
                // Scroll each cloud left by speed * elapsed seconds and wrap it to x = 1300 once
                // it passes x = -600; at speed -20 and 60 frames per second a cloud moves about
                // 0.33 pixels per frame.
                for (int i = 0; i < cloudPositions.Count; i++)
                {
                    cloudPositions[i] = new Vector2(cloudPositions[i].X + cloudSpeeds[i] * (float)gameTime.ElapsedGameTime.TotalSeconds, cloudPositions[i].Y);
                    if (cloudPositions[i].X < -600)
                    {
                        cloudPositions[i] = new Vector2(1300, cloudPositions[i].Y);
                    }
                }

                // Right stick X turns the camera by up to 0.15 radians per frame. A step that
                // would leave the open range 0..3.14 is dropped rather than clamped.
                if (camera.Rotation + GamePad.GetState(playerIndex).ThumbSticks.Right.X * 0.15f > 0)
                {
                    if (camera.Rotation + GamePad.GetState(playerIndex).ThumbSticks.Right.X * 0.15f < 3.14)
                    {
                        camera.Rotation = camera.Rotation + GamePad.GetState(playerIndex).ThumbSticks.Right.X * 0.15f;
                    }
                }
                // Right stick Y zooms by up to 10 units per frame past a 0.25 dead zone; a step
                // that would leave the open range 75..250 is dropped.
                if (Math.Abs(GamePad.GetState(playerIndex).ThumbSticks.Right.Y) > .25)
                {
                    if (camera.Distance + GamePad.GetState(playerIndex).ThumbSticks.Right.Y * 10 < 250)
                    {
                        if (camera.Distance + GamePad.GetState(playerIndex).ThumbSticks.Right.Y * 10 > 75)
                        {
                            camera.Distance = camera.Distance + GamePad.GetState(playerIndex).ThumbSticks.Right.Y * 10;
                        }
                    }
                }
                // Browsing saved carvings: left/right step through the list with wrap-around and
                // load each one, B restores the carving from before browsing, A keeps the loaded
                // one, Y asks to delete it.
                if (showLoading)
                {
                    if (CheckThumbstickDir(ThumbstickDir.Left, (int)playerIndex) || (GamePad.GetState(playerIndex).DPad.Left == ButtonState.Pressed && lastGamepadState.DPad.Left == ButtonState.Released))
                    {
                        currentLoad--;
                        if (currentLoad < 0)
                        {
                            // Wraps to the last entry; with 3 files, stepping left from 0 gives 2.
                            // With no files this gives -1, and the Count check below keeps Load
                            // from running.
                            currentLoad = filenames.filenames.Count - 1;
                        }
                        if (filenames.filenames.Count > 0)
                        {
                            if (currentLoad < filenames.filenames.Count)
                            {
                                cutter.Load(filenames.filenames[currentLoad]);
                            }
                        }
                    }
                    else if (CheckThumbstickDir(ThumbstickDir.Right, (int)playerIndex) || (GamePad.GetState(playerIndex).DPad.Right == ButtonState.Pressed && lastGamepadState.DPad.Right == ButtonState.Released))
                    {
                        currentLoad++;
                        if (currentLoad >= filenames.filenames.Count)
                        {
                            currentLoad = 0;
                        }
                        if (filenames.filenames.Count > 0)
                        {
                            if (currentLoad < filenames.filenames.Count)
                            {
                                cutter.Load(filenames.filenames[currentLoad]);
                            }
                        }
                    }
                    if (GamePad.GetState(playerIndex).Buttons.B == ButtonState.Pressed &&
                        lastGamepadState.Buttons.B == ButtonState.Released)
                    {
                        // Restoring the backup replaces the cutter, so every cutout is
                        // re-triangulated to rebuild the pumpkin mesh from it.
                        cutter = backupCutter;
                        for (int i = 0; i < cutter.cutouts.Count; i++)
                        {
                            pumpkin.Triangulate(i);
                        }
                        showLoading = false;
                        
                    }
                    if (GamePad.GetState(playerIndex).Buttons.A == ButtonState.Pressed &&
                        lastGamepadState.Buttons.A == ButtonState.Released)
                    {
                        showLoading = false;
                    }

                    if (GamePad.GetState(playerIndex).Buttons.Y == ButtonState.Pressed &&
                        lastGamepadState.Buttons.Y == ButtonState.Released)
                    {
                        if (!Guide.IsVisible)
                        {
                            List<string> buttons = new List<string>();
                            buttons.Add("Yes, begone with it!");
                            buttons.Add("No! Dont take my Precious away!");

                            // Default button index 1 is the "No" choice; the answer arrives
                            // asynchronously in deleteCarving.
                            Guide.BeginShowMessageBox("Delete?", "Are you sure you want to delete this Carving?", buttons, 1, MessageBoxIcon.Warning, new AsyncCallback(deleteCarving), null);
                        }
                    }
                }
                else
                {
                    if (GamePad.GetState(playerIndex).Buttons.LeftShoulder == ButtonState.Pressed &&
                        lastGamepadState.Buttons.LeftShoulder == ButtonState.Released)
                    {
                        // Shoulder buttons select the previous or next cutout to edit.
                        cutter.CurrentSegment--;
                    }
                    if (GamePad.GetState(playerIndex).Buttons.RightShoulder == ButtonState.Pressed &&
                        lastGamepadState.Buttons.RightShoulder == ButtonState.Released)
                    {
                        cutter.CurrentSegment++;
                    }
                    float zoomSpeed = 1;

                    // Cursor speed multiplier: 1 at rest, down to 0.5 with the left trigger held,
                    // up to 3 with the right trigger held.
                    float speed = zoomSpeed - (GamePad.GetState(playerIndex).Triggers.Left * .5f) + (GamePad.GetState(playerIndex).Triggers.Right * 2.0f);
                    Vector2 toAdd = (GamePad.GetState(playerIndex).ThumbSticks.Left * speed * 2);
                    // Stick Y points up but screen Y grows downward, so it is flipped; rounding
                    // keeps mousePos on whole pixels so it indexes the per-pixel arrays exactly.
                    // For example stick X 0.6 with the right trigger full gives 0.6 * 3 * 2 = 3.6,
                    // rounded to 4 pixels.
                    toAdd.Y = -toAdd.Y;
                    toAdd.X = (float)Math.Round(toAdd.X);
                    toAdd.Y = (float)Math.Round(toAdd.Y);

                    mousePos += toAdd;
                    // Clamps to 0..Resolution inclusive; the lookup block below needs the cursor
                    // strictly inside, so an edge position skips picking for that frame.
                    if (mousePos.X < 0)
                    {
                        mousePos.X = 0;
                    }
                    else if (mousePos.X > Resolution.X)
                    {
                        mousePos.X = Resolution.X;
                    }
                    if (mousePos.Y < 0)
                    {
                        mousePos.Y = 0;
                    }
                    else if (mousePos.Y > Resolution.Y)
                    {
                        mousePos.Y = Resolution.Y;
                    }

                    // Reset to white each frame; the actions below recolour the quad green, blue
                    // or red.
                    mouseVerts[0].Color = Color.White;
                    mouseVerts[1].Color = Color.White;
                    mouseVerts[2].Color = Color.White;
                    mouseVerts[3].Color = Color.White;

                    // Strictly inside the screen, the largest index is 1279 + 719 * 1280 = 921599,
                    // the last element of pixels and uvs; picking is also skipped while the camera
                    // is moving.
                    if (!camera.transitioning && mousePos.X > 0 && mousePos.Y > 0 && mousePos.X < Resolution.X &&
                        mousePos.Y < Resolution.Y)
                    {
                        //update individual segments based on click

                        if (pumpkin.depthDataDirty && !pumpkin.depthDirty)
                        {
                            // Read the buffers back only after the pumpkin has re-rendered them
                            // (depthDirty cleared) and before anyone has copied them
                            // (depthDataDirty still set), so the costly GPU-to-CPU copy happens
                            // once per change rather than every frame.
                            try
                            {
                                Texture2D texture = pumpkin.depthBuffer.GetTexture();
                                texture.GetData<float>(pixels);
                                texture = pumpkin.uvBuffer.GetTexture();
                                texture.GetData<Vector2>(uvs);
                                pumpkin.depthDataDirty = false;
                            }
                            catch (Exception e)
                            {

                            }


                        }
                        float depth = pixels[(int)(mousePos.X + (mousePos.Y * Resolution.X))];
                        Vector2 uv = uvs[(int)(mousePos.X + (mousePos.Y * Resolution.X))];
                        
                        worldUV = new Vector2(uv.X, uv.Y);                        

                        // A depth below 1 is treated as the cursor being over the pumpkin; only
                        // then is a world point found and can points be added or moved.
                        if (depth < 1)
                        {
                            

                            // Unprojecting with an identity world matrix gives a point in world
                            // space.
                            worldMouse = this.GraphicsDevice.Viewport.Unproject(new Vector3(mousePos, depth), camera.Projection, camera.View, Matrix.Identity);

                            if (GamePad.GetState(playerIndex).Buttons.A == ButtonState.Pressed && 
                                lastGamepadState.Buttons.A == ButtonState.Released)
                            {
                                // Each cutter change is followed by re-triangulating every cutout
                                // so the pumpkin mesh matches the cutter.
                                cutter.click(false);

                                for (int i = 0; i < cutter.cutouts.Count; i++)
                                {
                                    pumpkin.Triangulate(i);
                                }

                                mouseVerts[0].Color = Color.Green;
                                mouseVerts[1].Color = Color.Green;
                                mouseVerts[2].Color = Color.Green;
                                mouseVerts[3].Color = Color.Green;
                            }
                            else if (GamePad.GetState(playerIndex).Buttons.X == ButtonState.Pressed)
                            {
                                // While X is held the active point follows worldMouse; the call
                                // with true is made only on the frame X goes down, before the
                                // usual call with false.
                                if (lastGamepadState.Buttons.X == ButtonState.Released)
                                {
                                    cutter.cutouts[cutter.CurrentSegment].moveActivePoint(worldMouse, true);
                                }
                                cutter.cutouts[cutter.CurrentSegment].moveActivePoint(worldMouse, false);
                                mouseVerts[0].Color = Color.Blue;
                                mouseVerts[1].Color = Color.Blue;
                                mouseVerts[2].Color = Color.Blue;
                                mouseVerts[3].Color = Color.Blue;
                            }

                            // When X is let go, the moved shape is checked with testTris; if it
                            // fails, the moved point's position and UV return to lastPos and
                            // lastUV and an error sound plays. The move then ends (pointMoving -1)
                            // and any cutout whose triangulation throws is removed, with i-- so
                            // the cutout shifted into that slot is not skipped.
                            if (GamePad.GetState(playerIndex).Buttons.X == ButtonState.Released && lastGamepadState.Buttons.X == ButtonState.Pressed)
                            {
                                List <UVVector3> points =cutter.cutouts[cutter.CurrentSegment].getUVPoints();
                                if (!cutter.cutouts[cutter.CurrentSegment].testTris(points))
                                {
                                    points[cutter.cutouts[cutter.CurrentSegment].pointMoving].position = cutter.cutouts[cutter.CurrentSegment].lastPos;
                                    points[cutter.cutouts[cutter.CurrentSegment].pointMoving].uv = cutter.cutouts[cutter.CurrentSegment].lastUV;
                                    AudioManager.playWrongMove();
                                }
                                cutter.cutouts[cutter.CurrentSegment].pointMoving = -1;
                                for (int i = 0; i < cutter.cutouts.Count; i++)
                                {
                                    try
                                    {
                                        pumpkin.Triangulate(i);
                                    }
                                    catch (Exception e)
                                    {
                                        cutter.cutouts.RemoveAt(i--);
                                    }
                                }
                            }
                        }
                    }
                    // B is handled even with the cursor off the pumpkin; it calls click(true),
                    // re-triangulates and tints the cursor red.
                    if (GamePad.GetState(playerIndex).Buttons.B == ButtonState.Pressed && lastGamepadState.Buttons.B == ButtonState.Released)
                    {
                        cutter.click(true);

                        for (int i = 0; i < cutter.cutouts.Count; i++)
                        {
                            pumpkin.Triangulate(i);
                        }

                        mouseVerts[0].Color = Color.Red;
                        mouseVerts[1].Color = Color.Red;
                        mouseVerts[2].Color = Color.Red;
                        mouseVerts[3].Color = Color.Red;
                    }

                    if (GamePad.GetState(playerIndex).Buttons.Y == ButtonState.Pressed && lastGamepadState.Buttons.Y == ButtonState.Released)
                    {
                        // Y begins a new cut.
                        cutter.startNextCut();
                    }

                    if (guiMode == GuiMode.Carve)
                    {
                        pumpkin.includedPattern = false;
                        // Start opens the carve menu; this branch is skipped while showCarveMenu
                        // is set, so the menu handles input until it is closed.
                        if (GamePad.GetState(playerIndex).Buttons.Start == ButtonState.Pressed &&
                            lastGamepadState.Buttons.Start == ButtonState.Released)
                        {
                            showCarveMenu = true;
                            carveMenu.Enable = true;
                        }
                    }
                }
            }
            else if (guiMode == GuiMode.Exit && !hasMoved)
            {
                hasMoved = true;
                // Exit confirmation: A quits the game, B goes back to the main menu.
                if (GamePad.GetState(playerIndex).Buttons.A == ButtonState.Pressed && lastGamepadState.Buttons.A == ButtonState.Released)
                {
                    this.Exit();
                }
                else if (GamePad.GetState(playerIndex).Buttons.B == ButtonState.Pressed && lastGamepadState.Buttons.B == ButtonState.Released)
                {
                    guiMode = GuiMode.MainMenu;
                    AudioManager.playButton();
                }
            }
            else if (guiMode == GuiMode.MainMenu && !hasMoved)
            {
                pumpkin.includedPattern = false;
                hasMoved = true;

                for (int i = 0; i < cloudPositions.Count; i++)
                {
                    cloudPositions[i] = new Vector2(cloudPositions[i].X + cloudSpeeds[i] * (float)gameTime.ElapsedGameTime.TotalSeconds, cloudPositions[i].Y);
                    if (cloudPositions[i].X < -600)
                    {
                        cloudPositions[i] = new Vector2(1300, cloudPositions[i].Y);
                    }
                }

                // While the cant-buy notice is up, A or B dismisses it and the main menu gets no
                // input.
                if (showCantBuy)
                {
                    if (GamePad.GetState(playerIndex).Buttons.A == ButtonState.Pressed && lastGamepadState.Buttons.A == ButtonState.Released)
                    {
                        showCantBuy = false;
                    }
                    else if (GamePad.GetState(playerIndex).Buttons.B == ButtonState.Pressed && lastGamepadState.Buttons.B == ButtonState.Released)
                    {
                        showCantBuy = false;
                    }
                }
                else
                {
                    mainMenu.Update(gameTime);
                }
            }

            // Overlay menus keep updating while they are shown or still fading out (alpha above
            // 0); at most one of these branches runs per frame, in the order shown.
            if (showIngame || ingameMenu.alpha > 0)
            {
                ingameMenu.Update();
            }
            else if (showCantBuy && !hasMoved)
            {
                if (GamePad.GetState(playerIndex).Buttons.A == ButtonState.Pressed && lastGamepadState.Buttons.A == ButtonState.Released)
                {
                    showCantBuy = false;
                }
                else if (GamePad.GetState(playerIndex).Buttons.B == ButtonState.Pressed && lastGamepadState.Buttons.B == ButtonState.Released)
                {
                    showCantBuy = false;
                }
            }
            else if (showCarveMenu || carveMenu.alpha > 0)
            {
                carveMenu.Update();
            }

            // Stored after every input check so the next frame's press and release tests compare
            // against this frame.
            lastState = Mouse.GetState();
            lastGamepadState = GamePad.GetState(playerIndex);
            pumpkin.Update(gameTime);
            cutter.Update();
            camera.Update(gameTime);
            AudioManager.audioManager.Update(gameTime);

            

            bloom.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Message box callback: EndShowMessageBox returns the chosen button's index, and 0 is the
        /// "Yes" button. A dismissed box gives null, which is not equal to 0, so nothing is
        /// deleted.
        /// </summary>
        public void deleteCarving(IAsyncResult result)
        {
            if(Guide.EndShowMessageBox(result) == 0)
            {
                //yes
                if (storageManager.Device == null || !storageManager.Device.IsConnected)
                {
                    storageManager.PromptForDevice();
                    storageManager.SpecificCallback = new AsyncCallback(finishDeleteCarving);
                    return;
                }
                // With a device already connected, deletion runs at once with a null result.
                finishDeleteCarving(null);
            }
        }

        /// <summary>
        /// Deletes the carving at currentLoad from storage and from the filename list, then loads
        /// the next one, or returns to the backup carving if none are left. Runs either directly
        /// (result null) or as the device selector's callback.
        /// </summary>
        public void finishDeleteCarving(IAsyncResult result)
        {
            storageManager.showDeviceSelector = false;
            storageManager.SpecificCallback = null;

            // If the device is still missing, the result is passed to the storage manager's own
            // selector callback.
            if (storageManager.Device == null || !storageManager.Device.IsConnected)
            {
                storageManager.deviceSelectorCallback(result);
            }

            if (result == null || result.IsCompleted)
            {
                if (storageManager.Device != null && storageManager.Device.IsConnected)
                {
                    StorageContainer container = storageManager.Device.OpenContainer("PumpkinChop2");
                    bool success = false;

                    try
                    {
                        string filename = Path.Combine(container.Path, filenames.filenames[currentLoad]);
                        if (System.IO.File.Exists(filename))
                        {
                            System.IO.File.Delete(filename);
                        }
                        // After removal currentLoad steps back one, floored at 0: deleting index 2
                        // of [a, b, c] leaves [a, b] and index 1 (b); deleting index 0 leaves
                        // index 0, which is now the old b.
                        filenames.filenames.RemoveAt(currentLoad);
                        currentLoad--;
                        if (currentLoad < 0)
                        {
                            currentLoad = 0;
                        }

                        needToSaveFilenames = true;

                        // Last carving deleted: go back to the carving from before browsing and
                        // close the browser.
                        if(filenames.filenames.Count == 0)
                        {
                            container.Dispose();
                            cutter = backupCutter;
                            for (int i = 0; i < cutter.cutouts.Count; i++)
                            {
                                pumpkin.Triangulate(i);
                            }
                            showLoading = false;
                        }
                        else
                        {
                            container.Dispose();
                            success = true;
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    // FinishSaveFilenames is called whether or not the delete succeeded; the new
                    // carving is loaded only on success.
                    cutter.FinishSaveFilenames(result);
                    if (success)
                    {
                        if (filenames.filenames.Count > 0)
                        {
                            // Keeps the index in range before loading the carving now at that
                            // position.
                            if (currentLoad >= filenames.filenames.Count)
                            {
                                currentLoad = 0;
                            }
                            cutter.Load(filenames.filenames[currentLoad]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a 2x2 quad in the XZ plane at y 0 (corners at -1 and 1) as a two-triangle fan. The
        /// vertex declaration is created on first use and reused; the caller must set up whatever
        /// effect draws it.
        /// </summary>
        public void drawQuad()
        {
            if (vertDec == null)
            {
                vertDec = new VertexDeclaration(GraphicsDevice, VertexPositionColor.VertexElements);
            }
            VertexPositionColor[] verts = new VertexPositionColor[4];
            verts[3].Position = new Vector3(-1, 0, -1);
            verts[2].Position = new Vector3(1, 0, -1);
            verts[1].Position = new Vector3(1, 0, 1);
            verts[0].Position = new Vector3(-1, 0, 1);

            
            GraphicsDevice.VertexDeclaration = vertDec;
            GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleFan, verts, 0, 2);
        }

        protected override void Draw(GameTime gameTime)
        {
            // On the first frame the splash is drawn before LoadEverythingElse runs, and the rest
            // of this method then draws with the freshly loaded content.
            GraphicsDevice.Clear(Color.CornflowerBlue);
            if (firstDraw)
            {
                setCarveCamera();
                firstDraw = false;
                spriteBatch.Begin();
                spriteBatch.Draw(splash, Vector2.Zero, Color.White);
                spriteBatch.End();
                LoadEverythingElse();
            }
            
            if (guiMode == GuiMode.Showoff)
            {
                // Showoff scenes use a much larger far plane than the carve view (150000 against
                // 30000).
                camera.FarPlane = 150000;
                if(useScene == 0)
                {
                    witchScene.Draw(gameTime);
                }
                else if (useScene == 1)
                {
                    forest.Draw(gameTime);
                }
                else
                {
                    graveyard.Draw(gameTime);
                }
               
                bloom.Draw(gameTime);
                

                // During a camera cut the current frame is resolved into texture slot 1 and the
                // previous view is drawn over it through FadeEffect with alpha set to fadeTimer.
                // Immediate sort mode sends each sprite straight to the device, so the effect pass
                // begun after spriteBatch.Begin applies to it.
                if (cameraControl.fadeTimer > 0)
                {
                    GraphicsDevice.ResolveBackBuffer(resolver);
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend,SpriteSortMode.Immediate, SaveStateMode.None);
                    FadeEffect.Parameters["alpha"].SetValue(cameraControl.fadeTimer);
                    FadeEffect.Parameters["ViewportSize"].SetValue(Resolution);
                    FadeEffect.Parameters["MatrixTransform"].SetValue(Matrix.Identity);
                    GraphicsDevice.Textures[1] = resolver;
                    FadeEffect.Begin();
                    FadeEffect.Techniques[0].Passes[0].Begin();

                    spriteBatch.Draw(cameraControl.lastView, Vector2.Zero, Color.White);
                    spriteBatch.End();

                    FadeEffect.Techniques[0].Passes[0].End();
                    FadeEffect.End();
                }
            }
            else if (guiMode == GuiMode.Splash)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(splash, Vector2.Zero, Color.White);
                // mainMenu and its font are created in LoadEverythingElse, so the prompt is drawn
                // only once loading is done; the origin at half the text size centres it on (640,
                // 550).
                if (doneLoading == true)
                {
                    spriteBatch.DrawString(mainMenu.font, "Press Start", new Vector2(640, 550), mainMenu.fontColor, 0, mainMenu.font.MeasureString("Press Start") * .5f, 1, SpriteEffects.None, 0);
                }
                spriteBatch.End();
            }
            else if (guiMode == GuiMode.Carve)
            {
                camera.FarPlane = 30000;
                
                // Background drawn with blending off, as an opaque fill behind the pumpkin.
                spriteBatch.Begin(SpriteBlendMode.None);
                spriteBatch.Draw(background, Vector2.Zero, Color.White);
                spriteBatch.End();

                pumpkin.Draw(gameTime, Matrix.Identity);

                // Depth testing is turned off so the cutter's outlines draw over the pumpkin
                // surface instead of being hidden by it.
                this.GraphicsDevice.RenderState.DepthBufferEnable = false;

                cutter.Draw(Matrix.CreateScale(pumpkin.scale));
                // While browsing, the overlay shows the selected carving's name with its last four
                // characters removed; the arrows appear only when there is more than one carving
                // to step to.
                if (showLoading && filenames.filenames.Count > 0 && currentLoad < filenames.filenames.Count)
                {
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                    spriteBatch.Draw(loadOverlay, Vector2.Zero, Color.White);
                    if (filenames.filenames.Count > 1)
                    {
                        spriteBatch.Draw(loadArrows, Vector2.Zero, Color.White);
                    }
                    string name = filenames.filenames[currentLoad];
                    name = name.Substring(0, name.Length - 4);
                    spriteBatch.DrawString(mainMenu.font, name, new Vector2(640, 550), mainMenu.fontColor, 0, mainMenu.font.MeasureString(name) * .5f, 1, SpriteEffects.None, 0);
                    spriteBatch.End();
                }
                else
                {
                    drawCursor();
                }
                
            }
            else if (guiMode == GuiMode.MainMenu || guiMode == GuiMode.Exit)
            {
                mainMenu.Draw(gameTime);
                bloom.Draw(gameTime);
                if (guiMode == GuiMode.Exit)
                {
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                    spriteBatch.Draw(exitBG, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
            }
            // Overlays are drawn after the mode's view so they sit on top; menus keep drawing
            // while they fade out.
            if (showIngame || ingameMenu.alpha > 0)
            {
                ingameMenu.Draw();
            }
            if (showCarveMenu || carveMenu.alpha > 0)
            {
                carveMenu.Draw();
            }
            if (showCantBuy)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                spriteBatch.Draw(cantBuyBG, Vector2.Zero, Color.White);
                spriteBatch.End();
            }
            // Storage status text: saving takes precedence over loading.
            if (storageManager.saving)
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(mainMenu.fontSmall, "Saving...Please Wait", new Vector2(800, 550), mainMenu.fontColor);
                spriteBatch.End();
            }
            else if(storageManager.loading)
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(mainMenu.fontSmall, "Loading...Please Wait", new Vector2(800, 550), mainMenu.fontColor);
                spriteBatch.End();
            }
            AudioManager.audioManager.Draw(gameTime);
        }

        /// <summary>
        /// Draws the cursor sprite at mousePos, sized from the camera distance and tinted by what
        /// the cutter reports the cursor can do there.
        /// </summary>
        private void drawCursor()
        {
            // Size in pixels is 7500 / distance: 50 at the default 150, 100 at the closest zoom of
            // 75, 30 at the farthest of 250.
            int m = (int)(15000 / 2 / camera.Distance);
            Rectangle mouse = new Rectangle((int)mousePos.X, (int)mousePos.Y, m, m);
            Color c = Color.White;
            // Tint priority: delete, then move, then insert, then the default green; holding X
            // forces the move colour since a point is being dragged.
            if (cutter.canDelete)
            {
                c = new Color(166, 74, 39);
            }
            else if (cutter.canMove)
            {
                c = new Color(69, 87, 151);
            }
            else if (cutter.canInsert)
            {
                c = Color.LightGreen;
            }
            else
            {
                c = new Color(114, 156, 106);
            }

            if (GamePad.GetState(playerIndex).Buttons.X == ButtonState.Pressed)
            {
                c = new Color(69, 87, 151);
            }

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // The origin (32, 32) is in texture pixels and is the point of the texture placed at
            // mousePos.
            spriteBatch.Draw(mouseTexture, mouse, null, c, 0, new Vector2(32, 32), SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}
