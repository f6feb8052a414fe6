/*
 * Hosts the game on the XNA Game loop and keeps its shared resources in static fields that the
 * rest of the program reads: the graphics device, two sprite batches, fonts, models, effects, the
 * sound manager and the storage device. The constructor asks for a 1280 by 720 back buffer and
 * adds gamer services. LoadContent fills every asset field and only then creates and initializes
 * the ConstrictorGame. Each frame, Update steps input, then sound, then the game. Draw wraps the
 * game's drawing in both sprite batches, which EndBatch can flush in between.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Fusion
{
    public class Core : Microsoft.Xna.Framework.Game
    {
        public static Core instance;
        public static ConstrictorGame game;

        public static GraphicsDeviceManager deviceManager;
        public static GraphicsDevice graphicsDevice;
        /// <summary>
        /// Only the constructor reads these here, so changing them after it has run does not resize
        /// the back buffer through this code.
        /// </summary>
        public static int bufferWidth = 1280;
        public static int bufferHeight = 720;
        public static SurfaceFormat bufferFormat = SurfaceFormat.Color;

        public static ContentManager content;
        public static SpriteBatch spriteBatch;
        public static SpriteBatch additiveBatch;

        /// <summary>
        /// Keyed by the asset names that LoadContent uses, such as fonts["Alexis"]; looking up a
        /// name that was never loaded throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>();
        public static Dictionary<string, Model> models = new Dictionary<string, Model>();
        public static Effect shineEffect;
        public static Effect shineInstanced;
        public static Effect darkenEffect;

        public static SoundManager soundManager;
        public static StorageDevice storageDevice;

        #region Constructor

        public Core()
        {
            instance = this;
            deviceManager = new GraphicsDeviceManager(this);
            deviceManager.PreferredBackBufferWidth = bufferWidth;
            deviceManager.PreferredBackBufferHeight = bufferHeight;
            // Keeps the Game's own content manager in a static field, so code that holds no Core
            // reference can still load assets.
            content = Content;
            // Gamer services must be registered for the Guide, which Initialize uses to show the
            // storage device selector.
            Components.Add(new GamerServicesComponent(this));
        }

        #endregion

        #region Initialization

        protected override void Initialize()
        {
            // In XNA the base call also runs LoadContent, so the assets and the game exist before
            // the selector is shown.
            base.Initialize();
            // storageDevice stays null until StorageDeviceChosen runs.
            Guide.BeginShowStorageDeviceSelector(StorageDeviceChosen, null);
        }

        private void StorageDeviceChosen(IAsyncResult result)
        {
            storageDevice = Guide.EndShowStorageDeviceSelector(result);
            // Runs only after storageDevice is set, so the load can use the chosen device.
            Highscores.Load();
        }

        protected override void LoadContent()
        {
            graphicsDevice = GraphicsDevice;
            spriteBatch = new SpriteBatch(graphicsDevice);
            additiveBatch = new SpriteBatch(graphicsDevice);

            foreach (string name in new string[] { "Alexis", "Expoo", "Aliens" })
                fonts[name] = content.Load<SpriteFont>("Content/Fonts/" + name);

            foreach (string name in new string[] { "pellet", "lightning", "big", "small", "ghost", "predator", "star" })
                models[name] = content.Load<Model>("Content/Models/" + name);

            shineEffect = content.Load<Effect>("Content/Effects/Shine");
            shineInstanced = content.Load<Effect>("Content/Effects/ShineInstanced");
            darkenEffect = content.Load<Effect>("Content/Effects/Darken");

            // Each creature class keeps its parts in static fields that are set once here; some
            // parts load as InstancedModel and others as Model, according to each field's type.
            PythonModel.headModel = content.Load<Model>("Content/Models/PythonHead");
            PythonModel.jawModel = content.Load<Model>("Content/Models/PythonJaw");
            PythonModel.bodyModel = content.Load<InstancedModel>("Content/Models/PythonBody");
            PythonModel.tailModel = content.Load<Model>("Content/Models/PythonTail");

            BuggerModel.headModel = content.Load<Model>("Content/Models/BuggerHead");
            BuggerModel.jawModel = content.Load<Model>("Content/Models/BuggerJaw");
            BuggerModel.bodyModel = content.Load<InstancedModel>("Content/Models/BuggerBody");
            BuggerModel.feetModel = content.Load<InstancedModel>("Content/Models/BuggerFeet");
            BuggerModel.tailModel = content.Load<Model>("Content/Models/BuggerTail");

            DragonModel.headModel = content.Load<Model>("Content/Models/DragonHead");
            DragonModel.jawModel = content.Load<Model>("Content/Models/DragonJaw");
            DragonModel.bodyModel = content.Load<InstancedModel>("Content/Models/DragonBody");
            DragonModel.feetModel = content.Load<Model>("Content/Models/DragonFeet");
            DragonModel.tailModel = content.Load<Model>("Content/Models/DragonTail");

            WyrmModel.headModel = content.Load<Model>("Content/Models/WyrmHead");
            WyrmModel.toothModel = content.Load<InstancedModel>("Content/Models/WyrmTooth");
            WyrmModel.bodyModel = content.Load<InstancedModel>("Content/Models/WyrmBody");
            WyrmModel.tailModel = content.Load<Model>("Content/Models/WyrmTail");

            soundManager = new SoundManager();
            soundManager.Initialize();

            // Created last, after every asset above is loaded and the sound manager is
            // initialized.
            game = new ConstrictorGame();
            game.Initialize();
        }

        #endregion

        #region Update

        protected override void Update(GameTime gameTime)
        {
            // Seconds since the last update, for example about 0.0167 at 60 updates per second.
            float period = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Input is read before the game updates, so the game acts on this frame's keys and pad
            // state.
            Input.Update(period);
            soundManager.Update(period);
            game.Update(gameTime);

            base.Update(gameTime);
        }

        #endregion

        #region Rendering

        protected override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            // Both batches stay open while the game draws, so its code can add sprites to either
            // one without calling Begin itself.
            additiveBatch.Begin(SpriteBlendMode.Additive);

            game.Draw(gameTime);

            // With the default deferred sorting, each batch draws its sprites when it ends, so the
            // additive sprites, ended second, land on top of the alpha-blended ones.
            spriteBatch.End();
            additiveBatch.End();

            base.Draw(gameTime);
        }

        // Ends both batches, so that what was drawn reaches the target, and begins them again.
        public static void EndBatch()
        {
            // Call this only while both batches are begun, as they are during game.Draw; End on a
            // batch that has not begun throws InvalidOperationException.
            spriteBatch.End();
            additiveBatch.End();
            spriteBatch.Begin();
            additiveBatch.Begin(SpriteBlendMode.Additive);
        }

        #endregion
    }
}
