/*
 * Tests how a Sprite picks its animation against camera rotation and handles status effects, and
 * how an Animation turns a sprite sheet into a frame texture. Only the Animation test needs the
 * shared game, for its GraphicsDevice.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StarCross;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    public class SpriteTests
    {
        [Fact]
        public void TheAnimationShownTurnsAgainstTheCamera()
        {
            // At a camera turn of a quarter circle, a north walk shows as west, while a name
            // without a direction passes through unchanged.
            Assert.Equal("Walk_West", new Sprite().GetProperAnimation("Walk_North", MathHelper.PiOver2));
            Assert.Equal("Ready", new Sprite().GetProperAnimation("Ready", MathHelper.PiOver2));
        }

        [Fact]
        public void AStatusIsInflictedForItsTurnsResistedAndCured()
        {
            Sprite sprite = new Sprite();
            List<StatusEffect> statuses = new List<StatusEffect> { new StatusEffect("Poison"), new StatusEffect("Slow") };

            // A first argument of 100 leaves the poison unapplied; 0 below lets it take hold for 5
            // turns without touching Slow.
            sprite.InflictStatus(100, "Poison", ref statuses, 100);
            Assert.False(statuses[0].isInUse);

            sprite.InflictStatus(0, "Poison", ref statuses, 100);
            Assert.True(statuses[0].isInUse);
            Assert.Equal(5, statuses[0].numTurns);
            Assert.False(statuses[1].isInUse);

            sprite.CureStatus("Poison", ref statuses);
            Assert.False(statuses[0].isInUse);
        }
    }

    [Collection("Game")]
    public class AnimationTests
    {
        readonly Main game;

        public AnimationTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void AnAnimationCutsItsFramesIntoOneTexture()
        {
            Texture2D sheet = new Texture2D(game.GraphicsDevice, 4, 1);
            sheet.SetData(new[] { Color.Red, Color.Red, Color.Blue, Color.Blue });
            // A 4x1 sheet cut into 2x1 frames, one red and one blue.
            Animation animation = new Animation(true, 100, Vector2.Zero, new Vector2(2, 1), 1);
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

            Texture2D first = animation.Animate(frame, sheet, game.GraphicsDevice);
            Texture2D second = animation.Animate(frame, sheet, game.GraphicsDevice);

            // Same checks reference equality: both calls hand back one Texture2D rather than a new
            // one each time.
            Assert.Same(first, second);
        }
    }
}
