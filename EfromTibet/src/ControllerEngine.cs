using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace EfromTibet
{
    /// <summary>
    /// This purpose of this class is to control the engines.
    /// It should contain everything that the main will use to control a handler.
    /// It should also contain all the instances of all engines.
    /// 
    /// This main XNA Game component for the entire Game
    /// </summary>
    public class ControllerEngine : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Undefined is the start value until a steering method is chosen.
        /// </summary>
        public enum InputType
        {   Undefined, Camera, Mouse, Keyboard  } // end InputType enum
        /// <summary>
        /// None is kept when start-up fails, and Draw then shows the error screen instead of an
        /// engine.
        /// </summary>
        public enum GameState
        {   None, Menu, Playing     } // end GameState enum

        /// <summary>
        /// In milliseconds; 250 gives four checks per second.
        /// </summary>
        public const int CAMERA_POLL_INTERVAL = 250; // Check for camera once every quarter second
        protected bool m_initSuccess;               // Did the game initialize correctly?
        protected String m_initErrorMessage;        // The error message relating to things not initializing
        protected GraphicsDeviceManager m_graphics; // The struct to manage the graphics device
        protected Viewport m_windowSize;            // The size of the window
        protected KeyboardHandler m_keyboard;       // A keyboard handler
        protected MouseHandler m_mouse;             // A mouse handler
        protected CameraHandler m_camera;           // A camera organizer object
        protected bool m_cameraPollSuccess;         // Poll to see if camera is active periodically
        protected SpriteBatch m_spriteHandler;      // A SpriteBatch instance for global access to drawing
        protected GameState m_gameState;            // The current state of the game itself
        protected Random m_randomGenerator;         // Randome number generator for the whole game
        protected int timerCounter;                 // A timer counter

        protected MenuEngineHandler m_menuEngine;   // The engine to control the menu
        protected PlayEngineHandler m_playEngine;   // The engine to control game play
        protected InputType m_inputToUse;           // The type of input the game should use

        protected AudioEngine m_audioEngine;        // The audio engine
        protected WaveBank m_waveBank;              // The wave bank
        protected SoundBank m_soundBank;            // The sound bank
        protected AudioCategory m_musicCategory;    // The music category (for stopping all music)
        
        protected SpriteFont errorFont;             // For displaying error messages to the user

        /// <summary>
        /// The one and only switch to menu method for the entire game!
        /// </summary>
        /// <returns></returns>
        public bool switchToMenu()
        {
            // Switching to the current state does nothing and returns false, so Activate is never
            // called twice in a row.
            if ( this.m_gameState != GameState.Menu )
            {
                // Disable current engine
                if ( this.m_gameState == GameState.Playing )
                {
                    // The camera is stopped only when leaving play; it stays off in the menu apart
                    // from building its texture.
                    this.m_playEngine.Deactivate();
                    this.m_camera.deactivate();
                } // end if gameState is Playing

                // Enable target engine
                this.m_menuEngine.Activate();
                this.m_gameState = GameState.Menu;
                // The menu shows the camera image, so the texture is built only while in the menu.
                this.m_camera.buildTexture = true;

                return true;
            } // end if the game was not already in the menu

            return false;
        } // end switchToMenu

        /// <summary>
        /// The one and only switch to Playing method for the entire game!
        /// </summary>
        /// <returns></returns>
        public bool switchToPlaying()
        {
            // Returns false when already playing, so the play engine is never activated twice.
            if ( this.m_gameState != GameState.Playing )
            {
                // Disable current engine
                if ( this.m_gameState == GameState.Menu )
                {
                    this.m_menuEngine.Deactivate();
                } // end if gameState is Menu

                // Enable target engine
                this.m_playEngine.Activate();
                this.m_gameState = GameState.Playing;
                // In play the camera image is not shown, so no texture is built each frame.
                this.m_camera.buildTexture = false;

                return true;
            } // end if the game was in the menu

            return false;
        } // end switchToPlaying

        /// <summary>
        /// Exits the game...
        /// </summary>
        public void exitGame()
        {
            this.Exit();
        } // end exitGame

        /// <summary>
        /// Gets whether the game has initialized successfully or not
        /// </summary>
        public bool initSuccess
        {
            get { return m_initSuccess; } // end get
        } // end initSuccess

        /// <summary>
        /// Gets the error message relating to the failure to initialize
        /// </summary>
        public String initErrorMessage
        {
            get { return m_initErrorMessage; } // end get
        } // end initErrorMessage

        /// <summary>
        /// Gets the GraphicsDeviceManager for changing projections, viewports, etc.
        /// </summary>
        public GraphicsDeviceManager graphics
        {
            get { return m_graphics; } // end get
        } // end graphics

        /// <summary>
        /// Gets the viewport of the current window size
        /// </summary>
        public Viewport windowSize
        {
            get { return m_windowSize; } // end get
        } // end windowSize

        /// <summary>
        /// Gets the keyboard reader.
        /// </summary>
        public KeyboardHandler keyboard
        {
            get { return m_keyboard; } // end get
        } // end keyboard

        /// <summary>
        /// Gets the mouse reader.
        /// </summary>
        public MouseHandler mouse
        {
            get { return m_mouse; } // end get
        } // end mouse

        /// <summary>
        /// Gets the camera reader.
        /// </summary>
        public CameraHandler camera
        {
            get { return m_camera; } // end get
        } // end camera

        /// <summary>
        /// Gets whether the camera provided valid parameters or not
        /// </summary>
        public bool cameraPollSuccess
        {
            get { return m_cameraPollSuccess; } // end get
        } // end cameraPollSuccess

        /// <summary>
        /// Gets the SpriteBatch created for drawing
        /// </summary>
        public SpriteBatch spriteHandler
        {
            get { return m_spriteHandler; } // end get
        } // end spriteHandler

        /// <summary>
        /// Gets the state of the game
        /// </summary>
        public GameState gameState
        {
            get { return m_gameState; } // end get
        } // end gameState

        /// <summary>
        /// Gets the random number generator
        /// </summary>
        public Random randomGenerator
        {
            get { return m_randomGenerator; } // end get
        } // end randomGenerator

        /// <summary>
        /// Gets the Menu
        /// </summary>
        public MenuEngineHandler menuEngine
        {
            get { return m_menuEngine; } // end get
        } // end menuEngine

        /// <summary>
        /// Gets the PlayEngine
        /// </summary>
        public PlayEngineHandler playEngine
        {
            get { return m_playEngine; } // end get
        } // end playEngine

        /// <summary>
        /// Gets and sets the input method that should be used
        /// </summary>
        public InputType inputToUse
        {
            get { return m_inputToUse; } // end get
            set { m_inputToUse = value; } // end set
        } // end inputToUse

        /// <summary>
        /// Gets the audio engine
        /// </summary>
        public AudioEngine audioEngine
        {
            get { return m_audioEngine; } // end get
        } // end audioEngine

        /// <summary>
        /// Gets the wavebank
        /// </summary>
        public WaveBank waveBank
        {
            get { return m_waveBank; } // end get
        } // end waveBank

        /// <summary>
        /// Gets the soundbank
        /// </summary>
        public SoundBank soundBank
        {
            get { return m_soundBank; } // end get
        } // end soundBank

        /// <summary>
        /// Gets and sets the music category
        /// for stopping all music (such as during the game)
        /// </summary>
        public AudioCategory musicCategory
        {
            get { return m_musicCategory; } // end get
            set { m_musicCategory = value; } // end set
        } // end musicCategory

        /// <summary>
        /// Constructor for the ControllerEngine.
        /// </summary>
        public ControllerEngine ()
        {
            Content.RootDirectory = "Content";
            // The mouse pointer must be visible because the menu can be steered by mouse.
            this.IsMouseVisible = true;
            this.m_graphics = new GraphicsDeviceManager( this );
            this.m_graphics.PreferredBackBufferWidth = Program.NATIVE_WIDTH;
            // The back buffer starts at the native 1024 x 768 size the engines lay out against.
            this.m_graphics.PreferredBackBufferHeight = Program.NATIVE_HEIGHT;
        } // end ControllerEngine

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            bool menuInitSuccess, playInitSuccess;

            // Assumed true and cleared by any failing step; the first failure's message is kept.
            m_initSuccess = true;

            // Create keyboard and mouse
            m_keyboard = new KeyboardHandler();
            // Polling once now makes the first frame's old state match the current one, so a key
            // or button already held at start-up does not count as a new press.
            this.m_keyboard.Update();

            m_mouse = new MouseHandler();
            this.m_mouse.Update();

            // Create a camera object and initialize timer to 0
            m_camera = new CameraHandler();

            timerCounter = 0;

            // Proper default settings
            this.m_inputToUse = InputType.Undefined;
            this.m_gameState = GameState.None;
            this.m_randomGenerator = new Random();

            // Create AudioEngine, WaveBank and SoundBank, dealing with errors
            try
            {
                // A missing or broken audio file throws here; the error screen is shown instead of
                // crashing.
                this.m_audioEngine = new AudioEngine(@"Content\Audio\efrotAudio.xgs");
                this.m_waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
                this.m_soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");
            } // end try
            catch
            {
                m_initSuccess = false;
                m_initErrorMessage = "Could not initialize audio system.";
            } // end catch

            // Create new MenuEngine and check its success
            this.m_menuEngine = new MenuEngineHandler();
            // Both engines are created and initialized even after an audio failure, so
            // UnloadContent and Update never see a null engine.
            menuInitSuccess = this.m_menuEngine.Initialize();

            // Create new PlayEngine and check its success
            this.m_playEngine = new PlayEngineHandler();
            playInitSuccess = this.m_playEngine.Initialize();

            // Only the first failure is reported; audio is checked before menu, and menu before
            // play.
            if (m_initSuccess)
            {
                if (menuInitSuccess)
                {
                    if (playInitSuccess)
                    {
                        m_initSuccess = true;

                        // Full screen is entered only on full success, so the error screen stays
                        // windowed.
                        m_graphics.ToggleFullScreen();
                    }
                    else
                    {
                        m_initSuccess = false;
                        this.m_initErrorMessage = "Could not initialize PlayEngineHandler.";
                    } // end else-could not intialize PlayEngineHandler
                } // end check menu initialization
                else
                {
                    m_initSuccess = false;
                    this.m_initErrorMessage = "Could not initialize MenuEngineHandler.";
                } // end else-could not intialize MenuEngineHandler
            }

            // Call the super's initialize
            base.Initialize();

        } // end Initialize

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            this.m_spriteHandler = new SpriteBatch( GraphicsDevice );

            // Get the window size
            this.m_windowSize = this.graphics.GraphicsDevice.Viewport;

            // Update the camera's graphic device
            if (m_camera.active)
            {
                // After a device reset the camera is stopped and restarted so it builds its
                // texture on the new graphics device.
                m_camera.deactivate();
                m_camera.graphicsDevice = m_graphics.GraphicsDevice;
                try
                {
                    // A camera that fails to restart is left off; the game keeps running without
                    // it.
                    m_camera.activate();
                } // end try
                catch
                {
                } // end catch
            }
            else
            {
                m_camera.graphicsDevice = m_graphics.GraphicsDevice;
            } // end else-camera wasn't active

            // Create sprite font for throwing error messages
            try
            {
                // If the font is missing the error screen is blank apart from the black clear.
                errorFont = Content.Load<SpriteFont>("ErrorText");
            } // end try
            catch
            {
            } // end catch
            
            // Load the MenuEngine's content and test success
            if (m_initSuccess)
            {
                bool menuLoadSuccess, playLoadSuccess;

                // Both engines load even if one fails, so every failure line is added to the
                // message.
                menuLoadSuccess = this.m_menuEngine.LoadContent();

                // Load the PlayEngine's content and test success
                playLoadSuccess = this.m_playEngine.LoadContent();
                
                // Lines are appended after any earlier message, each on a new line.
                if (!menuLoadSuccess)
                {
                    this.m_initSuccess = false;
                    this.m_initErrorMessage += "\nCould not load menu content.";
                } // end if could not load menu content

                if (!playLoadSuccess)
                {
                    this.m_initSuccess = false;
                    this.m_initErrorMessage += "\nCould not load play content.";
                } // end if could not load play content

                // The game leaves state None only when both loads succeed, so a failed load keeps
                // the error screen.
                if (menuLoadSuccess)
                {
                    if (playLoadSuccess)
                    {
                        this.m_initSuccess = true;

                        // Start in the menu
                        this.switchToMenu();
                    } // end if play loaded content
                } // end if menu loaded content
            } // end m_initSuccess
        } // end LoadContent

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Unload menu and play content
            m_menuEngine.UnloadContent();
            // Both engines exist even after a failed start, since Initialize always creates them.
            m_playEngine.UnloadContent();
        } // end UnloadContent

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update ( GameTime gameTime )
        {
            // Poll mouse and keyboard
            this.m_keyboard.Update();
            // Input is polled before the engines update, so they read this frame's presses.
            this.m_mouse.Update();

            if (this.m_camera.active)
            {
                // The camera image is refreshed before the engines update, so they steer with the
                // newest frame.
                this.m_camera.update();
            } // end if the camera is activated, get a new image

            if (m_keyboard.IsKeyDown(Keys.LeftAlt) || m_keyboard.IsKeyDown(Keys.RightAlt))
            {
                // Alt must be held down while Enter is newly pressed, so holding both toggles only
                // once.
                if (this.m_keyboard.WasKeyPressed(Keys.Enter))
                {
                    this.m_graphics.ToggleFullScreen();
                }
            } // end if checking the alt+enter for fullscreen

            // Update the current engine
            if (m_gameState == GameState.Playing)
            {
                this.m_playEngine.Update(gameTime);
            } // end if the game with playing
            else if ( this.m_gameState == GameState.Menu)
            {
                this.m_menuEngine.Update(gameTime);
            } // end if the game was in the menu

            // Update the game
            base.Update( gameTime );
        } // end Update

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw ( GameTime gameTime )
        {
            if ( this.m_gameState == GameState.Menu )
            {
                m_menuEngine.Draw(gameTime);
            } // end main menu is the current engine
            else if ( this.m_gameState == GameState.Playing )
            {
                m_playEngine.Draw(gameTime);
            } // end gameCurrent is current engine
            else
            {
                // State None means start-up failed, so only the error text is drawn.
                this.m_graphics.GraphicsDevice.Clear(Color.Black);
                this.m_spriteHandler.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                if (errorFont != null)
                {
                    // Draw the initialization error
                    m_spriteHandler.DrawString(errorFont, "There was an error initializing the game:\n" + m_initErrorMessage +
                        "\n\n\nPress ALT-F4 to exit.", new Vector2(0, 0), Color.White);
                }

                this.m_spriteHandler.End();
            } // end else-no valid gameState

            // Draw the game
            base.Draw( gameTime );
        } // end Draw

        /// <summary>
        /// Required method for the main to call upon termination of game
        /// </summary>
        public void GameShutdown()
        {
            // Called after Run returns, so the camera is stopped once the game loop has ended.
            this.m_camera.deactivate();
        } // end GameShutdown
    }
}
