using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework.Input;

namespace StarCrossII.Tests
{
    /// <summary>
    /// Plays the game through its own Update: holds keys down the way SDL's key events do,
    /// and reads the parts of Main that it keeps to itself.
    /// </summary>
    static class GameDriver
    {
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static T Field<T>(this Main game, string name)
        {
            return (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        public static void SetField(this Main game, string name, object value)
        {
            typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, value);
        }

        /// <summary>Runs frames until the condition holds, at most the given number.</summary>
        public static void RunUntil(this Main game, Func<bool> condition, int frames = 600)
        {
            for (int frame = 0; frame < frames && !condition(); frame++)
                game.RunOneFrame();
        }

        /// <summary>Waits out the game's key delays, then holds a key for one frame.</summary>
        public static void Press(this Main game, Keys key, int wait = 450)
        {
            game.Wait(wait);
            keys.Add(key);
            game.RunOneFrame();
            keys.Remove(key);
            game.RunOneFrame();
        }

        public static void Wait(this Main game, int milliseconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds)
                game.RunOneFrame();
        }

        /// <summary>Holds a key down until the condition holds.</summary>
        public static void Hold(this Main game, Keys key, Func<bool> until, int frames = 600)
        {
            keys.Add(key);
            game.RunUntil(until, frames);
            keys.Remove(key);
        }
    }
}
