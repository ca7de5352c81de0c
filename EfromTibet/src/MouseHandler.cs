using Microsoft.Xna.Framework.Input;

namespace EfromTibet
{
    /// <summary>
    /// This is a mouse handler that recognizes button clicks.
    /// </summary>
    public class MouseHandler
    {
        // Internal state
        protected MouseState newState;       // The latest state of the Mouse
        /// <summary>
        /// Holds the state from the previous Update, so a click is seen only on the frame where the
        /// button goes from up to down.
        /// </summary>
        protected MouseState oldState;       // The previous state of the Mouse

        /// <summary>
        /// Constructor.
        /// </summary>
        public MouseHandler ()
        {
        }
        
        /// <summary>
        /// Update must be called every update by whoever is using it.
        /// </summary>
        /// <returns>True if successful</returns>
        public bool Update()
        {
            // store the old state and get a new one
            this.oldState = this.newState;
            // The old state must be saved before polling, or newState and oldState would always
            // match and no click would ever be detected.
            this.newState = Mouse.GetState();

            return true;
        } // end Update

        /// <summary>
        /// The Y coordinate of the mouse
        /// </summary>
        public int Y
        {
            get { return newState.Y; }
        } // end Y

        /// <summary>
        /// The X coordinate of the mouse
        /// </summary>
        public int X
        {
            get { return newState.X; }
        } // end X

        /// <summary>
        /// Left mouse button pressed?
        /// </summary>
        public ButtonState LeftButton
        {
            get { return newState.LeftButton; }
        } // end LeftButton

        /// <summary>
        /// Right mouse button pressed?
        /// </summary>
        public ButtonState RightButton
        {
            get { return newState.RightButton; }
        } // end RightButton

        /// <summary>
        /// Middle mouse button pressed?
        /// </summary>
        public ButtonState MiddleButton
        {
            get { return newState.MiddleButton; }
        } // end MiddleButton

        /// <summary>
        /// Methods to query the mouse for button clicks
        /// </summary>
        public bool WasLeftButtonPressed()
        {
            // A press counts only on the frame it begins and only while the game window is active,
            // so holding the button or clicking another window does nothing.
            return ( this.newState.LeftButton == ButtonState.Pressed ) && ( this.oldState.LeftButton != ButtonState.Pressed ) && ( Program.controller.IsActive );
        } // end WasLeftButtonPressed


        public bool WasRightButtonPressed()
        {
            return ( this.newState.RightButton == ButtonState.Pressed ) && ( this.oldState.RightButton != ButtonState.Pressed ) && ( Program.controller.IsActive );

        } // end WasRightButtonPressed
    }
}
