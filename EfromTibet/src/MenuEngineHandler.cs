/*
 * Runs the game's front-end menus as one engine handler. Each frame, Update reads the keyboard and
 * mouse and moves a small state machine between the main menu, instructions, credits, the
 * input-choice menu and a camera calibration sequence; Draw then renders whatever the current
 * state shows. Both methods share m_menuState and m_currentChoice. That field is the highlighted
 * choice in the menus but a calibration step code during calibration, and -1 marks a state that
 * has just been entered. Draw computes the clickable choice rectangles the first time it draws a
 * menu, and Update then uses them for mouse hit tests. Control leaves the menus through the
 * controller's switchToPlaying or exitGame.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace EfromTibet
{
    /// <summary>
    /// Screen handler for all menu screens. The controller drives it through Initialize,
    /// LoadContent, Update, Draw, Activate and Deactivate, and it reads shared game objects (input,
    /// camera, play engine, window size) through Program.controller.
    /// </summary>
    public class MenuEngineHandler : EngineHandler
    {
        /// <summary>
        /// Top-level screens this handler can show. Update and Draw both switch on the current
        /// value, so a new screen needs a case in each.
        /// </summary>
        public enum MenuState
        {
            MainMenu,
            InstructionsMenu,
            CreditsMenu,
            InputOptionMenu,
            CameraCalibration
        }

        /// <summary>
        /// Current screen. Activate sets it to MainMenu, and Update changes it when a choice is
        /// made.
        /// </summary>
        protected MenuState m_menuState;

        /// <summary>
        /// Full-window background drawn only on the main menu. Its destination rectangle is fixed
        /// at LoadContent time from the window size then current.
        /// </summary>
        protected Texture2D m_mainMenuBackground;
        protected Rectangle m_mainMenuBackground_dest;
        /// <summary>
        /// Full-window backdrop shared by the instructions, credits, input-option and calibration
        /// screens.
        /// </summary>
        protected Texture2D m_mainMenuLight;
        protected Rectangle m_mainMenuLight_dest;

        protected SpriteFont m_mainMenuTitleFont;
        protected SpriteFont m_VersionFont;
        protected SpriteFont m_MenuChoiceFont;
        protected SpriteFont m_SubmenuChoiceFont;

        /// <summary>
        /// Screen-space bounds of each main-menu label. The array stays null until the first
        /// main-menu Draw fills it, and Update tests the mouse against it. Index i matches
        /// m_mainMenuChoices[i].
        /// </summary>
        protected Rectangle[] m_mainMenuChoices_rects;
        /// <summary>
        /// Bounds of the input-option labels, built lazily by Draw in the same way and used by
        /// Update's mouse hit test.
        /// </summary>
        protected Rectangle[] m_cameraOptionMenuChoices_rects;

        /// <summary>
        /// m_face_border is loaded but never drawn here. The live camera image is drawn into
        /// m_face_border_dest instead, and m_face_overlay_red marks the detected face on top of it.
        /// </summary>
        protected Texture2D m_face_border;
        protected Texture2D m_face_overlay_red;
        protected Rectangle m_face_border_dest;

        /// <summary>
        /// Shared between Update and Draw. In the main and input-option menus it is the highlighted
        /// choice index; in calibration it holds one of the CCALIBRATION_MODE_* codes. -1 means the
        /// current state was just entered and should initialise itself on the next Update.
        /// </summary>
        protected int m_currentChoice;
        /// <summary>
        /// Mouse position from the end of the previous Update. Hover selection only runs when the
        /// mouse has moved, so a stationary cursor does not override keyboard navigation. -1 forces
        /// one hit test right after a state is entered.
        /// </summary>
        protected int m_lastMouseX;
        protected int m_lastMouseY;

        protected readonly Color UNSELECTEDCHOICECOLOR = Color.Black;
        protected readonly Color SELECTEDCHOICECOLOR = Color.OrangeRed;
        protected readonly Color CREDITS_TEXT_COLOR = Color.Black;

        /// <summary>
        /// Main-menu labels. Update's selection switch relies on this order: 0 opens the input
        /// menu, 1 instructions, 2 credits, 3 exits.
        /// </summary>
        protected string[] m_mainMenuChoices = new string[] { "Start Game", "Instructions", "Credits", "Exit Game" };
        protected string m_instructionsMenuSingleChoice = "Back to Main Menu";

        /// <summary>
        /// Input-option labels. Update maps index 0 to camera calibration, 1 to mouse, 2 to
        /// keyboard and 3 back to the main menu.
        /// </summary>
        protected string[] m_cameraOptionMenuChoices = new string[] { "Use Camera Input (upgraded)", "Use Mouse Input", "Use Keyboard Input", "Back" };

        /// <summary>
        /// Pixel origin of the credits text. Draw splits CREDITS_TEXT on '\n' and stacks the lines
        /// downward from here, each advanced by its measured height.
        /// </summary>
        protected const int CREDITS_TOP = 10;
        protected const int CREDITS_LEFT = 10;
        protected const string CREDITS_TEXT = 
            "-----Escape from Tibet Credits-----\n" +
            " \n" + 
            "Programming:\n" +
            "     Sam Porter\n" +
            "     Lee Marsh\n" +
            " \n" +
            "Artwork:\n" + 
            "     Dana Holt\n" +
            "     Robin Ashby\n" +
            "     Pat Winslow\n" +
            "     Sam Porter\n" +
            "     Lee Marsh\n" +
            " \n" +
            "Camera Input:\n" +
            "     Open Source Computer Vision Library";

        /// <summary>
        /// Pixel origin of the instructions text. In INSTRUCTIONS_TEXT, a line reading exactly
        /// "twolop" is not printed as written: Draw adds 40 pixels of space and moves on to the
        /// following line.
        /// </summary>
        protected const int INSTRUCTIONS_TOP = 10;
        protected const int INSTRUCTIONS_LEFT = 10;
        protected const string INSTRUCTIONS_TEXT =
            "-----Escape from Tibet Instructions-----\n" +
            "twolop\n" +
            "As James Bond you've gathered important information at Top Secret HQ atop \n" +
"a mountain in Tibet. The information \nin it is critically time sensitive, you must ski down the slope to your car and phone \n" +
"the Prime Minister as quickly as possible!\n" +
"\n" +
"As bond you have many tricks up your sleeve, and thus you have multiple ways \nto control your MechaSki's\n" +
"twolop\n" +
"--BY MOUSE--\n" +
"By moving the mouse up and down on the screen you \ncan control the speed. Moving the mouse left and right angles the ski's as you \n" +
"speed down the slopes! Try clicking to jump over objects.\n" +
"twolop\n" +
"--BY KEYBOARD--\n" +
"Up  Arrow speeds you up. Down Arrow slows you down. \n" +
"Left arrow moves you left, and right arrow moves you right.\n" +
" Pressing the space bar let's you jump.\n" +
"twolop\n" +
"--BY CAMERA--\n" +
"Face recognition recognizes your face. So if you put your face closer you will speed up. Pulling your head backward slows you down. \n" +
"By moving your head left and right the skis will move too. \n" +
" Moving your head in quickly makes you jump. " ;


        /// <summary>
        /// Step codes stored in m_currentChoice during CameraCalibration. Progress runs -1 → 0
        /// (start camera) → 50 (check it came up) → 2 (instructions) → 3 (rest pose) → 4 → 5 → 7 →
        /// 8 → 10 (done). 1, 6 and 9 are error states. The values only need to be distinct, and -1
        /// doubles as the general "just entered" marker.
        /// </summary>
        protected const int CCALIBRATION_MODE_STARTCAM_PREWAIT = -1;
        protected const int CCALIBRATION_MODE_STARTCAM = 0;
        protected const int CCALIBRATION_MODE_STARTCAM_POSTWAIT = 50;
        protected const int CCALIBRATION_MODE_STARTCAM_ERROR = 1;
        protected const int CCALIBRATION_MODE_CALIBRATE_INSTRUCTIONS = 2;
        protected const int CCALIBRATION_MODE_CALIBRATE_REST = 3;
        protected const int CCALIBRATION_MODE_CALIBRATEX_RIGHT = 4;
        protected const int CCALIBRATION_MODE_CALIBRATEX_LEFT = 5;
        protected const int CCALIBRATION_MODE_CALIBRATEX_ERROR = 6;
        protected const int CCALIBRATION_MODE_CALIBRATEZ_FORWARD = 7;
        protected const int CCALIBRATION_MODE_CALIBRATEZ_BACKWARD = 8;
        protected const int CCALIBRATION_MODE_CALIBRATEZ_ERROR = 9;
        protected const int CCALIBRATION_MODE_CALIBRATE_DONE = 10;

        /// <summary>
        /// Holds no setup of its own. Assets arrive in LoadContent, and Activate sets the starting
        /// state.
        /// </summary>
        public MenuEngineHandler()
            : base()
        {
        }

        /// <summary>
        /// Nothing to prepare before content loads, so it always reports success.
        /// </summary>
        public override bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Loads every texture and font the menus use and fixes their destination rectangles from
        /// the current window size. Any exception from the content pipeline makes it return false.
        /// Assets loaded before the failing one stay assigned.
        /// </summary>
        public override bool LoadContent()
        {
            try
            {
                // The controller's ContentManager is used, so these assets share its lifetime and
                // caching.
                ContentManager content = Program.controller.Content;

                    m_mainMenuBackground = content.Load<Texture2D>("TitleScreenBackground");
                    // Both full-screen images are stretched to the whole window rather than drawn
                    // at their native size.
                    m_mainMenuBackground_dest = new Rectangle(
                       0,
                       0,
                       Program.controller.windowSize.Width,
                       Program.controller.windowSize.Height
                    );
                    m_mainMenuLight = content.Load<Texture2D>("TitleScreenLight");
                    m_mainMenuLight_dest = new Rectangle(
                       0,
                       0,
                       Program.controller.windowSize.Width,
                       Program.controller.windowSize.Height
                    );
                    m_mainMenuTitleFont = content.Load<SpriteFont>("TitleText");
                    m_VersionFont = content.Load<SpriteFont>("VersionText");
                    m_MenuChoiceFont = content.Load<SpriteFont>("MenuChoiceText");
                    m_SubmenuChoiceFont = content.Load<SpriteFont>("SubMenuChoiceText");

                    m_face_border = content.Load<Texture2D>("border");
                    // Places the camera preview near the bottom-right corner, scaling fixed pixel
                    // offsets and sizes by the ratio of window size to native size. For example,
                    // when the window is exactly native size the scale is 1, giving a 280×150 box
                    // whose left edge is 285 px from the right edge and whose top is 770 px above
                    // the bottom.
                    m_face_border_dest = new Rectangle(
                        Program.controller.windowSize.Width - (int)(285.0f * (((float)Program.controller.windowSize.Width) / Program.NATIVE_WIDTH)),
                        Program.controller.windowSize.Height - (int)(770.0f * (((float)Program.controller.windowSize.Height) / Program.NATIVE_HEIGHT)),
                        (int)(280.0f * (((float)Program.controller.windowSize.Width) / Program.NATIVE_WIDTH)),
                        (int)(150.0f * (((float)Program.controller.windowSize.Height) / Program.NATIVE_HEIGHT)));

                    m_face_overlay_red = content.Load<Texture2D>("SmileRed");


                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing is released here, so the loaded assets stay with the shared ContentManager.
        /// </summary>
        public override bool UnloadContent()
        {
            return true;
        }

        /// <summary>
        /// Per-frame input and state logic. It first reduces raw input to three intents (up, down,
        /// select), then runs the branch for the current screen, and finally records the mouse
        /// position for next frame's movement check. Some branches read raw keys such as Escape or
        /// + and − directly.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            ControllerEngine gameController = Program.controller;

            bool bGoingUp = false;
            bool bGoingDown = false;
            bool bMakingSelection = false;

            // Arrow keys and W/S are treated alike. WasKeyPressed is used rather than IsKeyDown,
            // so holding a key moves the highlight once rather than every frame.
            if (gameController.keyboard.WasKeyPressed(Keys.Up) || gameController.keyboard.WasKeyPressed(Keys.W))
            {
                bGoingUp = true;
            }
            if (gameController.keyboard.WasKeyPressed(Keys.Down) || gameController.keyboard.WasKeyPressed(Keys.S))
            {
                bGoingDown = true;
            }
            // Enter, Space or a left click all count as select, but not while either Alt key is
            // held, so an Alt+Enter chord does not also pick a menu item.
            if (gameController.keyboard.WasKeyPressed(Keys.Enter) || gameController.keyboard.WasKeyPressed(Keys.Space) || gameController.mouse.WasLeftButtonPressed())
            {
                if (!gameController.keyboard.IsKeyDown(Keys.LeftAlt) && !gameController.keyboard.IsKeyDown(Keys.RightAlt))
                {
                    bMakingSelection = true;
                }
            }

            switch (m_menuState)
            {
                case MenuState.MainMenu:
                    {
                        // The + and − keys change how many static objects the next course will
                        // contain. The course is regenerated immediately so the new count takes
                        // effect. Minus clamps the count at zero.
                        if (gameController.keyboard.WasKeyPressed(Keys.OemPlus))
                        {
                            Program.controller.playEngine.numStaticActorsToGenerate += PlayEngineHandler.STATIC_ACTORS_TO_GENERATE_STEP;
                            Program.controller.playEngine.regenerateCourse();
                        }
                        else if (gameController.keyboard.WasKeyPressed(Keys.OemMinus))
                        {
                            Program.controller.playEngine.numStaticActorsToGenerate -= PlayEngineHandler.STATIC_ACTORS_TO_GENERATE_STEP;
                            if (Program.controller.playEngine.numStaticActorsToGenerate < 0)
                            {
                                Program.controller.playEngine.numStaticActorsToGenerate = 0;
                            }
                            Program.controller.playEngine.regenerateCourse();
                        }

                        // First main-menu frame after entering: highlight the first item and reset
                        // the stored mouse position so the hover test below runs once.
                        if (m_currentChoice == -1)
                        {
                            m_currentChoice = 0;
                            m_lastMouseX = -1;
                            m_lastMouseY = -1;
                        }

                        // Up and down wrap around. With four choices, Up from 0 goes to 3 and Down
                        // from 3 goes to 0. Only one direction is applied per frame, and Up wins
                        // if both fire.
                        if (bGoingUp)
                        {
                            m_currentChoice--;
                            if (m_currentChoice < 0)
                                m_currentChoice = m_mainMenuChoices.Length - 1;
                        }
                        else if (bGoingDown)
                        {
                            m_currentChoice++;
                            if (m_currentChoice > m_mainMenuChoices.Length - 1)
                                m_currentChoice = 0;
                        }

                        // Hover only applies when the mouse moved since the last frame. The
                        // rectangles are null until Draw has shown this menu once, and in that
                        // case the mouse is ignored.
                        if (gameController.mouse.Y != m_lastMouseY || gameController.mouse.X != m_lastMouseX)
                        {
                            int hitChoice = -1;

                            if (m_mainMenuChoices_rects != null)
                            {
                                for (int i = 0; i < m_mainMenuChoices_rects.Length; i++)
                                {
                                    // Bounds test is half-open, with the left and top edges inside
                                    // and the right and bottom outside, so adjacent rectangles
                                    // never both match. The first hit wins.
                                    if (gameController.mouse.Y >= m_mainMenuChoices_rects[i].Y && gameController.mouse.Y < m_mainMenuChoices_rects[i].Bottom &&
                                        gameController.mouse.X >= m_mainMenuChoices_rects[i].X && gameController.mouse.X < m_mainMenuChoices_rects[i].Right)
                                    {
                                        hitChoice = i;
                                        break;
                                    }
                                }
                            }

                            if (hitChoice >= 0 && hitChoice <= m_mainMenuChoices.Length - 1)
                            {
                                m_currentChoice = hitChoice;
                            }
                        }

                        // The selection acts on whichever index is highlighted, whether it was
                        // reached by keys or by hover. Each transition to another menu resets the
                        // choice to -1 so the next screen initialises itself. Exit leaves the
                        // state unchanged and hands off to the controller.
                        if (bMakingSelection)
                        {
                            switch (m_currentChoice)
                            {
                                case 0:
                                    m_menuState = MenuState.InputOptionMenu;
                                    m_currentChoice = -1;
                                    break;
                                case 1:
                                    m_menuState = MenuState.InstructionsMenu;
                                    m_currentChoice = -1;
                                    break;
                                case 2:
                                    m_menuState = MenuState.CreditsMenu;
                                    m_currentChoice = -1;
                                    break;
                                case 3:
                                    Program.controller.exitGame();
                                    break;
                            }
                        }
                    }
                    break;
                // Instructions and credits have a single "back" action. The choice index is pinned
                // at 0 every frame, and any select returns to the main menu with -1 so it
                // re-initialises.
                case MenuState.InstructionsMenu:
                case MenuState.CreditsMenu:
                    m_currentChoice = 0;
                    if (bMakingSelection)
                    {
                        m_menuState = MenuState.MainMenu;
                        m_currentChoice = -1;
                    }
                    break;
                // Same navigation pattern as the main menu, but over the four input-option labels
                // and their rectangles.
                case MenuState.InputOptionMenu:
                    {
                        if (m_currentChoice == -1)
                        {
                            m_currentChoice = 0;
                            m_lastMouseX = -1;
                            m_lastMouseY = -1;
                        }

                        if (bGoingUp)
                        {
                            m_currentChoice--;
                            if (m_currentChoice < 0)
                                m_currentChoice = m_cameraOptionMenuChoices.Length - 1;
                        }
                        else if (bGoingDown)
                        {
                            m_currentChoice++;
                            if (m_currentChoice > m_cameraOptionMenuChoices.Length - 1)
                                m_currentChoice = 0;
                        }

                        if (gameController.mouse.Y != m_lastMouseY || gameController.mouse.X != m_lastMouseX)
                        {
                            int hitChoice = -1;

                            if (m_cameraOptionMenuChoices_rects != null)
                            {
                                for (int i = 0; i < m_cameraOptionMenuChoices_rects.Length; i++)
                                {
                                    if (gameController.mouse.Y >= m_cameraOptionMenuChoices_rects[i].Y && gameController.mouse.Y < m_cameraOptionMenuChoices_rects[i].Bottom &&
                                        gameController.mouse.X >= m_cameraOptionMenuChoices_rects[i].X && gameController.mouse.X < m_cameraOptionMenuChoices_rects[i].Right)
                                    {
                                        hitChoice = i;
                                        break;
                                    }
                                }
                            }

                            // Bounds are checked against the rectangle array here rather than the
                            // label array. Draw sizes both arrays to the same length, so the
                            // result is the same.
                            if (hitChoice >= 0 && hitChoice <= m_cameraOptionMenuChoices_rects.Length - 1)
                            {
                                m_currentChoice = hitChoice;
                            }
                        }

                        // Mouse and keyboard choices record the input type and start play at once.
                        // The camera choice records Camera but first moves into calibration, which
                        // only calls switchToPlaying after a successful DONE step.
                        if (bMakingSelection)
                        {
                            switch (m_currentChoice)
                            {
                                case 0:
                                    gameController.inputToUse = ControllerEngine.InputType.Camera;
                                    m_menuState = MenuState.CameraCalibration;
                                    m_currentChoice = -1;
                                    break;
                                case 1:
                                    gameController.inputToUse = ControllerEngine.InputType.Mouse;
                                    gameController.switchToPlaying();
                                    m_currentChoice = -1;
                                    break;
                                case 2:
                                    gameController.inputToUse = ControllerEngine.InputType.Keyboard;
                                    gameController.switchToPlaying();
                                    m_currentChoice = -1;
                                    break;
                                case 3:
                                    m_menuState = MenuState.MainMenu;
                                    m_currentChoice = -1;
                                    break;
                            }
                        }
                    }
                    break;
                // Calibration is a step machine in m_currentChoice. Camera start-up takes one step
                // per Update: -1 becomes STARTCAM, the next frame calls activate, and the frame
                // after that checks camera.active. This gives Draw at least one frame to show the
                // "attempting" message before activation is tried.
                case MenuState.CameraCalibration:
                    {
                        if (m_currentChoice == -1)
                        {
                            m_currentChoice = CCALIBRATION_MODE_STARTCAM;
                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_STARTCAM)
                        {
                            // An exception from activate() is treated as a failed start, not
                            // propagated. The user then sees the camera error screen.
                            try
                            {
                                gameController.camera.activate();
                                m_currentChoice = CCALIBRATION_MODE_STARTCAM_POSTWAIT;
                            }
                            catch
                            {
                                m_currentChoice = CCALIBRATION_MODE_STARTCAM_ERROR;
                            }
                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_STARTCAM_POSTWAIT)
                        {
                            // activate() returning normally is not taken as proof. The camera must
                            // also report active before calibration begins.
                            if (!gameController.camera.active)
                            {
                                m_currentChoice = CCALIBRATION_MODE_STARTCAM_ERROR;
                            }
                            else
                            {
                                m_currentChoice = CCALIBRATION_MODE_CALIBRATE_INSTRUCTIONS;
                            }
                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_STARTCAM_ERROR)
                        {
                            // From the start-up error, a click, Enter, Space or Escape goes back
                            // to the main menu. The camera is not deactivated on this path.
                            if (gameController.mouse.WasLeftButtonPressed() || gameController.keyboard.WasKeyPressed(Keys.Enter) || gameController.keyboard.WasKeyPressed(Keys.Space)
                                || gameController.keyboard.WasKeyPressed(Keys.Escape))
                            {
                                m_menuState = MenuState.MainMenu;
                                m_currentChoice = -1;
                            }
                        }
                        else
                        {
                            // This covers every step from INSTRUCTIONS through DONE. Losing the
                            // camera at any of them switches to the start-up error. That code
                            // matches none of the step branches below, so nothing more happens
                            // this frame.
                            if (!gameController.camera.active)
                            {
                                m_currentChoice = CCALIBRATION_MODE_STARTCAM_ERROR;
                            }

                            // Escape cancels calibration, turns the camera off and returns to the
                            // main menu. The -1 written here matches none of the step branches
                            // below, so the rest of this frame does nothing.
                            if (gameController.keyboard.WasKeyPressed(Keys.Escape))
                            {
                                gameController.camera.deactivate();
                                m_menuState = MenuState.MainMenu;
                                m_currentChoice = -1;
                            }

                            bool faceFound = false;
                            bool doStep = false;

                            // A step is requested by click, Enter or Space. Steps that capture a
                            // face reading also need camera.face.currentlyPopulated at that
                            // moment; otherwise the press is ignored and the user stays on the
                            // same step.
                            if (gameController.mouse.WasLeftButtonPressed() || gameController.keyboard.WasKeyPressed(Keys.Enter) || gameController.keyboard.WasKeyPressed(Keys.Space))
                            {
                                doStep = true;

                                if (gameController.camera.face.currentlyPopulated)
                                {
                                    faceFound = true;
                                }
                            }

                            // The instructions and error screens advance on any press; they don't
                            // need a visible face.
                            if (m_currentChoice == CCALIBRATION_MODE_CALIBRATE_INSTRUCTIONS)
                            {
                                if (doStep)
                                {
                                    m_currentChoice = CCALIBRATION_MODE_CALIBRATE_REST;
                                }
                            }
                            else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATE_REST)
                            {
                                // The rest pose records the neutral face height and X/Y. These
                                // become the reference points that the later left/right and
                                // forward/back readings are checked against.
                                if (faceFound)
                                {
                                    gameController.camera.face_calibration.regularHeight = gameController.camera.face_position.Height;
                                    gameController.camera.face_calibration.regularX = gameController.camera.face_position.X;
                                    gameController.camera.face_calibration.regularY = gameController.camera.face_position.Y;
                                    m_currentChoice = CCALIBRATION_MODE_CALIBRATEX_RIGHT;
                                }
                            }
                            else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATEX_RIGHT)
                            {
                                if (faceFound)
                                {
                                    gameController.camera.face_calibration.rightmostX = gameController.camera.face_position.X;
                                    m_currentChoice = CCALIBRATION_MODE_CALIBRATEX_LEFT;
                                }
                            }
                            else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATEX_LEFT)
                            {
                                if (faceFound)
                                {
                                    gameController.camera.face_calibration.leftmostX = gameController.camera.face_position.X;

                                    // Requires leftmostX < regularX < rightmostX strictly. For
                                    // example, regularX 160, rightmostX 200 and leftmostX 120
                                    // pass; a leftmostX of 170 fails. A failure leads to the X
                                    // error screen, and from there the user restarts at the
                                    // instructions and repeats every step.
                                    if (gameController.camera.face_calibration.leftmostX >= gameController.camera.face_calibration.regularX
                                        || gameController.camera.face_calibration.regularX >= gameController.camera.face_calibration.rightmostX)
                                    {
                                        m_currentChoice = CCALIBRATION_MODE_CALIBRATEX_ERROR;
                                    }
                                    else
                                    {
                                        m_currentChoice = CCALIBRATION_MODE_CALIBRATEZ_FORWARD;
                                    }
                                }
                            }
                            else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATEZ_FORWARD)
                            {
                                if (faceFound)
                                {
                                    // The forward-lean reading is stored as maxHeight. The check
                                    // after the backward step requires it to exceed the rest
                                    // height.
                                    gameController.camera.face_calibration.maxHeight = gameController.camera.face_position.Height;
                                    m_currentChoice = CCALIBRATION_MODE_CALIBRATEZ_BACKWARD;
                                }
                            }
                            else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATEZ_BACKWARD)
                            {
                                if (faceFound)
                                {
                                    gameController.camera.face_calibration.minHeight = gameController.camera.face_position.Height;

                                    // Requires minHeight < regularHeight < maxHeight strictly, for
                                    // example 40 < 60 < 90. Equal or reversed readings lead to the
                                    // Z error screen, which sends the user back through the full
                                    // sequence.
                                    if (gameController.camera.face_calibration.minHeight >= gameController.camera.face_calibration.regularHeight
                                        || gameController.camera.face_calibration.regularHeight >= gameController.camera.face_calibration.maxHeight)
                                    {
                                        m_currentChoice = CCALIBRATION_MODE_CALIBRATEZ_ERROR;
                                    }
                                    else
                                    {
                                        m_currentChoice = CCALIBRATION_MODE_CALIBRATE_DONE;
                                    }
                                }
                            }
                            else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATEX_ERROR || m_currentChoice == CCALIBRATION_MODE_CALIBRATEZ_ERROR)
                            {
                                // Both calibration error screens return to the instructions on a
                                // press, so all stored readings get overwritten on the next pass.
                                if (doStep)
                                {
                                    m_currentChoice = CCALIBRATION_MODE_CALIBRATE_INSTRUCTIONS;
                                }
                            }
                            else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATE_DONE)
                            {
                                // A press on DONE starts the game. The choice is reset to -1
                                // first, so a later return to calibration starts the camera
                                // sequence over.
                                if (doStep)
                                {
                                    m_currentChoice = -1;
                                    gameController.switchToPlaying();
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            // Recorded after every branch, so the next frame's hover test fires only on real mouse
            // movement.
            m_lastMouseX = gameController.mouse.X;
            m_lastMouseY = gameController.mouse.Y;
        }

        /// <summary>
        /// Renders the current screen in one deferred, alpha-blended sprite batch, always ending
        /// with the version string at the top right. Draw reads m_currentChoice for highlighting
        /// and calibration text but does not change it. It does fill the choice rectangle arrays
        /// the first time each menu is drawn.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDeviceManager gdm = Program.controller.graphics;
            SpriteBatch batch = Program.controller.spriteHandler;

            gdm.GraphicsDevice.Clear(Color.Black);

            batch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend
            );

            switch (m_menuState)
            {
                case MenuState.MainMenu:
                    {
                        batch.Draw(m_mainMenuBackground, m_mainMenuBackground_dest, Color.White);

                        // Once the rectangles exist, each label is drawn at its stored top-left,
                        // orange-red if highlighted and black otherwise.
                        if (m_mainMenuChoices_rects != null)
                        {
                            for (int i = 0; i < m_mainMenuChoices.Length; i++)
                            {
                                Vector2 pos = new Vector2();
                                pos.X = m_mainMenuChoices_rects[i].X;
                                pos.Y = m_mainMenuChoices_rects[i].Y;
                                Color tempColor = UNSELECTEDCHOICECOLOR;
                                if (i == m_currentChoice)
                                {
                                    tempColor = SELECTEDCHOICECOLOR;
                                }
                                batch.DrawString(m_MenuChoiceFont, m_mainMenuChoices[i], pos, tempColor);
                            }
                        }
                        else
                        {
                            // First draw of the main menu: centre the choices vertically with a
                            // 1.5× line pitch, push them down by a sixteenth of the window height,
                            // and centre each one horizontally. For example, with a 640 px tall
                            // window and a 32 px font height: 320 − (32×1.5×4)/2 = 224, plus 40 =
                            // 264, so the labels sit at 264, 312, 360 and 408. Each label's drawn
                            // bounds are saved for Update's hit test.
                            m_mainMenuChoices_rects = new Rectangle[m_mainMenuChoices.Length];

                            // The line pitch comes from one sample string, so every row is spaced
                            // equally no matter what each label contains.
                            float choiceHeight = m_MenuChoiceFont.MeasureString("TestingHeight").Y;
                            float choiceTop = (Program.controller.windowSize.Height / 2)
                                - (float)((choiceHeight * 1.5 * m_mainMenuChoices.Length) / 2.0f);

                            choiceTop += Program.controller.windowSize.Height / 16;

                            for (int i = 0; i < m_mainMenuChoices.Length; i++)
                            {

                                Vector2 length = m_MenuChoiceFont.MeasureString(m_mainMenuChoices[i]);
                                Vector2 position;
                                position.Y = choiceTop;
                                position.X = (Program.controller.windowSize.Width / 2) - (length.X / 2.0f);

                                Color tempColor = UNSELECTEDCHOICECOLOR;
                                if (i == m_currentChoice)
                                {
                                    tempColor = SELECTEDCHOICECOLOR;
                                }
                                batch.DrawString(m_MenuChoiceFont, m_mainMenuChoices[i], position, tempColor);

                                m_mainMenuChoices_rects[i].X = (int)position.X;
                                m_mainMenuChoices_rects[i].Y = (int)position.Y;
                                m_mainMenuChoices_rects[i].Width = (int)length.X;
                                m_mainMenuChoices_rects[i].Height = (int)length.Y;

                                choiceTop += (float)(choiceHeight * 1.5);
                            }
                        }

                        // Top-left readout of the object count that the + and − keys adjust in
                        // Update. The hint line is placed one text-height below it.
                        Vector2 objectCountPosition;
                        objectCountPosition.X = 0;
                        objectCountPosition.Y = 0;
                        String numObjectString = "Number of objects to generate: " + Program.controller.playEngine.numStaticActorsToGenerate.ToString();
                        Vector2 objectCountStringLength = m_VersionFont.MeasureString(numObjectString);
                        batch.DrawString(m_VersionFont, numObjectString, objectCountPosition, Color.Red);

                        objectCountPosition.X = 0;
                        objectCountPosition.Y = objectCountStringLength.Y;
                        batch.DrawString(m_VersionFont, "(Use + and - keys on keyboard to adjust)", objectCountPosition, Color.Red);
                    }
                    break;
                case MenuState.InstructionsMenu:
                case MenuState.CreditsMenu:
                    {

                        batch.Draw(m_mainMenuLight, m_mainMenuLight_dest, Color.White);


                        Vector2 singleChoicePosition;
                        Vector2 singleChoiceLength = m_SubmenuChoiceFont.MeasureString(m_instructionsMenuSingleChoice);

                        // The single "Back to Main Menu" label is anchored to the bottom-right
                        // corner, inset by 1.5 line heights. For example, in an 800×600 window
                        // with text measuring 200×20, it lands at (570, 570). It is always drawn
                        // highlighted because it is the only choice.
                        singleChoicePosition.X = Program.controller.windowSize.Width - (float)(singleChoiceLength.X * 1.0f) - (float)(singleChoiceLength.Y * 1.5);
                        singleChoicePosition.Y = Program.controller.windowSize.Height - (float)(singleChoiceLength.Y * 1.5);

                        batch.DrawString(m_SubmenuChoiceFont, m_instructionsMenuSingleChoice, singleChoicePosition, SELECTEDCHOICECOLOR);


                        if (m_menuState == MenuState.CreditsMenu)
                        {
                            // Lines are split on '\n' and stacked from CREDITS_TOP, each moved
                            // down by its own measured height. The " " entries in the text make
                            // blank rows that still have a height.
                            String[] menuLines = CREDITS_TEXT.Split('\n');

                            int currentTop = CREDITS_TOP;
                            Vector2 textPosition;
                            Vector2 textLength;

                            for (int i = 0; i < menuLines.Length; i++)
                            {
                                textLength = m_SubmenuChoiceFont.MeasureString(menuLines[i]);
                                int lineHeight = (int)textLength.Y;

                                textPosition.Y = currentTop;
                                textPosition.X = CREDITS_LEFT;

                                batch.DrawString(m_SubmenuChoiceFont, menuLines[i], textPosition, CREDITS_TEXT_COLOR);
                                currentTop += lineHeight;
                            }
                        }
                        else if (m_menuState == MenuState.InstructionsMenu)
                        {
                            String[] menuLines = INSTRUCTIONS_TEXT.Split('\n');

                            int currentTop = INSTRUCTIONS_TOP;
                            Vector2 textPosition;
                            Vector2 textLength;

                            for (int i = 0; i < menuLines.Length; i++)
                            {
                                textLength = m_SubmenuChoiceFont.MeasureString(menuLines[i]);
                                int lineHeight = (int)textLength.Y;
                                // A "twolop" line adds 40 px of gap, and the index then moves
                                // forward so the following line is drawn in its place. The check
                                // below stops the marker line itself from adding height when it is
                                // the one at the current index.
                                if (menuLines[i] == "twolop")
                                {
                                    currentTop += 40;
                                    i++;
                                }
                                textPosition.Y = currentTop;
                                textPosition.X = INSTRUCTIONS_LEFT;

                                batch.DrawString(m_SubmenuChoiceFont, menuLines[i], textPosition, CREDITS_TEXT_COLOR);
                                if (menuLines[i] != "twolop")
                                {
                                    currentTop += lineHeight;
                                }
                            }
                        }
                    }
                    break;
                case MenuState.InputOptionMenu:
                    {
                        batch.Draw(m_mainMenuLight, m_mainMenuLight_dest, Color.White);

                        // Same lazy-layout scheme as the main menu, using the smaller submenu
                        // font. After the first draw, labels are redrawn from their saved
                        // rectangles.
                        if (m_cameraOptionMenuChoices_rects != null)
                        {
                            for (int i = 0; i < m_cameraOptionMenuChoices_rects.Length; i++)
                            {
                                Vector2 pos = new Vector2();
                                pos.X = m_cameraOptionMenuChoices_rects[i].X;
                                pos.Y = m_cameraOptionMenuChoices_rects[i].Y;
                                Color tempColor = UNSELECTEDCHOICECOLOR;
                                if (i == m_currentChoice)
                                {
                                    tempColor = SELECTEDCHOICECOLOR;
                                }
                                batch.DrawString(m_SubmenuChoiceFont, m_cameraOptionMenuChoices[i], pos, tempColor);
                            }
                        }
                        else
                        {
                            // Centred layout matching the main menu. For the same 640 px window
                            // and a 24 px font: 320 − (24×1.5×4)/2 = 248, plus 40 = 288, then
                            // steps of 36 px.
                            m_cameraOptionMenuChoices_rects = new Rectangle[m_cameraOptionMenuChoices.Length];

                            float choiceHeight = m_SubmenuChoiceFont.MeasureString("TestingHeight").Y;
                            float choiceTop = (Program.controller.windowSize.Height / 2)
                                - (float)((choiceHeight * 1.5 * m_cameraOptionMenuChoices.Length) / 2.0f);

                            choiceTop += Program.controller.windowSize.Height / 16;

                            for (int i = 0; i < m_cameraOptionMenuChoices.Length; i++)
                            {

                                Vector2 length = m_SubmenuChoiceFont.MeasureString(m_cameraOptionMenuChoices[i]);
                                Vector2 position;
                                position.Y = choiceTop;
                                position.X = (Program.controller.windowSize.Width / 2) - (length.X / 2.0f);

                                Color tempColor = UNSELECTEDCHOICECOLOR;
                                if (i == m_currentChoice)
                                {
                                    tempColor = SELECTEDCHOICECOLOR;
                                }
                                batch.DrawString(m_SubmenuChoiceFont, m_cameraOptionMenuChoices[i], position, tempColor);

                                m_cameraOptionMenuChoices_rects[i].X = (int)position.X;
                                m_cameraOptionMenuChoices_rects[i].Y = (int)position.Y;
                                m_cameraOptionMenuChoices_rects[i].Width = (int)length.X;
                                m_cameraOptionMenuChoices_rects[i].Height = (int)length.Y;

                                choiceTop += (float)(choiceHeight * 1.5);
                            }
                        }
                    }
                    break;
                case MenuState.CameraCalibration:
                    {
                        // Calibration screen: a "Camera Input" caption in three corners, the live
                        // camera image in the preview box when the camera is active, a marker over
                        // a recognised face, and the text for the current step.
                        CameraHandler ch = Program.controller.camera;
                        Size cs = ch.cameraSize;
                        CameraHandler.FaceRecord fr = ch.face;

                        batch.Draw(m_mainMenuLight, m_mainMenuLight_dest, Color.White);

                        Vector2 tempLength = m_MenuChoiceFont.MeasureString("Camera Input");
                        Vector2 tempPosition;

                        tempPosition.X = 0;
                        tempPosition.Y = 0;
                        batch.DrawString(m_MenuChoiceFont, "Camera Input", tempPosition, Color.Red);
                        tempPosition.X = 0;
                        tempPosition.Y = Program.controller.windowSize.Height - tempLength.Y;
                        batch.DrawString(m_MenuChoiceFont, "Camera Input", tempPosition, Color.Red);
                        tempPosition.X = Program.controller.windowSize.Width - tempLength.X;
                        tempPosition.Y = Program.controller.windowSize.Height - tempLength.Y;
                        batch.DrawString(m_MenuChoiceFont, "Camera Input", tempPosition, Color.Red);

                        if (Program.controller.camera.active)
                        {
                            // getTexture() may return null, for example before a first frame is
                            // available. In that case the preview box is left empty rather than
                            // drawn.
                            Texture2D camTex = Program.controller.camera.getTexture();
                            if (camTex != null)
                            {
                                batch.Draw(camTex,
                                    m_face_border_dest,
                                    Color.White
                                );
                            }

                            // Maps the face from camera pixel space into the preview box and
                            // treats fr.position.X/Y as the face centre. For example, a 320×240
                            // camera, a 280×150 box at (500,100) and a 64×48 face at (160,120)
                            // give width 56, height 30, X 500+140−28=612 and Y 100+75−15=160.
                            // Multiplying before dividing keeps integer precision, and the
                            // zero-size guard prevents division by zero.
                            if (fr.currentlyRecognized && cs.Width != 0 && cs.Height != 0)
                            {
                                Rectangle faceRect = new Rectangle();
                                faceRect.Width = m_face_border_dest.Width * fr.position.Width / cs.Width;
                                faceRect.Height = m_face_border_dest.Height * fr.position.Height / cs.Height;
                                faceRect.X = m_face_border_dest.Left + (m_face_border_dest.Width * fr.position.X / cs.Width) - faceRect.Width / 2;
                                faceRect.Y = m_face_border_dest.Top + (m_face_border_dest.Height * fr.position.Y / cs.Height) - faceRect.Height / 2;

                                batch.Draw(m_face_overlay_red, faceRect, Color.White);
                            }
                        }

                        // Covers the three start-up steps, which Update passes through in
                        // consecutive frames before the camera is known to be working.
                        if (m_currentChoice == CCALIBRATION_MODE_STARTCAM_PREWAIT
                            || m_currentChoice == CCALIBRATION_MODE_STARTCAM
                            || m_currentChoice == CCALIBRATION_MODE_STARTCAM_POSTWAIT)
                        {
                            String startState = "Attempting to initialize your camera...";
                            tempLength = m_SubmenuChoiceFont.MeasureString(startState);
                            tempPosition.Y = Program.controller.windowSize.Height / 4;
                            tempPosition.X = Program.controller.windowSize.Width / 2 - tempLength.X / 2;

                            batch.DrawString(m_SubmenuChoiceFont, startState, tempPosition, Color.Red);
                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_STARTCAM_ERROR)
                        {
                            String errorMsg1 = "We're sorry, your camera could not be initialized.";
                            String errorMsg2 = "Click or press SPACE to return to the main menu.";

                            Vector2 errorMsg1Length = m_SubmenuChoiceFont.MeasureString(errorMsg1);
                            Vector2 errorMsg2Length = m_SubmenuChoiceFont.MeasureString(errorMsg2);

                            tempPosition.Y = Program.controller.windowSize.Height / 4;
                            tempPosition.X = Program.controller.windowSize.Width / 2 - errorMsg1Length.X / 2;

                            batch.DrawString(m_SubmenuChoiceFont, errorMsg1, tempPosition, Color.Red);

                            tempPosition.Y = Program.controller.windowSize.Height / 4 + errorMsg1Length.Y * 2;
                            tempPosition.X = Program.controller.windowSize.Width / 2 - errorMsg2Length.X / 2;

                            batch.DrawString(m_SubmenuChoiceFont, errorMsg2, tempPosition, Color.Red);

                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATE_INSTRUCTIONS)
                        {
                            // Shown until the user presses to begin, the step Update handles
                            // without requiring a visible face.
                            String[] messages = new String[] {
                                    "--Camera Initialized--",
                                    " ",
                                    "It is now necessary to calibrate your camera.",
                                    "During each step, CLICK or press SPACE to progress.",
                                    " ",
                                    "Be careful not to accidentally skip a step by clicking or pressing space twice rapidly.",
                                    " ",
                                    "If clicking or pressing spacebar does not advance the calibration,",
                                    "ensure that your face is within camera view and try again.",
                                    " ",
                                    "Press ESC at any time to cancel calibration."
                            };

                            float startY = Program.controller.windowSize.Height / 4;
                            foreach (String message in messages)
                            {
                                tempLength = m_SubmenuChoiceFont.MeasureString(message);
                                tempPosition.X = Program.controller.windowSize.Width / 2 - tempLength.X / 2;
                                tempPosition.Y = startY;
                                batch.DrawString(m_SubmenuChoiceFont, message, tempPosition, Color.Red);

                                startY += tempLength.Y;
                            }


                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATE_REST
                          || m_currentChoice == CCALIBRATION_MODE_CALIBRATEX_RIGHT
                                || m_currentChoice == CCALIBRATION_MODE_CALIBRATEX_LEFT
                                || m_currentChoice == CCALIBRATION_MODE_CALIBRATEZ_FORWARD
                                || m_currentChoice == CCALIBRATION_MODE_CALIBRATEZ_BACKWARD)
                        {
                            // Each face-capture step shows its own prompt over a shared "click
                            // when ready" line, placed two message heights below it.
                            String message = "";

                            switch (m_currentChoice)
                            {
                                case CCALIBRATION_MODE_CALIBRATE_REST:
                                    message = "Position yourself comfortably in the middle of the screen...";
                                    break;
                                case CCALIBRATION_MODE_CALIBRATEX_RIGHT:
                                    message = "Now, lean to the right (don't lean too far)...";
                                    break;
                                case CCALIBRATION_MODE_CALIBRATEX_LEFT:
                                    message = "Now, lean to the left (don't lean too far)...";
                                    break;
                                case CCALIBRATION_MODE_CALIBRATEZ_FORWARD:
                                    message = "Back in the middle!  Now, lean forward...";
                                    break;
                                case CCALIBRATION_MODE_CALIBRATEZ_BACKWARD:
                                    message = "Now, lean backward...";
                                    break;
                            }

                            String instruction = "Click or press SPACE when ready.";

                            Vector2 messageLength = m_SubmenuChoiceFont.MeasureString(message);
                            Vector2 insLength = m_SubmenuChoiceFont.MeasureString(instruction);


                            tempPosition.Y = Program.controller.windowSize.Height / 4;
                            tempPosition.X = Program.controller.windowSize.Width / 2 - messageLength.X / 2;

                            batch.DrawString(m_SubmenuChoiceFont, message, tempPosition, Color.Red);

                            tempPosition.Y = Program.controller.windowSize.Height / 4 + messageLength.Y * 2;
                            tempPosition.X = Program.controller.windowSize.Width / 2 - insLength.X / 2;

                            batch.DrawString(m_SubmenuChoiceFont, instruction, tempPosition, Color.Red);





                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATE_DONE)
                        {
                            // Shown after both range checks in Update pass. The next press calls
                            // switchToPlaying.
                            String[] messages = new String[] {
                                    "Awesome!  That's it!",
                                    " ",
                                    "If you have trouble during the game,",
                                    "quit, and then redo the calibration.",
                                    " ",
                                    "Click or press SPACE to begin the game!"
                            };

                            float startY = Program.controller.windowSize.Height / 4;
                            foreach (String message in messages)
                            {
                                tempLength = m_SubmenuChoiceFont.MeasureString(message);
                                tempPosition.X = Program.controller.windowSize.Width / 2 - tempLength.X / 2;
                                tempPosition.Y = startY;
                                batch.DrawString(m_SubmenuChoiceFont, message, tempPosition, Color.Red);
                                startY += tempLength.Y;
                            }
                        }
                        else if (m_currentChoice == CCALIBRATION_MODE_CALIBRATEZ_ERROR
                            || m_currentChoice == CCALIBRATION_MODE_CALIBRATEX_ERROR)
                        {
                            // One message serves both the X and Z range failures. The next press
                            // sends the user back to the instructions.
                            String[] messages = new String[] {
                                    "Whoops!",
                                    " ",
                                    "There was an error during calibration.",
                                    " ",
                                    "Did you lean the right way?",
                                    " ",
                                    "Click or press SPACE to try again!"
                            };

                            float startY = Program.controller.windowSize.Height / 4;
                            foreach (String message in messages)
                            {
                                tempLength = m_SubmenuChoiceFont.MeasureString(message);
                                tempPosition.X = Program.controller.windowSize.Width / 2 - tempLength.X / 2;
                                tempPosition.Y = startY;
                                batch.DrawString(m_SubmenuChoiceFont, message, tempPosition, Color.Red);
                                startY += tempLength.Y;
                            }

                        }

                    }
                    break;
                default:
                    break;
            }

            // Drawn on every screen, right-aligned at the top edge, after the state-specific
            // content so it sits on top.
            String versionStr = Program.VERSION_STRING;
            Vector2 versionStrDim = m_VersionFont.MeasureString(versionStr);
            Vector2 versionStrPos;
            versionStrPos.X = Program.controller.windowSize.Width - versionStrDim.X;
            versionStrPos.Y = 0;
            batch.DrawString(m_VersionFont, versionStr, versionStrPos, Color.Red);

            // Ends the batch begun above, so everything queued in deferred mode is submitted in
            // draw order.
            batch.End();
        }



        /// <summary>
        /// Called when the menus become the active screen. It always starts on the main menu with
        /// the first choice highlighted, and the stored mouse position is reset so the first Update
        /// runs a hover test. The saved choice rectangles are kept, so layout is not recomputed.
        /// </summary>
        public override void Activate()
        {
            m_menuState = MenuState.MainMenu;
            m_currentChoice = 0;
            m_lastMouseX = -1;
            m_lastMouseY = -1;
        }

        /// <summary>
        /// Leaving the menus needs no cleanup here. The camera is only switched off by Escape
        /// during calibration.
        /// </summary>
        public override void Deactivate()
        {
        }
    }

}
