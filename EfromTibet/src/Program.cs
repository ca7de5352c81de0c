using System;

namespace EfromTibet
{
#if WINDOWS || XBOX
    static class Program
    {
        public const String GAME_TITLE = "Escape from Tibet";
        public const String VERSION_STRING = "v 1.5";
        public const int NATIVE_WIDTH = 1024; // Stores the original width
        public const int NATIVE_HEIGHT = 768; // Stores the original height

        public static ControllerEngine controller;  // Controls all the engines

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            controller = new ControllerEngine();
            controller.Run();

            // Put shutdown stuff here
            controller.GameShutdown();
        } // end Main
    } // end Program
#endif
}
