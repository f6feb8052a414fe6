/*
 * Simulates one player-controlled snake. A head steers and moves from gamepad or keyboard input,
 * and a chain of body pieces held in a fixed array trails behind it. Update is given the elapsed
 * time. It counts down the power-up timers and grows or shrinks the body toward targetLength. It
 * then calls UpdatePhysics to move the head, UpdateBody to drag each piece after the one ahead of
 * it, and UpdateGraphics for particles. CollideCreature and CollidePowerup resolve contacts with
 * other creatures and power-ups, changing lengths, scores and timers that later Updates act on. On
 * a wrapping ("donut") field, the head and pieces jump to the opposite edge, and per-piece wrap
 * counts let followers keep chasing across the seam.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Fusion
{
    public class Creature : Entity
    {
        #region Structures

        /// <summary>
        /// One body segment. Because it is a struct, code that edits a piece through a local copy
        /// must store it back into the pieces array, as UpdateBody does.
        /// </summary>
        public struct Piece
        {
            #region Public Fields

            public Vector3 origin;
            public float angle;
            public float radius;
            /// <summary>
            /// Offset, in whole field spans (clamped to -1..1), of this piece's leader relative to
            /// it. UpdateBody shifts the leader's position by twice the field half-size times this
            /// value, so the piece follows it across a wrapped edge. It is set on pieces[0] when
            /// the head wraps and on the following piece when a piece wraps.
            /// </summary>
            public Vector2 wrap;

            #endregion

            #region Public Constructors

            public Piece(Vector3 Origin, float Angle, float Radius)
            {
                origin = Origin;
                angle = Angle;
                radius = Radius;
                wrap = Vector2.Zero;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Fades from 1 toward 0 as the piece nears a field edge in donut world, over a band 12
            /// units wide; otherwise it stays 1. For fieldWidth 100 and origin.X 94, the right
            /// check gives (100 - 94) / 12 = 0.5. The Y checks run last and overwrite an X result.
            /// A point past the edge gives a negative value, which is flipped positive and then
            /// capped at 1.
            /// </summary>
            public float edgeScale
            {
                get
                {
                    float delta = 1;

                    if (Core.game.donutWorld)
                    {
                        float right = Core.game.fieldWidth;
                        float left = -Core.game.fieldWidth;

                        float top = Core.game.fieldHeight;
                        float bottom = -Core.game.fieldHeight;

                        float zone = 12;

                        if (origin.X < left + zone)
                            delta = (left - origin.X) / zone;

                        if (origin.X > right - zone)
                            delta = (right - origin.X) / zone;

                        if (origin.Y < bottom + zone)
                            delta = (bottom - origin.Y) / zone;

                        if (origin.Y > top - zone)
                            delta = (top - origin.Y) / zone;
                    }

                    if (delta < 0)
                        delta *= -1;

                    if (delta > 1)
                        delta = 1;

                    return delta;
                }
            }

            #endregion
        }

        #endregion

        #region Constants

        /// <summary>
        /// Capacity of the pieces array. Update only adds pieces while currentLength is below
        /// MaxLength - 1, so index currentLength, which tailPiece, UpdateBody and CheckTail read,
        /// stays inside the array.
        /// </summary>
        public const int MaxLength = 1024;

        #endregion

        #region Public Fields

        /// <summary>
        /// Half the blink cycle. The flash counters in Update fall from +flashSize to -flashSize
        /// and are then reset, so 0.1 gives a 0.2 cycle.
        /// </summary>
        public static float flashSize = 0.1f;

        /// <summary>
        /// pythonColor through wyrmColor are returned by Color, and bloodColor tints the splat
        /// particles from Destroy and both RemovePiece methods.
        /// </summary>
        public static Vector4 predatorColor =      new Vector4(1.0f, 0.5f, 0.2f, 1);
        public static Vector4 dashColor =          new Vector4(0.4f, 0.4f, 0.4f, 1);
        public static Vector4 bloodColor =         new Vector4(0.8f, 0.05f, 0.1f, 1);
        public static Vector4 detailColor =        new Vector4(0.1f, 0.1f, 0.1f, 1);
        public static Vector4 pythonColor =        new Vector4(0.1f, 0.6f, 0.1f, 1);
        public static Vector4 buggerColor =        new Vector4(0.2f, 0.0f, 0.6f, 1);
        public static Vector4 dragonColor =        new Vector4(0.6f, 0.15f, 0.0f, 1);
        public static Vector4 wyrmColor =          new Vector4(0.6f, 0.6f, 0.1f, 1);

        public string name;
        public PlayerIndex index;
        public int modelIndex;

        /// <summary>
        /// Running tallies that score chooses between by game mode. longest is raised by UpdateBody
        /// and is not reset by Initialize.
        /// </summary>
        public int points;
        public int kills;
        public int longest;
        /// <summary>
        /// speed chases targetSpeed in UpdatePhysics. That method rebuilds targetSpeed every frame
        /// from 128 plus dash, slow and power-up modifiers.
        /// </summary>
        public float speed;
        public float targetSpeed;
        public Vector2 headWrap = Vector2.Zero;

        public bool dashAllowed;
        public bool dashing;
        /// <summary>
        /// dashCharge is negative during the cooldown after a dash: it is set to -1 and then
        /// stepped back to 0. It rises toward 1 while the dash control is held and drains to 0
        /// while dashing. dashStrength scales the dash boost.
        /// </summary>
        public float dashCharge;
        public float dashStrength;
        public float targetRadius;
        /// <summary>
        /// Jaw opening, where 0 is open. UpdateGraphics closes it by 0.05 per frame down to -0.8,
        /// and eating or biting sets it back to 0.
        /// </summary>
        public float jawAngle;
        public int targetLength;
        /// <summary>
        /// targetLength is the wanted number of pieces and currentLength the number placed. Update
        /// adds at most one piece per frame but removes any surplus all at once.
        /// </summary>
        public int currentLength;

        public Piece[] pieces;

        /// <summary>
        /// State timers, decremented by period in Update and treated as active while positive.
        /// eatenTimer is a short cooldown after eating or biting, and Initialize starts ghostTimer
        /// at 2 so a fresh creature spawns protected.
        /// </summary>
        public float bigTimer;
        public float smallTimer;
        public float fastTimer;
        public float predatorTimer;
        public float ghostTimer;
        public float godTimer;
        public float decayTimer;
        public float eatenTimer;

        /// <summary>
        /// Throttles the Hit and Suck sounds: each one sets it to 0.2, and neither plays again
        /// until it has run out.
        /// </summary>
        public float soundTimer;
        
        /// <summary>
        /// Blink phase for each effect, read as shown while positive. Update pins each one positive
        /// while its timer is above 2, so the effect only blinks during its last 2 units of time.
        /// </summary>
        public float predatorFlash;
        public float ghostFlash;
        public float godFlash;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Allocates the full-capacity body once. Slots past currentLength keep whatever they last
        /// held until growth overwrites them.
        /// </summary>
        public Creature()
        {
            pieces = new Piece[MaxLength];
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Value Destroy records on the highscore table: kills in Predator mode, longest length in
        /// Wraith mode, and points otherwise.
        /// </summary>
        public int score
        {
            get
            {
                #region Game Modes
                if (ConstrictorGame.instance.mode == GameMode.Predator)
                    return kills;
                if (ConstrictorGame.instance.mode == GameMode.Wraith)
                    return longest;
                #endregion

                return points;
            }
        }

        /// <summary>
        /// Same edge fade as Piece.edgeScale, computed from the head's origin.
        /// </summary>
        public float edgeScale
        {
            get
            {
                float delta = 1;

                if (Core.game.donutWorld)
                {
                    float right = Core.game.fieldWidth;
                    float left = -Core.game.fieldWidth;

                    float top = Core.game.fieldHeight;
                    float bottom = -Core.game.fieldHeight;

                    float zone = 12;

                    if (origin.X < left + zone)
                        delta = (left - origin.X) / zone;

                    if (origin.X > right - zone)
                        delta = (right - origin.X) / zone;

                    if (origin.Y < bottom + zone)
                        delta = (bottom - origin.Y) / zone;

                    if (origin.Y > top - zone)
                        delta = (top - origin.Y) / zone;
                }

                if (delta < 0)
                    delta *= -1;

                if (delta > 1)
                    delta = 1;

                return delta;
            }
        }

        /// <summary>
        /// Returns the element at index currentLength, which is the last slot UpdateBody moves and
        /// CheckTail tests, or slot 0 for an empty body. AddPiece reads it before incrementing the
        /// count and RemovePiece after decrementing it.
        /// </summary>
        public Piece tailPiece
        {
            get
            {
                if (currentLength > 0)
                    return pieces[currentLength];
                else
                    return pieces[0];
            }
        }

        #endregion

        #region Controls

        #region Public Properties
        /// <summary>
        /// Left turn amount from 0 to 1. It starts as the left trigger's pressure and is forced to
        /// 1 by the D-pad or by this player's key (A, J, Left arrow or NumPad1 for players One to
        /// Four).
        /// </summary>
        public float controlLeft
        {
            get
            {
                float value = GamePad.GetState(index).Triggers.Left;

                if (GamePad.GetState(index).DPad.Left == ButtonState.Pressed
                    || index == PlayerIndex.One && Input.KeyDown(Keys.A)
                    || index == PlayerIndex.Two && Input.KeyDown(Keys.J)
                    || index == PlayerIndex.Three && Input.KeyDown(Keys.Left)
                    || index == PlayerIndex.Four && Input.KeyDown(Keys.NumPad1))
                    value = 1;

                return value;
            }
        }

        /// <summary>
        /// Mirror of controlLeft for turning right, using the right trigger and the D, L, Right
        /// arrow and NumPad3 keys.
        /// </summary>
        public float controlRight
        {
            get
            {
                float value = GamePad.GetState(index).Triggers.Right;

                if (GamePad.GetState(index).DPad.Right == ButtonState.Pressed
                    || index == PlayerIndex.One && Input.KeyDown(Keys.D)
                    || index == PlayerIndex.Two && Input.KeyDown(Keys.L)
                    || index == PlayerIndex.Three && Input.KeyDown(Keys.Right)
                    || index == PlayerIndex.Four && Input.KeyDown(Keys.NumPad3))
                    value = 1;

                return value;
            }
        }

        /// <summary>
        /// Held state for charging a dash: the A button, or W, I, Up arrow or NumPad5 depending on
        /// the player.
        /// </summary>
        public bool controlDash
        {
            get
            {
                if (GamePad.GetState(index).Buttons.A == ButtonState.Pressed
                    || index == PlayerIndex.One && Input.KeyDown(Keys.W)
                    || index == PlayerIndex.Two && Input.KeyDown(Keys.I)
                    || index == PlayerIndex.Three && Input.KeyDown(Keys.Up)
                    || index == PlayerIndex.Four && Input.KeyDown(Keys.NumPad5))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Slow-down control: X or B on the pad, or S, K, Down arrow or NumPad2 on the keyboard.
        /// </summary>
        public bool controlSlow
        {
            get
            {
                if (GamePad.GetState(index).Buttons.X == ButtonState.Pressed
                    || GamePad.GetState(index).Buttons.B == ButtonState.Pressed
                    || index == PlayerIndex.One && Input.KeyDown(Keys.S)
                    || index == PlayerIndex.Two && Input.KeyDown(Keys.K)
                    || index == PlayerIndex.Three && Input.KeyDown(Keys.Down)
                    || index == PlayerIndex.Four && Input.KeyDown(Keys.NumPad2))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Reads only the Y button; there is no keyboard binding.
        /// </summary>
        public bool controlAttack
        {
            get
            {
                if (GamePad.GetState(index).Buttons.Y == ButtonState.Pressed)
                    return true;

                return false;
            }
        }
        #endregion

        #endregion

        #region Graphics

        /// <summary>
        /// Colour used for dash particles and for balls this creature kicks. In Sport mode, One and
        /// Three share an orange team colour and Two and Four a purple one; otherwise each player
        /// slot has its own colour. Any other index gets transparent black.
        /// </summary>
        public Vector4 Color
        {
            get
            {
                if (Core.game.mode == GameMode.Sport)
                {
                    if (index == PlayerIndex.One || index == PlayerIndex.Three)
                        return new Vector4(1.0f, 0.5f, 0.2f, 1);
                    return new Vector4(0.2f, 0.0f, 0.6f, 1);
                }

                if (index == PlayerIndex.One)
                    return pythonColor;

                if (index == PlayerIndex.Two)
                    return buggerColor;

                if (index == PlayerIndex.Three)
                    return dragonColor;

                if (index == PlayerIndex.Four)
                    return wyrmColor;

                return Vector4.Zero;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the creature for a new life as player Index and places it at a spawn point. Base
        /// Initialize is called last, after origin and angle are set.
        /// </summary>
        public void Initialize(PlayerIndex Index)
        {
            active = true;
            visible = true;

            points = 0;
            kills = 0;
            index = Index;

            // The body starts empty with a target of 5, so Update adds pieces over later frames.
            // Radius starts at 2 and UpdatePhysics grows it by 0.05 per frame toward its target.
            currentLength = 0;
            targetLength = 5;
            radius = 2;
            targetRadius = 6;

            bigTimer = 0;
            smallTimer = 0;
            fastTimer = 0;
            predatorTimer = 0;
            ghostTimer = 2;
            godTimer = 0;
            decayTimer = 12;
            eatenTimer = 0;
            soundTimer = 0;

            Core.soundManager.PlaySound("Spawn");

            // The default model follows the player slot. Holding the left shoulder adds one and
            // the right shoulder adds two, and results above 4 drop by 4. Player Four holding the
            // right shoulder gets 4 + 2 = 6, which becomes 2, the Centipede; the largest sum, 4 +
            // 3 = 7, becomes 3.
            if (index == PlayerIndex.One)
                modelIndex = 1;

            if (index == PlayerIndex.Two)
                modelIndex = 2;

            if (index == PlayerIndex.Three)
                modelIndex = 3;

            if (index == PlayerIndex.Four)
                modelIndex = 4;

            bool nextModel = GamePad.GetState(index).Buttons.LeftShoulder == ButtonState.Pressed;
            bool skipModel = GamePad.GetState(index).Buttons.RightShoulder == ButtonState.Pressed;

            if (nextModel)
                modelIndex++;

            if (skipModel)
                modelIndex += 2;

            if (modelIndex > 4)
                modelIndex -= 4;

            if (modelIndex == 1)
            {
                name = "Python";
                Core.soundManager.PlaySound("Python");
            }
            else if (modelIndex == 2)
            {
                name = "Centipede";
                Core.soundManager.PlaySound("Bugger");
            }
            else if (modelIndex == 3)
            {
                name = "Dragon";
                Core.soundManager.PlaySound("Dragon");
            }
            else if (modelIndex == 4)
            {
                name = "Wyrm";
                Core.soundManager.PlaySound("Wyrm");
            }

            // A signed-in profile's gamertag replaces the model name used for the highscore entry.
            SignedInGamer gamer = Gamer.SignedInGamers[index];

            if (gamer != null && gamer.Gamertag != null)
                name = gamer.Gamertag;

            // Spawn points are 12 positions around the field. Points 1 to 5 run left to right
            // along the top row, 6 and 12 sit mid-height on the right and left sides, and 7 to 11
            // run right to left along the bottom row. Sport and Hoard modes fix players One to
            // Four at the corners 1, 5, 11 and 7.
            int spawnPoint = (int)Common.Random(1, 12);
            Vector3 spawnOrigin = Vector3.Zero;

            if (Core.game.mode == GameMode.Sport || Core.game.mode == GameMode.Hoard)
            {
                if (index == PlayerIndex.One)
                    spawnPoint = 1;
                else if (index == PlayerIndex.Two)
                    spawnPoint = 5;
                else if (index == PlayerIndex.Three)
                    spawnPoint = 11;
                else if (index == PlayerIndex.Four)
                    spawnPoint = 7;
            }

            // X comes from the column: inset 24 units from a side edge, at half the half-width, or
            // at the centre. A value outside 1..12 leaves X at 0.
            if (spawnPoint == 1 || spawnPoint == 11 || spawnPoint == 12)
                spawnOrigin.X = -(Core.game.fieldWidth - 24);
            else if (spawnPoint == 2 || spawnPoint == 10)
                spawnOrigin.X = -Core.game.fieldWidth / 2;
            else if (spawnPoint == 3 || spawnPoint == 9)
                spawnOrigin.X = 0;
            else if (spawnPoint == 4 || spawnPoint == 8)
                spawnOrigin.X = Core.game.fieldWidth / 2;
            else if (spawnPoint == 5 || spawnPoint == 6 || spawnPoint == 7)
                spawnOrigin.X = Core.game.fieldWidth - 24;

            // Y comes from the row, inset 16 units from the top or bottom edge, with points 6 and
            // 12 on the centre line.
            if (spawnPoint == 12 || spawnPoint == 6)
                spawnOrigin.Y = 0;
            else if (spawnPoint < 6)
                spawnOrigin.Y = Core.game.fieldHeight - 16;
            else
                spawnOrigin.Y = -(Core.game.fieldHeight - 16);

            origin = spawnOrigin;
            // The heading is taken from the vector running from the spawn point to the field
            // origin, so the creature starts moving inward.
            angle = Common.V3ToAngle(Vector3.Zero - origin);

            base.Initialize();
        }

        /// <summary>
        /// Timers are decremented without a floor, so once expired they keep falling below zero.
        /// </summary>
        public override void Update(float period)
        {
            #region Update Timers
            bigTimer -= period;
            smallTimer -= period;
            fastTimer -= period;
            predatorTimer -= period;
            ghostTimer -= period;
            godTimer -= period;
            decayTimer -= period;
            eatenTimer -= period;
            soundTimer -= period;

            predatorFlash -= period;
            ghostFlash -= period;
            godFlash -= period;

            // Each flash counter runs down to -flashSize and jumps back to +flashSize, giving a
            // square wave that is read as on while positive.
            if (predatorFlash <= -flashSize)
                predatorFlash = flashSize;

            if (ghostFlash <= -flashSize)
                ghostFlash = flashSize;

            if (godFlash <= -flashSize)
                godFlash = flashSize;

            // While more than 2 remains on the matching timer, the flash is held positive, so the
            // effect shows steadily.
            if (predatorTimer > 2)
                predatorFlash = flashSize;

            if (ghostTimer > 2)
                ghostFlash = flashSize;

            if (godTimer > 2)
                godFlash = flashSize;
            #endregion

            // While small, the eating cooldown runs at double rate, since eatenTimer was already
            // decremented above.
            if (smallTimer > 0)
                eatenTimer -= period;

            // A creature whose target length reached zero ends here, for example after being
            // bitten down piece by piece in CollideCreature.
            if (targetLength == 0)
                Destroy();

            // Growth is one AddPiece call per frame, and AddPiece may still decline. The MaxLength
            // - 1 bound keeps currentLength at most 1023, so pieces[currentLength] stays inside
            // the 1024-element array.
            if (currentLength < targetLength && currentLength < MaxLength - 1)
                AddPiece();

            // Shrinking is immediate. This loop is also what lowers currentLength after
            // RemovePiece(int) cuts a piece out, since that method leaves the count unchanged.
            while (currentLength > targetLength)
                RemovePiece();

            UpdatePhysics(period);
            UpdateBody(period);
            UpdateGraphics(period);

            base.Update(period);
        }

        /// <summary>
        /// Steers and moves the head from the controls, handles the field edges, runs the dash
        /// cycle, and eases radius toward its power-up size.
        /// </summary>
        public void UpdatePhysics(float period)
        {
            // The circular dead zone makes a resting stick report zero length, so the current
            // heading is kept below.
            Vector2 leftStick = GamePad.GetState(index, GamePadDeadZone.Circular).ThumbSticks.Left;

            float leftStickAngle = Common.V2ToAngle(leftStick);
            float leftStickLength = leftStick.Length();

            float left = controlLeft;
            float right = controlRight;
            bool dash = controlDash;
            bool slow = controlSlow;

            // Back ends this creature at once.
            if (GamePad.GetState(index).Buttons.Back == ButtonState.Pressed)
                Destroy();

            float targetAngle = angle;

            // A deflected stick sets an absolute heading, and the trigger difference is then added
            // to it. With no stick input, a full left trigger aims one unit of angle past the
            // current heading.
            if (leftStickLength > 0)
                targetAngle = leftStickAngle;

            targetAngle += left - right;

            // Turn rate is the larger of stick deflection and the absolute trigger difference,
            // scaled by 3.2. With neither input the rate is 0 and the heading holds.
            float targetTurnSpeed = leftStickLength;

            if (left - right > targetTurnSpeed)
                targetTurnSpeed = left - right;
            if ((left - right) * -1 > targetTurnSpeed)
                targetTurnSpeed = (left - right) * -1;

            targetTurnSpeed *= 3.2f;

            // On a bounded field, reaching or passing any edge overrides the player and turns the
            // head toward the centre at the full rate of 3.2.
            if (!Core.game.donutWorld)
            {
                if (origin.X >= Core.game.fieldWidth ||
                     origin.X <= -Core.game.fieldWidth ||
                    origin.Y >= Core.game.fieldHeight ||
                     origin.Y <= -Core.game.fieldHeight)
                {
                    targetAngle = angle + Common.ShortAngle(angle, Common.V3ToAngle(Common.Look(origin, Vector3.Zero)));
                    targetTurnSpeed = 3.2f;
                }
            }

            // On a wrapping field, the head jumps by twice the half-size to the opposite edge.
            // pieces[0].wrap records the jump so the first piece keeps chasing the head across the
            // seam.
            if (Core.game.donutWorld)
            {
                if (origin.X >= Core.game.fieldWidth)
                {
                    origin.X -= Core.game.fieldWidth * 2;
                    pieces[0].wrap.X += 1;
                }
                else if (origin.X <= -Core.game.fieldWidth)
                {
                    origin.X += Core.game.fieldWidth * 2;
                    pieces[0].wrap.X -= 1;
                }

                if (origin.Y >= Core.game.fieldHeight)
                {
                    origin.Y -= Core.game.fieldHeight * 2;
                    pieces[0].wrap.Y += 1;
                }
                else if (origin.Y <= -Core.game.fieldHeight)
                {
                    origin.Y += Core.game.fieldHeight * 2;
                    pieces[0].wrap.Y -= 1;
                }

                pieces[0].wrap.X = MathHelper.Clamp(pieces[0].wrap.X, -1, 1);
                pieces[0].wrap.Y = MathHelper.Clamp(pieces[0].wrap.Y, -1, 1);
            }

            // The heading closes a fraction of the remaining gap each frame, equal to turn rate
            // times period. At rate 3.2 and a period of 1/60, that is about 5.3 percent per frame.
            angle += Common.ShortAngle(angle, targetAngle) * targetTurnSpeed * period;

            // Rebuilt from 128 every frame, so each modifier below applies only while its
            // condition holds.
            targetSpeed = 128;
		
            // Dash cycle: holding charges dashCharge toward 1 at 32 below base speed. Releasing
            // dashes at an extra 256 times dashStrength while the charge drains. dashCharge is
            // then set to -1 and must climb back to 0 before a new charge can start.
            if (dashAllowed)
            {
                if (dashing)
                {
                    if (dashCharge > 0)
                    {
                        if (dashStrength > 0)
                            targetSpeed += 256 * dashStrength;

                        dashCharge = Common.Step(dashCharge, 0, period);
                    }
                    else
                    {
                        dashing = false;
                        dashCharge = -1;
                        dashStrength = 0;    
                    }
                }
                else
                {
                    // Strength recovers toward 1 at 0.2 per unit of time while not dashing, so a
                    // full refill from 0 takes 5.
                    dashStrength = Common.Step(dashStrength, 1, period * 0.2f);

                    if (dashCharge < 0)
                        dashCharge = Common.Step(dashCharge, 0, period);
                    else if (dash && !dashing)
                    {
                        // The Coil sound plays only on the first charging frame, while dashCharge
                        // is still exactly 0.
                        if (dashCharge == 0)
                            Core.soundManager.PlaySound("Coil");

                        targetSpeed -= 32;
                        dashCharge = Common.Step(dashCharge, 1, period * 1.2f);

                        Input.FastVibe(index, dashStrength * 0.6f, 0.3f, false);
                    }
                    else if (!dash && !dashing && dashCharge > 0 && dashStrength > 0)
                    {
                        // Releasing with stored charge and strength starts the dash. With
                        // dashStrength at 1, the following frames target 128 + 256 = 384.
                        dashing = true;
                        
                        Core.soundManager.PlaySound("Dash");

                        Input.HardVibe(index, 0.8f, 0.30f, true); 
                        Input.FastVibe(index, 1.0f, 0.5f, false);
                    }
                }
            }

            // Slowing costs 64 speed but adds to dashStrength on top of the normal recovery.
            if (slow)
            {
                dashStrength += period * 0.2f;
                targetSpeed -= 64;
            }

            // Fast and Fat multiply after the dash bonus. A full-strength dash with both active
            // asks for (128 + 256) * 2 * 1.5 = 1152, which the clamp below caps at 512.
            if (fastTimer > 0)
            {
                targetSpeed *= 2;
                Input.FastVibe(index, 1, 0.3f, false);
            }

            if (bigTimer > 0)
                targetSpeed *= 1.5f;

            // Speed accelerates at 1024 and brakes at 360 per unit of time without snapping to the
            // target, so it can overshoot by one step and alternate around it.
            if (speed < targetSpeed)
                speed += 1024 * period;
            else if (speed > targetSpeed)
                speed -= 360 * period;

            speed = MathHelper.Clamp(speed, 0, 512);

            // Head height rises with radius.
            origin += Common.AngleToV3(angle) * speed * period;
            origin.Z = radius * 2;

            // Tiny alone gives radius 4, Fat alone 12, and both or neither 6. The smallTimer test
            // uses >= 0, so a value of exactly 0 still counts as small.
            if (smallTimer >= 0 && bigTimer <= 0)
                targetRadius = 4;
            else if (bigTimer > 0 && smallTimer <= 0)
                targetRadius = 12;
            else
                targetRadius = 6;
        
            // Radius moves 0.05 per frame regardless of period, so growing from the spawn radius
            // of 2 to 6 takes 80 frames.
            if (radius < targetRadius)
                radius += 0.05f;
            else if (radius > targetRadius)
                radius -= 0.05f;
        }

        /// <summary>
        /// Drags each piece after the element ahead of it, starting from the head. pieces[0]
        /// follows origin, and pieces[i] follows pieces[i - 1] as already moved this frame. Slots 0
        /// through currentLength inclusive are processed.
        /// </summary>
        public void UpdateBody(float period)
        {
            if (targetLength > longest)
                longest = targetLength;

            // A target above capacity is clamped, and the body is left unmoved for this frame.
            if (targetLength > MaxLength)
            {
                targetLength = MaxLength;
                return;
            }

            if (currentLength <= 0)
                return;

            Vector3 previousPosition = origin;
            float previousRadius = radius;

            for (int i = 0; i <= currentLength; i++)
            {
                Piece previousPiece = pieces[i];

                // Self-collision check. CheckTail returns the first piece touching the head, and
                // pieces 0 and 1 sit next to the head, so only a hit on piece 2 or later kills.
                // Ghost or god time prevents it.
                if (ghostTimer <= 0 && godTimer <= 0 && CheckTail(origin, radius) > 1)
                {
                    Destroy();
                    return;
                }

                // previousPosition is shifted by this piece's wrap, so the leader is seen from the
                // piece's side of the seam. Without the shift, a piece would be dragged across the
                // whole field when its leader wraps.
                if (Core.game.donutWorld)
                {
                    pieces[i].wrap.X = MathHelper.Clamp(pieces[i].wrap.X, -1, 1);
                    pieces[i].wrap.Y = MathHelper.Clamp(pieces[i].wrap.Y, -1, 1);

                    previousPosition.X += Core.game.fieldWidth * 2 * previousPiece.wrap.X;
                    previousPosition.Y += Core.game.fieldHeight * 2 * previousPiece.wrap.Y;
                }

                // A piece farther than the head radius from its leader is pulled onto the line
                // between them, at the sum of their radii. With the leader at (0,0,0), the piece
                // at (10,0,0), radii 2 and 2 and head radius 6, the piece moves to (4,0,0). A
                // closer piece past index 2 is instead set on the far side of the leader from
                // pieces[i - 2], which straightens the chain.
                if (Vector3.Distance(previousPiece.origin, previousPosition) > radius)
                    previousPiece.origin = previousPosition - Vector3.Normalize(previousPosition - previousPiece.origin) * (previousPiece.radius + previousRadius);
                else if (i > 2)
                    previousPiece.origin = previousPosition - Vector3.Normalize(pieces[i - 2].origin - previousPosition) * (pieces[i - 2].radius + previousRadius);

                // The piece faces its leader. Its radius steps toward the leader's at 32 per unit
                // of time, so pieces added at radius 0 swell and size changes ripple down from the
                // head.
                previousPiece.angle = Common.V3ToAngle(previousPosition - previousPiece.origin);

                previousPiece.radius = Common.Step(previousPiece.radius, previousRadius, period * 32);

                // A piece that leaves the field jumps to the opposite edge. Its own wrap is
                // adjusted one way and the next piece's the opposite way, so its follower still
                // sees it across the seam. pieces[i + 1] is edited in the array directly because
                // it has not been copied yet.
                if (Core.game.donutWorld)
                {
                    if (previousPiece.origin.X > Core.game.fieldWidth)
                    {
                        previousPiece.origin.X -= Core.game.fieldWidth * 2;

                        if (i < currentLength )
                            pieces[i + 1].wrap.X += 1;

                        previousPiece.wrap.X -= 1;
                    }
                    else if (previousPiece.origin.X < -Core.game.fieldWidth)
                    {
                        previousPiece.origin.X += Core.game.fieldWidth * 2;

                        if (i < currentLength )
                            pieces[i + 1].wrap.X -= 1;

                        previousPiece.wrap.X += 1;
                    }

                    if (previousPiece.origin.Y > Core.game.fieldHeight)
                    {
                        previousPiece.origin.Y -= Core.game.fieldHeight * 2;

                        if (i < currentLength)
                            pieces[i + 1].wrap.Y += 1;

                        previousPiece.wrap.Y -= 1;
                    }
                    else if (previousPiece.origin.Y < -Core.game.fieldHeight)
                    {
                        previousPiece.origin.Y += Core.game.fieldHeight * 2;

                        if (i < currentLength )
                            pieces[i + 1].wrap.Y -= 1;

                        previousPiece.wrap.Y += 1;
                    }
                }

                // The moved piece becomes the leader for the next pass. The local copy is stored
                // back because Piece is a struct.
                previousPosition = previousPiece.origin;
                previousRadius = previousPiece.radius;
                
                pieces[i] = previousPiece;
            }
        }

        /// <summary>
        /// Closes the jaw and emits particles for the fast, ghost-plus-predator and dashing states.
        /// Jaw motion is per frame and not scaled by period.
        /// </summary>
        public void UpdateGraphics(float period)
        {
            if (jawAngle > -0.8f)
                jawAngle -= 0.05f;
            else
                jawAngle = -0.8f;

            if (fastTimer > 0)
                Core.game.particleManager.AddParticle(ParticleManager.ParticleType.Smash, origin,  new Vector4(1, Common.Random(0.2f, 1), 0, 1), 1.2f);

            if (ghostTimer > 0 && predatorTimer > 0)
                Core.game.particleManager.AddParticle(ParticleManager.ParticleType.Twinkle, origin, new Vector4(0.2f, 0.2f, 0.2f, 1), 0.8f);

            if (dashing)
                Core.game.particleManager.AddParticle(ParticleManager.ParticleType.Smash, origin, Color + new Vector4(0.2f, 0.2f, 0.2f, 1), Common.Random());
        }
     
        /// <summary>
        /// Selects a technique on both the plain and instanced shine effects, then hands drawing to
        /// the model chosen in Initialize. Ghost wins over god when both are active, and the off
        /// half of a blink uses Basic.
        /// </summary>
        public override void Draw(GameTime time)
        {
            Core.graphicsDevice.RenderState.AlphaBlendEnable = true;
            Core.graphicsDevice.RenderState.DepthBufferEnable = true;
            Core.graphicsDevice.RenderState.DepthBufferFunction = CompareFunction.Less;

            if (ghostTimer > 0 && ghostFlash > 0)
            {
                Core.shineEffect.CurrentTechnique = Core.shineEffect.Techniques["Ghost"];
                Core.shineInstanced.CurrentTechnique = Core.shineInstanced.Techniques["Ghost"];

                // Ghost drawing turns alpha blending back off after it was enabled above.
                Core.graphicsDevice.RenderState.AlphaBlendEnable = false;
            }
            else if (godTimer > 0 && godFlash > 0)
            {
                Core.shineEffect.CurrentTechnique = Core.shineEffect.Techniques["God"];
                Core.shineInstanced.CurrentTechnique = Core.shineInstanced.Techniques["God"];
            }
            else
            {
                Core.shineEffect.CurrentTechnique = Core.shineEffect.Techniques["Basic"];
                Core.shineInstanced.CurrentTechnique = Core.shineInstanced.Techniques["Basic"];
            }

            // Pushes the render state changes before the model draws.
            Core.deviceManager.ApplyChanges();

            if (modelIndex == 1)
                PythonModel.Draw(this);
            else if (modelIndex == 2)
                BuggerModel.Draw(this);
            else if (modelIndex == 3)
                DragonModel.Draw(this);
            else if (modelIndex == 4)
                WyrmModel.Draw(this);
        }

        /// <summary>
        /// Splats, sound and the highscore entry happen only while active. The length reset, rumble
        /// and base Destroy run on every call.
        /// </summary>
        public override void Destroy()
        {
            if (active)
            {
                // One blood splat per placed piece, sized from the head radius.
                for (int i = 0; i < currentLength; i++)
                    Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Splat, pieces[i].origin, bloodColor, radius / 3, 12);
                
                Core.soundManager.PlaySound("Explode");
            
                Highscores.Add(name, score);
            }
            currentLength = 0;
            targetLength = 0;

            Input.HardVibe(index, 1, 1.6f, false);
            Input.FastVibe(index, 1, 4f, true);

            base.Destroy();

        }

        /// <summary>
        /// Returns the lowest index among slots 0 through currentLength whose circle overlaps the
        /// given one, counting a touch, or -1 if none. Slot 0 is tested even when currentLength is
        /// 0.
        /// </summary>
        public int CheckTail(Vector3 Origin, float Radius)
        {
            for (int i = 0; i <= currentLength; i++)
                if (Vector3.Distance(pieces[i].origin, Origin) <= pieces[i].radius + Radius)
                    return i;

            return -1;
        }

        /// <summary>
        /// Resolves contact between other's head and this creature. Head to head, a god creature
        /// kills a non-god one, and a predator eats a non-predator unless its eating cooldown is
        /// running. Head to body, a predator bites off one piece, while any other head that is
        /// neither ghost nor god dies against it.
        /// </summary>
        public void CollideCreature(Creature other)
        {
            // A ghost creature neither kills nor is hurt here.
            if (other == this || ghostTimer > 0)
                return;

            if (RadiusIntersect(other.origin, other.radius))
            {
                // God beats non-god: this creature gains a kill and points equal to the other's
                // placed length.
                if (godTimer > 0 && other.godTimer <= 0)
                {
                    kills++;
                    points += other.currentLength;

                    other.Destroy();
                    return;
                }
                else if (other.predatorTimer > 0 && predatorTimer <= 0 && other.eatenTimer <= 0)
                {
                    // Other is a predator and this is not. The other gains a kill and this
                    // creature's length, reopens its jaw and starts a 0.2 cooldown, and this
                    // creature dies.
                    other.kills++;
                    other.points += currentLength;

                    other.eatenTimer = 0.2f;
                    other.jawAngle = -0.0f;

                    Core.soundManager.PlaySound("Chomp");

                    Destroy();
                    return;
                }
            }

            // Next, other's head is tested against this body, and the first overlapping piece is
            // the one bitten.
            int collidingPiece = CheckTail(other.origin, other.radius);

            if (collidingPiece >= 0)
            {
                if (other.predatorTimer > 0)
                {
                    // A bite needs this creature out of god mode and the predator's cooldown
                    // expired; otherwise nothing happens, since the kill branch below covers only
                    // non-predators. One unit of length moves to the predator, and the cut piece
                    // is removed now while Update trims the count. Reaching zero length credits
                    // the predator with the kill.
                    if (godTimer <= 0 && other.eatenTimer <= 0)
                    {
                        RemovePiece(collidingPiece);

                        other.points += 1;
                        other.targetLength += 1;
                        targetLength -= 1;

                        if (targetLength <= 0)
                            other.kills++;

                        other.eatenTimer = 0.2f;
                        other.jawAngle = -0.0f;

                        Core.soundManager.PlaySound("Chomp");
                        return;
                    }
                }
                else if (other.ghostTimer <= 0 && other.godTimer <= 0)
                {
                    // The other creature dies against this body and this one gets the kill, unless
                    // ghostWorld is on, which spares it except when this creature is in god mode.
                    if (ghostTimer <= 0 || godTimer > 0)
                    {
                        if (!Core.game.ghostWorld || godTimer > 0)
                        {
                            kills++;

                            other.Destroy();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Head contact eats the power-up. Body contact bounces it off the first piece touched,
        /// using that piece's position, radius and angle and the current speed.
        /// </summary>
        public void CollidePowerup(Powerup other)
        {
            if (RadiusIntersect(other.origin, other.radius))
            {
                EatPowerup(other);
            }

            int intersect = CheckTail(other.origin, other.radius);

            if (intersect >= 0)
            {   
                other.Bounce(pieces[intersect].origin, pieces[intersect].radius, pieces[intersect].angle, speed, index);
                Input.FastVibe(index, 1, 0.1f, true);
            }
        }

        /// <summary>
        /// Nothing happens during the eating cooldown, or in Wraith mode while ghost and predator
        /// time overlap.
        /// </summary>
        public void EatPowerup(Powerup food)
        {
            if (eatenTimer > 0 || (Core.game.mode == GameMode.Wraith && ghostTimer > 0 && predatorTimer > 0))
                return;

            switch (food.type)
            {
                // A ball is kicked, not eaten: it is pushed away from the head at twice current
                // speed, with vertical velocity kept non-negative, then recoloured and tagged with
                // this player. The early return skips the common ending, so the ball survives and
                // no cooldown starts.
                case PowerupType.Ball:
                    food.velocity = Vector3.Normalize(food.origin - origin) * speed * 2;
                    food.torque *= 0.01f;
                    food.color = Color;
                    food.lastTouch = index;

                    if (food.velocity.Z < 0)
                        food.velocity.Z *= -1;

                    Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, food.origin, Vector4.One, 1, 4);

                    if (soundTimer <= 0)
                    {
                        Core.soundManager.PlaySound("Hit");
                        soundTimer = 0.2f;
                    }
                    return;

                // Pellets add length and the same number of points: 1, 4 or 8.
                case PowerupType.PelletSmall:
                    targetLength += 1;
                    points += 1;

                    Core.soundManager.PlaySound("Chomp");
                    break;

                case PowerupType.PelletMedium:
                    targetLength += 4;
                    points += 4;

                    Core.soundManager.PlaySound("Chomp");
                    break;

                case PowerupType.PelletLarge:
                    targetLength += 8;
                    points += 8;

                    Core.soundManager.PlaySound("Chomp");
                    break;

                // Each power-up sets its effect's timer to 16 and adds 4 or 6 points.
                case PowerupType.Tiny:
                    smallTimer = 16;
                    points += 4;

                    Core.soundManager.PlaySound("Chomp");
                    Core.soundManager.PlaySound("Powerup");
                    break;

                case PowerupType.Fat:
                    bigTimer = 16;
                    points += 6;

                    Core.soundManager.PlaySound("Chomp");
                    Core.soundManager.PlaySound("Powerup");
                    break;

                case PowerupType.Fast:
                    fastTimer = 16;
                    points += 6;

                    Core.soundManager.PlaySound("Chomp");
                    Core.soundManager.PlaySound("Powerup");
                    break;

                case PowerupType.Ghost:
                    ghostTimer = 16;
                    points += 4;

                    Core.soundManager.PlaySound("Chomp");
                    Core.soundManager.PlaySound("Powerup");
                    break;

                case PowerupType.Predator:
                    predatorTimer = 16;
                    points += 6;

                    Core.soundManager.PlaySound("Chomp");
                    Core.soundManager.PlaySound("Powerup");
                    break;

                case PowerupType.Untouchable:
                    godTimer = 16;
                    points += 6;

                    Core.soundManager.PlaySound("Chomp");
                    Core.soundManager.PlaySound("Powerup");
                    break;
            }

            // Common ending for every type that breaks out of the switch, and for a type with no
            // case. It spawns particles in the food's colour, destroys the food, starts a 0.05
            // cooldown and reopens the jaw.
            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, food.origin, food.color, 1, 8);

            food.Destroy();
            eatenTimer = 0.05f;
            jawAngle = -0.0f;

            Input.FastVibe(index, 0.6f, 0.2f, true);
        }

        /// <summary>
        /// Writes one radius-0 piece into slot currentLength and raises the count. The first piece
        /// starts at the head. Later ones wait until the tailPiece slot exceeds 80 percent of the
        /// head radius and, past 3 pieces, until it is more than 1.8 head radii from the slot
        /// before it. The new piece is then placed beyond tailPiece on the line from that earlier
        /// slot, at the sum of their radii.
        /// </summary>
        public void AddPiece()
        {
            Piece newPiece = new Piece(origin, angle, 0);

            if (currentLength > 0)
            {
                Piece previousPiece = pieces[currentLength - 1];

                if (tailPiece.radius <= radius * 0.8f)
                    return;

                if (currentLength > 3
                    && Vector3.Distance(previousPiece.origin, tailPiece.origin) <= radius * 1.8f)
                    return;

                newPiece.origin = tailPiece.origin - Vector3.Normalize(previousPiece.origin - tailPiece.origin) * (tailPiece.radius + previousPiece.radius);
                newPiece.angle = tailPiece.angle;
            }

            newPiece.radius = 0;

            pieces[currentLength] = newPiece;
            currentLength++;

            Core.soundManager.PlaySound("Grow");
            Input.HardVibe(index, 0.6f, 0.20f, true);
        }

        /// <summary>
        /// Drops the last piece from the count, with the splat placed at tailPiece after the
        /// decrement. The rumble plays even when the body is already empty.
        /// </summary>
        public void RemovePiece()
        {
            Input.FastVibe(index, 1, 0.2f, false);

            if (currentLength <= 0)
                return;

            currentLength--;

            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Splat, tailPiece.origin, bloodColor, radius / 3, 12);

            if (soundTimer <= 0)
            {
                Core.soundManager.PlaySound("Suck");
                soundTimer = 0.2f;
            }
        }

        /// <summary>
        /// Cuts out the piece at pieceIndex by shifting later slots down one. For currentLength 5
        /// and pieceIndex 2, length is 5 - 3 = 2, so slots 3 and 4 move to 2 and 3. The count is
        /// left for Update to trim after CollideCreature lowers targetLength. An index past
        /// currentLength only rumbles.
        /// </summary>
        public void RemovePiece(int pieceIndex)
        {
            Input.FastVibe(index, 1, 0.2f, false);

            if (pieceIndex <= currentLength)
            {
                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Splat, pieces[pieceIndex].origin, bloodColor, radius / 3, 12);

                int srcIndex = pieceIndex + 1;
                int length = currentLength - srcIndex;

                if (pieceIndex < currentLength)
                    Array.Copy(pieces, srcIndex, pieces, pieceIndex, length);

                if (soundTimer <= 0)
                {
                    Core.soundManager.PlaySound("Suck");
                    soundTimer = 0.2f;
                }
            }

            return;
        }


        #endregion
    }
}
