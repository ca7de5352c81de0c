using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EfromTibet
{
	/// <summary>
	/// Defines an actor that does not move
	/// </summary>
    public abstract class StaticActor : Actor
    {
        // Internal attributes
        protected Texture2D m_texture;
        /// <summary>
        /// Both flags are set only by the constructor here, so every static actor starts solid and
        /// cannot be ridden over unless a subclass changes it.
        /// </summary>
        protected bool m_rideOver;
        protected bool m_collide;

        /// <summary>
        /// Gets whether this object can be ridden over
        /// </summary>
        public bool rideOver
        {
            get { return m_rideOver; } // end get
        } // end rideOver

        /// <summary>
        /// Gets whether or not this actor can collide
        /// </summary>
        public bool canCollide
        {
            get { return m_collide; } // end get
        } // end canCollide

        /// <summary>
        /// Constructor for a static actor
        /// </summary>
        public StaticActor()
        {
            m_rideOver = false;
            m_collide = true;
        } // end constructor

        /// <summary>
        /// Draws the current image of the actor onto a screen
        /// </summary>
        /// <param name="spriteHandler">A valid SpriteBatch for drawing</param>
        /// <param name="dest">The destination of where to draw onto</param>
        /// <returns>True upon success</returns>
        public override bool draw(SpriteBatch spriteHandler, Rectangle? dest)
        {
            // Without a destination nothing is drawn and false is returned, so callers must always
            // pass the rectangle.
            if (dest != null)
            {
                spriteHandler.Draw(m_texture, (Rectangle)dest, Color.White);
                return true;
            } // end if dest is set
            else
            {
                return false;
            } // end else-dest is NOT set
        } // end draw
    }
}
