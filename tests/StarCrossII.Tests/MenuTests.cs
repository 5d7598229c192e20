using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly Main game;
        readonly Menu menu;

        public MenuTests(GameFixture fixture)
        {
            game = fixture.Game;
            menu = game.Field<Menu>("menu");
        }

        void OpenMenu(string map, Vector3 pos)
        {
            game.Explore(map, pos);
            game.Press(Keys.M);
            Assert.Equal(Main.CurrentState.Menu, game.currentState);
            Assert.Equal(Menu.MenuState.Hub, menu.current_state);
        }

        void Choose(int line)
        {
            for (int i = 0; i < line; i++)
                game.Press(Keys.Down, 200);
            game.Press(Keys.Enter);
        }

        [Fact]
        public void APotionUsedFromTheMenuHealsAndAWeaponChangeSwapsTheBlades()
        {
            foreach (Item item in game.items)
                item.quantity = 0;
            Item potion = game.items.Find(i => i.name == "Potion");
            potion.quantity = 2;
            Player royce = game.players[0];
            royce.hp = 40;
            royce.weapon = new Equip("Foil Blade");
            foreach (Equip equip in game.equips)
                equip.quantity = equip.name == "Shiny Blade" ? 1 : 0;

            OpenMenu("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
            Choose(1);
            Assert.Equal(Menu.MenuState.Items, menu.current_state);
            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            Assert.Equal(90, royce.hp);
            Assert.Equal(1, potion.quantity);

            game.Press(Keys.Back);
            game.Press(Keys.Back);
            Assert.Equal(Menu.MenuState.Hub, menu.current_state);
            Choose(2);
            Assert.Equal(Menu.MenuState.Equip, menu.current_state);
            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            Assert.Equal("Shiny Blade", royce.weapon.name);
            Assert.Equal(0, game.equips.Find(e => e.name == "Shiny Blade").quantity);
            Assert.Equal(1, game.equips.Find(e => e.name == "Foil Blade").quantity);

            game.Press(Keys.Back);
            game.Press(Keys.Back);
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
        }

        [Fact]
        public void EveryPageOfTheMenuOpensAndBackLeavesIt()
        {
            OpenMenu("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
            Menu.MenuState[] pages = { Menu.MenuState.Status, Menu.MenuState.Items, Menu.MenuState.Equip, Menu.MenuState.Techs,
                Menu.MenuState.Special, Menu.MenuState.Support, Menu.MenuState.Party, Menu.MenuState.Save, Menu.MenuState.Config,
                Menu.MenuState.Achievements };
            for (int line = 0; line < pages.Length; line++)
            {
                Choose(line);
                Assert.Equal(pages[line], menu.current_state);
                game.Press(Keys.Back);
                Assert.Equal(Menu.MenuState.Hub, menu.current_state);
            }
            Choose(10);
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
        }

        [Fact]
        public void AGameSavedToASlotIsResumedAsItWasAndAnEmptySlotCannotBeResumed()
        {
            foreach (Item item in game.items)
                item.quantity = item.name == "Tonic" ? 3 : 0;
            game.event_handle[2] = 1;
            game.Explore("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
            menu.gold = 777;
            game.SaveToTheFirstSlot();
            Assert.Equal(Main.CurrentState.Explore, game.currentState);

            menu.gold = 1;
            game.items.Find(i => i.name == "Tonic").quantity = 0;
            game.event_handle[2] = 0;
            Title title = game.OpenResumeStory();
            Assert.Equal(Title.TitleState.Load, title.titlestate);
            Assert.Equal("Royce Kiegan", game.files[0].players[0].name);
            Assert.Empty(game.files[3].players);
            for (int i = 0; i < 3; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Equal(Main.CurrentState.Title, game.currentState);

            game.Press(Keys.Enter);
            game.RunUntil(() => game.currentState == Main.CurrentState.Explore);
            Assert.Equal(777, game.Field<Menu>("menu").gold);
            Assert.Equal(3, game.items.Find(i => i.name == "Tonic").quantity);
            Assert.Equal(1, game.event_handle[2]);
            Assert.Equal("CenturyStation_GeneralStore", game.Field<Map>("map").name);
        }
    }
}
