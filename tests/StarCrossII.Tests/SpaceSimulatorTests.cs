using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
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
        public void TheOperatorsChoiceStartsTheSimulatorAndClearingItsMissionSetsTheStorySwitch()
        {
            game.Explore("CenturyStation_SpaceSimulator", new Vector3(176, 0, 80));
            game.event_handle[5] = 0;

            game.Hold(Microsoft.Xna.Framework.Input.Keys.Enter, () => game.currentState == Main.CurrentState.Mission);
            Assert.Equal(Main.CurrentState.Mission, game.currentState);
            SpaceShip ship = game.Field<SpaceShip>("miniGameSpaceShip");
            ship.missions[0].isVr = false;
            ship.menu.currentState = m_Menu.CurrentState.isInMainMenu;
            ship.menu.layer = 0;
            ship.menu.pos[0].Y = 0;

            game.Press(Microsoft.Xna.Framework.Input.Keys.Enter);
            game.Press(Microsoft.Xna.Framework.Input.Keys.Enter);
            game.RunUntil(() => ship.currentState == SpaceShip.CurrentState.isInGame);
            Assert.True(ship.missions[0].isVr);
            game.Press(Microsoft.Xna.Framework.Input.Keys.Back);
            game.Press(Microsoft.Xna.Framework.Input.Keys.Back);

            Assert.Equal(Main.CurrentState.Explore, game.currentState);
            Assert.Equal(1, game.event_handle[5]);
            Assert.Equal("In Orbit", game.Field<TEA.Sound>("sound").bgm.Name);
        }

        [Fact]
        public void FlyingTheFirstMissionToItsEndClearsItAndExitEndsTheSimulator()
        {
            SpaceShip ship = new SpaceShip(null);
            ship.Initialize();

            ship.menu.Choose(ship);
            Assert.Equal(m_Menu.CurrentState.isInMissions, ship.menu.currentState);
            ship.menu.Choose(ship);
            Assert.Equal(SpaceShip.CurrentState.isInMission, ship.currentState);

            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(900));
            for (int i = 0; i < 10 && ship.currentState == SpaceShip.CurrentState.isInMission; i++)
                ship.Update(frame, null, ship.sound);
            Assert.True(ship.missions[0].isVr);
            Assert.Equal(SpaceShip.CurrentState.isInGame, ship.currentState);
            Assert.False(ship.isDone);

            ship.menu.layer = 0;
            ship.menu.pos[0].Y = Array.IndexOf(m_Menu.options, "Exit");
            ship.menu.Choose(ship);
            Assert.True(ship.isDone);
        }

        [Fact]
        public void TheSystemSavesAndLoadsTheSimulatorsProgress()
        {
            SpaceShip ship = new SpaceShip(null);
            ship.Initialize();
            ship.missions[0].isVr = true;
            ship.m_Ships.Add(new m_Ship("Star Lancer"));
            ship.menu.hours_played = 4000;
            SpaceShip.currentDifficulty = SpaceShip.Difficulty.pilot;
            SpaceAdventure.System system = new SpaceAdventure.System();
            StorageContainer container = null;

            system.Save(1, ref container, null, ship.menu, ship.missions, ship.m_Ships, ship.mails, ship.storem_Ships);
            SpaceShip.currentDifficulty = SpaceShip.Difficulty.rookie;
            List<m_Mission> missions = null;
            List<m_Ship> store = null, hangar = null;
            List<m_Mail> mails = null;
            m_Menu menu = new m_Menu();
            system.Load(1, ref container, null, ref missions, ref menu, ref store, ref mails, ref hangar);

            Assert.True(missions[0].isVr);
            Assert.Equal(new[] { "Zip Stream", "Star Lancer" }, hangar.ConvertAll(s => s.name));
            Assert.Equal(4000, menu.hours_played);
            Assert.Equal(SpaceShip.Difficulty.pilot, SpaceShip.currentDifficulty);
        }
    }
}
