using System;
using Xunit;

namespace StarCrossII.Tests
{
    /// <summary>
    /// One game, started for two frames, for the tests that need its window, graphics device or sound.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        /// <summary>
        /// One Main for the whole collection, built before its first test and disposed after its
        /// last.
        /// </summary>
        public readonly Main Game = new Main();
        public readonly Main.CurrentState StartState;

        public GameFixture()
        {
            // Frames as fast as they come: the game's timers still count real milliseconds.
            Game.IsFixedTimeStep = false;
            Game.InactiveSleepTime = TimeSpan.Zero;
            Game.RunOneFrame();
            Game.RunOneFrame();
            // StartState is taken here, before any test changes currentState.
            StartState = Game.currentState;
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
