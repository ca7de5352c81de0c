/*
 * Plays runs through the game's window, each in its own process. The helpers clear the random
 * objects, start play through a chosen input item, and pause the game so a test can set the
 * player's fields while play is stopped. The tests cover keyboard and mouse control, the health
 * rule for crashes, finishing the course only while driving, and riding over a bump.
 */
using System;
using System.Linq;
using EfromTibet;
using Microsoft.Xna.Framework;
using Xunit;
using static EfromTibet.Tests.GameSession;

namespace EfromTibet.Tests
{
    /// <summary>Play by keyboard and by mouse, and the rules of a run, through the game's window.</summary>
    public class PlayTests
    {
        /// <summary>Leaves only the snowmen on the course, so nothing random is in the way.</summary>
        static void ClearCourse(GameSession game)
        {
            // The wait makes sure the count is 0 before play starts, so only the snowmen are
            // placed.
            for (int i = 0; i < 9; i++)
                Key("minus");
            Until(() => game.controller.playEngine.numStaticActorsToGenerate == 0, "an empty course");
        }

        /// <summary>Start Game, then the input menu's item at the given index.</summary>
        static void StartPlaying(GameSession game, int input)
        {
            // Return picks Start Game; Down presses then choose the input item: 1 for mouse, 2 for
            // keyboard.
            Key("Return");
            for (int i = 0; i < input; i++)
                Key("Down");
            Key("Return");
            Until(() => game.controller.gameState == ControllerEngine.GameState.Playing, "play");
            // Play opens in the countdown, checked right after the game state changes.
            Assert.Equal(PlayEngineHandler.PlayState.Beginning, game.playState);
            Until(() => game.playState == PlayEngineHandler.PlayState.Playing, "the countdown to end");
            // Also waits for the music cue to exist, so the run has fully started before keys are
            // sent.
            Until(() => Field<Microsoft.Xna.Framework.Audio.Cue>(game.controller.playEngine, "songPlaying") != null, "the music cue");
        }

        /// <summary>Pauses the run, lets the test place the player, and goes on.</summary>
        static void WhilePaused(GameSession game, System.Action<Player> place)
        {
            // The player's fields are changed only while paused, so the game's updates do not
            // overwrite them halfway.
            Key("p");
            Until(() => game.playState == PlayEngineHandler.PlayState.Paused, "pause");
            place(game.player);
            Key("p");
            Until(() => game.playState == PlayEngineHandler.PlayState.Playing, "play again");
        }

        [Fact]
        public void PlaysByKeyboard()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    ClearCourse(game);
                    StartPlaying(game, 2);
                    Assert.Equal(ControllerEngine.InputType.Keyboard, game.controller.inputToUse);
                    Player player = game.player;
                    float z = player.pos.Z;

                    // Up is held for 600 ms so that several frames see it; the speed is checked
                    // right after release.
                    Key("Up", 600);
                    Assert.True(player.speed > 2000);
                    Key("Left", 600);
                    Assert.True(player.angle < 0);
                    Key("space");
                    // A jump counts if the player has left the ground or has vertical speed,
                    // whichever the poll sees first.
                    Until(() => player.pos.Y > 0 || player.vSpeed != 0, "a jump");
                    Until(() => player.pos.Y == 0 && player.vSpeed == 0, "the landing");

                    // Z is read while paused; after resuming, the player keeps moving forward, so
                    // Z must grow.
                    WhilePaused(game, p => z = p.pos.Z);
                    Assert.True(player.pos.Z > z);

                    Key("Escape");
                    Until(() => game.controller.gameState == ControllerEngine.GameState.Menu, "the menu");
                }
            });
        }

        [Fact]
        public void PlaysByMouse()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    ClearCourse(game);
                    Key("Return");
                    // Waits until the input menu has set its rectangles, since they are indexed
                    // right after.
                    Until(() => Field<Rectangle[]>(game.controller.menuEngine, "m_cameraOptionMenuChoices_rects") != null, "the input menu");
                    // "Use Mouse Input" is the second choice of the input menu.
                    Point mouseInput = Field<Rectangle[]>(game.controller.menuEngine, "m_cameraOptionMenuChoices_rects")[1].Center;
                    MoveMouse(mouseInput.X, mouseInput.Y);
                    Click();
                    Until(() => game.playState == PlayEngineHandler.PlayState.Playing, "the countdown to end");
                    Assert.Equal(ControllerEngine.InputType.Mouse, game.controller.inputToUse);
                    Player player = game.player;

                    // Top left: speed up and turn left.
                    MoveMouse(20, 20);
                    Until(() => player.speed > 2500 && player.angle < -10, "speed and a left turn");
                    // A mouse click makes the player jump.
                    Click();
                    Until(() => player.pos.Y > 0, "a jump");
                }
            });
        }

        [Fact]
        public void CrashesCostHealthAndGameOverComesOnlyBelowZero()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    ClearCourse(game);
                    StartPlaying(game, 2);
                    Player player = game.player;

                    // Snowmen stand in rows at Z = 159900, 319900, ..., one at X = 0 (centre 90).
                    Action<float, int> inFrontOfSnowman = (rowZ, health) => WhilePaused(game, p =>
                    {
                        // Centres the player on the snowman at X 90: for a player 60 wide, X = 90
                        // − 30 = 60.
                        p.pos.X = 90 - p.objectSize.X / 2;
                        // The player starts 600 units short of the row, heading straight ahead at
                        // speed 2000.
                        p.pos.Z = rowZ - 600;
                        p.speed = 2000;
                        p.health = health;
                        p.angle = 0;
                    });

                    // At speed 2000 a crash costs 5 health: from 5, health lands on 0.
                    inFrontOfSnowman(159900, 5);
                    // 5 − 5 = 0, and 0 is not below zero, so the player falls and gets up again.
                    Until(() => player.state == Player.STATE_FALLING, "a crash");
                    Assert.Equal(0, player.health);
                    Until(() => player.state == Player.STATE_MOVING, "getting up");
                    Assert.Equal(PlayEngineHandler.PlayState.Playing, game.playState);

                    // From 4, health would go below 0: the player dies and the run is over.
                    inFrontOfSnowman(319900, 4);
                    // 4 − 5 = −1, which is below zero, so the run ends; the reported health is 0,
                    // not −1.
                    Until(() => game.playState == PlayEngineHandler.PlayState.GameOver, "game over");
                    Assert.Equal(Player.STATE_DEAD, player.state);
                    Assert.Equal(0, player.health);

                    // Return on the game-over screen goes back to the menu.
                    Key("Return");
                    Until(() => game.controller.gameState == ControllerEngine.GameState.Menu, "the menu");
                }
            });
        }

        [Fact]
        public void TheCourseIsCompleteOnlyWhileDriving()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    StartPlaying(game, 2);
                    Player player = game.player;

                    // Past the end while getting up: not complete until the player drives again.
                    WhilePaused(game, p => { p.pos.X = 4000; p.pos.Z = PlayEngineHandler.COURSE_MAX_Z + 10; p.state = Player.STATE_GETTINGUP; });
                    // Right after resuming the player is still getting up, and the run is not yet
                    // complete.
                    Assert.Equal(Player.STATE_GETTINGUP, player.state);
                    Assert.Equal(PlayEngineHandler.PlayState.Playing, game.playState);
                    Until(() => game.playState == PlayEngineHandler.PlayState.Complete, "complete");
                    // The run becomes complete only after the player is moving again.
                    Assert.Equal(Player.STATE_MOVING, player.state);
                }
            });
        }

        [Fact]
        public void RidesOverBumps()
        {
            InOwnProcess(this, () =>
            {
                using (var game = Start())
                {
                    StartPlaying(game, 2);
                    Player player = game.player;
                    // A bump with nothing else near it. The arrays are read directly, since the
                    // course's own iterator is the one Draw is using.
                    var course = Field<CourseSP>(game.controller.playEngine, "m_staticCourseObjects");
                    // m_numUsed holds how many slots of each partition are filled. Take skips the
                    // unused tail, and null partitions add nothing.
                    var used = Field<int[]>(course, "m_numUsed");
                    var actors = Field<StaticActor[][]>(course, "m_partitionObjects")
                        .SelectMany((partition, i) => partition == null ? new StaticActor[0] : partition.Take(used[i])).ToList();
                    // Picks the first bump past Z 20000 with no other actor within 4000 in Z and
                    // 2000 in X, so only the bump can meet the player.
                    StaticActor bump = actors.First(b => b.rideOver && b.pos.Z > 20000 &&
                        !actors.Any(a => a != b && Math.Abs(a.pos.Z - b.pos.Z) < 4000 && Math.Abs(a.pos.X - b.pos.X) < 2000));

                    WhilePaused(game, p =>
                    {
                        // Centres the player on the bump: the bump's X plus half its width, minus
                        // half the player's width.
                        p.pos.X = bump.pos.X + bump.objectSize.X / 2 - p.objectSize.X / 2;
                        // The collision box starts at Z + size/2 − collision/2. For a size of 1000
                        // and a collision depth of 600, that is Z + 200, so the player starts at Z
                        // − 100.
                        p.pos.Z = bump.pos.Z + bump.objectSize.Z / 2 - bump.collisionSize.Z / 2 - 300;
                        p.speed = 2000;
                        p.angle = 0;
                    });
                    // The bump lifts the player, who keeps driving without a crash.
                    Until(() => player.pos.Y > 0, "the bump to lift the player");
                    Assert.Equal(Player.STATE_MOVING, player.state);
                }
            });
        }
    }
}
