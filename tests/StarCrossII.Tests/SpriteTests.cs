using System.Collections.Generic;
using Microsoft.Xna.Framework;
using StarCross;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    public class SpriteTests
    {
        [Theory]
        [InlineData(0f, "Walk_North")]
        [InlineData(MathHelper.PiOver2, "Walk_West")]
        [InlineData(MathHelper.Pi, "Walk_South")]
        [InlineData(-MathHelper.PiOver2, "Walk_East")]
        [InlineData(MathHelper.TwoPi, "Walk_North")]
        public void TheAnimationShownTurnsAgainstTheCamera(float angle, string shown)
        {
            Assert.Equal(shown, new Sprite().GetProperAnimation("Walk_North", angle));
            Assert.Equal("Ready", new Sprite().GetProperAnimation("Ready", angle));
        }

        [Fact]
        public void DamageStaysWithinATenthEitherWay()
        {
            Sprite sprite = new Sprite();
            for (int i = 0; i < 200; i++)
            {
                int damage = sprite.RandomizeDamage(100);
                Assert.InRange(damage, 90, 110);
            }
        }

        [Fact]
        public void AStatusIsInflictedForItsTurnsResistedAndCured()
        {
            Sprite sprite = new Sprite();
            List<StatusEffect> statuses = new List<StatusEffect> { new StatusEffect("Poison"), new StatusEffect("Slow") };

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
}
