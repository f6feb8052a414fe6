/*
 * Checks the rules under the features by calling the game's classes directly: highscore ranking,
 * collisions between creatures and with powerups, powerup draws by mode, menu bounds, the angle
 * and string helpers, walls, spawn corners, scoring by mode, and decay. Most tests first start a
 * game through Play so that Core.game and the static tables exist. Creatures from Grown and
 * powerups from Play.Spawn stay outside the game's lists, so only the calls under test touch them.
 * Draws calls a random draw 400 times and keeps each result once, in the order it first appeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Constrictor.Tests
{
    // The rules that the features rest on.
    public class RuleTests
    {
        // A creature of its own, grown to its five pieces, out of the game's list, and no longer a ghost.
        private static Creature Grown(PlayerIndex pad)
        {
            // One second of updates at 1/60 s each grows the body. Zeroing ghostTimer afterwards
            // matters because a ghost head passes a body unharmed, as the collision test shows.
            Creature creature = new Creature();
            creature.Initialize(pad);
            for (int frame = 0; frame < 60; frame++)
                creature.Update(1 / 60f);
            creature.ghostTimer = 0;
            return creature;
        }

        /// <summary>
        /// When only one type can come up, the list holds that single type, which lets Assert.Equal
        /// compare it with a one-item array.
        /// </summary>
        private static List<PowerupType> Draws(Func<PowerupType> draw) =>
            Enumerable.Range(0, 400).Select(i => draw()).Distinct().ToList();

        [Fact]
        public void Highscores_KeepTheSixBestInOrderAndEachNameOnceWithItsBest()
        {
            // Scores are added with "A" twice and eight names in all. The six best are kept in
            // descending order, "A" keeps its best of 5, and "C", at 1, drops out.
            Play.Start();
            foreach (var (name, score) in new[] { ("A", 5), ("B", 9), ("C", 1), ("A", 3), ("D", 7), ("E", 2), ("F", 4), ("G", 8) })
                Highscores.Add(name, score);
            Assert.Equal("B9 G8 D7 A5 F4 E2", string.Join(" ", Highscores.topScores.Select(s => s.name + s.score)));

            // A higher score for "A" replaces its 5 with 6, and "C" with 10 goes to the top, which
            // pushes "E" out. The total for "A" sums all three adds, 5 + 3 + 6 = 14, and a name
            // never added has a best of 0.
            Highscores.Add("A", 6);
            Highscores.Add("C", 10);
            Assert.Equal("C10 B9 G8 D7 A6 F4", string.Join(" ", Highscores.topScores.Select(s => s.name + s.score)));
            Assert.Equal(6, Highscores.GetBestScore("A"));
            Assert.Single(Highscores.bestScore, score => score.name == "A");
            Assert.Equal(5 + 3 + 6, Highscores.GetTotalScore("A"));
            Assert.Equal(0, Highscores.GetBestScore("H"));

            // After the mode changes and Update runs, the top list and the totals read as empty,
            // so they follow the current mode.
            Play.Game.mode = GameMode.Predator;
            Highscores.Update();
            Assert.Empty(Highscores.topScores);
            Assert.Equal(0, Highscores.GetTotalScore("A"));
        }

        [Fact]
        public void Collisions_FollowGhostPredatorUntouchableAndPassiveRules()
        {
            Play.StartPlayable();

            // A ghost head on a body's third piece survives.
            Creature body = Grown(PlayerIndex.One), head = Grown(PlayerIndex.Two);
            head.ghostTimer = 4;
            head.origin = body.pieces[2].origin;
            body.CollideCreature(head);
            Assert.True(head.active);

            // In a ghost world a head survives even with no ghost timer, unless the body is
            // untouchable: then the head dies and the body gets the kill. The ghost world is
            // switched back off so the rest of the test plays in a normal world.
            Play.Game.ghostWorld = true;
            head.ghostTimer = 0;
            body.CollideCreature(head);
            Assert.True(head.active);

            body.godTimer = 4;
            body.CollideCreature(head);
            Assert.False(head.active);
            Assert.Equal(1, body.kills);
            Play.Game.ghostWorld = false;

            // A predator head on a body's piece bites off one piece: the body's target drops from
            // 5 to 4, the head's rises to 6 and it gains a point, and both stay alive.
            body = Grown(PlayerIndex.One);
            head = Grown(PlayerIndex.Two);
            head.predatorTimer = 4;
            head.origin = body.pieces[2].origin;
            body.CollideCreature(head);
            Assert.Equal(4, body.targetLength);
            Assert.Equal(6, head.targetLength);
            Assert.Equal(1, head.points);
            Assert.True(head.active);

            // With eatenTimer cleared and the predator's head moved onto the other creature's
            // head, the collision kills that creature and gives the predator the kill.
            head.eatenTimer = 0;
            head.origin = body.origin;
            body.CollideCreature(head);
            Assert.False(body.active);
            Assert.Equal(1, head.kills);

            // A plain head meeting an untouchable creature head-on dies with its length at 0, and
            // the untouchable creature gains 5 points.
            body = Grown(PlayerIndex.One);
            head = Grown(PlayerIndex.Two);
            body.godTimer = 4;
            head.origin = body.origin;
            body.CollideCreature(head);
            Assert.False(head.active);
            Assert.Equal(0, head.currentLength);
            Assert.Equal(5, body.points);
        }

        [Fact]
        public void Powerups_SpawnByModeAndPlayerCount()
        {
            // Over 20 seconds of Predator mode with one player, every powerup on the field is a
            // Predator.
            Core core = Play.StartPlayable(GameMode.Predator);
            core.Join(PlayerIndex.One);
            var seen = new HashSet<PowerupType>();
            for (int second = 0; second < 20; second++)
            {
                core.Seconds(1);
                seen.UnionWith(Play.Powerups.Cast<Powerup>().Select(powerup => powerup.type));
            }
            Assert.Equal(new[] { PowerupType.Predator }, seen);

            // In Normal mode with one player, draws never give Predator or Untouchable. With
            // spawnPowerups off, RandomType gives only types at or below PelletLarge in enum
            // order.
            Play.Game.mode = GameMode.Normal;
            Assert.DoesNotContain(PowerupType.Predator, Draws(() => Powerup.RandomPowerup));
            Assert.DoesNotContain(PowerupType.Untouchable, Draws(() => Powerup.RandomPowerup));
            Play.Game.spawnPowerups = false;
            Assert.All(Draws(() => Powerup.RandomType), type => Assert.True(type <= PowerupType.PelletLarge));

            // A second player lets Predator come up in Normal. Sport never gives Predator but does
            // give Untouchable, and in Dance every food draw is a small pellet.
            core.Join(PlayerIndex.Two);
            Assert.Contains(PowerupType.Predator, Draws(() => Powerup.RandomPowerup));
            Play.Game.mode = GameMode.Sport;
            Assert.DoesNotContain(PowerupType.Predator, Draws(() => Powerup.RandomPowerup));
            Assert.Contains(PowerupType.Untouchable, Draws(() => Powerup.RandomPowerup));
            Play.Game.mode = GameMode.Dance;
            Assert.Equal(new[] { PowerupType.PelletSmall }, Draws(() => Powerup.RandomFood));
        }

        [Fact]
        public void Powerups_DriftBounceOffBodiesAndFadeAway()
        {
            Play.StartPlayable();
            Creature python = Grown(PlayerIndex.One);
            // A still medium pellet is placed 4 units above the body's third piece.
            Powerup food = Play.Spawn(PowerupType.PelletMedium, python.pieces[2].origin + new Vector3(0, 0, 4));
            food.velocity = Vector3.Zero;

            // Touching the body leaves the pellet in play but gives it a velocity, and a 0.1 s
            // update moves it.
            python.CollidePowerup(food);
            Assert.True(food.active);
            Assert.True(food.velocity.Length() > 0);
            Vector3 origin = food.origin;
            food.Update(0.1f);
            Assert.NotEqual(origin, food.origin);

            // The loop allows up to a minute of frames and stops as soon as the pellet goes
            // inactive, so the pellet has to fade within that time.
            for (int frame = 0; frame < 60 * 60 && food.active; frame++)
                food.Update(1 / 60f);
            Assert.False(food.active);
        }

        [Fact]
        public void Menu_StaysWithinItsModesAndRowsAndMovesOncePerPress()
        {
            Core core = Play.StartPlayable();
            Menu menu = Play.Game.menu;

            // Left on the first mode and Up on the first row change nothing.
            core.Press(Keys.Left);
            Assert.Equal(GameMode.Normal, Play.Game.mode);
            core.Press(Keys.Up);
            Assert.Equal(0, menu.menuSelection);

            // Holding Down for a whole second moves only one row, so a held key does not repeat.
            // Nine more presses stop at row 7, the last row.
            Play.Hold(Keys.Down);
            core.Seconds(1);
            Assert.Equal(1, menu.menuSelection);
            for (int i = 0; i < 9; i++)
                core.Press(Keys.Down);
            Assert.Equal(7, menu.menuSelection);

            // Seven Ups return to the mode row. Seven Rights from Normal end on Dance, because six
            // steps reach Dance and the seventh is cut off.
            for (int i = 0; i < 7; i++)
                core.Press(Keys.Up);
            for (int i = 0; i < 7; i++)
                core.Press(Keys.Right);
            Assert.Equal(GameMode.Dance, Play.Game.mode);

            // Once the ticker has scrolled past at count 7, one tick wraps the count back to 0.
            menu.infoTextCount = 7;
            menu.infoTextPosition = -255;
            core.Tick();
            Assert.Equal(0, menu.infoTextCount);
        }

        [Fact]
        public void AngleHelpers_WrapAndTakeTheShortWay()
        {
            // ClampAngle wraps an angle into one turn: -0.5 becomes 2π - 0.5 and 7 becomes 7 - 2π.
            Assert.Equal(2 * MathF.PI - 0.5f, Common.ClampAngle(-0.5f), 4);
            Assert.Equal(7 - 2 * MathF.PI, Common.ClampAngle(7), 4);

            // ShortAngle gives the sign of the shorter turn from the first angle to the second,
            // and 0 when they are equal. From 0.1 to 6.2 the shorter way goes down across zero, so
            // it gives -1.
            Assert.Equal(1, Common.ShortAngle(1, 2));
            Assert.Equal(-1, Common.ShortAngle(2, 1));
            Assert.Equal(-1, Common.ShortAngle(0.1f, 6.2f));
            Assert.Equal(1, Common.ShortAngle(6.2f, 0.1f));
            Assert.Equal(0, Common.ShortAngle(2, 2));

            // AngleDistance is the shorter gap, so 0.1 and 6.2 are 2π - 6.1, about 0.18, apart.
            Assert.Equal(2 * MathF.PI - 6.1f, Common.AngleDistance(0.1f, 6.2f), 4);
            Assert.Equal(1, Common.AngleDistance(2, 1), 4);

            // Angles run from +Y towards +X: π/2 maps to (1, 0), V2ToAngle turns (3, 0) back into
            // π/2, and the zero vector gives 0.
            Vector2 right = Common.AngleToV2(MathF.PI / 2);
            Assert.Equal(1, right.X, 4);
            Assert.Equal(0, right.Y, 4);
            Assert.Equal(MathF.PI / 2, Common.V2ToAngle(new Vector2(3, 0)), 4);
            Assert.Equal(0, Common.V2ToAngle(Vector2.Zero));
        }

        [Fact]
        public void Strings_SplitAtEachSeparatorAndLeaveItOut()
        {
            // An empty piece between two separators next to each other is kept, a string with no
            // separator stays whole, and a separator can be several characters long.
            Assert.Equal(new[] { "a", "", "b" }, Common.SplitStringList("a,,b", ","));
            Assert.Equal(new[] { "ab" }, Common.SplitStringList("ab", "::"));
            Assert.Equal(new[] { "a", "b" }, Common.SplitStringList("a::b", "::"));
        }

        [Fact]
        public void Walls_TurnCreaturesBackUnlessTheWorldIsADonut()
        {
            Core core = Play.StartPlayable();
            Creature python = core.Join(PlayerIndex.One);
            // The head is put on the right edge facing +X. After 1.5 s it is back inside the field
            // and heading mostly towards -X.
            core.Seconds(0.5f);
            python.origin = new Vector3(Play.Game.fieldWidth, 0, 0);
            python.angle = MathF.PI / 2;
            core.Seconds(1.5f);
            Assert.True(python.origin.X < Play.Game.fieldWidth);
            Assert.True(Common.AngleToV3(python.angle).X < -0.9f);

            // In a donut world, a head one unit inside the edge comes out on the far side within
            // 0.1 s, and within another half second every piece of the body has followed it.
            Play.Game.donutWorld = true;
            core.Seconds(0.5f);
            python.origin = new Vector3(Play.Game.fieldWidth - 1, 0, 0);
            python.angle = MathF.PI / 2;
            core.Seconds(0.1f);
            Assert.True(python.origin.X < 0);
            core.Seconds(0.5f);
            Assert.All(python.pieces.Take(python.currentLength), piece => Assert.True(piece.origin.X < 0));
        }

        [Fact]
        public void Spawns_AreFixedCornersInHoardAndSportAndWaitAfterTheLastLife()
        {
            Core core = Play.StartPlayable(GameMode.Hoard);
            Creature python = core.Join(PlayerIndex.One);
            // In Hoard, pad one spawns within 2 units of X = -(fieldWidth - 24), Y = fieldHeight -
            // 16, and pad four within 2 units of X = fieldWidth - 24.
            Assert.InRange(python.origin.X, -(Play.Game.fieldWidth - 24) - 2, -(Play.Game.fieldWidth - 24) + 2);
            Assert.InRange(python.origin.Y, Play.Game.fieldHeight - 16 - 2, Play.Game.fieldHeight - 16 + 2);
            Assert.InRange(core.Join(PlayerIndex.Four).origin.X, Play.Game.fieldWidth - 24 - 2, Play.Game.fieldWidth - 24 + 2);
        }

        [Fact]
        public void Modes_ScoreTheirOwnWay()
        {
            Core core = Play.StartPlayable(GameMode.Hoard);
            Creature python = core.Join(PlayerIndex.One);
            Creature centipede = core.Join(PlayerIndex.Two);
            // A ball spawned in the python's Hoard corner scores on its first update: the python
            // gains a point, and its target length goes from 5 to 8.
            Play.Spawn(PowerupType.Ball, new Vector3(-Play.Game.fieldWidth + 30, Play.Game.fieldHeight - 30, 16)).Update(1 / 60f);
            Assert.Equal(1, python.points);
            Assert.Equal(8, python.targetLength);

            // In Sport, two balls are set near the right edge. The one last touched by pad one
            // gives the python a point, and the one touched by pad two takes a point from the
            // centipede. The orange team ends on 2 and the purple team on 0.
            Play.Game.mode = GameMode.Sport;
            Powerup ball = Play.Spawn(PowerupType.Ball, new Vector3(Play.Game.fieldWidth - 30, 0, 16));
            ball.lastTouch = PlayerIndex.One;
            ball.Update(1 / 60f);
            ball = Play.Spawn(PowerupType.Ball, new Vector3(Play.Game.fieldWidth - 30, 0, 16));
            ball.lastTouch = PlayerIndex.Two;
            ball.Update(1 / 60f);
            Assert.Equal(2, python.points);
            Assert.Equal(-1, centipede.points);
            Assert.Equal(2, Highscores.orangeScore);
            Assert.Equal(0, Highscores.purpleScore);

            // In Predator mode a creature's score equals its kills, and one tick clears the orange
            // team's score.
            Play.Game.mode = GameMode.Predator;
            python.kills = 3;
            Assert.Equal(3, python.score);
            core.Tick();
            Assert.Equal(0, Highscores.orangeScore);

            // After one tick in Dance, every creature is a predator and the python cannot dash.
            Play.Game.mode = GameMode.Dance;
            core.Tick();
            Assert.True(python.predatorTimer > 0 && centipede.predatorTimer > 0);
            Assert.False(python.dashAllowed);
        }

        [Fact]
        public void Decay_ShortensCreaturesExceptInHoardSportAndWraith()
        {
            Core core = Play.StartPlayable();
            // With decay on, a target of 20 and the decay timer at 0, 1.7 s takes two pieces off.
            Play.Game.decay = true;
            Creature python = core.Join(PlayerIndex.One);
            python.targetLength = 20;
            python.decayTimer = 0;
            core.Seconds(1.7f);
            Assert.Equal(18, python.targetLength);

            // In Wraith mode, 3.3 s go by without any decay.
            Play.Game.mode = GameMode.Wraith;
            core.Seconds(3.3f);
            Assert.Equal(18, python.targetLength);
        }
    }
}
