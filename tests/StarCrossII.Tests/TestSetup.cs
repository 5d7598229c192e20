using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace StarCrossII.Tests
{
    /// <summary>
    /// Runs the tests where the game runs (beside its Content, Database and Data) and saves
    /// into a folder of their own.
    /// </summary>
    static class TestSetup
    {
        /// <summary>
        /// Runs before any test in the assembly, so every test sees the same directory and save
        /// root.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            // The game loads Content, Database and Data relative to the current directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The process id gives each run its own save folder.
            string saves = Path.Combine(Path.GetTempPath(), "StarCrossII.Tests." + Environment.ProcessId);
            Environment.SetEnvironmentVariable("STARCROSS_SAVE_ROOT", saves);
        }

        /// <summary>The folder that the game's saves go to, in the container that its Initialize names.</summary>
        public static string SavedGames
        {
            // storagePath appears twice to match the layout the game writes; all save tests depend
            // on it.
            get { return Path.Combine(Environment.GetEnvironmentVariable("STARCROSS_SAVE_ROOT"), Main.storagePath, Main.storagePath, "Data", "SavedGames"); }
        }
    }
}
