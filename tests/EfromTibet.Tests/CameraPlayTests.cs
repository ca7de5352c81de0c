/*
 * Runs the whole game in its own process and picks camera input from the menu. It walks the
 * calibration screens by swapping pose images and pressing space only after the handler has seen
 * the expected face. The calibration screen is read from the menu engine's m_currentChoice, and
 * the constants name its values. The tests cover a full calibration followed by steering, error
 * screens that send calibration back to the instructions, and the camera error screen when no
 * camera file exists.
 */
using System;
using EfromTibet;
using Xunit;
using static EfromTibet.Tests.GameSession;

namespace EfromTibet.Tests
{
    /// <summary>
    /// "Use Camera Input": calibration and play by face, with the stubs/camera frames as the
    /// camera.
    /// </summary>
    public class CameraPlayTests
    {
        /// <summary>
        /// Values of m_currentChoice during calibration; value 1 is the camera error screen,
        /// checked in the last test.
        /// </summary>
        const int INSTRUCTIONS = 2, REST = 3, RIGHT = 4, LEFT = 5, X_ERROR = 6, FORWARD = 7, BACKWARD = 8, Z_ERROR = 9, DONE = 10;

        static int Step(GameSession game)
        {
            return Field<int>(game.controller.menuEngine, "m_currentChoice");
        }

        static void StartCamera(GameSession game)
        {
            // The first Return picks Start Game and the second picks the input menu's first item,
            // which the assertion below shows is camera input.
            Key("Return");
            Key("Return");
            Until(() => game.menuState == MenuEngineHandler.MenuState.CameraCalibration, "calibration");
            Assert.Equal(ControllerEngine.InputType.Camera, game.controller.inputToUse);
        }

        /// <summary>Shows the camera a pose, waits until the handler sees it, and clicks on.</summary>
        static void Calibrate(GameSession game, string pose, Func<CameraHandler.FaceRecord, bool> seen, int next)
        {
            Pose(pose);
            // Waiting until the new pose is recognized keeps space from recording the frame of the
            // previous pose.
            Until(() => game.controller.camera.face.currentlyRecognized && seen(game.controller.camera.face), pose);
            Key("space");
            // The test goes on only once the screen has moved to the expected step, which may be
            // an error screen.
            Until(() => Step(game) == next, "calibration step " + next);
        }

        /// <summary>From the instructions through the rest and lean-right steps.</summary>
        static void CalibrateRestAndRight(GameSession game)
        {
            Until(() => Step(game) == INSTRUCTIONS, "the calibration instructions");
            Key("space");
            Until(() => Step(game) == REST, "the rest step");
            // At rest the face should be within 20 pixels of 160, the middle of the 320-pixel
            // frame.
            Calibrate(game, "rest", f => Math.Abs(f.position.X - 160) < 20, RIGHT);
            Calibrate(game, "right", f => f.position.X > 200, LEFT);
        }

        static void CalibrateX(GameSession game)
        {
            CalibrateRestAndRight(game);
            // Leaning left should move the face below X 120, left of rest.
            Calibrate(game, "left", f => f.position.X < 120, FORWARD);
        }

        [Fact]
        public void CalibratesAndPlaysByFace()
        {
            InOwnProcess(this, () =>
            {
                UseCameraFile("rest");
                using (var game = Start())
                {
                    StartCamera(game);
                    CalibrateX(game);
                    // Leaning forward makes the face larger (height above 85) and leaning back
                    // makes it smaller (height below 60).
                    Calibrate(game, "forward", f => f.position.Height > 85, BACKWARD);
                    Calibrate(game, "back", f => f.position.Height < 60, DONE);
                    // Space on the done screen ends calibration and starts the countdown.
                    Key("space");
                    Until(() => game.playState == PlayEngineHandler.PlayState.Playing, "the countdown to end");

                    // Leaning right and forward steers right and speeds up.
                    Pose("forward");
                    Player player = game.player;
                    Until(() => player.speed > 2500, "speed");
                    Pose("right");
                    Until(() => player.angle > 10, "a right turn");
                    Key("Escape");
                    // Escape returns to the menu, and the camera is no longer active.
                    Until(() => game.controller.gameState == ControllerEngine.GameState.Menu && !game.controller.camera.active, "the menu");
                }
            });
        }

        [Fact]
        public void CalibrationErrorsRestartAtTheInstructions()
        {
            InOwnProcess(this, () =>
            {
                UseCameraFile("rest");
                using (var game = Start())
                {
                    StartCamera(game);

                    // Leaning the wrong way: left is not left of rest.
                    CalibrateRestAndRight(game);
                    // Right shown a second time, where left is expected, leads to the X error
                    // screen.
                    Calibrate(game, "right", f => f.position.X > 200, X_ERROR);
                    // Space leaves the error screen; CalibrateX then waits for the instructions,
                    // which shows that calibration restarted.
                    Key("space");

                    // Forward and back swapped: the face is smaller when leaning forward.
                    CalibrateX(game);
                    Calibrate(game, "back", f => f.position.Height < 60, BACKWARD);
                    Calibrate(game, "forward", f => f.position.Height > 85, Z_ERROR);
                    Key("space");
                    // Space leaves the Z error screen, which also returns to the instructions.
                    Until(() => Step(game) == INSTRUCTIONS, "the instructions again");
                }
            });
        }

        [Fact]
        public void AMissingCameraShowsTheCameraErrorScreen()
        {
            InOwnProcess(this, () =>
            {
                UseCameraFile(null);
                using (var game = Start())
                {
                    StartCamera(game);
                    // Without a camera file, calibration stops on screen 1, the camera error
                    // screen.
                    Until(() => Step(game) == 1, "the camera error screen");
                    Assert.False(game.controller.camera.active);
                    Key("space");
                    Until(() => game.menuState == MenuEngineHandler.MenuState.MainMenu, "the main menu");
                }
            });
        }
    }
}
