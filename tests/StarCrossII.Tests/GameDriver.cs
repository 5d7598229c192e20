using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace StarCrossII.Tests
{
    /// <summary>
    /// Plays the game through its own Update: holds keys down the way SDL's key events do,
    /// and reads the parts of Main that it keeps to itself.
    /// </summary>
    static class GameDriver
    {
        /// <summary>
        /// This is MonoGame's private list of keys held down, which Keyboard.GetState reads. Adding
        /// a key here holds it down.
        /// </summary>
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static T Field<T>(this Main game, string name)
        {
            // Only private instance fields are found. A wrong name throws a
            // NullReferenceException, and a wrong T throws on the cast.
            return (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        public static void SetField(this Main game, string name, object value)
        {
            typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, value);
        }

        /// <summary>
        /// Puts the party on a map, exploring, as a warp leaves it: no scene on, no battle left,
        /// the station's music playing and the party's event box where it stands.
        /// </summary>
        public static void Explore(this Main game, string map, Vector3 pos)
        {
            // The enemies are cleared first, so no battle from an earlier test carries over.
            game.enemies.Clear();
            game.LoadMap(map, false);
            game.SetPlayer(pos);
            // A 40 by 20 by 40 box around his feet. The door test checks against the same box.
            game.players[0].box_event = new BoundingBox(pos - new Vector3(20, 0, 20), pos + new Vector3(20, 20, 20));
            game.SetField("scene", new Scene());
            game.Field<Sound>("sound").PlayMusic("In Orbit");
            game.currentState = Main.CurrentState.Explore;
        }

        /// <summary>Saves to the first slot from the pause menu's Save page, and goes back to exploring.</summary>
        public static void SaveToTheFirstSlot(this Main game)
        {
            // Seven Downs reach Save. The Enters open the page and save the first slot, and the
            // two Backs close the page and then the menu.
            game.Press(Keys.M);
            for (int i = 0; i < 7; i++)
                game.Press(Keys.Down, 200);
            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            game.Press(Keys.Back);
            game.Press(Keys.Back);
        }

        /// <summary>Chooses Resume Story on the title, which opens the saved slots.</summary>
        public static Title OpenResumeStory(this Main game)
        {
            game.LoadMap("KiegansRoom", false);
            Title title = game.Field<Title>("title");
            title.titlestate = Title.TitleState.Main;
            title.pos = new Vector2(0, 1);
            game.currentState = Main.CurrentState.Title;
            game.Press(Keys.Enter);
            return title;
        }

        /// <summary>Runs frames until the condition holds, at most the given number.</summary>
        public static void RunUntil(this Main game, Func<bool> condition, int frames = 600)
        {
            // The condition is checked before each frame, so a condition that already holds runs
            // none.
            for (int frame = 0; frame < frames && !condition(); frame++)
                game.RunOneFrame();
        }

        /// <summary>Waits out the game's key delays, then holds a key for one frame.</summary>
        public static void Press(this Main game, Keys key, int wait = 450)
        {
            // The wait is in real time. The key is held for one frame and let go for one, so the
            // next Press counts as a new press.
            game.Wait(wait);
            keys.Add(key);
            game.RunOneFrame();
            keys.Remove(key);
            game.RunOneFrame();
        }

        public static void Wait(this Main game, int milliseconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Real milliseconds, because the fixture turns the fixed time step off.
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
