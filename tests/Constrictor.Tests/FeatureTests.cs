/*
 * Drives the whole game through Play's helpers and checks what each feature does. Each test starts
 * a fresh Core with Play.Start or Play.StartPlayable, feeds it frames with Seconds and Tick and
 * input with Press, Hold and Join, and then reads fields on ConstrictorGame, its creatures and
 * menu, and Core's static managers. Time passes only as 60 ticks per second, so Seconds(0.5f) is
 * 30 ticks. Play.Start clears the keys, the pads and the highscores and seeds the game's Random
 * with 0, so each test replays the same game. The tests share static state, so they depend on
 * running one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fusion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Constrictor.Tests
{
    // One test for each thing the game offers, through Core as Program.Main starts it.
    public class FeatureTests
    {
        [Fact]
        public void Start_ShowsTheAttractScreenAndOpensTheMenuWhenIdle()
        {
            // Start has already ticked once, so a storage device must exist after that first
            // frame.
            Core core = Play.Start();
            ConstrictorGame game = Play.Game;
            Assert.NotNull(Core.storageDevice);
            // The star, light angle and ticker position are taken before the first second so the
            // checks below can show that each one moves.
            Vector3 star = game.grid.starPositions[0];
            float lightAngle = game.lightAngle;
            float ticker = game.menu.infoTextPosition;

            // Sixty ticks in, the start fade sits between 0.45 and 0.55, and the info ticker's
            // position has dropped.
            core.Seconds(1);
            Assert.InRange(game.startFade, 0.45f, 0.55f);
            Assert.NotEqual(star, game.grid.starPositions[0]);
            Assert.NotEqual(lightAngle, game.lightAngle);
            Assert.True(game.menu.infoTextPosition < ticker);

            // At 3.8 s the menu is still closed and by 4.2 s it has opened on its own, so the idle
            // opening falls between those two times.
            core.Seconds(2.8f);
            Assert.False(game.menu.showMenu);
            core.Seconds(0.4f);
            Assert.True(game.menu.showMenu);

            // About 26 s in, the ticker has moved on to the next info text, so its count reads 1.
            core.Seconds(22);
            Assert.Equal(1, game.menu.infoTextCount);
        }

        [Fact]
        public void Menu_StepsTheModesAndSwitchesTheOptions()
        {
            // StartPlayable has already run 12 s, and the menu opened long before that.
            Core core = Play.StartPlayable();
            ConstrictorGame game = Play.Game;
            Assert.True(game.menu.showMenu);

            // Each Press is a down frame and then an up frame, so the mode moves one step per
            // press: Normal, then Predator, then Hoard from pad two's d-pad.
            core.Press(Keys.Right);
            Assert.Equal(GameMode.Predator, game.mode);
            core.Press(PlayerIndex.Two, Buttons.DPadRight);
            Assert.Equal(GameMode.Hoard, game.mode);
            // Pad three's left stick is pushed right for one frame and then released through
            // Hold's all-zero stick. That moves Hoard to Sport, so the stick steps the menu like
            // the d-pad. Choosing Sport also turns spawnPowerups off.
            GamePad.SetState(PlayerIndex.Three, new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0));
            core.Tick();
            Play.Hold(PlayerIndex.Three);
            core.Tick();
            Assert.Equal(GameMode.Sport, game.mode);
            Assert.False(game.spawnPowerups);
            // Two steps from Sport reach Dance, and one step back lands on Wraith, which gives the
            // mode order Sport, Wraith, Dance.
            core.Press(Keys.Right);
            core.Press(Keys.Right);
            Assert.Equal(GameMode.Dance, game.mode);
            core.Press(Keys.Left);
            Assert.Equal(GameMode.Wraith, game.mode);

            // Down moves to the next option row. Right turns that row's switch on and Left turns
            // it off. Below the mode, the rows run powerups, donut world, ghost world, decay,
            // chase cam and music.
            core.Press(Keys.Down);
            core.Press(Keys.Right);
            Assert.True(game.spawnPowerups);
            core.Press(Keys.Down);
            core.Press(Keys.Right);
            Assert.True(game.donutWorld);
            core.Press(Keys.Down);
            core.Press(Keys.Right);
            Assert.True(game.ghostWorld);
            core.Press(Keys.Down);
            core.Press(Keys.Right);
            Assert.True(game.decay);
            core.Press(Keys.Down);
            core.Press(Keys.Left);
            Assert.False(game.useChaseCam);
            core.Press(Keys.Down);
            core.Press(Keys.Left);
            Assert.False(Core.soundManager.musicShouldPlay);

            // Back closes the menu even with no player in the game.
            core.Press(Keys.Back);
            Assert.False(game.menu.showMenu);
        }

        [Fact]
        public async Task QuitGame_FadesOutAndEndsTheProgram()
        {
            Core core = Play.StartPlayable();
            // Seven Downs reach the last row, and Enter on it sets quit.
            for (int i = 0; i < 7; i++)
                core.Press(Keys.Down);
            core.Press(Keys.Enter);
            Assert.True(Play.Game.quit);

            // Four seconds later the HUD fade is below zero.
            core.Seconds(4);
            Assert.True(Play.Game.hudFade < 0);
            // WhenAny gives back the run task only if Run returns before the ten-second delay
            // does, so a loop that never ends fails the test instead of hanging it.
            Task run = Task.Run(core.Run);
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.True(Play.Game.hudFade <= -0.2f);
        }

        [Fact]
        public void Pads_JoinAsTheirCreatureAndLeaveWithBack()
        {
            Core core = Play.StartPlayable();
            ConstrictorGame game = Play.Game;

            // Join presses Start, plus any extra buttons, on one pad and returns that pad's slot.
            // Pad one with no shoulder button gets Python, which moves within half a second and
            // has five pieces.
            Creature python = core.Join(PlayerIndex.One);
            Assert.Equal("Python", python.name);
            Vector3 spawn = python.origin;
            core.Seconds(0.5f);
            Assert.NotEqual(spawn, python.origin);
            Assert.Equal(5, python.currentLength);
            // A shoulder button held while joining changes the creature: LeftShoulder on pad two
            // gives Dragon and RightShoulder on pad three gives Python. Pad four with neither gets
            // Wyrm.
            Assert.Equal("Dragon", core.Join(PlayerIndex.Two, Buttons.LeftShoulder).name);
            Assert.Equal("Python", core.Join(PlayerIndex.Three, Buttons.RightShoulder).name);
            Assert.Equal("Wyrm", core.Join(PlayerIndex.Four).name);
            Assert.Equal(4, game.activePlayerCount);

            // Back on a pad takes its creature out and clears the slot. Pressing Start again at
            // once joins nothing, but 3.2 s later the pad can join again.
            core.Press(PlayerIndex.One, Buttons.Back);
            Assert.False(python.active);
            Assert.Null(game.players[0]);
            Assert.Null(core.Join(PlayerIndex.One));
            core.Seconds(3.2f);
            Assert.NotNull(core.Join(PlayerIndex.One));
        }

        [Fact]
        public void Keys_SteerSlowAndDash()
        {
            // The keys steer player one. Putting the head at the centre keeps it clear of the
            // walls, and after 0.25 s the cruise speed sits between 118 and 138.
            Core core = Play.StartPlayable();
            Creature python = core.Join(PlayerIndex.One);
            python.origin = Vector3.Zero;
            core.Seconds(0.25f);
            Assert.InRange(python.speed, 118, 138);

            float angle = python.angle;
            // Holding D lowers the heading angle and holding A raises it.
            Play.Hold(Keys.D);
            core.Seconds(0.25f);
            Assert.True(python.angle < angle);
            angle = python.angle;
            Play.Hold(Keys.A);
            core.Seconds(0.25f);
            Assert.True(python.angle > angle);

            // Holding S for half a second brings the speed down to between 54 and 74.
            Play.Hold(Keys.S);
            core.Seconds(0.5f);
            Assert.InRange(python.speed, 54, 74);

            // Holding W builds up dashCharge without dashing. Letting go of every key fires the
            // dash, which goes faster than 128.
            Play.Hold(Keys.W);
            core.Seconds(0.5f);
            Assert.True(python.dashCharge > 0);
            Assert.False(python.dashing);
            Play.Hold();
            core.Seconds(0.1f);
            Assert.True(python.dashing);
            Assert.True(python.speed > 128);
        }

        [Fact]
        public void Food_GrowsAndScoresAndPowerupsStartTheirTimers()
        {
            // Play.Spawn makes a powerup outside the game's list, and CollidePowerup applies it
            // straight away. A large pellet adds 8 to the target length and 8 points, and the
            // pellet is used up.
            Core core = Play.StartPlayable();
            Creature python = core.Join(PlayerIndex.One);
            Assert.Empty(Play.Powerups);

            Powerup pellet = Play.Spawn(PowerupType.PelletLarge, python.origin);
            python.CollidePowerup(pellet);
            Assert.Equal(5 + 8, python.targetLength);
            Assert.Equal(8, python.points);
            Assert.False(pellet.active);

            // Each timed powerup sets its own timer to 16 and adds the points listed beside it.
            var timers = new (PowerupType type, Func<float> timer, int points)[]
            {
                (PowerupType.Fat, () => python.bigTimer, 6),
                (PowerupType.Tiny, () => python.smallTimer, 4),
                (PowerupType.Fast, () => python.fastTimer, 6),
                (PowerupType.Ghost, () => python.ghostTimer, 4),
                (PowerupType.Predator, () => python.predatorTimer, 6),
                (PowerupType.Untouchable, () => python.godTimer, 6),
            };
            foreach (var (type, timer, points) in timers)
            {
                // The points are read after each 0.1 s pause and just before the pickup, so only
                // the pickup's own points are compared.
                core.Seconds(0.1f);
                int before = python.points;
                python.CollidePowerup(Play.Spawn(type, python.origin));
                Assert.Equal(16, timer());
                Assert.Equal(before + points, python.points);
            }

            // Three more seconds are enough for the game to spawn powerups of its own.
            core.Seconds(3);
            Assert.NotEmpty(Play.Powerups);

            // A body one piece short of the longest there is grows to it, and no further, however much more it eats.
            Vector3 step = Common.AngleToV3(python.angle) * 12;
            // The pieces are laid in a straight line, 12 units apart, behind the head along its
            // heading.
            for (int i = 0; i < Creature.MaxLength - 1; i++)
                python.pieces[i] = new Creature.Piece(python.origin - step * (i + 1), python.angle, 6);
            // With the current and target lengths at MaxLength - 2, the pellet's +8 is cut off at
            // MaxLength - 1, and the creature stays alive.
            python.currentLength = python.targetLength = Creature.MaxLength - 2;
            python.CollidePowerup(Play.Spawn(PowerupType.PelletLarge, python.origin));
            core.Seconds(1);
            Assert.True(python.active);
            Assert.Equal(Creature.MaxLength - 1, python.currentLength);
        }

        [Fact]
        public void Fight_AHeadOnAnotherBodyDiesAndScoresItsKiller()
        {
            // Hoard mode. Both creatures play 2.1 s after joining before the collision is set up.
            Core core = Play.StartPlayable(GameMode.Hoard);
            Creature python = core.Join(PlayerIndex.One);
            Creature centipede = core.Join(PlayerIndex.Two);
            core.Seconds(2.1f);

            // The centipede's head is put on the python's third piece. One tick later the
            // centipede is gone and its slot is cleared, the python has a kill, and the
            // centipede's name is in the Hoard score table. Pad two joining with no shoulder gets
            // Centipede here.
            centipede.origin = python.pieces[2].origin;
            core.Tick();
            Assert.False(centipede.active);
            Assert.Null(Play.Game.players[1]);
            Assert.Equal(1, python.kills);
            Assert.Contains(Highscores.scoreData.hoardScores, score => score.name == "Centipede");
        }

        [Fact]
        public void Wraith_HuntsOnePlayerWithGhostPredatorsThatCannotDash()
        {
            // In Wraith mode, one tick after both join, the first player can dash and is no
            // predator. The second cannot dash, carries both ghost and predator timers, and scores
            // by its longest length.
            Core core = Play.StartPlayable(GameMode.Wraith);
            Creature hunted = core.Join(PlayerIndex.One);
            Creature wraith = core.Join(PlayerIndex.Two);
            core.Tick();

            Assert.True(hunted.dashAllowed);
            Assert.True(hunted.predatorTimer <= 0);
            Assert.False(wraith.dashAllowed);
            Assert.True(wraith.ghostTimer > 0 && wraith.predatorTimer > 0);
            Assert.Equal(wraith.longest, wraith.score);
        }

        [Fact]
        public void Highscores_AreSavedOnceTheGameIdlesAndLoadedAtTheNextStart()
        {
            // The large pellet gives the python 8 points before it leaves.
            Core core = Play.StartPlayable();
            Creature python = core.Join(PlayerIndex.One);
            python.CollidePowerup(Play.Spawn(PowerupType.PelletLarge, python.origin));

            core.Press(PlayerIndex.One, Buttons.Back);   // leaves, and opens the menu, as nobody plays
            core.Press(Keys.Back);                       // closes it, so that the game idles
            // The file is still missing 1.5 s after the menu closes and is written by 2.5 s.
            core.Seconds(1.5f);
            Assert.False(File.Exists(Play.SavedScores));
            core.Seconds(1);
            Assert.Contains("<name>Python</name>", File.ReadAllText(Play.SavedScores));

            // A restart that keeps the file loads exactly one normal score, Python with 8.
            Play.Start(keepSavedScores: true);
            Assert.Equal(new Score("Python", 8), Highscores.scoreData.normalScores.Single());
        }

        [Fact]
        public void Hud_SaysWhenATeamModeWantsAnotherPlayer()
        {
            // In Sport mode with nobody playing, the highscore heading reads "The Greatest".
            Core core = Play.StartPlayable(GameMode.Sport);
            Menu menu = Play.Game.menu;
            Assert.Equal("The Greatest", menu.highscoreText);

            // With one player in Sport the two-player timer runs, and once a second player joins
            // it runs out within 2 s.
            core.Join(PlayerIndex.One);
            core.Seconds(1);
            Assert.True(menu.twoPlayerTimer > 0);
            core.Join(PlayerIndex.Two);
            core.Seconds(2);
            Assert.True(menu.twoPlayerTimer <= 0);
        }

        [Fact]
        public void Frames_DrawEveryCreatureAndLayerWithAndWithoutTheChaseCam()
        {
            Core core = Play.StartPlayable(GameMode.Sport);
            ConstrictorGame game = Play.Game;
            // Four pads joining in order with no shoulder buttons get model indices 1 to 4.
            for (int pad = 0; pad < 4; pad++)
                core.Join((PlayerIndex)pad);
            Assert.Equal(new[] { 1, 2, 3, 4 }, game.players.Select(player => player.modelIndex));

            // Frames run in Sport with the chase cam, then in Hoard without it, then in Normal
            // with the donut world, so each of these draw paths runs.
            core.Seconds(1.5f);
            game.mode = GameMode.Hoard;
            game.useChaseCam = false;
            core.Seconds(1.5f);
            game.mode = GameMode.Normal;
            game.donutWorld = true;
            core.Seconds(1);

            // Particles have been made, and the frame rate matches the 60 ticks per second.
            Assert.NotEmpty(game.particleManager.particleInstances);
            Assert.InRange(game.frameRate, 59, 61);
        }

        [Fact]
        public void Music_LoopsWhileOnAndStopsWhenSwitchedOff()
        {
            Core core = Play.StartPlayable();
            // Music plays from the start. The music row is six Downs below the mode, and Left and
            // Right on it stop and restart the music on the same press.
            Assert.True(Core.soundManager.musicIsPlaying);

            for (int i = 0; i < 6; i++)
                core.Press(Keys.Down);
            core.Press(Keys.Left);
            Assert.False(Core.soundManager.musicIsPlaying);
            core.Press(Keys.Right);
            Assert.True(Core.soundManager.musicIsPlaying);
        }

        [Fact]
        public void Rumble_ReachesThePadsRumblerAndDecays()
        {
            // Joining rumbles pad one's hard motor. After 1.5 s both of its motors are back at 0,
            // and pad two never rumbled.
            Core core = Play.StartPlayable();
            core.Join(PlayerIndex.One);
            Rumbler rumbler = Input.rumblers[0];
            Assert.True(rumbler.hardPower > 0);

            core.Seconds(1.5f);
            Assert.Equal(0, rumbler.hardPower);
            Assert.Equal(0, rumbler.fastPower);
            Assert.Equal(0, Input.rumblers[1].hardPower);
        }

        [Fact]
        public void InstancedModel_IsReadWithItsPartsFromTheContentFile()
        {
            Core core = Play.Start();
            // The file holds six ints and then zeroed bytes for three vertices. The asserts below
            // read this back as one part with three indices, 0, 2 and 1, and three vertices.
            using (BinaryWriter file = new BinaryWriter(File.Create(Path.Combine(AppContext.BaseDirectory, "Content", "Models", "Triangle.xnb"))))
            {
                foreach (int value in new[] { 1, 3, 0, 2, 1, 3 })
                    file.Write(value);
                file.Write(new byte[3 * VertexPositionNormalTexture.SizeInBytes]);
            }

            InstancedModel triangle = Core.content.Load<InstancedModel>("Content\\Models\\Triangle");
            InstancedModelPart part = Assert.Single(triangle.modelParts);
            Assert.Equal(3, part.indexCount);
            Assert.Equal(3, part.vertexCount);
            int[] indices = new int[3];
            part.indexBuffer.GetData(indices);
            Assert.Equal(new[] { 0, 2, 1 }, indices);

            // With the python's body model swapped for this triangle, a creature still joins and
            // grows to five pieces while frames draw it.
            PythonModel.bodyModel = triangle;
            core.Seconds(12);
            core.Join(PlayerIndex.One);
            core.Seconds(0.5f);
            Assert.Equal(5, Play.Game.players[0].currentLength);
        }
    }
}
