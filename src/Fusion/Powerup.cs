/*
 * Models a spinning, hovering pickup on the playfield: food pellets, timed powerups, and the ball
 * used for scoring in Hoard and Sport modes. The constructor only sets a zero radius and random
 * spin, and Initialize must run before Update or Draw. Initialize picks the model, colour,
 * lifetime and a random launch velocity for the chosen type, and caches the bone transforms that
 * Draw needs. Each frame, Update moves the object, keeps it bobbing above the floor, wraps it or
 * reflects it at the field edges, grows it in and later shrinks it out, and checks goal zones when
 * it is the ball. Bounce is how other bodies push it and record the last toucher. The static
 * RandomType, RandomFood and RandomPowerup getters choose what to spawn next, and they share
 * powerupTimer as a cooldown.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fusion
{
    public class Powerup : Entity
    {
        //Timer to limit powerup spawns in a normal game
        public static float
            foodTimer;

        /// <summary>
        /// These are static, so every Powerup shares them. RandomPowerup sets powerupTimer to 16
        /// each time it picks a powerup, and RandomType only offers a powerup while powerupTimer is
        /// at or below zero.
        /// </summary>
        public static float
            powerupTimer,
            ballTimer;

        /// <summary>
        /// Initialize sets this to PlayerIndex.One and each Bounce overwrites it. In Sport mode it
        /// decides who gains or loses a point when the ball enters a goal.
        /// </summary>
        public PlayerIndex
            lastTouch; //To keep track of who has hit the ball last to give points

        public Model
            model; //The 3D model that we will be drawing

        public Vector4
            color; //Color specifier for the pellet, since we're drawing it untextured

        /// <summary>
        /// Initialize sizes this to the model's bone count and fills it. Draw indexes it by each
        /// mesh's parent bone.
        /// </summary>
        private Matrix[]
            transforms; //Matrix transforms that will take unit vectors in bone space to the utility objects on the model in model space.

        public PowerupType
            type; //The type of power up that this Powerup object represents

        /// <summary>
        /// Spin plus torque drives the visual rotation angle, and torque also bends the horizontal
        /// path in Update. Decay is a lifetime budget that counts down only on frames when the
        /// radius is growing. Once it reaches zero, the object shrinks away.
        /// </summary>
        public float
            spin, //Amount of torque currently applied
            torque,
            decay;

        /// <summary>
        /// Update adds this to origin each frame. Its Z part is clamped to [-256, 64] and its total
        /// length is capped at 512.
        /// </summary>
        public Vector3
            velocity; //3D Velocity of the pellet, used for multi pellet mode (spawned pellets aren't stationary

        /// <summary>
        /// Time left before Bounce may play another bounce sound. Update counts it down while it is
        /// positive.
        /// </summary>
        public float
            soundTimer;

        /// <summary>
        /// Draw multiplies the radius by this value. In donut mode the object therefore shrinks
        /// toward zero at an edge, which is where Update wraps it to the opposite side.
        /// </summary>
        public float edgeScale
        {
            get
            {
                //Override fade factor to one when not in donut mode or not near edges
                float fade = 1.0f;
                if (Core.game.donutWorld == true)
                {
                    float right = Core.game.fieldWidth;
                    float left = -Core.game.fieldWidth;
                    float top = Core.game.fieldHeight;
                    float bottom = -Core.game.fieldHeight;
                    // The fade band is 12 units wide. Example on the left wall: origin.X = -W + 6
                    // gives (-W - (-W + 6)) / 12 = -0.5, which is made positive below to give 0.5.
                    // At -W + 12 or further inside, no branch fires and fade stays 1.
                    float margin = 2.0f * 6.0f;

                    //Check left wall
                    if (origin.X < left + margin)
                    {
                        fade = (left - origin.X) / margin;
                    }

                    //Check right wall
                    if (origin.X > right - margin)
                    {
                        fade = (right - origin.X) / margin;
                    }

                    //Check bottom wall
                    if (origin.Y < bottom + margin)
                    {
                        fade = (bottom - origin.Y) / margin;
                    }

                    //Check top wall
                    if (origin.Y > top - margin)
                    {
                        // Each check overwrites fade rather than combining with it. Near a corner
                        // the last matching wall wins, so the Y walls take precedence over the X
                        // walls.
                        fade = (top - origin.Y) / margin;
                    }
                }

                // Positions inside the band give negative values, so the absolute value is taken.
                // The clamp caps anything more than 12 units past an edge at 1.
                if (fade < 0.0f)
                    fade *= -1;
                if (fade > 1.0f)
                    fade = 1.0f;

                return fade;
            }
        }

        /// <summary>
        /// Countdown to the next twinkle particle. Update resets it to a random interval and caps
        /// it at 0.1 while the object is shrinking.
        /// </summary>
        private float sparkleRepeater;

        /// <summary>
        /// Radius zero makes the object grow in from nothing after Initialize. Spin and torque
        /// start random, and the object starts at height 16.
        /// </summary>
        public Powerup()
        {
            //Initialize empty pellet with no radius and no model
            radius = 0.0f;
            torque = Common.Random(-.1f, .1f);
            spin = Common.Random(-.4f, .4f);
            scale = Vector3.One;
            origin.Z = 16.0f;
        }

        /// <summary>
        /// Must run before Update or Draw, because both rely on model and transforms. It activates
        /// the object, resets lastTouch and configures it by type, then calls base.Initialize last.
        /// </summary>
        public void Initialize(PowerupType t)
        {
            active = true;
            visible = true;
            lastTouch = PlayerIndex.One;
            type = t;

            // PelletSmall sets no velocity, so it keeps whatever velocity the object already had;
            // the Ball case zeroes it. Every other case draws each axis with Common.Random(-1, 1)
            // and scales the result by a second random factor, so a larger upper bound means a
            // faster launch. A type with no case leaves model unchanged, and model must be
            // non-null when its bones are read below.
            switch (type)
            {
                case (PowerupType.PelletSmall):
                    model = Core.models["pellet"];
                    color = new Vector4(.6f, 1.0f, .02f, 1.0f);
                    decay = 16f;
                    break;
                case (PowerupType.PelletMedium):
                    model = Core.models["pellet"];
                    color = new Vector4(.6f, .02f, .8f, 1.0f);
                    decay = 12f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 0.8f);
                    break;
                case (PowerupType.PelletLarge):
                    model = Core.models["pellet"];
                    color = new Vector4(.02f, .02f, .8f, 1.0f);
                    decay = 8f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 1.6f);
                    break;
                case (PowerupType.Fast):
                    model = Core.models["lightning"];
                    color = new Vector4(1.0f, 1.0f, .0f, 1.0f);
                    decay = 16f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 2.4f);
                    break;
                case (PowerupType.Fat):
                    model = Core.models["big"];
                    color = new Vector4(.0f, 1.0f, 1.0f, 1.0f);
                    decay = 16f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 2.4f);
                    break;
                case (PowerupType.Tiny):
                    model = Core.models["small"];
                    color = new Vector4(.0f, 1.0f, 1.0f, 1.0f);
                    decay = 16f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 2.4f);
                    break;
                case (PowerupType.Ghost):
                    model = Core.models["ghost"];
                    color = new Vector4(.8f, .8f, 1.0f, 1.0f);
                    decay = 12f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 2.4f);
                    break;
                case (PowerupType.Predator):
                    model = Core.models["predator"];
                    color = new Vector4(1.0f, .2f, .2f, 1.0f);
                    decay = 12f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 2.4f);
                    break;
                case (PowerupType.Untouchable):
                    model = Core.models["star"];
                    color = new Vector4(.2f, .2f, .2f, 1.0f);
                    decay = 8f;
                    velocity = new Vector3(Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f), Common.Random(-1.0f, 1.0f));
                    velocity *= Common.Random(0.0f, 2.4f);
                    break;
                case (PowerupType.Ball):
                    model = Core.models["pellet"];
                    color = new Vector4(.9f, .9f, .9f, 1.0f);
                    decay = 64f;
                    velocity = Vector3.Zero;
                    break;
            }

            // Sizing from this model's bone count keeps the index used in Draw within range.
            transforms = new Matrix[model.Bones.Count];

            // Sets the effect on the model's own mesh parts, so every later draw of this model
            // uses Core.shineEffect, whose parameters Draw sets.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart parts in mesh.MeshParts)
                {
                    parts.Effect = Core.shineEffect;
                }
            }

            model.CopyAbsoluteBoneTransformsTo(transforms);

            base.Initialize();
        }

        /// <summary>
        /// Steps run in this order: timers and twinkles, rotation, movement, vertical hover, speed
        /// clamps, torque, edges, then the grow/shrink lifecycle. Goal checks for the ball come
        /// next, and base.Update runs last.
        /// </summary>
        public override void Update(float period)
        {
            if (soundTimer > 0.0f)
                soundTimer -= period;

            // Common.Random() * 0.6 sets the gap to the next twinkle. Twinkle size is radius / 8,
            // so a pellet at full radius 8 emits size 1.
            sparkleRepeater -= period;
            if (sparkleRepeater <= 0.0f)
            {
                Core.game.particleManager.AddParticle(ParticleManager.ParticleType.Twinkle, origin, color, radius / 8.0f);
                sparkleRepeater = Common.Random() * 0.6f;
            }

            // The angle advances by (torque + spin) * 16 per unit of period.
            angle += (torque + spin) * period * 16.0f;

            origin = origin + velocity * period;

            // Falling below half the radius while descending bounces the object with 0.8
            // restitution; for example, a vertical speed of -100 becomes 80. Otherwise a constant
            // acceleration of 256 pushes up below 1.5 times the radius and pulls down above it, so
            // the object bobs around that height.
            if (origin.Z <= radius * 0.5f && velocity.Z < 0.0f)
            {
                velocity.Z = -velocity.Z * 0.8f;
            }
            else
            {
                if (origin.Z <= radius * 1.5f)
                    velocity.Z += 16.0f * 16.0f * period;
                else
                    velocity.Z -= 16.0f * 16.0f * period;
            }

            // Fall speed is capped at 256 and rise speed at 64. Then the overall speed is capped
            // at 512, keeping its direction.
            velocity.Z = MathHelper.Clamp(velocity.Z, -16.0f * 16.0f, 4.0f * 16.0f);

            if (velocity.Length() >= 32.0f * 16.0f)
                velocity = Vector3.Normalize(velocity) * 32.0f * 16.0f;

            // Spin integrates torque and is clamped to ±0.6. Torque itself is clamped to ±0.4π
            // before it is used below.
            spin += torque * period;
            spin = MathHelper.Clamp(spin, -0.6f, 0.6f);
            torque = MathHelper.Clamp(torque, -.4f * MathHelper.Pi, .4f * MathHelper.Pi);

            // Rotating velocity about Z by torque * period curves the horizontal path. Torque then
            // decays by a factor of 1 - 0.2 * period, which is about 0.9967 per frame at a period
            // of 1/60.
            velocity = Vector3.Transform(velocity, Matrix.CreateRotationZ(torque * period));
            torque *= 1.0f - period * 0.2f;

            // Outside the field on an axis, donut mode wraps the object by the full width 2 * W.
            // Otherwise velocity flips only if it still points outward, so an object that stays
            // outside for several frames is not flipped back and forth.
            if (origin.X < -Core.game.fieldWidth)
            {
                if (Core.game.donutWorld == true)
                    origin.X += Core.game.fieldWidth * 2.0f;
                else if (velocity.X < 0.0f)
                    velocity.X *= -1.0f;
            }

            if (origin.X > Core.game.fieldWidth)
            {
                if (Core.game.donutWorld == true)
                    origin.X -= Core.game.fieldWidth * 2.0f;
                else if (velocity.X > 0.0f)
                    velocity.X *= -1.0f;
            }

            if (origin.Y < -Core.game.fieldHeight)
            {
                if (Core.game.donutWorld == true)
                    origin.Y += Core.game.fieldHeight * 2.0f;
                else if (velocity.Y < 0.0f)
                    velocity.Y *= -1.0f;
            }

            if (origin.Y > Core.game.fieldHeight)
            {
                if (Core.game.donutWorld == true)
                    origin.Y -= Core.game.fieldHeight * 2.0f;
                else if (velocity.Y > 0.0f)
                    velocity.Y *= -1.0f;
            }

            // Radius grows at 8 per unit of period while it is at most 8 and decay remains. Once
            // the radius passes 8, the shrink branch takes it down at 16, so while decay lasts it
            // hovers near 8. At a period of 1/60 the radius goes 7.9 -> 8.03 -> 7.77 -> 7.9, and
            // decay only counts down on the growing frames. After decay runs out, the object
            // shrinks to zero with faster twinkles and then Destroy is called.
            if (radius <= 8.0f && decay > 0.0f)
            {
                radius += period * 8.0f;
                decay -= period;
            }
            else if (radius > 0.0f)
            {
                if (sparkleRepeater > 0.1f)
                    sparkleRepeater = 0.1f;
                radius -= period * 16.0f;
            }
            else
            {
                Destroy();
            }

            // For the ball, each colour channel is passed to Common.Step with a target of 0.3 and
            // a step of period * 0.25. The ball can only score while at or below height 24.
            if (type == PowerupType.Ball)
            {
                color.X = Common.Step(color.X, 0.3f, period * 0.25f);
                color.Y = Common.Step(color.Y, 0.3f, period * 0.25f);
                color.Z = Common.Step(color.Z, 0.3f, period * 0.25f);

                if (origin.Z <= 24.0f)
                {
                    // Hoard has a 64-unit square goal in each corner, spanning 4 to 68 units in
                    // from both walls. Player 0 has top-left, 1 top-right, 2 bottom-left and 3
                    // bottom-right, where +Y is top as in edgeScale. Scoring needs that player
                    // slot to be non-null and gives the point to that player, whoever touched the
                    // ball.
                    if (Core.game.mode == GameMode.Hoard)
                    {
                        if (Core.game.players[0] != null && origin.X < -Core.game.fieldWidth + 36.0f + 32.0f &&
                            origin.X > -Core.game.fieldWidth + 4.0f && origin.Y > Core.game.fieldHeight - 36.0f - 32.0f &&
                            origin.Y < Core.game.fieldHeight - 4.0f)
                        {
                            Core.game.players[0].points++;
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                   new Vector4(0.2f, 0.8f, 0.2f, 1.0f), 1.0f, 16);
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin, Vector4.One,
                                                                   1.0f, 8);
                            Destroy();
                            Core.soundManager.PlaySound("Goal");
                        }
                        if (Core.game.players[1] != null && origin.X < Core.game.fieldWidth - 4.0f &&
                            origin.X > Core.game.fieldWidth - 36.0f - 32.0f && origin.Y > Core.game.fieldHeight - 36.0f - 32.0f &&
                            origin.Y < Core.game.fieldHeight - 4.0f)
                        {
                            Core.game.players[1].points++;
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                   new Vector4(0.6f, 0.2f, 0.8f, 1.0f), 1.0f, 16);
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin, Vector4.One,
                                                                   1.0f, 8);
                            Destroy();
                            Core.soundManager.PlaySound("Goal");
                        }
                        if (Core.game.players[2] != null && origin.X < -Core.game.fieldWidth + 36.0f + 32.0f &&
                            origin.X > -Core.game.fieldWidth + 4.0f && origin.Y < -Core.game.fieldHeight + 36.0f + 32.0f &&
                            origin.Y > -Core.game.fieldHeight + 4.0f)
                        {
                            Core.game.players[2].points++;
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                   new Vector4(0.8f, 0.4f, 0.2f, 1.0f), 1.0f, 16);
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin, Vector4.One,
                                                                   1.0f, 8);
                            Destroy();
                            Core.soundManager.PlaySound("Goal");
                        }
                        if (Core.game.players[3] != null && origin.X < Core.game.fieldWidth - 4.0f &&
                            origin.X > Core.game.fieldWidth - 36.0f - 32.0f && origin.Y < -Core.game.fieldHeight + 36.0f + 32.0f &&
                            origin.Y > -Core.game.fieldHeight + 4.0f)
                        {
                            Core.game.players[3].points++;
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                   new Vector4(0.2f, 0.8f, 0.2f, 1.0f), 1.0f, 16);
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin, Vector4.One,
                                                                   1.0f, 8);
                            Destroy();
                            Core.soundManager.PlaySound("Goal");
                        }
                    }
                    else if (Core.game.mode == GameMode.Sport)
                    {
                        //left goal
                        if (origin.X < -Core.game.fieldWidth + 60.0f && origin.X > -Core.game.fieldWidth + 12.0f &&
                            origin.Y < Core.game.fieldHeight - 80.0f && origin.Y > -Core.game.fieldHeight + 80.0f)
                        {
                            // The left goal spans 12 to 60 units in from the left wall and leaves
                            // out the 80 units nearest the top and bottom. It always adds to
                            // Highscores.purpleScore. Depending on lastTouch, PlayerIndex.Two or
                            // Four gains a point and One or Three loses one. A ball that was never
                            // bounced still has lastTouch One from Initialize, so scoring it here
                            // costs player one a point if that player exists.
                            Highscores.purpleScore++;
                            //Give points if last touch is from team mate or subtract point if last touch by enemy
                            if (lastTouch == PlayerIndex.Two && Core.game.players[1] != null)
                            {
                                Core.game.players[1].points++;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(0.2f, 0.0f, 0.6f, 1.0f), 1.0f, 16);
                            }
                            if (lastTouch == PlayerIndex.Four && Core.game.players[3] != null)
                            {
                                Core.game.players[3].points++;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(0.2f, 0.0f, 0.6f, 1.0f), 1.0f, 16);
                            }
                            if (lastTouch == PlayerIndex.One && Core.game.players[0] != null)
                            {
                                Core.game.players[0].points--;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(0.2f, 0.0f, 0.6f, 1.0f), 1.0f, 16);
                            }
                            if (lastTouch == PlayerIndex.Three && Core.game.players[2] != null)
                            {
                                Core.game.players[2].points--;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(0.2f, 0.0f, 0.6f, 1.0f), 1.0f, 16);
                            }
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin, Vector4.One,
                                                                   1.0f, 8);
                            Destroy();
                            Core.soundManager.PlaySound("Goal");
                        }

                        //right goal
                        if (origin.X > Core.game.fieldWidth - 60.0f && origin.X < Core.game.fieldWidth - 12.0f &&
                            origin.Y < Core.game.fieldHeight - 80.0f && origin.Y > -Core.game.fieldHeight + 80.0f)
                        {
                            // Mirrors the left goal: orangeScore rises, PlayerIndex.One and Three
                            // gain a point, and Two and Four lose one.
                            Highscores.orangeScore++;
                            //Give points if last touch is from team mate or subtract point if last touch by enemy
                            if (lastTouch == PlayerIndex.One && Core.game.players[0] != null)
                            {
                                Core.game.players[0].points++;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(1.0f, 0.5f, 0.2f, 1.0f), 1.0f, 16);
                            }
                            if (lastTouch == PlayerIndex.Three && Core.game.players[2] != null)
                            {
                                Core.game.players[2].points++;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(1.0f, 0.5f, 0.2f, 1.0f), 1.0f, 16);
                            }
                            if (lastTouch == PlayerIndex.Two && Core.game.players[1] != null)
                            {
                                Core.game.players[1].points--;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(1.0f, 0.5f, 0.2f, 1.0f), 1.0f, 16);
                            }
                            if (lastTouch == PlayerIndex.Four && Core.game.players[3] != null)
                            {
                                Core.game.players[3].points--;
                                Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin,
                                                                       new Vector4(1.0f, 0.5f, 0.2f, 1.0f), 1.0f, 16);
                            }
                            Core.game.particleManager.AddParticles(ParticleManager.ParticleType.Smash, origin, Vector4.One,
                                                                   1.0f, 8);
                            Destroy();
                            Core.soundManager.PlaySound("Goal");
                        }
                    }
                }
            }

            // Called last, after this frame's movement, lifecycle and scoring.
            base.Update(period);
        }

        /// <summary>
        /// Draws nothing unless Initialize has left the object both active and visible.
        /// </summary>
        public override void Draw(GameTime time)
        {
            if (!visible || !active)
                return;

            // Scales by radius times edgeScale, so a zero radius or a zero fade draws nothing
            // visible. Then it rotates by angle about heading and translates to origin; XNA
            // row-vector matrices apply these left to right.
            Matrix world = Matrix.CreateScale(radius * edgeScale)*Matrix.CreateFromAxisAngle(heading, angle)*
                           Matrix.CreateTranslation(origin);

            Core.shineEffect.CurrentTechnique = Core.shineEffect.Techniques["Basic"];
            Core.shineEffect.Parameters["Color"].SetValue(color);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // Each mesh's absolute bone transform from Initialize goes before the world
                // matrix, placing the mesh in model space first.
                Core.shineEffect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index]*world);
                mesh.Draw();
            }
        }

        /// <summary>
        /// Origin and Radius give the other body's centre and size, Angle is compared with this
        /// object's angle, Speed scales the torque kick, and index becomes lastTouch.
        /// </summary>
        public void Bounce(Vector3 Origin, float Radius, float Angle, float Speed, PlayerIndex index)
        {
            lastTouch = index;

            // n points from the other body's centre toward this one. Example: radii 16 and 8 at
            // distance 20 give an overlap of 4; with a current speed of 10, the object is nudged
            // 0.8 along n and gains 14 along n. Without overlap, only the nudge applies.
            Vector3 n = Vector3.Normalize(origin - Origin);
            float overlap = Radius + radius - Vector3.Distance(origin, Origin);

            origin = origin + n*0.8f;
            if (overlap > 0.0f)
                velocity += n*(overlap + velocity.Length());

            // The angular difference times Speed * 0.001 becomes added torque, which Update turns
            // into spin and a curving path.
            torque += Common.AngleDistance(Angle, angle)*Speed*0.001f;

            // Only the ball plays a bounce sound, and soundTimer limits it to one sound per 0.2 of
            // countdown.
            if (soundTimer <= 0.0f && type == PowerupType.Ball)
            {
                Core.soundManager.PlaySound("Bounce");
                soundTimer = 0.2f;
            }
        }

        public static PowerupType RandomFood
        {
            get
            {
                // The result of Common.Random(0, 12) is truncated: 11 and above gives PelletLarge,
                // 9 or 10 gives PelletMedium, and anything else gives PelletSmall. Dance mode
                // always yields PelletSmall.
                int r = (int) Common.Random(0, 12);
                PowerupType type = PowerupType.PelletSmall;
                if (r > 10)
                    type = PowerupType.PelletLarge;
                else if (r > 8)
                    type = PowerupType.PelletMedium;
                else
                    type = PowerupType.PelletSmall;

                if (Core.game.mode == GameMode.Dance)
                    type = PowerupType.PelletSmall;

                return type;
            }
        }

        /// <summary>
        /// Reading this property has a side effect: it sets powerupTimer to 16 every time, starting
        /// the cooldown that RandomType checks.
        /// </summary>
        public static PowerupType RandomPowerup
        {
            get
            {
                int r = (int) Common.Random(0, 12);
                PowerupType type = PowerupType.Ghost;
                powerupTimer = 16f;
                // Mapping of the truncated roll: 1-3 Fat, 4-6 Tiny, 7-8 Fast, 9-10 Ghost, 11
                // Predator, 12 Untouchable. A roll of 0, or any other value, keeps the Ghost
                // default.
                if (r == 1 || r == 2 || r == 3)
                    type = PowerupType.Fat;
                else if (r == 4 || r == 5 || r == 6)
                    type = PowerupType.Tiny;
                else if (r == 7 || r == 8)
                    type = PowerupType.Fast;
                else if (r == 9 || r == 10)
                    type = PowerupType.Ghost;
                else if (r == 11)
                    type = PowerupType.Predator;
                else if (r == 12)
                    type = PowerupType.Untouchable;

                // With fewer than two active players, Predator becomes PelletSmall; in Sport,
                // Hoard, Wraith or Dance it becomes Untouchable. The mode check runs second, so
                // with one player in Sport the result becomes Untouchable here and then Ghost in
                // the next block.
                if (type == PowerupType.Predator)
                {
                    if (Core.game.activePlayerCount < 2)
                        type = PowerupType.PelletSmall;
                    if (Core.game.mode == GameMode.Sport || Core.game.mode == GameMode.Hoard ||
                        Core.game.mode == GameMode.Wraith || Core.game.mode == GameMode.Dance)
                        type = PowerupType.Untouchable;
                }

                // Untouchable needs at least two active players; otherwise it is replaced by
                // Ghost.
                if (type == PowerupType.Untouchable)
                {
                    if (Core.game.activePlayerCount < 2)
                        type = PowerupType.Ghost;
                }

                return type;
            }
        }

        public static PowerupType RandomType
        {
            get
            {
                // Returns RandomPowerup, which resets the timer, only when the D6 roll is 1,
                // powerups are enabled and powerupTimer is at or below zero. Every other case
                // returns RandomFood.
                int r = Common.D6();
                if (r == 1 && Core.game.spawnPowerups && powerupTimer <= 0.0f)
                    return RandomPowerup;
                else
                    return RandomFood;
            }
        }
    }
}
