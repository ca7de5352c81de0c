using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EfromTibet
{
    /// <summary>
    /// This class defines the motions and actions that the player takes
    /// </summary>
    public class Player : Actor
    {
        // Constants
        public const int STATE_MOVING = 0;
        public const int STATE_DYING = 1;
        public const int STATE_DEAD = 2;
        public const int STATE_FALLING = 3;
        public const int STATE_GETTINGUP = 4;
        public const int GETTINGUP_TIME_MILLIS = 1000;
        public const int FLYFORWARD_TIME_MILLIS = 500;
        /// <summary>
        /// Both time limits are in milliseconds of accumulated game time.
        /// </summary>
        public const int FALLING_STATE_TIMEOUT = 2500;

        // Internal attributes
        protected Texture2D m_playerHeadTex;
        protected Texture2D m_playerHeadLeftTex;
        protected Texture2D m_playerHeadExtremeLeftTex;
        protected Texture2D m_playerHeadRightTex;
        protected Texture2D m_playerHeadExtremeRightTex;
        protected Texture2D m_playerFallingOne;
        protected Texture2D m_playerFallingTwo;
        protected Texture2D m_currentFallingFrame;
        protected Texture2D m_playerStuckInSnow;
        protected int m_stateTimer;

        // External attributes
        public float speed;
        public float vSpeed;
        public float angle;
        public int health;

        /// <summary>
        /// Gets and sets the current state of the player
        /// </summary>
        public override int state
        {
            get
            {
                return m_state;
            } // end state
            set
            {
                m_state = value;
                // Every state change restarts the timer, even setting the same state again.
                m_stateTimer = 0;

                // Set the collision and drawing size
                if (m_state == STATE_MOVING)
                {
                    m_objectSize.Y = 200;
                    // Keeps the image's aspect ratio at a height of 200; a 100 x 200 image gives
                    // width 100.
                    m_objectSize.X = m_objectSize.Y * this.imgSize.Width / this.imgSize.Height;
                    m_objectSize.Z = m_objectSize.X;

                    // Collision uses half the drawn width and depth, so only the centre of the
                    // sprite counts as a hit.
                    m_collisionSize = m_objectSize;
                    m_collisionSize.X /= 2;
                    m_collisionSize.Z /= 2;
                } // end if state is moving
                else if (m_state == STATE_DYING || m_state == STATE_FALLING)
                {
                    // The falling sprite is drawn at 500 in every axis; the collision size keeps
                    // its moving values.
                    m_objectSize.Y = 500;
                    m_objectSize.X = m_objectSize.Y;
                    m_objectSize.Z = m_objectSize.X;

                    // Each fall starts on the first frame and switches to the second after 500 ms.
                    m_currentFallingFrame = m_playerFallingOne;
                } // end if state is dying or falling
            } // end set
        } // end state

        /// <summary>
        /// Initializes the actor
        /// </summary>
        /// <param name="c">A valid ContentManager for loadings images</param>
        /// <returns>True upon success</returns>
        public override bool initialize(Microsoft.Xna.Framework.Content.ContentManager c)
        {
            try
            {
                this.m_playerHeadTex = c.Load<Texture2D>("PlayerHead");
                this.m_playerHeadExtremeLeftTex = c.Load<Texture2D>("PlayerExtremeTiltLeft");
                this.m_playerHeadExtremeRightTex = c.Load<Texture2D>("PlayerExtremeTiltRight");
                this.m_playerHeadLeftTex = c.Load<Texture2D>("PlayerTiltLeft");
                this.m_playerHeadRightTex = c.Load<Texture2D>("PlayerTiltRight");
                this.m_playerFallingOne = c.Load<Texture2D>("FallingOne");
                this.m_playerFallingTwo = c.Load<Texture2D>("FallingTwo");
                this.m_playerStuckInSnow = c.Load<Texture2D>("FallingThree");

                // The upright head image gives the aspect ratio used for every moving size.
                this.m_imgSize.Width = this.m_playerHeadTex.Width;
                this.m_imgSize.Height = this.m_playerHeadTex.Height;

                this.pos.X = 0;
                this.pos.Y = 0;
                this.pos.Z = 0; // remains at one spot

                this.speed = 0;
                this.angle = 0;
                this.vSpeed = 0;
                this.health = 0;

                // Set through the property after imgSize is filled, since the moving size divides
                // by the image height.
                this.state = STATE_MOVING;

                return true;
            } // end try
            catch
            {
                return false;
            } // end catch
        } // end initialize

        /// <summary>
        /// Draws the current image of the actor onto a screen
        /// </summary>
        /// <param name="spriteHandler">A valid SpriteBatch for drawing</param>
        /// <param name="dest">The destination of where to draw onto</param>
        /// <returns>True upon success</returns>
        public override bool draw(SpriteBatch spriteHandler, Rectangle? dest)
        {
            if ( dest != null )
            {
                // Angle from -10 to 10 inclusive draws upright; angles of exactly -10 or 10 fall
                // here first.
                if (this.state == STATE_MOVING && (this.angle <= 10 && this.angle >= -10))
                {
                    spriteHandler.Draw(this.m_playerHeadTex, (Rectangle)dest, Color.White);
                } // end if moving straight
                else if (this.state == STATE_DYING || this.state == STATE_FALLING)
                {
                    spriteHandler.Draw(this.m_currentFallingFrame, (Rectangle)dest, Color.White);
                } // end if the player is currently falling
                else if (this.state == STATE_MOVING && (this.angle < -10 && this.angle > -30))
                {
                    spriteHandler.Draw(this.m_playerHeadLeftTex, (Rectangle)dest, Color.White);
                } // end else if moving left subtly
                else if (this.state == STATE_MOVING && (this.angle > 10 && this.angle < 30))
                {
                    spriteHandler.Draw(this.m_playerHeadRightTex, (Rectangle)dest, Color.White);
                } // end else if moving right subtly
                else if (this.state == STATE_MOVING && this.angle <= -30)
                {
                    spriteHandler.Draw(this.m_playerHeadExtremeLeftTex, (Rectangle)dest, Color.White);
                } // end else if moving left extremely
                else if (this.state == STATE_MOVING && this.angle >= 30)
                {
                    spriteHandler.Draw(this.m_playerHeadExtremeRightTex, (Rectangle)dest, Color.White);
                } // end else if moving right extremely
                else if (this.state == STATE_GETTINGUP || this.state == STATE_DEAD)
                {
                    // Getting up and dead share the stuck-in-snow picture; any other state draws
                    // nothing but still returns true.
                    spriteHandler.Draw(this.m_playerStuckInSnow, (Rectangle)dest, Color.White);
                } // end if state is getting up

                return true;
            } // end if dest is set
            else
            {
                return false;
            } // end else-dest is NOT set

        } // end draw

        /// <summary>
        /// Animates the actor based on the current time
        /// </summary>
        /// <param name="gameTime">A valid GameTime to animate with</param>
        /// <returns>True upon success</returns>
        public override bool animate(GameTime gameTime)
        {
            if (this.m_state == STATE_FALLING)
            {
                // Count up state timer
                this.m_stateTimer += gameTime.ElapsedGameTime.Milliseconds;

                // Surpassed fly time?
                if (this.m_stateTimer >= FLYFORWARD_TIME_MILLIS)
                {
                    this.m_currentFallingFrame = this.m_playerFallingTwo;
                } // end if state timer is above threshold

                // Falling done
                if ((this.vSpeed == 0 && this.speed == 0) || this.m_stateTimer > FALLING_STATE_TIMEOUT)
                {
                    return true;
                } // end if no speed and therefore done falling
            } // end if falling
            else if (this.m_state == STATE_DYING)
            {
                // Count up state timer
                this.m_stateTimer += gameTime.ElapsedGameTime.Milliseconds;

                // Surpassed fly time?
                if (this.m_stateTimer >= FLYFORWARD_TIME_MILLIS)
                {
                    this.m_currentFallingFrame = this.m_playerFallingTwo;
                } // end if state timer is above threshold

                // Dying is done
                if ((this.vSpeed == 0 && this.speed == 0) || this.m_stateTimer > FALLING_STATE_TIMEOUT)
                {
                    return true;
                } // end if no speed and therefore done dying
            } // end if dying
            else if (this.m_state == STATE_GETTINGUP)
            {
                // Count up state timer
                this.m_stateTimer += gameTime.ElapsedGameTime.Milliseconds;

                // Done getting up
                if (this.m_stateTimer >= GETTINGUP_TIME_MILLIS)
                {
                    return true;
                } // end if state is done getting up
            } // end if getting up

            // False means the current state is still running, or the state has no timed end.
            return false;
        } // end animate
    }
}
