/*
 * Drives the pause menu through key presses on the shared game. OpenMenu places the party and
 * presses M, and Choose counts Down presses from the hub's first line, in the page order the
 * every-page test lists. Stock, equipment, gold and event flags are set by hand before each test;
 * added party members and the directories the save tests create are taken away in finally blocks.
 * The save tests write to TestSetup.SavedGames and read back through the title's Resume Story.
 */
using System.Collections.Generic;
using System.IO;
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
            // M while exploring must open the menu on its hub.
            Assert.Equal(Main.CurrentState.Menu, game.currentState);
            Assert.Equal(Menu.MenuState.Hub, menu.current_state);
        }

        void Choose(int line)
        {
            // Each Down waits 200 ms instead of Press's default 450.
            for (int i = 0; i < line; i++)
                game.Press(Keys.Down, 200);
            game.Press(Keys.Enter);
        }

        [Fact]
        public void APotionUsedFromTheMenuHealsAndAWeaponChangeSwapsTheBlades()
        {
            // With every other item at zero, the only thing in the item list is the two potions.
            foreach (Item item in game.items)
                item.quantity = 0;
            Item potion = game.items.Find(i => i.name == "Potion");
            potion.quantity = 2;
            Player royce = game.players[0];
            royce.hp = 40;
            // Foil Blade is worn and the Shiny Blade is the only spare weapon, so the equip page
            // can offer nothing else.
            royce.weapon = new Equip("Foil Blade");
            foreach (Equip equip in game.equips)
                equip.quantity = equip.name == "Shiny Blade" ? 1 : 0;

            OpenMenu("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
            Choose(1);
            Assert.Equal(Menu.MenuState.Items, menu.current_state);
            // The first Enter picks the Potion and the second uses it on Royce, taking him from 40
            // to 90 hp.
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
            // The blade taken off goes back into stock.
            Assert.Equal(1, game.equips.Find(e => e.name == "Foil Blade").quantity);

            game.Press(Keys.Back);
            game.Press(Keys.Back);
            // Two Backs leave the equip page and then the menu.
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
        }

        [Fact]
        public void EquippingAWeaponPutsBackOnlyTheWeaponItReplaces()
        {
            List<Player> players = new List<Player>();
            players.Add(new Player("Royce Kiegan", players));
            players[0].ring = new Equip("Blue Ring");
            players[0].necklace = new Equip("Blue Necklace");
            // Only the Shiny Blade is in stock; the ring and necklace are worn, with none spare.
            List<Equip> equips = new List<Equip> { new Equip("Shiny Blade"), new Equip("Foil Blade"),
                new Equip("Cotton Jacket"), new Equip("Blue Ring"), new Equip("Blue Necklace") };
            equips[0].quantity = 1;

            new Equipment_Handler().Attach(0, 0, 0, equips, players);

            Assert.Equal("Shiny Blade", players[0].weapon.name);
            // Only the Foil Blade's count rises; the ring, necklace and jacket stay at zero.
            Assert.Equal(new[] { 0, 1, 0, 0, 0 }, equips.ConvertAll(e => e.quantity));
        }

        [Fact]
        public void AFourthMemberOnTheBenchTakesThePlaceOfTheOneChosen()
        {
            // Three more members make four, one more than the party holds, so one of them is on
            // the bench.
            foreach (string name in new[] { "Kayla Vault", "Higan Loyen", "Vance Richtford" })
                game.players.Add(new Player(name, game.players));
            game.LoadPlayers();
            try
            {
                OpenMenu("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
                Choose(6);
                Assert.Equal(Menu.MenuState.Party, menu.current_state);
                game.Press(Keys.Enter);
                // the bench has one place, which Down comes back round to
                game.Press(Keys.Down, 200);
                game.Press(Keys.Enter);

                // Royce, chosen first, goes to slot 3 and Vance takes his slot 0.
                Assert.Equal(3, game.players.Find(p => p.name == "Royce Kiegan").party_slot);
                Assert.Equal(0, game.players.Find(p => p.name == "Vance Richtford").party_slot);
                game.Press(Keys.Back);
                game.Press(Keys.Back);
            }
            finally
            {
                // The shared party goes back to Royce alone in slot 0, even if an assert fails.
                game.players.RemoveAll(p => p.name != "Royce Kiegan");
                game.players[0].party_slot = 0;
            }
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
            // Three Tonics, event_handle[2] at 1 and 777 gold mark the saved game so the resume
            // can be checked.
            foreach (Item item in game.items)
                item.quantity = item.name == "Tonic" ? 3 : 0;
            game.event_handle[2] = 1;
            game.Explore("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
            menu.gold = 777;
            game.SaveToTheFirstSlot();
            Assert.Equal(Main.CurrentState.Explore, game.currentState);

            // Each marked value is changed after the save, so only the resume can bring them back.
            menu.gold = 1;
            game.items.Find(i => i.name == "Tonic").quantity = 0;
            game.event_handle[2] = 0;
            Title title = game.OpenResumeStory();
            Assert.Equal(Title.TitleState.Load, title.titlestate);
            Assert.Equal("Royce Kiegan", game.files[0].players[0].name);
            // The fourth slot has no saved party; three Downs reach it and Enter on it leaves the
            // game on the title.
            Assert.Empty(game.files[3].players);
            for (int i = 0; i < 3; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Equal(Main.CurrentState.Title, game.currentState);

            // This Enter resumes the save, as the restored gold, Tonics, event flag and map below
            // show.
            game.Press(Keys.Enter);
            game.RunUntil(() => game.currentState == Main.CurrentState.Explore);
            Assert.Equal(777, game.Field<Menu>("menu").gold);
            Assert.Equal(3, game.items.Find(i => i.name == "Tonic").quantity);
            Assert.Equal(1, game.event_handle[2]);
            Assert.Equal("CenturyStation_GeneralStore", game.Field<Map>("map").name);
        }

        [Fact]
        public void ASaveWhoseFilesCannotBeWrittenFailsAndGoesBackToTheMenu()
        {
            // The slot's events, which the menu writes before the handlers: the rest is not written
            SaveToTheLastSlotWithADirectoryAt("events_4.tea");
            // Nothing past the failed events file is written, so the slot's save file is absent.
            Assert.False(File.Exists(Path.Combine(TestSetup.SavedGames, "Saves_4.tea")));
            // The simulator's, which the last of the handlers writes
            SaveToTheLastSlotWithADirectoryAt("MiniGame/StarShipData/system_4.tea");
        }

        void SaveToTheLastSlotWithADirectoryAt(string file)
        {
            // A directory where the file should go makes writing that file fail.
            string path = Path.Combine(TestSetup.SavedGames, file);
            Directory.CreateDirectory(path);
            try
            {
                OpenMenu("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
                Choose(7);
                for (int i = 0; i < 4; i++)
                    game.Press(Keys.Down, 200);
                game.Press(Keys.Enter);

                // A failed save sets saveFailed and puts the menu back on its hub.
                Assert.True(menu.saveFailed);
                Assert.Equal(Menu.MenuState.Hub, menu.current_state);
                game.Press(Keys.Back);
            }
            finally
            {
                // The directory is removed even if an assert fails, so later saves to that slot
                // can write the file.
                Directory.Delete(path);
            }
        }

        [Fact]
        public void ARoomIsResumedAsItWasWhenTheGameWasSaved()
        {
            game.Explore("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
            // the Halls, never yet visited when the game is saved
            File.Delete(Path.Combine(TestSetup.SavedGames, "MapData", "CenturyStation_Halls.tea"));
            game.SaveToTheFirstSlot();

            game.Explore("CenturyStation_Halls", new Vector3(800, 0, 233));
            Npc cadet = game.Field<Map>("map").npcs.Find(n => n.name == "Cadet001");
            bool hidden = cadet.is_hidden;
            // The cadet's visibility is flipped after the save, so the resume must put it back.
            cadet.is_hidden = !hidden;
            game.Explore("CenturyStation_GeneralStore", new Vector3(160, 0, 112));

            // Resume Story, then Enter on the first slot, loads the game saved above.
            game.OpenResumeStory();
            game.Press(Keys.Enter);
            game.RunUntil(() => game.currentState == Main.CurrentState.Explore);

            game.Explore("CenturyStation_Halls", new Vector3(800, 0, 233));
            // Visiting the Halls again must show the cadet as it was at the time of the save.
            Assert.Equal(hidden, game.Field<Map>("map").npcs.Find(n => n.name == "Cadet001").is_hidden);
        }
    }
}
