/*
 * Static tree actor with a single state: it loads its texture, scales it into a 3D object size and
 * a narrower collision box, centres at the origin, and never animates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace EfromTibet
{
    public class Tree1 : StaticActor
    {
        public const int STATE_THERE = 0;
        public Tree1()
        {
            // Intentionally left blank

        }

        public override int state
        {
            get
            {
                return m_state;
            }
            set
            {
                // Only STATE_THERE is accepted; any other value leaves the state unchanged.
                switch (value)
                {
                    case STATE_THERE:
                        m_state = value;
                        break;
                    default:
                        break;
                }
                
            }
        }
        public override bool initialize(ContentManager c)
        {
            try
            {
                m_texture = c.Load<Texture2D>("Tree1");

                m_imgSize.Width = m_texture.Width;
                m_imgSize.Height = m_texture.Height;
                // Width and height are the image scaled by 1.3, while depth uses the unscaled
                // image width.
                m_objectSize.X = m_imgSize.Width * 1.3f;
                m_objectSize.Y = m_imgSize.Height * 1.3f;
                m_objectSize.Z = m_imgSize.Width;

                // The collision box keeps full height but halves depth and takes a sixth of width,
                // so a 100 by 200 image gives 21.67 by 260 by 50.
                m_collisionSize = m_objectSize;

                m_collisionSize.Z = m_collisionSize.Z / 2;
                m_collisionSize.X = m_collisionSize.X / 6;

                pos.X = 0;
                pos.Y = 0;
                pos.Z = 0;

                m_state = STATE_THERE;

                return true;
            }
            catch
            {
                // Any exception while loading or sizing is reported as false.
                return false;
            }
        }
        public override bool animate(GameTime gameTime)
        {
            return false;
        }
    }
}
