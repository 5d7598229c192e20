using System.Reflection;
using Microsoft.Xna.Framework;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class ExploreTests
    {
        readonly Main game;

        public ExploreTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void KiegansRoomIsReadWithItsWallsStructuresAndNpcs()
        {
            Map room = new Map("KiegansRoom");

            Assert.Equal("Kiegan's Room", room.title);
            Assert.Equal(new Vector3(320, 0, 160), room.size);
            Assert.Equal(7, room.structures.Count);
            Structure bed = room.structures.Find(s => s.model_path == "Bed");
            Assert.Equal(new Vector3(48, 0, 48), bed.pos);
            Assert.Equal(new Vector3(16, 12, 24), bed.bounding_box_size);
            Npc door = room.npcs.Find(n => n.name == "Door CenturyStation_Halls_OutsideKiegansRoom");
            Assert.Equal(new Vector3(304, 0, 80), door.pos);
            Assert.True(door.activate_on_intersect);
            Assert.Equal(2, room.npcs.Count);
        }

        [Fact]
        public void WalkingIntoAWarpLoadsItsMapWithThePlayerWhereMainSays()
        {
            game.LoadMap("KiegansRoom", false);
            game.SetPlayer(new Vector3(280, 0, 80));
            game.currentState = Main.CurrentState.Explore;

            for (int frame = 0; frame < 600 && CurrentMap().name != "CenturyStation_Halls"; frame++)
                game.RunOneFrame();
            for (int frame = 0; frame < 600 && game.currentState != Main.CurrentState.Explore; frame++)
                game.RunOneFrame();

            Assert.Equal("CenturyStation_Halls", CurrentMap().name);
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
            Assert.Equal(800, game.players[0].pos.X, 0);
            Assert.Equal(233, game.players[0].pos.Z, 0);
        }

        Map CurrentMap()
        {
            return (Map)typeof(Main).GetField("map", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }
    }
}
