using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fusion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

// The tests share Core's and Highscores' static state, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Constrictor.Tests
{
    // Starts and steps the game as Program.Main does, driven only through the stand-in's pads and keyboard.
    static class Play
    {
        // The storage container lives under the user's documents: the tests keep theirs in a folder of their own.
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "constrictor-tests-" + Environment.ProcessId);
        /// <summary>
        /// Start deletes this file unless asked to keep it, so a test sees no scores saved by an
        /// earlier one.
        /// </summary>
        public static string SavedScores => Path.Combine(Home, "Documents", "SavedGames", "Constrictor", "highscores.xml");

        public static ConstrictorGame Game => Core.game;

        public static Core Start(bool keepSavedScores = false)
        {
            // HOME is set before the file check and before Core is built, so the deletion and the
            // game's storage both point into Home.
            Environment.SetEnvironmentVariable("HOME", Home);
            if (!keepSavedScores && File.Exists(SavedScores))
                File.Delete(SavedScores);
            // Highscores is static and outlives each Core: clearing it keeps one test's scores and
            // pending save out of the next.
            Highscores.scoreData = null;
            Highscores.totalScores = null;
            Highscores.saveRequired = false;
            // Food and spawn points are drawn at random: each start seeds the game's Random alike, so it plays the same game.
            typeof(Common).GetField("pRnd", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Common.inst, new Random(0));
            // Keys or buttons left held by the previous test would otherwise still be down on the
            // new Core's first frame.
            Keyboard.SetState(new KeyboardState());
            for (int i = 0; i < 4; i++)
                GamePad.SetState((PlayerIndex)i, new GamePadState());

            Core core = new Core();
            core.Tick();
            return core;
        }

        // The start-up fade is over and the game takes input after about 12 s.
        public static Core StartPlayable(GameMode mode = GameMode.Normal)
        {
            Core core = Start();
            core.Seconds(12);
            Game.mode = mode;
            return core;
        }

        public static void Seconds(this Core core, float seconds)
        {
            // Fixed 60 frames a second: 1.5 s is 90 ticks, and a part-frame still takes a whole
            // tick, so 0.01 s is one.
            for (int frame = 0; frame < seconds * 60; frame++)
                core.Tick();
        }

        public static void Hold(params Keys[] keys) => Keyboard.SetState(new KeyboardState(keys));

        public static void Hold(PlayerIndex pad, params Buttons[] buttons) =>
            GamePad.SetState(pad, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));

        /// <summary>
        /// One frame held, one released, so each press is a fresh edge and the next Press never
        /// finds the key still down.
        /// </summary>
        public static void Press(this Core core, params Keys[] keys)
        {
            Hold(keys);
            core.Tick();
            Hold();
            core.Tick();
        }

        public static void Press(this Core core, PlayerIndex pad, params Buttons[] buttons)
        {
            Hold(pad, buttons);
            core.Tick();
            Hold(pad);
            core.Tick();
        }

        /// <summary>
        /// The field is private and read by name: a rename fails here at run time, not at compile
        /// time.
        /// </summary>
        public static List<Entity> Powerups =>
            (List<Entity>)typeof(ConstrictorGame).GetField("powerups", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);

        public static Powerup Spawn(PowerupType type, Vector3 origin)
        {
            Powerup powerup = new Powerup();
            powerup.Initialize(type);
            // Origin is set after Initialize, so it overrides any position Initialize gives.
            powerup.origin = origin;
            return powerup;
        }

        public static Creature Join(this Core core, PlayerIndex pad, params Buttons[] buttons)
        {
            // Start and the extra buttons go down in the same frame.
            core.Press(pad, [Buttons.Start, .. buttons]);
            return Game.players[(int)pad];
        }
    }
}
