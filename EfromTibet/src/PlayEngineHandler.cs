/*
 * Runs the downhill play screen. LoadContent loads the art and scatters obstacles and snowmen into
 * a partitioned course, and Activate puts the player back at the start line. Each Update then
 * steps through the Beginning countdown, Playing, Paused and the GameOver or Complete end states.
 * During Playing, input from the mouse, the keyboard or a tracked face becomes a steer value and a
 * speed value in -1..1; these drive the player's angle, speed and jump, and then position,
 * gravity, the camera and collisions with nearby partitions are resolved. Draw projects every
 * actor in view with one perspective scale and lays the HUD and state banners on top. The course
 * wraps around in X, so positions, collision gaps and screen offsets all take the shorter way
 * around COURSE_WIDTH.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace EfromTibet
{
    public class PlayEngineHandler : EngineHandler
    {
        /// <summary>
        /// Both Update and Draw branch on this. Beginning leads to Playing, Playing can go to
        /// Paused and back, and GameOver or Complete wait for input before returning to the menu.
        /// </summary>
        public enum PlayState { Beginning, Playing, Paused, GameOver, Complete };

        protected const int BEGINNINGINTROTIME = 3000;   // The number of milliseconds to display the beginning intro screen before play starts

        /// <summary>
        /// Depth in world units ahead of the camera. Actors at or beyond it are not drawn, and Draw
        /// only visits partitions out to this distance.
        /// </summary>
        protected const int MAX_HORIZON_VIEW_DISTANCE = 35000;
        protected const double HORIZON_PIXELS_PERCENTAGE = 0.252604167;
        /// <summary>
        /// Course width in world X. Player, camera and actor X values wrap around this value, so
        /// sideways the slope behaves like a loop.
        /// </summary>
        protected const int COURSE_WIDTH = 40000;
        /// <summary>
        /// Z at which a moving player finishes the run. It is also the course length given to
        /// CourseSP and the basis of the percent shown on the HUD.
        /// </summary>
        public const int COURSE_MAX_Z = 1000000;
        /// <summary>
        /// Lowest Z the player can reach by skiing backwards; Update clamps to it.
        /// </summary>
        public const int COURSE_MIN_Z = -10000;

        protected const int SNOWMAN_X_DIST_APART = 8000;
        /// <summary>
        /// generateCourseActors reads this each time the course is built, so a changed value takes
        /// effect on the next regenerateCourse call.
        /// </summary>
        public int numStaticActorsToGenerate = DEF_NUM_STATIC_ACTORS_TO_GENERATE;    // Value used to generate the actors in the course
        public const int DEF_NUM_STATIC_ACTORS_TO_GENERATE = 4500;
        public const int STATIC_ACTORS_TO_GENERATE_STEP = 500;

        protected const int PLAYER_INITIAL_SPEED = 2000;
        protected const int PLAYER_MAX_SPEED = 12000;
        protected const int PLAYER_MIN_SPEED = -500;
        protected const int PLAYER_MAX_ACCELERATION_PER_SEC = 40;
        protected const int PLAYER_MAX_DECELERATION_PER_SEC = 100;
        protected const int PLAYER_MAX_ANGLE = 35;
        protected const int PLAYER_MIN_ANGLE = -35;
        protected const float PLAYER_DEGREES_PER_SEC = 90.0f;
        protected const int PLAYER_JUMP_SPEED = 1750;
        protected const int GRAVITY_ACCELERATION_PER_SEC = 3500;
        /// <summary>
        /// Crash damage is speed times this, truncated to an int: speed 12000 costs 30 health, 2000
        /// costs 5, and anything below 400 costs nothing.
        /// </summary>
        protected const float PLAYER_PAIN_FACTOR_MULTIPLIER = 0.0025f;

        /// <summary>
        /// Current phase of the screen; Activate sets it to Beginning.
        /// </summary>
        protected PlayState m_playState;
        /// <summary>
        /// Time spent in the current phase. Only the Beginning countdown reads it, and it is zeroed
        /// on entering Playing and in Activate.
        /// </summary>
        protected TimeSpan m_stateTimer;
        /// <summary>
        /// Run time shown on the HUD. It only advances in Playing, so countdown and paused time are
        /// not counted.
        /// </summary>
        protected TimeSpan m_playTimer;

        protected Texture2D m_skyBackground;
        protected Rectangle m_skyBackground_dest;
        protected Texture2D m_snow;
        protected Texture2D m_face_border;
        protected Texture2D m_face_overlay;
        protected Rectangle m_face_border_dest;

        protected SpriteFont m_CountdownFont;
        protected SpriteFont m_mediumFont;

        protected Player m_player;
        protected CourseSP m_staticCourseObjects;

        /// <summary>
        /// Screen Y of the horizon. Ground is drawn below it, and the projection pulls the feet of
        /// distant actors up toward it.
        /// </summary>
        protected int horizonYPixelPos;
        /// <summary>
        /// Viewpoint used by Draw. While the player is moving it follows the player's horizontal
        /// centre and top; after a crash it coasts on by itself.
        /// </summary>
        protected Vector3 m_cameraPosition;
        /// <summary>
        /// Forward Z speed of the camera while it coasts; moveCameraWithPlayer copies it from the
        /// player's speed.
        /// </summary>
        protected float m_cameraSpeed;
        /// <summary>
        /// Subtracted from the camera speed on every Update frame while the player is not moving,
        /// and half of it (62 after integer division) from the player's speed.
        /// </summary>
        protected const int CAMERA_DECELERATION_RATE = 125;
        /// <summary>
        /// Fraction of the face height by which the face must rise above its calibrated Y to
        /// trigger a jump.
        /// </summary>
        protected const float CAMERA_JUMP_FACE_HIGHT_MULTIPLIER = 0.333333f;

        /// <summary>
        /// Null until play first reaches Playing, which is why Deactivate checks it before
        /// stopping.
        /// </summary>
        protected Cue songPlaying;

        public PlayEngineHandler()
        {
        }

        public override bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Loads textures and fonts, creates the player and the course, and fixes the horizon line.
        /// Any exception becomes a false return, as does a failed player or course initialization.
        /// </summary>
        public override bool LoadContent()
        {
            bool success;
            try
            {
                ContentManager content = Program.controller.Content;


                m_skyBackground = content.Load<Texture2D>("Sky");
                // The sky is stretched to fill the whole window and is later partly covered by the
                // snow ground below the horizon.
                m_skyBackground_dest = new Rectangle(0, 0,
                    Program.controller.windowSize.Width, Program.controller.windowSize.Height);

                m_face_border = content.Load<Texture2D>("border");
                // Frame for the camera preview near the lower right. Its offsets and size are
                // given in native-resolution pixels and scaled to the window separately on each
                // axis.
                m_face_border_dest = new Rectangle(
                    Program.controller.windowSize.Width - (int)(285 * (float)(Program.controller.windowSize.Width) / Program.NATIVE_WIDTH),
                    Program.controller.windowSize.Height - (int)(770 * (float)(Program.controller.windowSize.Height) / Program.NATIVE_HEIGHT),
                    (int)(280 * (float)(Program.controller.windowSize.Width) / Program.NATIVE_WIDTH),
                    (int)(150 * (float)(Program.controller.windowSize.Height) / Program.NATIVE_HEIGHT));

                m_face_overlay = content.Load<Texture2D>("smile");

                m_snow = content.Load<Texture2D>("Snow");

                m_CountdownFont = content.Load<SpriteFont>("CountdownText");
                m_mediumFont = content.Load<SpriteFont>("PlayMediumText");

                // The player must exist before Activate runs, because Activate sets its position
                // and state.
                m_player = new Player();
                success = m_player.initialize(content);
                if (!success) return false;

                success = generateCourseActors(content);
                if (!success) return false;

                // The horizon sits three quarters of the way down the window. Draw fills the snow
                // below it and projects actor feet between it and the window bottom.
                horizonYPixelPos = (int)(Program.controller.windowSize.Height * 3.0 / 4.0);

                success = true;
            }
            catch
            {
                success = false;                    /*assume content was not loaded correctly*/
            }
            return success;
        }

        /// <summary>
        /// Builds a fresh CourseSP and fills it with randomly placed static actors, then rows of
        /// snowmen, then sorts them. It returns false if the course fails to initialize or any
        /// actor fails. Because of the &amp;&amp; short-circuit, once one actor's initialize fails,
        /// later actors are still placed and added but their initialize is not called.
        /// </summary>
        protected bool generateCourseActors(ContentManager c)
        {
            m_staticCourseObjects = new CourseSP();
            bool success = m_staticCourseObjects.initialize(COURSE_MAX_Z);
            if (!success) return false;

            for (int i = 0; i < numStaticActorsToGenerate; i++)
            {
                // Next(21) yields 0..20, and the ranges below split those 21 values by the weights
                // given in the comments.
                int r = Program.controller.randomGenerator.Next(21);
                StaticActor the_object;
                if (r >= 0 && r < 9)      // Probability 9/21
                    the_object = new Tree1();
                else if (r >= 9 && r < 13)      // Probability 4/21
                    the_object = new Bump1();
                else if (r >= 13 && r < 15)      // Probability 2/21
                    the_object = new Bump2();
                else if (r >= 15 && r < 16)      // Probability 1/21
                    the_object = new Rock1();
                else if (r >= 16 && r < 19)      // Probability 3/21
                    the_object = new Tree2();
                else                                // Probability 2/21
                    the_object = new Bump3();
                success = success && the_object.initialize(c);

                // X lands anywhere across the width. Z lands between 3000 and 999,999, so the
                // first 3000 units of the course hold no random actors.
                the_object.pos.X = Program.controller.randomGenerator.Next(COURSE_WIDTH);
                the_object.pos.Y = 0;
                the_object.pos.Z = Program.controller.randomGenerator.Next(997000) + BEGINNINGINTROTIME;
                m_staticCourseObjects.add(the_object);
            }

            // Create the snowmen
            for (int i = 1; i <= 6; i++)
            {
                // Each row places snowmen at X 0, 8000, 16000, 24000 and 32000: five per row, and
                // thirty over the six rows.
                for (int x = 0; x < COURSE_WIDTH; x += SNOWMAN_X_DIST_APART)
                {
                    Snowman the_object = new Snowman();
                    success = success && the_object.initialize(c);
                    the_object.pos.X = x;
                    the_object.pos.Y = 0;
                    // Row i sits at i times Snowman.PERCENT_COURSE_PER_SNOWMAN percent of the
                    // course length, 100 units short of that point.
                    the_object.pos.Z = i * Snowman.PERCENT_COURSE_PER_SNOWMAN / 100.0f * COURSE_MAX_Z - 100;
                    m_staticCourseObjects.add(the_object);
                }
            }

            // Draw paints each partition in stored order, so nearer actors cover farther ones.
            // Sorting once after every add keeps that order for the whole course.
            m_staticCourseObjects.sortFarthestToNearest();

            return success;
        }

        public override bool UnloadContent()
        {
            return true;
        }

        /// <summary>
        /// Advances one frame of the current phase. Escape is checked last, so it returns to the
        /// menu from any phase.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            ControllerEngine controller = Program.controller;

            if (m_playState == PlayState.Beginning)
            {
                // The countdown accumulates frame time until it reaches BEGINNINGINTROTIME (3000
                // ms).
                m_stateTimer = m_stateTimer.Add(gameTime.ElapsedGameTime);
                if (m_stateTimer.TotalMilliseconds >= BEGINNINGINTROTIME)
                {
                    m_playState = PlayState.Playing;
                    // Adding the timer's own negation zeroes it, so the timer starts fresh for the
                    // Playing phase.
                    m_stateTimer = m_stateTimer.Add(m_stateTimer.Negate());

                    // Music starts only when the countdown ends. Each entry from Beginning into
                    // Playing fetches and plays a new cue.
                    controller.musicCategory = controller.audioEngine.GetCategory("Music");
                    songPlaying = controller.soundBank.GetCue("JamesBondTechno");
                    controller.musicCategory.SetVolume(0.5f);
                    songPlaying.Play();
                }
            }

            else if (m_playState == PlayState.Playing)
            {
                m_playTimer = m_playTimer.Add(gameTime.ElapsedGameTime);

                // The pause takes effect from the next frame; the rest of this frame's Playing
                // logic still runs.
                if (controller.keyboard.WasKeyPressed(Keys.P))
                {
                    m_playState = PlayState.Paused;
                }
                // Input is read only while the player is moving, so a crashed, recovering or dying
                // player gets no steering, speed change or jump.
                if (m_player.state == Player.STATE_MOVING)
                {
                    // horizontal runs from -1 (full left) to 1 (full right); vertical runs from 1
                    // (accelerate) to -1 (brake). Both stay 0 when no input applies.
                    float vertical = 0, horizontal = 0;
                    bool jump = false;
                    if (controller.inputToUse == ControllerEngine.InputType.Mouse)
                    {

                        // Mouse X at the left edge gives -1, at the centre 0 and at the right edge
                        // 1. The clamps cover a pointer outside the window.
                        horizontal = 2 * ((float)(controller.mouse.X) / controller.windowSize.Width - 0.5f);
                        if (horizontal > 1) horizontal = 1;
                        if (horizontal < -1) horizontal = -1;

                        // The value is negated so the top of the window accelerates and the bottom
                        // brakes.
                        vertical = -2 * ((float)(controller.mouse.Y) / controller.windowSize.Height - 0.5f);
                        if (vertical > 1) vertical = 1;
                        if (vertical < -1) vertical = -1;

                        if (controller.mouse.WasLeftButtonPressed())
                        {
                            jump = true;
                        }

                    }

                    else if (controller.inputToUse == ControllerEngine.InputType.Keyboard)
                    {

                        // The keys are checked in order, so when opposite keys are held together
                        // the later check wins: Left over Right, and Down over Up.
                        if (controller.keyboard.IsKeyDown(Keys.Right) || controller.keyboard.IsKeyDown(Keys.D))
                        {
                            horizontal = 1;
                        }
                        if (controller.keyboard.IsKeyDown(Keys.Left) || controller.keyboard.IsKeyDown(Keys.A))
                        {
                            horizontal = -1;
                        }
                        if (controller.keyboard.IsKeyDown(Keys.Up) || controller.keyboard.IsKeyDown(Keys.W))
                        {
                            vertical = 1;
                        }
                        if (controller.keyboard.IsKeyDown(Keys.Down) || controller.keyboard.IsKeyDown(Keys.S))
                        {
                            vertical = -1;
                        }

                        if (controller.keyboard.WasKeyPressed(Keys.Space))
                        {
                            jump = true;
                        }

                    }

                    else if (controller.inputToUse == ControllerEngine.InputType.Camera)
                    {
                        CameraHandler.FaceRecord face = controller.camera.face;
                        // With no face this frame, horizontal and vertical stay 0 and no jump is
                        // possible, not even by Space.
                        if (face.currentlyPopulated)
                        {
                            // Face X is clamped into the calibrated range and then mapped to
                            // -1..1. With leftmost 100, rightmost 300 and X 250: (150/200 - 0.5) *
                            // 2 = 0.5.
                            int X = face.position.X;
                            if (X > controller.camera.face_calibration.rightmostX) X = controller.camera.face_calibration.rightmostX;
                            else if (X < controller.camera.face_calibration.leftmostX) X = controller.camera.face_calibration.leftmostX;

                            int maxXDiff = controller.camera.face_calibration.rightmostX - controller.camera.face_calibration.leftmostX;

                            horizontal = ((float)(X - controller.camera.face_calibration.leftmostX) / maxXDiff) - 0.5f;
                            horizontal *= 2;
                            if (horizontal > 1) horizontal = 1;
                            if (horizontal < -1) horizontal = -1;


                            // Face height in the image drives speed. Heights above the calibrated
                            // regular height scale up to 1 at maxHeight, and heights below scale
                            // down to -1 at minHeight. For example, regular 100, max 140 and
                            // height 120 give 20/40 = 0.5.
                            int Y = face.position.Height;
                            if (Y > controller.camera.face_calibration.maxHeight) Y = controller.camera.face_calibration.maxHeight;
                            else if (Y < controller.camera.face_calibration.minHeight) Y = controller.camera.face_calibration.minHeight;

                            // The branch is chosen on the unclamped height, but Y is already
                            // clamped, so each side's result stays within its own half of the
                            // range.
                            if (face.position.Height >= controller.camera.face_calibration.regularHeight)
                            {

                                int maxY = controller.camera.face_calibration.maxHeight - controller.camera.face_calibration.regularHeight;
                                vertical = (float)(Y - controller.camera.face_calibration.regularHeight) / maxY;
                            }
                            else
                            {
                                int minY = controller.camera.face_calibration.regularHeight - controller.camera.face_calibration.minHeight;
                                vertical = (float)(Y - controller.camera.face_calibration.regularHeight) / minY;
                            }

                            if (controller.keyboard.WasKeyPressed(Keys.Space)) { jump = true; }

                            // Image Y grows downward, so the face must move up by a third of its
                            // height past regularY to jump. With height 90 and regularY 200, any Y
                            // of 170 or less jumps.
                            if (face.position.Y <= controller.camera.face_calibration.regularY - face.position.Height * CAMERA_JUMP_FACE_HIGHT_MULTIPLIER)
                            {
                                jump = true;
                            }
                        }
                    }

                    // Steering, speed changes and jumping act only while vSpeed is zero: on the
                    // ground, or just after landing on a ride-over surface. In the air the player
                    // keeps its angle and speed.
                    if (m_player.vSpeed == 0)
                    {
                        // Both branches give horizontal * 35, so the target angle runs from -35 to
                        // 35 degrees, and no input steers back toward straight.
                        float desiredAngle = 0;
                        if (horizontal > 0)
                        {
                            desiredAngle = horizontal * PLAYER_MAX_ANGLE;
                        }

                        else if (horizontal < 0)
                        {
                            desiredAngle = horizontal * -PLAYER_MAX_ANGLE * -1;
                        }
                        // The target is mirrored while moving backwards, so steering keeps the
                        // same sideways sense on screen.
                        if (m_player.speed < 0)
                            desiredAngle = -desiredAngle;

                        // The angle turns toward the target at 90 degrees per second and snaps to
                        // the target if a step overshoots it; a 16 ms frame turns about 1.44
                        // degrees.
                        if (desiredAngle > m_player.angle)
                        {
                            m_player.angle += (float)(PLAYER_DEGREES_PER_SEC * gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);
                            if (desiredAngle < m_player.angle)
                            {
                                m_player.angle = desiredAngle;
                            }
                        }
                        else if (desiredAngle < m_player.angle)
                        {
                            m_player.angle -= (float)(PLAYER_DEGREES_PER_SEC * gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);
                            if (desiredAngle > m_player.angle)
                            {
                                m_player.angle = desiredAngle;
                            }
                        }

                        // Each Update call changes speed by vertical * 40 when speeding up or
                        // vertical * 100 when braking, capped at 12000 and -500. So a full push
                        // adds 40 per frame.
                        if (vertical > 0)
                        {
                            m_player.speed += vertical * PLAYER_MAX_ACCELERATION_PER_SEC;
                            if (m_player.speed > PLAYER_MAX_SPEED) m_player.speed = PLAYER_MAX_SPEED;
                        }

                        else if (vertical < 0)
                        {
                            m_player.speed += vertical * PLAYER_MAX_DECELERATION_PER_SEC;
                            if (m_player.speed < PLAYER_MIN_SPEED) m_player.speed = PLAYER_MIN_SPEED;
                        }

                        // A jump sets an upward speed. The next movement step lifts pos.Y above
                        // zero, and from then on gravity acts.
                        if (jump)
                            m_player.vSpeed = PLAYER_JUMP_SPEED;
                    }

                }

                // Speed is split by the angle, where angle 0 is straight down the slope along Z.
                // At 35 degrees and speed 10000 this gives about 5736 X and 8192 Z per second.
                Vector3 pos_del;
                pos_del.X = (float)(m_player.speed * Math.Sin(m_player.angle * Math.PI / 180.0));
                pos_del.Z = (float)(m_player.speed * Math.Cos(m_player.angle * Math.PI / 180.0));

                // Each step is truncated toward zero, so at speeds under about 62 units per second
                // a 16 ms frame does not move the player.
                m_player.pos.Z += (int)(pos_del.Z * gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);

                m_player.pos.X += (int)(pos_del.X * gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);
                // The X wrap applies a single correction, which is enough for any step smaller
                // than the course width.
                if (m_player.pos.X >= COURSE_WIDTH) m_player.pos.X -= COURSE_WIDTH;
                if (m_player.pos.X < 0)
                    m_player.pos.X += COURSE_WIDTH;

                // Gravity applies only while airborne. On the ground vSpeed stays 0, so Y stays 0.
                if (m_player.pos.Y > 0)
                {
                    m_player.vSpeed -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds) / 1000.0f * GRAVITY_ACCELERATION_PER_SEC;
                }

                m_player.pos.Y += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0 * m_player.vSpeed);
                // Landing below ground clamps to the ground and stops vertical motion, which lets
                // the steering block run again next frame.
                if (m_player.pos.Y < 0)
                {
                    m_player.pos.Y = 0;
                    m_player.vSpeed = 0;
                }

                if (m_player.pos.Z < COURSE_MIN_Z) m_player.pos.Z = COURSE_MIN_Z;

                // The run completes only while the player is moving. A player who slides past the
                // end while crashed is counted once they are moving again at or beyond it.
                if (m_player.pos.Z >= COURSE_MAX_Z)
                {
                    if (m_player.state == Player.STATE_MOVING)
                        m_playState = PlayState.Complete;
                }


                // The camera follows a moving player. Otherwise it coasts forward on its own
                // decaying speed while the player's speed bleeds off and its angle straightens, so
                // the view drifts past the crash.
                if (m_player.state == Player.STATE_MOVING)
                    moveCameraWithPlayer();
                else
                {
                    m_cameraPosition.Z += (float)(m_cameraSpeed * gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0);
                    m_cameraSpeed -= CAMERA_DECELERATION_RATE;
                    if (m_cameraSpeed < 0) m_cameraSpeed = 0;

                    m_player.angle = 0;
                    m_player.speed -= CAMERA_DECELERATION_RATE/2;
                    if (m_player.speed < 0) m_player.speed = 0;
                }

                // This flag is true only in the single frame where getting up finishes. In that
                // frame a solid box pushes the player out instead of causing another crash.
                bool noCollision = false;
                switch (m_player.state)
                {

                    // animate's return value means "animation finished" in the other states; here
                    // it is ignored.
                    case Player.STATE_MOVING:
                        m_player.animate(gameTime);
                        break;

                    case Player.STATE_FALLING:
                        {
                            bool finishedCrashing = m_player.animate(gameTime);
                            if (finishedCrashing) m_player.state = Player.STATE_GETTINGUP;
                        }
                        break;

                    case Player.STATE_GETTINGUP:
                        {
                            bool finished = m_player.animate(gameTime);
                            if (finished)
                            {
                                m_player.state = Player.STATE_MOVING;
                                noCollision = true;
                            }
                        }
                        break;

                    case Player.STATE_DYING:
                        {
                            bool finished = m_player.animate(gameTime);
                            if (finished) m_player.state = Player.STATE_DEAD;
                        }
                        break;

                    // STATE_DEAD is terminal. Every Playing frame in it forces GameOver, and Update
                    // then stops running the Playing branch.
                    case Player.STATE_DEAD:
                        {
                            m_player.animate(gameTime);
                            m_playState = PlayState.GameOver;
                        }
                        break;
                }

                // Collision works on centres: the player's centre is pos plus half its object
                // size, wrapped back into the course.
                Vector3 origPos = m_player.pos;
                origPos += m_player.objectSize / 2;

                if (origPos.X >= COURSE_WIDTH) origPos.X -= COURSE_WIDTH;
                BoundingBox playerBB;
                playerBB.Min = origPos - m_player.collisionSize / 2;
                playerBB.Max = origPos + m_player.collisionSize / 2;

                // Check for collision with course objects
                int minPartition, maxPartition;
                // Both ends of the player's box are mapped to partitions. The range is then
                // widened by one on each side, so the neighbouring partitions are checked too.
                minPartition = m_staticCourseObjects.getPartitionLocatedIn((int)(playerBB.Min.Z));
                maxPartition = m_staticCourseObjects.getPartitionLocatedIn((int)(playerBB.Max.Z));
                minPartition--;
                maxPartition++;

                for (int i = minPartition; i <= maxPartition; i++)
                {
                    // next takes no partition argument, so each walk depends on the position that
                    // begin(i) set.
                    StaticActor cur_actor = m_staticCourseObjects.begin(i);
                    while (cur_actor != null)
                    {

                        if (cur_actor.canCollide)
                        {
                            Vector3 origCAPos = cur_actor.pos;
                            // The actor centre is found the same way as the player's, then shifted
                            // a course width if the other way around is closer. For example,
                            // player X 39900 and actor X 100 give diffX -39800 and altDiffX 200,
                            // so the actor is treated as sitting at 40100.
                            origCAPos += cur_actor.objectSize / 2;

                            if (origCAPos.X >= COURSE_WIDTH) origCAPos.X -= COURSE_WIDTH;

                            int diffX = (int)(origCAPos.X - origPos.X);
                            int altDiffX;
                            if (diffX > 0)
                                altDiffX = diffX - COURSE_WIDTH;
                            else
                                altDiffX = diffX + COURSE_WIDTH;

                            if (Math.Abs(altDiffX) < Math.Abs(diffX))
                            {
                                if (altDiffX < 0)
                                    origCAPos.X -= COURSE_WIDTH;
                                else
                                    origCAPos.X += COURSE_WIDTH;
                            }

                            BoundingBox b;
                            b.Min = origCAPos - cur_actor.collisionSize / 2;
                            b.Max = origCAPos + cur_actor.collisionSize / 2;
                            if (playerBB.Intersects(b))
                            {

                                // Ride-over actors lift the player onto their surface instead of
                                // crashing them.
                                if (cur_actor.rideOver)
                                {
                                    float zFraction, xFraction;
                                    // zFraction and xFraction give the player centre's position through
                                    // the box as 0..1 along Z and X. The check below skips a player
                                    // whose centre lies outside the box.
                                    zFraction = (origPos.Z - b.Min.Z) /
                                        cur_actor.collisionSize.Z;
                                    xFraction = (origPos.X - b.Min.X) /
                                        cur_actor.collisionSize.X;
                                    if (zFraction >= 0 && zFraction <= 1 && xFraction >= 0 && xFraction <= 1)
                                    {
                                        float zSine;
                                        float surfaceHeight;
                                        // The surface peaks at b.Max.Y at the box centre and falls
                                        // to zero at the edges; zFraction 0.5 with xFraction 0.25
                                        // gives about 0.71 * b.Max.Y. Zeroing vSpeed allows
                                        // steering and jumping on top. Once the player leaves the
                                        // bump, pos.Y is above zero, so gravity drops them.
                                        zSine = (float)(Math.Sin(Math.PI * zFraction));
                                        surfaceHeight = zSine * b.Max.Y;
                                        surfaceHeight *= (float)Math.Sin(Math.PI * xFraction);
                                        if (m_player.pos.Y < surfaceHeight)
                                        {
                                            m_player.pos.Y = surfaceHeight;
                                            m_player.vSpeed = 0;
                                        }
                                    }
                                }
                                else
                                {

                                    // Solid actors only hurt a player who is moving; crashed or
                                    // recovering players pass through.
                                    if (m_player.state == Player.STATE_MOVING)
                                    {
                                        if (!noCollision)
                                        {
                                            Program.controller.soundBank.PlayCue("treecrash2");
                                            
                                            // Only health below zero starts dying, and health is
                                            // then clamped to 0. A hit that leaves exactly 0
                                            // health still only falls.
                                            int painFactor = (int)(m_player.speed * PLAYER_PAIN_FACTOR_MULTIPLIER);
                                            if (painFactor > 0)
                                                m_player.health -= painFactor;

                                            if (m_player.health < 0)
                                            {
                                                m_player.health = 0;
                                                m_player.state = Player.STATE_DYING;
                                            }
                                            else
                                            {
                                                m_player.state = Player.STATE_FALLING;
                                            }
                                        }

                                        else
                                        {
                                            // Player has just recovered and is still inside a collision box.
                                            // Push player back.

                                            float newZ = b.Max.Z + m_player.collisionSize.Z / 2;
                                            // The player's Z is moved at least past the box's far
                                            // Z face plus half the player's collision depth, so
                                            // the recovery frame pushes downhill instead of
                                            // crashing again.
                                            if (m_player.pos.Z < newZ)
                                                m_player.pos.Z = newZ;
                                        }
                                    }
                                }
                            }
                        }

                        cur_actor = m_staticCourseObjects.next();
                    }
                }

            }

            else if (m_playState == PlayState.Paused)
            {
                // P or a left click resumes play; the play timer restarts counting from the next
                // Playing frame.
                if (controller.keyboard.WasKeyPressed(Keys.P) ||
                    controller.mouse.WasLeftButtonPressed())
                {
                    m_playState = PlayState.Playing;
                }
            }

            else if (m_playState == PlayState.GameOver || m_playState == PlayState.Complete)
            {
                // The end screens return to the menu on a left click, Enter or Space.
                if (controller.mouse.WasLeftButtonPressed())
                {
                    controller.switchToMenu();
                }
                if (controller.keyboard.WasKeyPressed(Keys.Enter) ||
                    controller.keyboard.WasKeyPressed(Keys.Space))
                {
                    controller.switchToMenu();
                }
            }

            // Escape leaves from every phase, including the countdown and pause.
            if (controller.keyboard.WasKeyPressed(Keys.Escape))
            {
                controller.switchToMenu();
            }

        }

        /// <summary>
        /// Puts the camera at the player's horizontal centre and top (pos.Y plus height), wrapped
        /// into the course. It also hands the player's speed to the camera, so a crash starts the
        /// camera coasting at that speed.
        /// </summary>
        protected void moveCameraWithPlayer()
        {
            m_cameraPosition = m_player.pos;
            m_cameraPosition.X += m_player.objectSize.X / 2;
            m_cameraPosition.Y += m_player.objectSize.Y;
            if (m_cameraPosition.X >= COURSE_WIDTH) m_cameraPosition.X -= COURSE_WIDTH;
            m_cameraSpeed = m_player.speed;
        }

        /// <summary>
        /// Paints in this order: sky, snow ground, world actors far to near, the player, the camera
        /// preview, HUD text and the state banner. A single Deferred SpriteBatch keeps paint order
        /// equal to call order.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDeviceManager graphics = Program.controller.graphics;
            SpriteBatch spriteHandler = Program.controller.spriteHandler;

            graphics.GraphicsDevice.Clear(Color.Magenta);

            spriteHandler.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteHandler.Draw(m_skyBackground, m_skyBackground_dest, Color.White);

            Rectangle snowRect;
            snowRect.X = 0;
            snowRect.Width = Program.controller.windowSize.Width;
            snowRect.Y = horizonYPixelPos;
            snowRect.Height = Program.controller.windowSize.Height - horizonYPixelPos;
            spriteHandler.Draw(m_snow, snowRect, Color.White);

            if (m_player.state == Player.STATE_MOVING)
            {
                // Partitions are visited from the farthest visible one back to the camera's, in
                // painter's order, so nearer actors cover farther ones.
                int min = m_staticCourseObjects.getPartitionLocatedIn(m_cameraPosition);
                int max = MAX_HORIZON_VIEW_DISTANCE / m_staticCourseObjects.partitionSize + min;
                for (int i = max; i >= min; i--)
                {
                    StaticActor cur_actor = m_staticCourseObjects.begin(i);
                    while (cur_actor != null)
                    {
                        drawActorOnCourse(spriteHandler, cur_actor, m_cameraPosition);
                        cur_actor = m_staticCourseObjects.next();
                    }
                }

                // A moving player is drawn at a fixed spot, bottom centre, scaled from native
                // size. It is drawn after all actors, so it is always on top.
                Rectangle objectRect;
                objectRect.Width = (int)(((float)m_player.imgSize.Width) *
                    Program.controller.windowSize.Width / Program.NATIVE_WIDTH);
                objectRect.Height = (int)(((float)m_player.imgSize.Height) *
                    Program.controller.windowSize.Height / Program.NATIVE_HEIGHT);
                objectRect.X = Program.controller.windowSize.Width / 2 - objectRect.Width / 2;
                objectRect.Y = Program.controller.windowSize.Height - objectRect.Height;
                m_player.draw(spriteHandler, objectRect);
            }

            else
            {
                // After a crash the camera no longer tracks the player, so the player is projected
                // as a world object and slotted into depth order.
                int min = m_staticCourseObjects.getPartitionLocatedIn(m_cameraPosition);
                int max = MAX_HORIZON_VIEW_DISTANCE / m_staticCourseObjects.partitionSize + min;

                int playerPartition = m_staticCourseObjects.getPartitionLocatedIn(m_player);
                bool playerDrawn = false;
                for (int i = max; i >= min; i--)
                {
                    if (playerPartition == i)                // Draw the player among the objects of its partition.
                    {
                        StaticActor cur_actor = m_staticCourseObjects.begin(i);
                        while (cur_actor != null)
                        {
                            if (playerDrawn == false)
                            {
                                // Actors arrive far to near. The player is drawn just before the
                                // first actor with a smaller Z, which is nearer the camera, so
                                // that actor covers the player.
                                if (m_player.pos.Z > cur_actor.pos.Z)
                                {
                                    drawActorOnCourse(spriteHandler, m_player, m_cameraPosition);
                                    playerDrawn = true;
                                }
                            }
                            drawActorOnCourse(spriteHandler, cur_actor, m_cameraPosition);
                            cur_actor = m_staticCourseObjects.next();
                        }

                        // Just in case the player hasn't been drawn yet.
                        if (playerDrawn == false)
                        {
                            drawActorOnCourse(spriteHandler, m_player, m_cameraPosition);
                            playerDrawn = true;
                        }
                    }
                    else
                    {
                        StaticActor cur_actor = m_staticCourseObjects.begin(i);
                        while (cur_actor != null)
                        {
                            drawActorOnCourse(spriteHandler, cur_actor, m_cameraPosition);
                            cur_actor = m_staticCourseObjects.next();
                        }
                    }
                }
            }

            if (Program.controller.inputToUse == ControllerEngine.InputType.Camera)
            {
                spriteHandler.Draw(m_face_border, m_face_border_dest, Color.White);

                Size cam_size = Program.controller.camera.cameraSize;
                CameraHandler.FaceRecord face = Program.controller.camera.face;
                // The zero-size check keeps the integer divisions below from dividing by zero
                // before the camera reports a size.
                if (face.currentlyPopulated && cam_size.Width != 0 && cam_size.Height != 0)
                {
                    Rectangle faceRect;
                    // Face coordinates from the camera image are scaled into the preview frame,
                    // and position is treated as the face centre. With a 280-pixel-wide frame and
                    // a 640-pixel-wide image, face X 320 puts the centre at Left + 140.
                    faceRect.Width = m_face_border_dest.Width * face.position.Width / cam_size.Width;
                    faceRect.Height = m_face_border_dest.Height * face.position.Height / cam_size.Height;
                    faceRect.X = m_face_border_dest.Left + m_face_border_dest.Width * face.position.X / cam_size.Width -
                        faceRect.Width / 2;
                    faceRect.Y = m_face_border_dest.Top + m_face_border_dest.Height * face.position.Y / cam_size.Height -
                        faceRect.Height / 2;

                    spriteHandler.Draw(m_face_overlay, faceRect, null, Color.White);
                }
            }

            // Total minutes are truncated, seconds are the seconds component, and each is padded
            // to two digits: 65 seconds reads "01:05".
            string min_elapsed_str = ((int)(m_playTimer.TotalMinutes)).ToString();
            if (min_elapsed_str.Length < 2) min_elapsed_str = "0" + min_elapsed_str;
            string sec_elapsed_str = m_playTimer.Seconds.ToString();
            if (sec_elapsed_str.Length < 2) sec_elapsed_str = "0" + sec_elapsed_str;
            string time_str = "Time: " + min_elapsed_str + ":" + sec_elapsed_str;

            Vector2 timeDim = m_mediumFont.MeasureString(time_str);
            Vector2 timeStrPos;
            timeStrPos.X = 3;
            // The percent line sits at Y 0, the time one line below it, and health two lines below
            // the time.
            timeStrPos.Y = 0 + timeDim.Y;

            spriteHandler.DrawString(m_mediumFont, time_str, timeStrPos, Color.Red);

            int firstLineYPos = (int)(timeStrPos.Y + timeDim.Y * 2 + 0);


            // Draw Escape Key
            Vector2 escapeDim = m_mediumFont.MeasureString("Press ESC to return to the main menu.");
            Vector2 escapePos;
            escapePos.X = 3;
            escapePos.Y = Program.controller.windowSize.Height - escapeDim.Y - 0;
            spriteHandler.DrawString(m_mediumFont, "Press ESC to return to the main menu.", escapePos, Color.Red);

            // Z over course length as a whole percent, clamped: Z 250,000 shows 25, and negative Z
            // from skiing backwards shows 0.
            int percentTraveled = (int)(((double)m_player.pos.Z / COURSE_MAX_Z) * 100);
            if (percentTraveled > 100) percentTraveled = 100;
            else if (percentTraveled < 0) percentTraveled = 0;
            string percentTraveledStr = "Percent of Slope Traveled: " + percentTraveled + "%";
            Vector2 percentTraveledPos;
            percentTraveledPos.X = 3;
            percentTraveledPos.Y = 0;

            spriteHandler.DrawString(m_mediumFont, percentTraveledStr, percentTraveledPos, Color.Red);

            string healthString = "Health: " + (m_player.health);
            Vector2 healthPos;
            healthPos.X = 3;
            healthPos.Y = firstLineYPos;
            spriteHandler.DrawString(m_mediumFont, healthString, healthPos, Color.Red);

            if (m_playState == PlayState.Beginning)
            {
                // Remaining milliseconds divided by 500. Values 6 to 4 show "Ready?" for the first
                // second, then 3, 2 and 1 show for 500 ms each, and "GO!" shows in the last 500
                // ms.
                int timePassed = (int)(BEGINNINGINTROTIME - m_stateTimer.TotalMilliseconds) // Time in milliseconds
                    / STATIC_ACTORS_TO_GENERATE_STEP;

                string initCountdownStr;
                if (timePassed < 1)
                    initCountdownStr = "GO!";
                else if (timePassed < 4)
                    initCountdownStr = timePassed + "!";
                else
                    initCountdownStr = "Ready?";

                Vector2 initCountdownDim = m_CountdownFont.MeasureString(initCountdownStr);
                Vector2 initCountdownPos;
                initCountdownPos.X = Program.controller.windowSize.Width / 2 - initCountdownDim.X / 2;
                initCountdownPos.Y = Program.controller.windowSize.Height / 2 - initCountdownDim.Y / 2;
                spriteHandler.DrawString(m_CountdownFont, initCountdownStr, initCountdownPos, Color.Red);

            }
            else if (m_playState == PlayState.GameOver)
            {
                Vector2 initCountdownDim = m_CountdownFont.MeasureString("GAME OVER");
                Vector2 initCountdownPos;
                initCountdownPos.X = Program.controller.windowSize.Width / 2 - initCountdownDim.X / 2;
                initCountdownPos.Y = Program.controller.windowSize.Height / 2 - initCountdownDim.Y / 2;
                spriteHandler.DrawString(m_CountdownFont, "GAME OVER", initCountdownPos, Color.Red);

            }
            else if (m_playState == PlayState.Complete)
            {
                Vector2 initCountdownDim = m_CountdownFont.MeasureString("COMPLETE!");
                Vector2 initCountdownPos;
                initCountdownPos.X = Program.controller.windowSize.Width / 2 - initCountdownDim.X / 2;
                initCountdownPos.Y = Program.controller.windowSize.Height / 2 - initCountdownDim.Y / 2;
                spriteHandler.DrawString(m_CountdownFont, "COMPLETE!", initCountdownPos, Color.Red);

            }
            else if (m_playState == PlayState.Paused)
            {
                Vector2 initCountdownDim = m_CountdownFont.MeasureString("Paused");
                Vector2 initCountdownPos;
                initCountdownPos.X = Program.controller.windowSize.Width / 2 - initCountdownDim.X / 2;
                initCountdownPos.Y = Program.controller.windowSize.Height / 2 - initCountdownDim.Y / 2;
                spriteHandler.DrawString(m_CountdownFont, "Paused", initCountdownPos, Color.Red);

            }
            spriteHandler.End();

        }

        /// <summary>
        /// Projects one actor onto the screen and draws it. Actors behind the camera or
        /// MAX_HORIZON_VIEW_DISTANCE or more ahead are skipped.
        /// </summary>
        protected void drawActorOnCourse(SpriteBatch spriteHandler, Actor curActor, Vector3 cameraPos)
        {
            int actor_relative_Z = (int)(curActor.pos.Z - cameraPos.Z);
            if (actor_relative_Z >= 0 && actor_relative_Z < MAX_HORIZON_VIEW_DISTANCE)
            {
                // X is taken relative to the camera and wrapped the shorter way around the course,
                // as in the collision check.
                int actor_relative_X = (int)(curActor.pos.X + curActor.objectSize.X / 2 - cameraPos.X);
                int altXPos;
                if (actor_relative_X > 0)
                    altXPos = actor_relative_X - COURSE_WIDTH;
                else
                    altXPos = actor_relative_X + COURSE_WIDTH;

                if (Math.Abs(altXPos) < Math.Abs(actor_relative_X))
                {
                    actor_relative_X = altXPos;
                }

                double angle_scale;
                // angle_scale = atan(H / relZ) / (pi / 2). It is 1 at relZ 0, where double
                // division gives infinity and atan gives pi/2. It is 0.5 when relZ equals the
                // window height in pixels, and it approaches 0 far away. Size, X offset and ground
                // line all use it.
                double angle_to_max = Math.Atan((double)(Program.controller.windowSize.Height) / actor_relative_Z);
                angle_scale = angle_to_max / (Math.PI / 2);

                Rectangle objectRect;
                objectRect.Width = (int)(curActor.objectSize.X *
                    Program.controller.windowSize.Width / Program.NATIVE_WIDTH);
                objectRect.Height = (int)(curActor.objectSize.Y *
                    Program.controller.windowSize.Height / Program.NATIVE_HEIGHT);
                objectRect.Width = (int)(objectRect.Width * angle_scale);
                objectRect.Height = (int)(objectRect.Height * angle_scale);

                objectRect.X = (int)(Program.controller.windowSize.Width / 2.0 + angle_scale * actor_relative_X - objectRect.Width / 2);
                // The feet line moves from the window bottom at scale 1 toward the horizon as the
                // scale nears 0, and the sprite stands on it. A camera higher than the actor
                // shifts the sprite down.
                double floorYPos = horizonYPixelPos + (Program.controller.windowSize.Height - horizonYPixelPos) * angle_scale;
                objectRect.Y = (int)(floorYPos - objectRect.Height + (cameraPos.Y - curActor.pos.Y) * angle_scale);

                curActor.draw(spriteHandler, objectRect);

            }
        }

        /// <summary>
        /// Resets for a new run on the current course: both timers go to zero and the player is
        /// placed with its centre on the X wrap point, at Z 0. Health starts at 100.
        /// </summary>
        public override void Activate()
        {
            m_playState = PlayState.Beginning;
            m_stateTimer = m_stateTimer.Add(m_stateTimer.Negate());
            m_playTimer = m_playTimer.Subtract(m_playTimer);

            m_player.pos.X = COURSE_WIDTH - m_player.objectSize.X / 2;
            m_player.pos.Y = 0;
            m_player.pos.Z = 0;
            m_player.speed = PLAYER_INITIAL_SPEED;
            m_player.vSpeed = 0;
            m_player.angle = 0;
            m_player.state = Player.STATE_MOVING;
            m_player.health = PLAYER_MAX_DECELERATION_PER_SEC;
            moveCameraWithPlayer();

            if (Program.controller.inputToUse != ControllerEngine.InputType.Mouse)
                Program.controller.IsMouseVisible = false;
        }

        /// <summary>
        /// Restores the mouse, stops the song at once if one was started, and deactivates the
        /// camera whatever input type is in use.
        /// </summary>
        public override void Deactivate()
        {
            Program.controller.IsMouseVisible = true;

            if (songPlaying != null)
            {
                songPlaying.Stop(AudioStopOptions.Immediate);
            }

            Program.controller.camera.deactivate();
        }

        /// <summary>
        /// Rebuilds the course with the current numStaticActorsToGenerate, replacing the previous
        /// CourseSP; the player's position is left as it is.
        /// </summary>
        public bool regenerateCourse()
        {
            ContentManager c = Program.controller.Content;
            return generateCourseActors(c);
        }
    }
}
