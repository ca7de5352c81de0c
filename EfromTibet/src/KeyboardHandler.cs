/*
 * Keeps the keyboard state from this frame and the last one, so callers can tell a held key from a
 * fresh press.
 */
using Microsoft.Xna.Framework.Input;

namespace EfromTibet
{
    public class KeyboardHandler
    {
        protected KeyboardState newState;
        protected KeyboardState oldState;

        public KeyboardHandler()
        {
        }

        /// <summary>
        /// Call once per frame before any query. The previous snapshot shifts into oldState, and
        /// the method always returns true.
        /// </summary>
        public bool Update()
        {
            oldState = newState;
            newState = Keyboard.GetState();
            return true;
        }

        public bool IsKeyDown(Keys k)
        {
            return newState.IsKeyDown(k);
        }

        public bool IsKeyUp(Keys k)
        {
            return newState.IsKeyUp(k);
        }

        /// <summary>
        /// True only on the first frame a key is down. A key held across two Update calls reports
        /// false.
        /// </summary>
        public bool WasKeyPressed(Keys k)
        {
            if (newState.IsKeyDown(k) && oldState.IsKeyUp(k))
                return true;

            return false;
        }


    }
}
