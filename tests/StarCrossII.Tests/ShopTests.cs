/*
 * Drives the shared game into the general store to buy a Potion, be refused a second one and sell
 * it back, then leave. A second test builds two Shops on one quest list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using StarCross;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so this single Main is never driven by
    /// two tests at once.
    /// </summary>
    [Collection("Game")]
    public class ShopTests
    {
        readonly Main game;

        public ShopTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void TheGeneralStoreSellsForCreditsRefusesWhatTheyDoNotReachAndBuysBack()
        {
            game.Explore("CenturyStation_GeneralStore", new Vector3(176, 0, 76));
            Menu menu = game.Field<Menu>("menu");
            Item potion = game.items.Find(i => i.name == "Potion");
            potion.quantity = 0;

            game.Hold(Keys.Enter, () => game.currentState == Main.CurrentState.Shop);
            Assert.Equal(Main.CurrentState.Shop, game.currentState);
            Shop shop = game.Field<Shop>("shop");
            Assert.Equal(12, shop.items.Count);
            game.RunUntil(() => shop.timer == 0);
            // Counted from the store once open: a long frame can let the Enter that opened it buy too
            int potions = potion.quantity;
            // Starting from 500, the expected 470 makes the Potion cost 30.
            menu.gold = 500;

            game.Press(Keys.Enter);
            Assert.Equal(potions + 1, potion.quantity);
            Assert.Equal(470, menu.gold);

            // 29 is one short of that price, so the purchase is refused and gold stays put.
            menu.gold = 29;
            game.Press(Keys.Enter);
            Assert.Equal(potions + 1, potion.quantity);
            Assert.Equal(29, menu.gold);

            game.Press(Keys.Right);
            Assert.Equal(Shop.GameState.Selling, shop.current_state);
            game.Press(Keys.Enter);
            Assert.Equal(potions, potion.quantity);
            // Selling gives back 15, half the price: 29 + 15 = 44.
            Assert.Equal(44, menu.gold);

            game.Press(Keys.Back);
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
        }

        [Fact]
        public void AQuestIsTakenOnce()
        {
            List<Quest> quests = new List<Quest>();

            // Both Shops add the same quest name to the same list by ref, and the assert allows
            // only one entry.
            new Shop(ref quests, new[] { "Pepper Bomb" });
            new Shop(ref quests, new[] { "Pepper Bomb" });

            Assert.Equal("Pepper Bomb", Assert.Single(quests).name);
        }
    }
}
