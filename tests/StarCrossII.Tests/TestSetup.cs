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
        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            string saves = Path.Combine(Path.GetTempPath(), "StarCrossII.Tests." + Environment.ProcessId);
            Environment.SetEnvironmentVariable("STARCROSS_SAVE_ROOT", saves);
        }
    }
}
