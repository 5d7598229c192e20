/*
 * Checks that a fade-out Transition is not done after two updates, and after a third is done with
 * screenAlpha held at 255.
 */
using System;
using Microsoft.Xna.Framework;
using AdventureRpg;
using Xunit;

namespace StarCrossII.Tests
{
    public class TransitionTests
    {
        [Fact]
        public void FadeOutStopsAtItsMaximumAndIsDone()
        {
            Transition fade = new Transition(0, Color.Black, 100, new Random(1));
            fade.Update();
            fade.Update();
            Assert.False(fade.isDone);
            fade.Update();
            Assert.True(fade.isDone);
            Assert.Equal(255, fade.screenAlpha);
        }
    }
}
