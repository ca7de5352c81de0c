using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace EfromTibet
{
    /// <summary>
    /// The class that defines the Actor abstraction as characters in the game.
    /// </summary>
    public abstract class Actor
    {
        // Vector that defines the position
        public Vector3 pos;

        // Internal attributes
        protected int m_state;
        /// <summary>
        /// Collision size may differ from the drawn size; subclasses set both so hits can be
        /// narrower than the sprite.
        /// </summary>
        protected Vector3 m_collisionSize;
        protected Vector3 m_objectSize;
        /// <summary>
        /// Pixel size of the source texture, used by subclasses to derive the drawn and collision
        /// sizes.
        /// </summary>
        protected Size m_imgSize;

        /// <summary>
        /// Gets and sets the state of the actor.
        /// </summary>
        public abstract int state
        {
            // Each subclass decides which values it accepts and what a state change resets.
            get;
            set;
        } // end state

        /// <summary>
        /// Initializes the actor
        /// </summary>
        /// <param name="c">A valid ContentManager for loadings images</param>
        /// <returns>True upon success</returns>
        public abstract bool initialize(ContentManager c);

        /// <summary>
        /// Draws the current image of the actor onto a screen
        /// </summary>
        /// <param name="spriteHandler">A valid SpriteBatch for drawing</param>
        /// <param name="dest">The destination of where to draw onto</param>
        /// <returns>True upon success</returns>
        public abstract bool draw(SpriteBatch spriteHandler, Rectangle? dest);

        /// <summary>
        /// Animates the actor based on the current time
        /// </summary>
        /// <param name="gameTime">A valid GameTime to animate with</param>
        /// <returns>True upon success</returns>
        public abstract bool animate(GameTime gameTime);

        /// <summary>
        /// Gets the size of the object the should be used for collision detection
        /// </summary>
        public virtual Vector3 collisionSize
        {
            // Holds whatever the subclass last stored; it stays a zero vector until initialize or
            // a state change sets it.
            get
            {
                return m_collisionSize;
            } // end get
        } // end collisionSize

        /// <summary>
        /// Gets the size of the object that should be used for drawing at the current state
        /// </summary>
        public virtual Vector3 objectSize
        {
            // Can change with the state, as the player's size does when falling.
            get
            {
                return m_objectSize;
            } // end get
        } // end objectSize

        /// <summary>
        /// Gets the size of the original image
        /// </summary>
        public virtual Size imgSize
        {
            // Filled from the texture when content loads, so it is zero before initialize
            // succeeds.
            get
            {
                return m_imgSize;
            } // end get
        } // end imgSize
    }
}
