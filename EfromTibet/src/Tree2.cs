/*
 * Static tree actor with one state that loads its texture, scales it into an object size and a
 * slim collision box, starts at the origin and never animates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace EfromTibet
{
    public class Tree2 : StaticActor
    {
        public const int STATE_THERE = 0;
        public Tree2()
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
                // Values other than STATE_THERE are ignored.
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
                m_texture = c.Load<Texture2D>("Tree2");

                m_imgSize.Width = m_texture.Width;
                m_imgSize.Height = m_texture.Height;

                // The image is scaled by 3.2 for width and height; depth stays the raw image
                // width.
                m_objectSize.X = m_imgSize.Width * 3.2f;
                m_objectSize.Y = m_imgSize.Height * 3.2f;
                m_objectSize.Z = m_imgSize.Width;

                // Collision keeps full height but only a eighteenth of width and an eighth of
                // depth, so a 100 by 200 image gives 17.78 by 640 by 12.5.
                m_collisionSize.Y = m_objectSize.Y;
                m_collisionSize.X = m_objectSize.X / 18;
                m_collisionSize.Z = m_objectSize.Z / 8;

                pos.X = 0;
                pos.Y = 0;
                pos.Z = 0;

                m_state = STATE_THERE;

                return true;
            }
            catch
            {
                return false;
            }
        }
        public override bool animate(GameTime gameTime)
        {
            // Returns false on every call.
            return false;
        }
    }
}
