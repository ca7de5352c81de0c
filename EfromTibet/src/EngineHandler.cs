using Microsoft.Xna.Framework;

namespace EfromTibet
{
    /// <summary>
    /// This is the class to extend when building an engine
    /// </summary>
    public abstract class EngineHandler
    {
        /// <summary>
        /// Initializes the handler with a process that happens once.
        /// </summary>
        /// <returns>true on success</returns>
        public abstract bool Initialize();

        /// <summary>
        /// This method should load the graphics content.
        /// </summary>
        /// <returns>true on success</returns>
        public abstract bool LoadContent();

        /// <summary>
        /// This method should unload all graphics content
        /// </summary>
        /// <returns>true on success</returns>
        public abstract bool UnloadContent();

        /// <summary>
        /// Update is called each graphics cycle.
        /// 
        /// This should be used to poll input devices, update the state of the features
        /// of the engine.
        /// </summary>
        /// <param name="gameTime">GameTime of the system for animations.</param>
        public abstract void Update(GameTime gameTime);

        /// <summary>
        /// Draw is what draws all the user interface components created
        /// during the Initialize.
        /// </summary>
        public abstract void Draw(GameTime gameTime);

        /// <summary>
        /// Activate displays the user interface.
        /// </summary>
        public abstract void Activate();

        /// <summary>
        /// Deactivate turns off the user interface.
        /// </summary>
        public abstract void Deactivate();
    }
}
