/*
 * Builds a static snowman actor with six textures, "SM1" to "SM6". draw picks one of them from how
 * far along the course the snowman's Z position lies, so snowmen placed further along look
 * different.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace EfromTibet
{
    public class Snowman : StaticActor
    {
        public const int STATE_THERE = 0;
        /// <summary>
        /// Each of the six textures covers about 16 percent of the course.
        /// </summary>
        public const int PERCENT_COURSE_PER_SNOWMAN = 16;

        protected const int NUM_SNOWMAN = 6;

        /// <summary>
        /// Indexed 0 to 5, where index i holds texture "SM" + (i + 1).
        /// </summary>
        protected Texture2D[] m_textures = new Texture2D[NUM_SNOWMAN];

        public Snowman()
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
                if (value == STATE_THERE)
                {
                    m_state = value;
                }
            }
        }

        public override bool initialize(ContentManager c)
        {
            try
            {
                for (int i = 0; i < m_textures.Length; i++)
                {
                    // Any failed load makes initialize return false.
                    m_textures[i] = c.Load<Texture2D>("SM" + (i + 1));
                }

                // All sizes come from the first texture, which assumes the six images share its
                // dimensions.
                m_imgSize.Width = m_textures[0].Width;
                m_imgSize.Height = m_textures[0].Height;

                m_objectSize.X = m_imgSize.Width * 3;
                m_objectSize.Y = m_imgSize.Height * 3;
                m_objectSize.Z = m_imgSize.Width; //depth

                // The collision box is narrower than the sprite: a 100-pixel-wide image gives an
                // object width of 300 and a collision width of about 136.4.
                m_collisionSize.X = m_objectSize.X / 2.2f;
                m_collisionSize.Y = m_objectSize.Y;
                m_collisionSize.Z = m_objectSize.Z;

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
            return false;
        }

        /// <summary>
        /// Returns false and draws nothing when dest is null.
        /// </summary>
        public override bool draw(SpriteBatch spriteHandler, Rectangle? dest)
        {
            if (dest != null)
            {
                // Integer math: Z is truncated, then the percentage is truncated again.
                int coursePercent = 100 * (int)pos.Z / PlayEngineHandler.COURSE_MAX_Z;
                // Rounds to the nearest band, then shifts down by one. Examples: 50% gives 3.125 +
                // 0.5 = 3, so index 2 (SM3); 0% gives -1, clamped to 0; 90% or more gives 6 - 1 =
                // 5.
                int texNum = (int)(coursePercent / (float)PERCENT_COURSE_PER_SNOWMAN + 0.5);
               
                texNum--;

                if (texNum < 0)
                {
                    texNum = 0;
                }

                // Positions beyond the course end would exceed index 5, so they are clamped to the
                // last texture.
                if (texNum >= NUM_SNOWMAN)
                {
                    texNum = NUM_SNOWMAN - 1;
                }

                spriteHandler.Draw(m_textures[texNum], dest.Value, null, Color.White);
                return true;
            }
            return false;
            
        }

        
    }
}
