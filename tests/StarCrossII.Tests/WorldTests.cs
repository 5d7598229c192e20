/*
 * Drives the shared game through world-map travel, a random encounter on Aracas and the end
 * credits, checking state, map, position, music and achievements. AchievementTests builds its own
 * handler and checks that an achievement unlocks at its goal and keeps its state through a save
 * and load, matched by name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class WorldTests
    {
        readonly Main game;

        public WorldTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void TravellingFromTheWorldMapGoesToTheChosenLocationsMapAndPlace()
        {
            game.Explore("CenturyStation_Hangar", new Vector3(336, 0, 300));
            game.LoadWorldMap("Galaxy");
            Assert.Equal(Main.CurrentState.WorldMap, game.currentState);

            // Down and Enter pick the entry after the first, which leads to Aracas's landing site.
            game.Press(Keys.Down);
            game.Press(Keys.Enter);

            Assert.Equal(Main.CurrentState.Explore, game.currentState);
            Assert.Equal("Aracas_LandingSite", game.Field<Map>("map").name);
            Assert.Equal(new Vector2(160, 160), new Vector2(game.players[0].pos.X, game.players[0].pos.Z));
            Assert.Equal("Gray Town", game.Field<Sound>("sound").bgm.Name);
            // The unlock is asserted only after a frame runs; travelling alone is not expected to
            // set it.
            game.RunOneFrame();
            Assert.True(game.achievementHandler.GetAchievement("Off World", game.achievements).isUnlocked);
        }

        [Fact]
        public void BackOnTheWorldMapStaysWhereThePartyIs()
        {
            game.Explore("CenturyStation_Hangar", new Vector3(336, 0, 300));
            game.LoadWorldMap("Galaxy");

            // Back leaves the world map without travelling, so the party stays on the hangar map.
            game.Press(Keys.Back);

            Assert.Equal(Main.CurrentState.Explore, game.currentState);
            Assert.Equal("CenturyStation_Hangar", game.Field<Map>("map").name);
        }

        [Fact]
        public void ARandomEncounterOnAracasFightsItsMonsters()
        {
            game.LoadWarp("Aracas_BarrenField", true);
            game.SetPlayer(new Vector3(640, 0, 640));
            game.RunUntil(() => game.currentState == Main.CurrentState.Explore);
            game.SetField("scene", new Scene());

            // The test relies on an encounter_bingo of 1 to start an encounter within the
            // following frames.
            game.players[0].encounter_bingo = 1;
            game.RunUntil(() => game.currentState == Main.CurrentState.Battle && game.enemies.Count > 0);

            Assert.Equal("Fight_Aracas", game.Field<Battle>("battle").battleMap.name);
            Assert.All(game.enemies, e => Assert.Contains(e.name, new[] { "Ache Snake", "Pepper Bat", "Buzzard" }));
            // Cleared so these enemies do not carry over into later tests on the shared game.
            game.enemies.Clear();
        }

        [Fact]
        public void TheCreditsPlayAndReturnToTheTitle()
        {
            game.currentState = Main.CurrentState.Title;
            // Opening plays first so the test can check that the credits put it back on return.
            game.Field<Sound>("sound").PlayMusic("Opening");
            game.LoadCredits("End Credits", "Sun", "Sounding Strong");
            Assert.Equal("Sounding Strong", game.Field<Sound>("sound").bgm.Name);

            game.Wait(1000);
            game.Press(Keys.Back);

            Assert.Equal(Main.CurrentState.Title, game.currentState);
            Assert.Equal("Opening", game.Field<Sound>("sound").bgm.Name);
        }
    }

    // Its Sound must not start beside the game's own
    [Collection("Game")]
    public class AchievementTests
    {
        [Fact]
        public void AnAchievementUnlocksAtItsGoalAndStaysUnlockedAfterASaveAndLoad()
        {
            AchievementHandler handler = new AchievementHandler();
            List<Achievement> achievements = new List<Achievement> { new Achievement("Collector"), new Achievement("Item Hoarder") };
            Sound sound = new Sound();
            GameTime frame = new GameTime();

            // Collector's goal lies between 9 and 10: 9 leaves it locked, and 10 unlocks it.
            achievements[0].variable = 9;
            handler.Update(frame, achievements, sound);
            Assert.False(achievements[0].isUnlocked);
            achievements[0].variable = 10;
            handler.Update(frame, achievements, sound);
            Assert.True(achievements[0].isUnlocked);

            StorageContainer container = null;
            handler.Save(null, ref container, achievements);
            // Pumped, never saved yet, comes first and is left as it is
            File.Delete(Path.Combine(TestSetup.SavedGames, "Achievements", "Pumped.tea"));
            // Collector was saved at index 0 and now sits at index 1, so the load matches by name,
            // not by position.
            List<Achievement> loaded = handler.Load(null, ref container, new List<Achievement> { new Achievement("Pumped"), new Achievement("Collector"), new Achievement("Item Hoarder") });
            Assert.False(loaded[0].isUnlocked);
            Assert.True(loaded[1].isUnlocked);
            Assert.Equal(10, loaded[1].variable);
            // Item Hoarder was saved locked and comes back locked.
            Assert.False(loaded[2].isUnlocked);
        }
    }
}
