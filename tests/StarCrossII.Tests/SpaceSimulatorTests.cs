/*
 * Plays the space simulator inside the shared game with key presses and checks its credits, store,
 * hangar and save data. The first test clears a mission, buys and picks a ship, and leaves with
 * the story switch set. The second saves progress, overwrites it, resumes the story and expects
 * the saved values back. Both change ship lists, credits and the static difficulty, which live on
 * in the shared game, so each sets what it needs first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class SpaceSimulatorTests
    {
        readonly Main game;

        public SpaceSimulatorTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void TheOperatorsSimulatorPaysForAClearedMissionSellsShipsForCreditsAndSetsTheStorySwitch()
        {
            game.Explore("CenturyStation_SpaceSimulator", new Vector3(176, 0, 80));
            // Cleared here so the 1 asserted on leaving comes from this run.
            game.event_handle[5] = 0;

            game.Hold(Keys.Enter, () => game.currentState == Main.CurrentState.Mission);
            Assert.Equal(Main.CurrentState.Mission, game.currentState);
            SpaceShip ship = game.Field<SpaceShip>("miniGameSpaceShip");
            Assert.Same(game.miniGameSystem, ship.system);
            // Marks the mission as not yet cleared, so clearing it flips isVr and pays the 100
            // credits checked below.
            ship.missions[0].isVr = false;
            // Only the starting ship is left, so the hangar list starts with one known entry.
            ship.m_Ships.RemoveAll(s => s.name != "Zip Stream");
            game.miniGameSystem.credits = 0;
            // Puts the menu at its top entry so the key presses below land where the test expects.
            ship.menu.currentState = m_Menu.CurrentState.isInMainMenu;
            ship.menu.layer = 0;
            ship.menu.pos[0].Y = 0;

            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            game.RunUntil(() => ship.currentState == SpaceShip.CurrentState.isInGame, 100000);
            Assert.True(ship.missions[0].isVr);
            Assert.Equal(100, game.miniGameSystem.credits);

            // Store: the Nova Cutter (400) is refused, the Star Lancer (100) bought
            game.Press(Keys.Back);
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            // With 100 credits the 400 ship is out of reach, so nothing is spent.
            Assert.Equal(100, game.miniGameSystem.credits);
            Assert.DoesNotContain(ship.m_Ships, s => s.name == "Nova Cutter");
            game.Press(Keys.Up);
            game.Press(Keys.Enter);
            // Buying the 100 ship spends every credit: 100 - 100 = 0.
            Assert.Equal(0, game.miniGameSystem.credits);
            Assert.Contains(ship.m_Ships, s => s.name == "Star Lancer");

            // Hangar: the Star Lancer is chosen, and flies the next mission
            game.Press(Keys.Back);
            game.Press(Keys.Up);
            game.Press(Keys.Enter);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Equal("Star Lancer", game.miniGameSystem.selectedShip);
            // Fly(1) shows that the chosen ship is the one flown, not the first in the list.
            ship.Fly(1);
            Assert.Equal("Star Lancer", ship.m_Ships[ship.ship].name);
            ship.currentState = SpaceShip.CurrentState.isInGame;

            game.Press(Keys.Back);
            game.Press(Keys.Back);
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
            Assert.Equal(1, game.event_handle[5]);
            Assert.Equal("In Orbit", game.Field<TEA.Sound>("sound").bgm.Name);
        }

        [Fact]
        public void TheSimulatorsProgressCreditsAndChosenShipComeBackAfterSaveAndResumeStory()
        {
            SpaceShip ship = game.Field<SpaceShip>("miniGameSpaceShip");
            SpaceAdventure.System system = game.miniGameSystem;
            ship.missions[0].isVr = true;
            ship.m_Ships.RemoveAll(s => s.name != "Zip Stream");
            ship.m_Ships.Add(new m_Ship("Star Lancer"));
            system.selectedShip = "Star Lancer";
            system.credits = 250;
            SpaceShip.currentDifficulty = SpaceShip.Difficulty.pilot;
            // every ship of the store bought
            List<m_Ship> store = new List<m_Ship>(ship.storeShips);
            ship.storeShips.Clear();
            game.Explore("CenturyStation_GeneralStore", new Vector3(160, 0, 112));
            game.SaveToTheFirstSlot();

            // Each value is changed after the save, so the asserts after loading can only pass if
            // the save restored it.
            ship.missions[0].isVr = false;
            ship.m_Ships.RemoveAt(1);
            system.selectedShip = "Zip Stream";
            system.credits = 0;
            SpaceShip.currentDifficulty = SpaceShip.Difficulty.rookie;
            // Resumes the story from the slots screen and waits until the loaded game is exploring
            // again.
            game.OpenResumeStory();
            game.Press(Keys.Enter);
            game.RunUntil(() => game.currentState == Main.CurrentState.Explore);

            Assert.True(ship.missions[0].isVr);
            // The empty store shows that the save kept every store ship as bought.
            Assert.Empty(ship.storeShips);
            ship.storeShips.AddRange(store);
            Assert.Equal(new[] { "Zip Stream", "Star Lancer" }, ship.m_Ships.ConvertAll(s => s.name));
            Assert.Equal(SpaceShip.Difficulty.pilot, SpaceShip.currentDifficulty);
            Assert.Equal(250, system.credits);
            Assert.Equal("Star Lancer", system.selectedShip);
            // Fly(0) also flies the selected ship rather than the list's first.
            ship.Fly(0);
            Assert.Equal("Star Lancer", ship.m_Ships[ship.ship].name);
            ship.currentState = SpaceShip.CurrentState.isInGame;
        }
    }
}
