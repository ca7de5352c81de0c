/*
 * Plays the menu through the game's real window, each test in its own process. The tests cover
 * keyboard navigation with wrap-around, hover and click with the mouse, the plus and minus object
 * count and the course it rebuilds, Exit Game, Alt+Enter full screen, and what start-up reports
 * when the sound bank is missing. Menu state is read from non-public fields by reflection, while
 * key presses and mouse moves go through the X display.
 */
using System.IO;
using EfromTibet;
using Microsoft.Xna.Framework;
using Xunit;
using static EfromTibet.Tests.GameSession;

namespace EfromTibet.Tests
{
    /// <summary>The menu's jobs, played through the game's window.</summary>
    public class MenuTests
    {
        [Fact]
        public void NavigatesByKeys()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    // A normal start succeeds and opens in the main menu in full screen.
                    Assert.True(game.controller.initSuccess);
                    Assert.Equal(ControllerEngine.GameState.Menu, game.controller.gameState);
                    Assert.True(game.controller.graphics.IsFullScreen);

                    // Down then Return picks the second main item, the instructions; space goes
                    // back.
                    Key("Down");
                    Key("Return");
                    Until(() => game.menuState == MenuEngineHandler.MenuState.InstructionsMenu, "instructions");
                    Key("space");
                    Until(() => game.menuState == MenuEngineHandler.MenuState.MainMenu, "main menu");

                    // Up from the first item wraps to the last, so two ups reach Credits.
                    Key("Up");
                    Key("Up");
                    Key("Return");
                    Until(() => game.menuState == MenuEngineHandler.MenuState.CreditsMenu, "credits");
                    // Return on the credits screen goes back to the main menu.
                    Key("Return");
                    Until(() => game.menuState == MenuEngineHandler.MenuState.MainMenu, "main menu");

                    // Return now opens the input menu.
                    Key("Return");
                    Until(() => game.menuState == MenuEngineHandler.MenuState.InputOptionMenu, "input menu");
                    // Up wraps to the input menu's last item, which goes back to the main menu.
                    Key("Up");
                    Key("Return");
                    Until(() => game.menuState == MenuEngineHandler.MenuState.MainMenu, "main menu");
                }
            });
        }

        [Fact]
        public void NavigatesByMouse()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    // Main menu item 2 is Credits; the mouse is moved to the centre of its
                    // rectangle.
                    Point credits = Field<Rectangle[]>(game.controller.menuEngine, "m_mainMenuChoices_rects")[2].Center;
                    MoveMouse(credits.X, credits.Y);
                    // Hovering updates m_currentChoice. Waiting for it makes sure the click lands
                    // on Credits.
                    Until(() => Field<int>(game.controller.menuEngine, "m_currentChoice") == 2, "hover on Credits");
                    Click();
                    Until(() => game.menuState == MenuEngineHandler.MenuState.CreditsMenu, "credits");
                    // A click on the credits screen returns to the main menu.
                    Click();
                    Until(() => game.menuState == MenuEngineHandler.MenuState.MainMenu, "main menu");
                }
            });
        }

        [Fact]
        public void PlusAndMinusChangeTheObjectCountNeverBelowZero()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    PlayEngineHandler play = game.controller.playEngine;
                    // equal is the key that carries plus on a US keyboard; one press makes the
                    // count 5000.
                    Key("equal");
                    Until(() => play.numStaticActorsToGenerate == 5000, "5000 objects");
                    for (int i = 0; i < 11; i++)
                        Key("minus");
                    // The wait ends only at exactly 0, so a count that went below zero would time
                    // out.
                    Until(() => play.numStaticActorsToGenerate == 0, "no objects");

                    // The course is rebuilt with the count: only the 30 snowmen are left.
                    var course = Field<CourseSP>(play, "m_staticCourseObjects");
                    // Counts the actors left on the course by walking every partition with begin
                    // and next.
                    int actors = 0;
                    for (int p = 0; p < course.numPartitions; p++)
                        for (var a = course.begin(p); a != null; a = course.next())
                            actors++;
                    Assert.Equal(30, actors);
                }
            });
        }

        [Fact]
        public void ExitGameEndsTheGame()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    // Up from the first item wraps to the last one, Exit Game.
                    Key("Up");
                    Key("Return");
                    // ended is set when the game thread's Main returns.
                    Until(() => game.ended, "the game to end");
                }
            });
        }

        [Fact]
        public void AltEnterTogglesFullScreen()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    Assert.True(game.controller.graphics.IsFullScreen);
                    // Alt+Enter switches to a window and back, and the menu state stays the same.
                    Key("alt+Return");
                    Until(() => !game.controller.graphics.IsFullScreen, "a window");
                    Assert.Equal(MenuEngineHandler.MenuState.MainMenu, game.menuState);
                    Key("alt+Return");
                    Until(() => game.controller.graphics.IsFullScreen, "full screen");
                }
            });
        }

        [Fact]
        public void AMissingSoundBankShowsTheAudioError()
        {
            InOwnProcess(this, () =>
            {
                string bank = Path.Combine(System.AppContext.BaseDirectory, "Content", "Audio", "Sound Bank.xsb");
                // The sound bank is moved aside before Start so that audio start-up fails. finally
                // puts it back even when an assertion fails.
                File.Move(bank, bank + ".away");
                try
                {
                    using (var game = Start())
                    {
                        // A failed start-up reports its message and stays in GameState.None.
                        Assert.False(game.controller.initSuccess);
                        Assert.Equal("Could not initialize audio system.", game.controller.initErrorMessage);
                        Assert.Equal(ControllerEngine.GameState.None, game.controller.gameState);
                    }
                }
                finally
                {
                    File.Move(bank + ".away", bank);
                }
            });
        }
    }
}
