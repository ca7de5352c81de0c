/*
 * A rock obstacle that stays in place: initialize loads its texture and derives drawing and
 * collision sizes from the image, the state only ever holds STATE_THERE, and StaticActor's draw
 * renders it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EfromTibet
{
    public class Rock1 : StaticActor
    {
        // Constants
        public const int STATE_THERE = 0;

        // Constructor
        public Rock1()
        {
        } // end constructor

        /// <summary>
        /// Set the state of this.
        /// </summary>
        public override int state
        {
            get
            {
                return m_state;
            } // end get
            set
            {
                // Any value other than STATE_THERE is ignored, so the state never changes.
                if (value == STATE_THERE)
                {
                    m_state = value;
                } // end if is there surely
            } // end set
        } // end state

        public override bool initialize(ContentManager c)
        {
            try
            {
                this.m_texture = c.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Rock1");
                this.m_imgSize.Width = this.m_texture.Width;
                this.m_imgSize.Height = this.m_texture.Height;

                // Example: a 100x80 image gives a drawn size of 150 by 120, with depth 100.
                this.m_objectSize.X = this.m_imgSize.Width * 1.5f;
                this.m_objectSize.Y = this.m_imgSize.Height * 1.5f;
                this.m_objectSize.Z = this.m_imgSize.Width;

                // For that 150 by 120 size, the collision box is 100 wide and 67.2 high, with the
                // full depth of 100.
                this.m_collisionSize.X = this.m_objectSize.X * 2 / 3;
                this.m_collisionSize.Y = this.m_objectSize.Y * 0.56f;
                this.m_collisionSize.Z = this.m_objectSize.Z;

                this.pos.X = 0;
                this.pos.Y = 0;
                this.pos.Z = 0; // remains at one spot

                this.m_state = STATE_THERE;

                return true;
            } // end try
            catch
            {
                // Any exception while loading, such as a missing asset, makes initialize report
                // false.
                return false;
            } // end catch
        } // end initialize

        public override bool animate(GameTime gameTime)
        {
            // Always false, while Player's animate returns true when a timed state has finished.
            return false;
        }
    }
}
