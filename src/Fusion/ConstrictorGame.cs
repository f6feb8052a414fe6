/*
 * Runs one match for up to four Creature players. Update counts down per-slot spawn cooldowns,
 * runs gameplay only once the HUD has faded in, and then moves particles, grid, both cameras and
 * the rotating lights. It also steps the start, gameplay and HUD fades that decide when the menu
 * opens and when the program exits. UpdateGameplay turns pad Start presses into spawns, spawns
 * powerups by mode, runs collisions, and empties slots whose creature went inactive. Draw renders
 * the menu first, then builds background and gameplay layers in resolve textures and composites
 * them. Initialize must run before Update or Draw, because it creates the cameras, render targets,
 * grid and particle manager those calls use.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Fusion
{
    /// <summary>
    /// Holds all match state. Other code reaches it through the static instance, which each
    /// constructor call overwrites, so the most recently built game is the one seen.
    /// </summary>
    public class ConstrictorGame
    {
        /// <summary>
        /// Assigned in the constructor, not in Initialize, so it is set before any subsystem is
        /// initialized.
        /// </summary>
        public static ConstrictorGame instance;
        public bool quit = false;
        /// <summary>
        /// Used as the alpha of every gameplay layer in Draw. Starting at -0.4, it is below zero
        /// for the first part of its climb once startFade reaches 1, so the arena appears after the
        /// title.
        /// </summary>
        public float gameplayFade = -0.4f;
        /// <summary>
        /// Gates gameplay: UpdateGameplay runs only once this reaches 0.8, and a quit exits once it
        /// falls to -0.2 or below. From -1.6 it must climb 2.4 before players can join.
        /// </summary>
        public float hudFade = -1.6f;
        public bool donutWorld = false;
        public bool ghostWorld = false;
        /// <summary>
        /// Accumulates frame time for the once-per-second frame rate sample.
        /// </summary>
        public TimeSpan elapsedTime;
        public int frameRate;
        /// <summary>
        /// Incremented once per Draw and copied into frameRate each time a second of game time has
        /// passed.
        /// </summary>
        private int frameCounter;
        public Menu menu;

        /// <summary>
        /// The grid is built at twice these values (640 by 360), and random powerups are placed at
        /// offsets scaled by them with a random sign, so they act as half-extents of the arena.
        /// </summary>
        public float fieldWidth = 320;
        public float fieldHeight = 180;

        /// <summary>
        /// Stepped toward 1 from the first frame. It is the title's alpha, and the fade block in
        /// Update waits until it reaches 1.
        /// </summary>
        public float startFade = 0f;
        /// <summary>
        /// Climbs while the arena is empty and opens the menu at 2. UpdateGameplay zeroes it every
        /// frame a player exists.
        /// </summary>
        public float boredTimer = 0f;

        private SpriteFont fontAlexis;

        public bool useChaseCam = true;
        public Camera gameCam;
        public Camera chaseCam;
        /// <summary>
        /// Weight of the chase camera view when it is added into the background; 0.7 while someone
        /// plays, 0 otherwise.
        /// </summary>
        public float chaseCamFade = 0;

        public PostProcessing bloomer;
        public GameGrid grid;
        public ParticleManager particleManager;

        /// <summary>
        /// All six are created in Initialize with the back buffer's size and format, so
        /// ResolveBackBuffer can copy into them.
        /// </summary>
        public ResolveTexture2D gameResolve;
        public ResolveTexture2D backgroundResolve;
        public ResolveTexture2D gameBlend;
        public ResolveTexture2D particleBlend;
        public ResolveTexture2D chaseResolve;
        public ResolveTexture2D menuResolve;

        /// <summary>
        /// Light is a struct, so assignments through lights[i] write straight into the array
        /// element. UpdateLights overwrites every field each frame.
        /// </summary>
        public Light[] lights = new Light[4];
        public float lightAngle;

        /// <summary>
        /// Slot i belongs to the pad whose PlayerIndex has value i; a null slot means that pad has
        /// no creature.
        /// </summary>
        public Creature[] players = new Creature[4];
        /// <summary>
        /// Per-slot respawn cooldown. It is held at 3.2 while the slot is occupied and counts down
        /// only once the slot is empty, so a pad must wait after losing its creature.
        /// </summary>
        public float[] spawnTimers = new float[4];

        public bool decay = false;

        #region Power-up Index

        /// <summary>
        /// In Hoard and Sport this gates the random powerups that fill in once the ball requirement
        /// is met; other modes ignore it.
        /// </summary>
        public bool spawnPowerups = false;
        /// <summary>
        /// Decremented directly rather than stepped, so it can go below zero. A branch that spawns
        /// nothing leaves it there and retries next frame.
        /// </summary>
        public float powerupSpawnTimer = 0;

        private List<Entity> powerups;
        /// <summary>
        /// Collects powerups that became inactive during the collision loop, because a List cannot
        /// be changed while a foreach walks it.
        /// </summary>
        private List<Entity> deadPowerups;

        public GameMode mode = GameMode.Normal;

        /// <summary>
        /// Slot index of the one creature that keeps its dash in Wraith mode.
        /// </summary>
        private int currentVictim = 0;

        /// <summary>
        /// Counts occupied slots. A creature that has just gone inactive still counts until the end
        /// of UpdateGameplay nulls its slot.
        /// </summary>
        public int activePlayerCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (players[i] != null)
                        count++;
                }
                return count;
            }
        }

        #endregion
        #region Highscore Index

        public Highscores scores;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates only objects that need no loaded content. Cameras, textures, grid and particles
        /// wait for Initialize.
        /// </summary>
        public ConstrictorGame()
        {
            instance = this;
            menu = new Menu();
            powerups = new List<Entity>();
            deadPowerups = new List<Entity>();
            bloomer = new PostProcessing(Core.instance);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Both cameras start from the same pose above the arena, but only gameCam accepts direct
        /// control.
        /// </summary>
        public void Initialize()
        {
            chaseCam = new Camera();
            chaseCam.origin = new Vector3(0, 0, 720);
            chaseCam.heading = new Vector3(0, 0.8f, -0.5f);

            gameCam = new Camera();
            gameCam.origin = new Vector3(0, 0, 720);
            gameCam.heading = new Vector3(0, 0.8f, -0.5f);
            gameCam.allowControl = true;

            bloomer.Initialize();

            particleManager = new ParticleManager();
            particleManager.Initialize();

            menu.Initialize();

            fontAlexis = Core.fonts["Alexis"];

            spawnPowerups = true;

            backgroundResolve = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
            chaseResolve = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
            menuResolve = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
            gameResolve = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
            gameBlend = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);
            particleBlend = new ResolveTexture2D(Core.graphicsDevice, Core.bufferWidth, Core.bufferHeight, 0, Core.bufferFormat);

            // The grid gets twice the field extents, covering both sides of the origin.
            grid = new GameGrid((int)fieldWidth * 2, (int)fieldHeight * 2);
            grid.Initialize();
        }

        #endregion
        #region Update

        /// <summary>
        /// Order matters: cooldowns tick before gameplay so SpawnPlayer sees this frame's value,
        /// and gameplay runs before the camera target is chosen so the leader's position is
        /// current.
        /// </summary>
        public void Update(GameTime time)
        {
            float period = (float)time.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < 4; i++)
            {
                // For occupied slots this countdown is undone later in the frame, when
                // UpdateGameplay resets the timer to 3.2.
                spawnTimers[i] = Common.Step(spawnTimers[i], 0, period);
            }

            // Until the HUD has faded in, Start presses, powerups and creatures are all frozen.
            if (hudFade >= 0.8f)
            {
                UpdateGameplay(period);
            }
            Highscores.Update();
            menu.Update(period);

            particleManager.Update(period);
            grid.Update(period);

            chaseCam.Update(period);
            gameCam.Update(period);

            UpdateLights(period);

            #region Framerate Index

            elapsedTime += time.ElapsedGameTime;

            // Subtracting one second keeps the remainder: at 1.016 s the sample is taken and 0.016
            // s carries into the next second.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }

            #endregion

            if (activePlayerCount > 0)
            {
                // Picks the highest scorer. With the strict comparison, a tie stays with the
                // lowest slot.
                Creature closestToFirstPlace = null;
                for (int i = 0; i < 4; i++)
                {
                    if (players[i] != null)
                    {
                        if (closestToFirstPlace == null || players[i].score > closestToFirstPlace.score)
                            closestToFirstPlace = players[i];
                    }
                }

                // Places the chase camera above the leader by three radii and 32 units behind it
                // along its heading. For radius 4 at the origin, it sits at (0,0,12) minus 32
                // times the heading vector.
                chaseCam.targetOrigin = closestToFirstPlace.origin + new Vector3(0, 0, closestToFirstPlace.radius * 3) - (Common.AngleToV3(closestToFirstPlace.angle) * 32);
                chaseCam.targetHeading = Common.AngleToV3(closestToFirstPlace.angle);
                chaseCamFade = Common.Step(chaseCamFade, 0.7f, period * 0.5f);
            }
            else
            {
                // With nobody playing, the chase camera drifts to the same overview pose as the
                // game camera and its blend fades out.
                chaseCam.targetOrigin = new Vector3(0, -460, 400);
                chaseCam.targetHeading = new Vector3(0, 1f, -0.8f);
                chaseCamFade = Common.Step(chaseCamFade, 0, period * 0.5f);
            }

            // Camera.isControlled is static. While nothing controls a camera, gameCam is pulled
            // back to the fixed overview pose.
            if (!Camera.isControlled)
            {
                gameCam.targetOrigin = new Vector3(0, -460, 400);
                gameCam.targetHeading = new Vector3(0, 1f, -0.8f);
            }

            startFade = Common.Step(startFade, 1f, period * 0.5f);

            #region Fade Index

            // Fades and the idle timer only move once the title has fully faded in.
            if (startFade >= 1f)
            {
                if (!quit)
                {
                    if (!menu.showMenu)
                    {
                        gameplayFade = Common.Step(gameplayFade, 1f, period * 0.25f);
                    }
                    else
                    {
                        // An open menu dims the arena to 0.4 instead of hiding it.
                        gameplayFade = Common.Step(gameplayFade, 0.4f, period * 0.25f);
                    }
                    hudFade = Common.Step(hudFade, 1f, period * 0.25f);

                    boredTimer = Common.Step(boredTimer, 2f, period);

                    // Reached after about two seconds of an empty arena, because UpdateGameplay
                    // zeroes the timer whenever a creature exists.
                    if (boredTimer >= 2f)
                    {
                        menu.showMenu = true;
                    }
                }
                else
                {
                    // Quitting drives both gameplay and HUD down toward -1.
                    gameplayFade = Common.Step(gameplayFade, -1f, period * 0.25f);
                    hudFade = Common.Step(hudFade, -1f, period * 0.25f);
                }
            }
            // Checked outside the startFade block. If quit is set before the title finishes,
            // hudFade is not stepped, and the exit happens as soon as hudFade is already at or
            // below -0.2, as it is from its start value.
            if (quit)
            {
                if (hudFade <= -0.2f)
                {
                    Core.instance.Exit();
                }
            }

            #endregion
        }
        /// <summary>
        /// Each pad's Start press asks for a spawn every frame. SpawnPlayer ignores occupied or
        /// cooling slots, so holding Start does not stack creatures.
        /// </summary>
        public void UpdateGameplay(float period)
        {
            GamePadState pad = GamePad.GetState(PlayerIndex.One);
            if (pad.Buttons.Start == ButtonState.Pressed)
            {
                SpawnPlayer(PlayerIndex.One);
            }

            pad = GamePad.GetState(PlayerIndex.Two);
            if (pad.Buttons.Start == ButtonState.Pressed)
            {
                SpawnPlayer(PlayerIndex.Two);
            }

            pad = GamePad.GetState(PlayerIndex.Three);
            if (pad.Buttons.Start == ButtonState.Pressed)
            {
                SpawnPlayer(PlayerIndex.Three);
            }

            pad = GamePad.GetState(PlayerIndex.Four);
            if (pad.Buttons.Start == ButtonState.Pressed)
            {
                SpawnPlayer(PlayerIndex.Four);
            }

            // All powerup timers and spawning pause while the arena is empty.
            if (activePlayerCount > 0)
            {
                boredTimer = 0;
                Powerup.ballTimer = Common.Step(Powerup.ballTimer, 0, period);
                Powerup.foodTimer = Common.Step(Powerup.foodTimer, 0, period);
                Powerup.powerupTimer = Common.Step(Powerup.powerupTimer, 0, period);
                powerupSpawnTimer -= period;

                // Wraith with two or more players matches no special branch and falls to the last
                // else, spawning a random type.
                if (powerupSpawnTimer <= 0)
                {
                    Powerup powerup = new Powerup();

                    #region Mode-Specific Powerup Generation
                    // Counts balls already in play, which limits how many more Hoard and Sport
                    // add.
                    int ballPowerups = 0;
                    foreach (Powerup onscreenPowerup in powerups)
                    {
                        if (onscreenPowerup.type == PowerupType.Ball)
                        {
                            ballPowerups++;
                        }
                    }

                    if (mode == GameMode.Wraith && activePlayerCount < 2)
                    {
                        powerupSpawnTimer = 2;
                    }
                    else if (mode == GameMode.Hoard)
                    {
                        // Hoard needs at least two players. With the cap checked as <= 8, a ninth
                        // ball can still be added. Balls appear within 128 units of the centre at
                        // height 80, and the next spawn waits 2 s plus up to 4.8 s.
                        if (activePlayerCount > 1)
                        {
                            if (ballPowerups <= 8)
                            {
                                powerup.Initialize(PowerupType.Ball);
                                powerup.origin = new Vector3(0, 0, 80);
                                powerup.origin.X = Common.Random() * 128 * Common.RndmSign();
                                powerup.origin.Y = Common.Random() * 128 * Common.RndmSign();
                                powerups.Add(powerup);
                                powerupSpawnTimer = 2f + (Common.Random() * 4.8f);
                            }
                            else if (spawnPowerups)
                            {
                                powerup.Initialize(Powerup.RandomPowerup);
                                powerup.origin.X = Common.Random() * fieldWidth * Common.RndmSign();
                                powerup.origin.Y = Common.Random() * fieldHeight * Common.RndmSign();
                                powerups.Add(powerup);
                                powerupSpawnTimer = 1f + (Common.Random() * 8f);
                            }
                        }
                    }
                    else if (mode == GameMode.Sport)
                    {
                        // Slots 0 and 2 form one side and slots 1 and 3 the other; both sides need
                        // someone. With only players One and Three, nothing spawns and the timer
                        // stays expired.
                        if ((players[0] != null || players[2] != null) && (players[1] != null || players[3] != null))
                        {
                            // Sport keeps a single ball, dropped at the centre at height 80.
                            if (ballPowerups <= 0)
                            {
                                powerup.Initialize(PowerupType.Ball);
                                powerup.origin = new Vector3(0, 0, 80);
                                powerups.Add(powerup);
                                powerupSpawnTimer = 4;
                            }
                            else if (spawnPowerups)
                            {
                                powerup.Initialize(Powerup.RandomPowerup);
                                powerup.origin.X = Common.Random() * fieldWidth * Common.RndmSign();
                                powerup.origin.Y = Common.Random() * fieldHeight * Common.RndmSign();
                                powerups.Add(powerup);
                                powerupSpawnTimer = 1f + (Common.Random() * 8f);
                            }
                        }
                    }
                    else if (mode == GameMode.Predator)
                    {
                        // Every random type except Warp is turned into Predator, so this mode only
                        // spawns Warp or Predator powerups.
                        PowerupType type = Powerup.RandomType;
                        if (type != PowerupType.Warp)
                        {
                            type = PowerupType.Predator;
                        }
                        powerup.Initialize(type);
                        powerup.origin.X = Common.Random() * fieldWidth * Common.RndmSign();
                        powerup.origin.Y = Common.Random() * fieldHeight * Common.RndmSign();
                        powerups.Add(powerup);
                        powerupSpawnTimer = 1f + (Common.Random() * 8f);
                    }
                    else
                    {
                        // Default modes respawn fastest, 1 s plus up to 2.4 s.
                        powerup.Initialize(Powerup.RandomType);
                        powerup.origin.X = Common.Random() * fieldWidth * Common.RndmSign();
                        powerup.origin.Y = Common.Random() * fieldHeight * Common.RndmSign();
                        powerups.Add(powerup);
                        powerupSpawnTimer = 1f + (Common.Random() * 2.4f);
                    }
                    #endregion
                }
                foreach (Powerup powerup in powerups)
                {
                    powerup.Update(period);
                }

                // A powerup that has gone inactive is added once for each player checked
                // afterwards. Removing an entry already gone from the list does nothing, so the
                // duplicates are harmless.
                foreach (Creature player in players)
                    foreach (Powerup powerup in powerups)
                        if (player != null && powerup != null)
                        {
                            player.CollidePowerup(powerup);

                            if (!powerup.active)
                            {
                                deadPowerups.Add(powerup);
                            }
                        }
                foreach (Powerup powerup in deadPowerups)
                {
                    powerups.Remove(powerup);
                }
                deadPowerups.Clear();

                #region Mode-Specific Upkeep

                // If the victim's slot is empty or its creature inactive, a new slot is drawn. A
                // draw that lands on an empty slot is simply retried next frame.
                if (mode == GameMode.Wraith)
                {
                    if (activePlayerCount > 0)
                    {
                        if (players[currentVictim] == null || !players[currentVictim].active)
                        {
                            currentVictim = (int)Common.Random(0, 4);
                        }
                    }
                }

                for (int i = 0; i < 4; i++)
                {
                    if (players[i] != null)
                    {
                        Creature player = players[i];

                        // Dash is re-enabled every frame, and the mode branches below override it;
                        // a mode that stops doing so leaves dashing on.
                        player.dashAllowed = true;
                        // Holding the cooldown at 3.2 while occupied means it only starts counting
                        // once this creature's slot is emptied.
                        spawnTimers[i] = 3.2f;

                        if (mode == GameMode.Wraith)
                        {
                            // Non-victims are held at 4 on their predator and ghost timers and
                            // cannot dash, for as long as they are not the victim.
                            if (currentVictim != i)
                            {
                                player.predatorTimer = 4f;
                                player.ghostTimer = 4f;
                                player.dashAllowed = false;
                            }
                            else
                            {
                                player.dashAllowed = true;
                            }
                        }
                        else if (mode == GameMode.Dance)
                        {
                            player.predatorTimer = 4f;
                            player.dashAllowed = false;
                        }
                        else if (mode == GameMode.Sport || mode == GameMode.Hoard)
                        {
                            // Sport and Hoard pin every creature at length 8 and force donutWorld
                            // off each frame.
                            player.targetLength = 8;
                            donutWorld = false;
                        }

                        if (decay)
                        {
                            // With decay on, a creature loses one unit of target length each time
                            // its decayTimer has run out, then waits 1.6 s. Hoard, Sport and
                            // Wraith are exempt.
                            if (player.decayTimer <= 0 && mode != GameMode.Hoard && mode != GameMode.Sport && mode != GameMode.Wraith)
                            {
                                player.targetLength -= 1;
                                player.decayTimer = 1.6f;
                            }
                        }
                    }
                }

                #endregion
                // Each creature updates, then every other live creature collides against it. Its
                // slot is cleared only after those collisions, so an inactive creature still takes
                // part in collisions this frame.
                for (int i = 0; i < 4; i++)
                {
                    if (players[i] != null)
                    {
                        players[i].Update(period);

                        foreach (Creature player2 in players)
                            if (players[i] != null && player2 != null && players[i] != player2)
                                player2.CollideCreature(players[i]);

                        if (!players[i].active)
                        {
                            players[i] = null;
                        }
                    }
                }
            }
            else
            {
                // With no players, every powerup is destroyed. The spawn timer is set to 1 and not
                // decremented while empty, so the first powerup comes one second after someone
                // joins.
                foreach (Powerup powerup in powerups)
                    powerup.Destroy();

                powerupSpawnTimer = 1;
            }
        }
        #endregion
        #region Light Updates

        /// <summary>
        /// Each frame the four lights are rebuilt at fixed corners (±240, ±120, height 120) and
        /// then rotated about Z by lightAngle. Because positions are reset first, the rotation does
        /// not compound.
        /// </summary>
        public void UpdateLights(float period)
        {
            lights[0].color = new Vector4(0.8f, 0.0f, 1f, 0.6f);
            lights[0].position = new Vector3(-240, -120, 120);
            lights[0].range = 512;
            lights[0].falloff = 1;

            lights[1].color = new Vector4(1f, 1f, 1f, 0.6f);
            lights[1].position = new Vector3(240, -120, 120);
            lights[1].range = 512;
            lights[1].falloff = 1;

            lights[2].color = new Vector4(0.8f, 0.0f, 0.2f, 0.6f);
            lights[2].position = new Vector3(240, 120, 120);
            lights[2].range = 512;
            lights[2].falloff = 1;

            lights[3].color = new Vector4(0.0f, 0.2f, 0.6f, 0.6f);
            lights[3].position = new Vector3(-240, 120, 120);
            lights[3].range = 512;
            lights[3].falloff = 1;

            for (int i = 0; i < 4; i++)
            {
                lights[i].position = Vector3.Transform(lights[i].position, Matrix.CreateRotationZ(lightAngle));
                // Parameter names Light0 to Light3 follow the array index.
                lights[i].UpdateEffects("Light" + i);
            }

            // Advances one radian per second of game time before ClampAngle wraps it.
            lightAngle += period;
            lightAngle = Common.ClampAngle(lightAngle);
        }
        #endregion
        #region Player Index

        /// <summary>
        /// Creates a creature only in the pad's own slot, and only if that slot is empty and its
        /// cooldown has reached zero.
        /// </summary>
        public void SpawnPlayer(PlayerIndex index)
        {
            if (index == PlayerIndex.One && players[0] == null && spawnTimers[0] <= 0)
            {
                players[0] = new Creature();
                players[0].Initialize(index);
            }
            else if (index == PlayerIndex.Two && players[1] == null && spawnTimers[1] <= 0)
            {
                players[1] = new Creature();
                players[1].Initialize(index);
            }
            else if (index == PlayerIndex.Three && players[2] == null && spawnTimers[2] <= 0)
            {
                players[2] = new Creature();
                players[2].Initialize(index);
            }
            else if (index == PlayerIndex.Four && players[3] == null && spawnTimers[3] <= 0)
            {
                players[3] = new Creature();
                players[3].Initialize(index);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The menu is rendered and resolved first because the scene passes below reuse the back
        /// buffer. The final frame stacks background, additive gameBlend at 80% fade, gameResolve,
        /// additive particleBlend, title text and the menu, then applies bloom.
        /// </summary>
        public void Draw(GameTime time)
        {
            menu.Render(time);

            Core.graphicsDevice.ResolveBackBuffer(menuResolve);

            gameCam.SetEffectParameters();

            RenderBackground(time);
            RenderGameplay(time);

            Core.graphicsDevice.Clear(Color.Black);
            Core.spriteBatch.Draw(backgroundResolve, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), new Color(1f, 1f, 1f, gameplayFade));
            Core.additiveBatch.Draw(gameBlend, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), new Color(1f, 1f, 1f, gameplayFade * 0.8f));
            Core.spriteBatch.Draw(gameResolve, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), new Color(1f, 1f, 1f, gameplayFade));
            Core.additiveBatch.Draw(particleBlend, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), new Color(1f, 1f, 1f, gameplayFade));

            // The subtitle fades out twice as fast as the HUD fades in: with startFade 1 and
            // hudFade 0.3 it is 0.4, and it reaches 0 at hudFade 0.5.
            float titleFade = startFade;

            if (hudFade > 0)
            {
                titleFade -= hudFade * 2;
            }

            Core.spriteBatch.DrawString(fontAlexis, "Constrictor", new Vector2(500, 40), new Color(0f, 1f, 1f, startFade));

            if (!quit)
                Core.spriteBatch.DrawString(Core.fonts["Expoo"], "An Indigo Forge Game", new Vector2(512, 64), new Color(0.8f, 0.0f, 1f, titleFade));

            Core.spriteBatch.Draw(menuResolve, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), new Color(1f, 1f, 1f, hudFade));
            Core.EndBatch();

            bloomer.Draw(time);

            frameCounter++;
        }

        /// <summary>
        /// Draws the previous chase frame back through darkenEffect at scale 0.05, then the grid,
        /// creatures, powerups and particles from the leader's view. It resolves into chaseResolve
        /// and restores gameCam's parameters for later passes.
        /// </summary>
        public void RenderChaseCam(GameTime time)
        {
            chaseCam.SetEffectParameters();
            Core.graphicsDevice.Clear(Color.TransparentBlack);

            Core.darkenEffect.Parameters["scale"].SetValue(0.05f);
            bloomer.DrawFullscreenQuad(chaseResolve, Core.bufferWidth, Core.bufferHeight, Core.darkenEffect);

            grid.RenderGrid(time);

            foreach (Creature player in players)
                if (player != null)
                    player.Draw(time);

            foreach (Powerup powerup in powerups)
                powerup.Draw(time);

            particleManager.Draw();

            Core.graphicsDevice.ResolveBackBuffer(chaseResolve);
            gameCam.SetEffectParameters();
        }

        /// <summary>
        /// The grid is drawn alone and resolved first. Stars, the chase view weighted by
        /// chaseCamFade, and the grid are then layered and resolved into backgroundResolve.
        /// </summary>
        public void RenderBackground(GameTime time)
        {
            grid.RenderStars();
            if (useChaseCam)
                RenderChaseCam(time);

            Core.graphicsDevice.Clear(Color.TransparentBlack);
            grid.RenderGrid(time);
            Core.graphicsDevice.ResolveBackBuffer(grid.gridResolve);

            Core.graphicsDevice.Clear(Color.TransparentBlack);

            Core.spriteBatch.Draw(grid.starResolve, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), Color.White);
            if (useChaseCam)
                Core.additiveBatch.Draw(chaseResolve, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), new Color(1, 1, 1, chaseCamFade));
            Core.spriteBatch.Draw(grid.gridResolve, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), Color.White);

            Core.EndBatch();

            Core.graphicsDevice.ResolveBackBuffer(backgroundResolve);
        }

        /// <summary>
        /// Makes three layers. gameResolve holds creatures and powerups, with backgroundResolve
        /// bound to texture slot 1 for their shaders. gameBlend and particleBlend each redraw their
        /// own previous contents through darkenEffect (0.05 and 0.03) before adding the new frame,
        /// so they carry over from frame to frame.
        /// </summary>
        public void RenderGameplay(GameTime time)
        {
            grid.RenderGrid(time);
            Core.graphicsDevice.ResolveBackBuffer(grid.gridResolve);
            Core.graphicsDevice.Clear(Color.TransparentBlack);

            Core.graphicsDevice.Textures[1] = backgroundResolve;

            foreach (Creature player in players)
                if (player != null)
                    player.Draw(time);

            foreach (Powerup powerup in powerups)
                powerup.Draw(time);

            Core.graphicsDevice.ResolveBackBuffer(gameResolve);
            Core.EndBatch();
            Core.graphicsDevice.Clear(Color.TransparentBlack);

            Core.darkenEffect.Parameters["scale"].SetValue(0.05f);
            bloomer.DrawFullscreenQuad(gameBlend, Core.bufferWidth, Core.bufferHeight, Core.darkenEffect);

            Core.spriteBatch.Draw(gameResolve, new Rectangle(0, 0, Core.bufferWidth, Core.bufferHeight), Color.White);
            Core.EndBatch();

            Core.graphicsDevice.ResolveBackBuffer(gameBlend);
            Core.EndBatch();
            Core.graphicsDevice.Clear(Color.TransparentBlack);

            Core.darkenEffect.Parameters["scale"].SetValue(0.03f);
            bloomer.DrawFullscreenQuad(particleBlend, Core.bufferWidth, Core.bufferHeight, Core.darkenEffect);

            Core.EndBatch();

            particleManager.Draw();
            Core.graphicsDevice.ResolveBackBuffer(particleBlend);
        }

        #endregion

        #region Lights

        /// <summary>
        /// Field names match the shader structure members that UpdateEffects writes.
        /// </summary>
        public struct Light
        {
            public Vector3 position;
            public Vector4 color;
            public float range;
            public float falloff;

            /// <summary>
            /// Writes the same values to both shine effects under one parameter name, so instanced
            /// and ordinary draws are lit alike.
            /// </summary>
            public void UpdateEffects(string lightName)
            {
                Core.shineEffect.Parameters[lightName].StructureMembers["color"].SetValue(color);
                Core.shineEffect.Parameters[lightName].StructureMembers["position"].SetValue(position);
                Core.shineEffect.Parameters[lightName].StructureMembers["range"].SetValue(range);
                Core.shineEffect.Parameters[lightName].StructureMembers["falloff"].SetValue(falloff);

                Core.shineInstanced.Parameters[lightName].StructureMembers["color"].SetValue(color);
                Core.shineInstanced.Parameters[lightName].StructureMembers["position"].SetValue(position);
                Core.shineInstanced.Parameters[lightName].StructureMembers["range"].SetValue(range);
                Core.shineInstanced.Parameters[lightName].StructureMembers["falloff"].SetValue(falloff);
            }
        }

        #endregion
    }
}
