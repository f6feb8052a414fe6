// Stands in for Microsoft XNA Framework 3.1, which runs only on Windows with DirectX and which no registry
// serves: the game loop. Run() steps the game at a fixed 1/60 s, paced to real time, until Exit(); Tick()
// runs one such frame unpaced, so that tests can step the game.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One, Two, Three, Four
    }

    public class GameTime
    {
        internal GameTime(TimeSpan elapsedGameTime) { ElapsedGameTime = elapsedGameTime; }

        public TimeSpan ElapsedGameTime { get; }
    }

    public class Game : IDisposable
    {
        private readonly GameTime frameTime = new GameTime(TimeSpan.FromSeconds(1.0 / 60));
        private bool initialized;
        private bool exiting;

        public Game()
        {
            Content = new ContentManager(Services);
        }

        public GameServiceContainer Services { get; } = new GameServiceContainer();
        public GameComponentCollection Components { get; } = new GameComponentCollection();
        public ContentManager Content { get; set; }

        public GraphicsDevice GraphicsDevice =>
            ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;

        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (int frame = 1; !exiting; frame++)
            {
                Tick();
                TimeSpan wait = frame * frameTime.ElapsedGameTime - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        public void Tick()
        {
            if (!initialized)
            {
                initialized = true;
                ((GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceService))).CreateDevice();
                Initialize();
            }
            Update(frameTime);
            Draw(frameTime);
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components)
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            // Every component is updated in list order in this stub, whereas XNA skips disabled
            // components and orders them by UpdateOrder.
            foreach (GameComponent component in Components)
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
                (component as DrawableGameComponent)?.Draw(gameTime);
        }

        public void Dispose() { }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// A type added twice replaces the earlier provider in this stub, unlike XNA, which throws
        /// an ArgumentException for a service that is already present.
        /// </summary>
        public void AddService(Type type, object provider) => services[type] = provider;
        public object GetService(Type type) => services.GetValueOrDefault(type);
    }

    public class GameComponentCollection : List<GameComponent> { }

    public class GameComponent
    {
        public GameComponent(Game game) { Game = game; }

        public Game Game { get; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { }

        public GraphicsDevice GraphicsDevice => Game.GraphicsDevice;

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// This does nothing in this stub, so the preferred back-buffer sizes are stored but never
        /// applied, whereas XNA applies them to the graphics device.
        /// </summary>
        public void ApplyChanges() { }

        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice();
        }
    }
}
