using System.Collections.Generic;
using Microsoft.Xna.Framework;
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
            Assert.Equal("Walk_West", new Sprite().GetProperAnimation("Walk_North", MathHelper.PiOver2));
            Assert.Equal("Ready", new Sprite().GetProperAnimation("Ready", MathHelper.PiOver2));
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
