// Stand-in for XNA's game loop on this machine: fixed 1/60 s frames, pads read from standard input.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    internal static class FrameClock
    {
        public static TimeSpan Now;
    }

    public class GameComponent : IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game)
        {
            Visible = true;
        }

        public bool Visible { get; set; }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public override void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    public class GameComponentCollection : Collection<GameComponent>
    {
        internal Game game;

        protected override void InsertItem(int index, GameComponent item)
        {
            base.InsertItem(index, item);
            if (game.initialized)
            {
                item.Initialize();
            }
        }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }

        /// <summary>
        /// Does nothing here, while XNA's resizes the device to the preferred sizes; the device
        /// takes those sizes only once, when Run creates it, so later changes have no effect.
        /// </summary>
        public void ApplyChanges()
        {
        }
    }

    public class Game
    {
        internal GraphicsDeviceManager graphicsDeviceManager;
        internal bool initialized;
        bool exitRequested;

        public Game()
        {
            Content = new ContentManager();
            Components = new GameComponentCollection();
            Components.game = this;
        }

        public ContentManager Content { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public void Run()
        {
            GraphicsDevice = new GraphicsDevice(graphicsDeviceManager.PreferredBackBufferWidth, graphicsDeviceManager.PreferredBackBufferHeight);
            FrameClock.Now = TimeSpan.Zero;
            MediaPlayer.Reset();
            Initialize();
            TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            TimeSpan total = TimeSpan.Zero;
            string lastScreen = null;
            // Unlike XNA, the loop also stops once standard input runs out, and a frame's screen
            // line is printed only when it differs from the previous one.
            while (!exitRequested && GamePad.ReadFrame())
            {
                total += step;
                FrameClock.Now = total;
                MediaPlayer.Advance();
                GameTime gameTime = new GameTime(total, step);
                Update(gameTime);
                GraphicsDevice.BeginFrame();
                Draw(gameTime);
                string screen = GraphicsDevice.EndFrame();
                if (screen != lastScreen)
                {
                    Console.WriteLine(screen);
                    lastScreen = screen;
                }
            }
            UnloadContent();
        }

        public void Exit()
        {
            exitRequested = true;
        }

        protected virtual void Initialize()
        {
            initialized = true;
            foreach (GameComponent component in new System.Collections.Generic.List<GameComponent>(Components))
            {
                component.Initialize();
            }
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in new System.Collections.Generic.List<GameComponent>(Components))
            {
                component.Update(gameTime);
            }
        }

        /// <summary>
        /// Empty here, so drawable components are never drawn by the base class, unlike XNA's
        /// Game.Draw, which draws each visible one.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
        }
    }
}
