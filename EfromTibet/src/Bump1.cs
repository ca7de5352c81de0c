/*
 * Builds a static obstacle whose size comes from the "Bump1" texture and that can be ridden over.
 * initialize must succeed before the sizes mean anything, and the actor never animates or leaves
 * its one state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace EfromTibet
{
    public class Bump1 : StaticActor
    {
        public  const int STATE_THERE = 0;

        public Bump1()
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
                // Only STATE_THERE is stored; any other value is ignored, so the state stays at 0.
                if (value == STATE_THERE)
                {
                    m_state = value;
                }
            }
        }

        /// <summary>
        /// Returns false if the texture load or anything after it throws, which leaves later fields
        /// unset.
        /// </summary>
        public override bool initialize(ContentManager c)
        {
            try
            {
                m_texture = c.Load<Texture2D>("Bump1");

                m_imgSize.Width = m_texture.Width;
                m_imgSize.Height = m_texture.Height;

                //bump's a mountain
                m_objectSize.X = m_imgSize.Width;
                m_objectSize.Y = m_imgSize.Height;
                m_objectSize.Z = m_imgSize.Width;

                // Example: a 200x100 image gives an object size of 300, 100, 200. Scaling by 1.5
                // and the two overrides below then give a collision size of 450, 300, 1500.
                m_objectSize.X *= 1.5f;

                m_collisionSize = m_objectSize * 1.5f;
                m_collisionSize.Y = 300;
                m_collisionSize.Z = 1500;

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
            // Always returns false, since the bump has nothing to move.
            return false;
        }

        
    }
}
