/*
 * Builds a static obstacle sized from the "Bump2" texture that can be ridden over. It is stretched
 * wider and taller than its image, and its collision box is deeper than Bump1's.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace EfromTibet
{
    public class Bump2 : StaticActor
    {
        public const int STATE_THERE = 0;

        public Bump2()
        {

        }

        public override int state
        {
            get
            {
                return m_state;
            }
            set
            {
                // Values other than STATE_THERE are dropped, so the state stays at 0.
                if (value == STATE_THERE)
                {
                    m_state = value;
                }
            }
        }

        /// <summary>
        /// Any exception, including a missing "Bump2" asset, makes this return false.
        /// </summary>
        public override bool initialize(ContentManager c)
        {
            try
            {
                m_texture = c.Load<Texture2D>("Bump2");

                m_imgSize.Width = m_texture.Width;
                m_imgSize.Height = m_texture.Height;

                //bump's a mountain
                m_objectSize.X = m_imgSize.Width;
                m_objectSize.Y = m_imgSize.Height;
                m_objectSize.Z = m_imgSize.Width;

                // Example: a 200x100 image gives an object size of 400, 160, 200. The collision
                // box keeps X at 400, and the lines below fix Y at 500 and Z at 3000.
                m_objectSize.X *= 2;
                m_objectSize.Y *= 1.6f;

                m_collisionSize = m_objectSize;
                m_collisionSize.Y = 500;
                m_collisionSize.Z = 3000;

                pos.X = 0;
                pos.Y = 0;
                pos.Z = 0;

                m_state = STATE_THERE;
                m_rideOver = true;

                return true;
            }
            catch
            {
                return false;
            }
        }


        public override bool animate(GameTime gameTime)
        {
            // Returns false every time, as the obstacle is static.
            return false;
        }


    }
}
