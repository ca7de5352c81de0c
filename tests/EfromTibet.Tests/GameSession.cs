using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using EfromTibet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EfromTibet.Tests
{
    /// <summary>
    /// Starts the game through Program.Main, as the program starts it, under the X display of the
    /// test run, and steers it through that display with xdotool. MonoGame runs one game a
    /// process, so each game test runs its body in a process of its own (InOwnProcess).
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        static readonly Type s_program = typeof(ControllerEngine).Assembly.GetType("EfromTibet.Program");

        readonly ManualResetEventSlim m_ended = new ManualResetEventSlim();
        public readonly ControllerEngine controller;

        GameSession()
        {
            var thread = new Thread(() =>
            {
                try
                {
                    s_program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
                }
                finally
                {
                    m_ended.Set();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            Until(() => Program != null && Program.spriteHandler != null, "the game to load its content");
            controller = Program;
            Thread.Sleep(500);
        }

        static bool s_inChild;

        /// <summary>
        /// Runs a test's body in a new process of this assembly (Main below), which calls the same
        /// test method again; there the body runs, and its failure is this test's failure.
        /// </summary>
        public static void InOwnProcess(object test, Action body, [CallerMemberName] string name = null)
        {
            if (s_inChild)
            {
                body();
                return;
            }
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(typeof(GameSession).Assembly.Location);
            start.ArgumentList.Add(test.GetType().FullName);
            start.ArgumentList.Add(name);
            using (var p = Process.Start(start))
            {
                var error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, output + error.Result);
            }
        }

        static int Main(string[] args)
        {
            s_inChild = true;
            var type = typeof(GameSession).Assembly.GetType(args[0]);
            try
            {
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return 1;
            }
        }

        public static ControllerEngine Program
        {
            get { return (ControllerEngine)s_program.GetField("controller").GetValue(null); }
        }

        /// <summary>Starts a game and moves the mouse off the menu items.</summary>
        public static GameSession Start()
        {
            var session = new GameSession();
            MoveMouse(1000, 700);
            return session;
        }

        public bool ended
        {
            get { return m_ended.IsSet; }
        }

        public void Dispose()
        {
            if (!m_ended.IsSet)
                controller.Exit();
            Assert.True(m_ended.Wait(TimeSpan.FromSeconds(20)), "the game did not end");
            Thread.Sleep(200);
        }

        /// <summary>Holds a key for a little while, so the game's once-a-frame poll sees it.</summary>
        public static void Key(string key, int holdMillis = 150)
        {
            Xdotool("keydown " + key);
            Thread.Sleep(holdMillis);
            Xdotool("keyup " + key);
            Thread.Sleep(150);
        }

        /// <summary>
        /// SDL reads the pointer again only after the X server reports raw motion, which xdotool's
        /// absolute move does not make under Xvfb: the last pixel is a relative move.
        /// </summary>
        public static void MoveMouse(int x, int y)
        {
            Xdotool("mousemove " + (x - 1) + " " + y + " mousemove_relative 1 0");
            Thread.Sleep(150);
        }

        public static void Click()
        {
            Xdotool("mousedown 1");
            Thread.Sleep(150);
            Xdotool("mouseup 1");
            Thread.Sleep(150);
        }

        static void Xdotool(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        public static void Until(Func<bool> condition, string what, int timeoutMillis = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMillis)
                    Assert.Fail("Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        static string s_cameraFile;

        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Points the camera proxy's setting at a file of this run (the native side reads the
        /// process environment, which Environment.SetEnvironmentVariable leaves alone) and shows
        /// it the given stand-in frame (stubs/camera), or none for a missing file.
        /// </summary>
        public static void UseCameraFile(string pose)
        {
            var dir = Path.Combine(Path.GetTempPath(), "efromtibet-camera-" + Environment.ProcessId);
            Directory.CreateDirectory(dir);
            s_cameraFile = Path.Combine(dir, "camera.jpg");
            File.Delete(s_cameraFile);
            Assert.Equal(0, setenv("OPENCVPROXY_CAMERA_FILE", s_cameraFile, 1));
            if (pose != null)
                Pose(pose);
        }

        /// <summary>Replaces the camera file in one step, so the proxy never reads half a file.</summary>
        public static void Pose(string pose)
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "camera", pose + ".jpg"), s_cameraFile + ".new", true);
            File.Move(s_cameraFile + ".new", s_cameraFile, true);
        }

        /// <summary>Reads a field that the game keeps protected.</summary>
        public static T Field<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public MenuEngineHandler.MenuState menuState
        {
            get { return Field<MenuEngineHandler.MenuState>(controller.menuEngine, "m_menuState"); }
        }

        public PlayEngineHandler.PlayState playState
        {
            get { return Field<PlayEngineHandler.PlayState>(controller.playEngine, "m_playState"); }
        }

        public Player player
        {
            get { return Field<Player>(controller.playEngine, "m_player"); }
        }
    }
}
