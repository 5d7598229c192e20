using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class OwnClassTests
    {
        readonly Main game;

        public OwnClassTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void ASavedSlotIsReadBackAndAnUnsavedSlotIsEmpty()
        {
            List<Player> players = new List<Player>();
            players.Add(new Player("Royce Kiegan", players));
            players[0].level = 4;
            Menu menu = new Menu("Menu");
            menu.hours_played = 3700000;
            menu.minutes_played = 100000;
            menu.seconds_played = 5000;
            menu.gold = 321;
            StorageContainer container = null;

            new Player_Handler().Save(players, new List<Player>(), 2, null, ref container);
            new SaveFile().Save(2, null, menu, players, ref container);
            SaveFile saved = new SaveFile(2, players, game.GraphicsDevice, null, ref container);
            SaveFile empty = new SaveFile(3, players, game.GraphicsDevice, null, ref container);

            Assert.Equal("Royce Kiegan", Assert.Single(saved.players).name);
            Assert.Equal(4, saved.players[0].level);
            Assert.Equal(new[] { 3700000, 100000, 5000, 321 }, new[] { saved.hoursSaved, saved.minutesSaved, saved.secondsSaved, saved.credits });
            Assert.Empty(empty.players);
        }

        [Fact]
        public void AHeightIsBlendedBetweenGridPoints()
        {
            HeightMapInfo heights = new HeightMapInfo(32, new float[,] { { 0, 20 }, { 10, 30 } });
            heights.Set(new Vector3(100, 5, 100));

            Assert.Equal(20f, heights.GetHeight(new Vector3(116, 0, 116)));
            Assert.Equal(15f, heights.GetHeight(new Vector3(132, 0, 100)));
            Assert.Equal(25f, heights.GetHeight(new Vector3(100, 0, 132)));
            Assert.True(heights.IsOnHeightmap(new Vector3(132, 0, 132)));
            Assert.False(heights.IsOnHeightmap(new Vector3(99, 0, 116)));
        }

        [Fact]
        public void AFloorModelCarriesItsHeightsInItsTag()
        {
            Model floor = game.Content.Load<Model>("Maps/Floors/Floor_10x5");
            HeightMapInfo heights = Assert.IsType<HeightMapInfo>(floor.Tag);

            Assert.True(heights.IsOnHeightmap(new Vector3(320, 0, 160)));
            Assert.False(heights.IsOnHeightmap(new Vector3(321, 0, 160)));
            Assert.Equal(0f, heights.GetHeight(new Vector3(32, 0, 32)));
        }

        [Fact]
        public void ALocationIsReadFromItsData()
        {
            Location location = new Location("Aracas-IV");

            Assert.Equal(2, location.worldID);
            Assert.Equal("Aracas_LandingSite", location.start_map);
            Assert.Equal(new Vector3(160, 0, 160), location.start_pos);
            Assert.Equal("Gray Town", location.start_music);
        }
    }
}
