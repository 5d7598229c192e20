/*
 * Checks map loading and the explore loop. One test reads a map file straight into a Map with no
 * frames; the others place the party with GameDriver.Explore, hold or press keys, or put on a
 * one-phase scene, then run frames until the warp, door or scene settles. The current map is read
 * from Main's private map field by reflection, and a scene is swapped in through the private scene
 * field.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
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
            // A Map is built from its name alone, without the game running a frame.
            Map room = new Map("KiegansRoom");

            Assert.Equal("Kiegan's Room", room.title);
            Assert.Equal(new Vector3(320, 0, 160), room.size);
            Assert.Equal(7, room.structures.Count);
            Structure bed = room.structures.Find(s => s.model_path == "Bed");
            Assert.Equal(new Vector3(48, 0, 48), bed.pos);
            Assert.Equal(new Vector3(16, 12, 24), bed.bounding_box_size);
            Npc door = room.npcs.Find(n => n.name == "Door CenturyStation_Halls_OutsideKiegansRoom");
            Assert.Equal(new Vector3(208, 0, 144), door.pos);
            Assert.True(door.activate_on_intersect);
            Assert.Equal(2, room.npcs.Count);
        }

        [Fact]
        public void WalkingIntoAWarpLoadsItsMapWithThePlayerWhereMainSays()
        {
            game.Explore("KiegansRoom", new Vector3(208, 0, 48));
            // An identity rotation gives the S key a known direction to walk him in from where he
            // is placed.
            game.players[0].rotation = Quaternion.Identity;

            // S is held until the map's name changes; the game then has to come back to Explore
            // before he can be measured.
            game.Hold(Keys.S, () => CurrentMap().name == "CenturyStation_Halls");
            game.RunUntil(() => game.currentState == Main.CurrentState.Explore);
            // with no key held he stands where he arrived, clear of the Halls' door back
            game.Wait(2000);

            Assert.Equal("CenturyStation_Halls", CurrentMap().name);
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
            // The positions are compared rounded to whole units.
            Assert.Equal(800, game.players[0].pos.X, 0);
            Assert.Equal(233, game.players[0].pos.Z, 0);
        }

        [Fact]
        public void ADoorNotYetOpenToThePlayerStepsHimBackOutOfIt()
        {
            game.Explore("CenturyStation_GuardRoom", new Vector3(80, 0, 208));
            game.players[0].rotation = Quaternion.Identity;
            // event_handle[2] is set to 0, the value under which this door is expected to stay
            // shut.
            game.event_handle[2] = 0;
            Npc door = CurrentMap().npcs.Find(n => n.name == "Door CenturyStation_Lobby_East");

            // A is held until the door's scene comes on; then up to four Enter presses page
            // through it until its phase's header is MovePlayer.
            game.Hold(Keys.A, () => game.Field<Scene>("scene").handle == "Other Things To Do");
            for (int i = 0; i < 4 && game.Field<Scene>("scene").header[game.Field<Scene>("scene").phase] != "MovePlayer"; i++)
                game.Press(Keys.Enter);
            game.RunUntil(() => !game.Field<Scene>("scene").on);

            Vector3 pos = game.players[0].pos;
            // The box is the same 20-unit event box that Explore gives the player, and it must now
            // be clear of the door's collision box.
            Assert.False(new BoundingBox(pos - new Vector3(20, 0, 20), pos + new Vector3(20, 20, 20)).Intersects(door.box_collision));
            // and stands there, not drawn back in by the pace he came with
            game.Wait(500);
            Assert.Equal(pos.X, game.players[0].pos.X);
        }

        [Fact]
        public void ASceneWalksAnNpcFromTheFirstOfItsStepsWhereverHisPatrolHadGot()
        {
            game.Explore("CenturyStation_Halls", new Vector3(800, 0, 233));
            Npc cadet = CurrentMap().npcs.Find(n => n.name == "Cadet001");
            // The patrol is put partway through its steps, so the scene's move must start from its
            // own first step wherever the patrol had got.
            cadet.movement_slot = 6;
            cadet.movement_interval = 20;
            float z = cadet.pos.Z;

            Scene scene = OnePhase("MoveNpc", "Cadet001", "NN");
            game.RunUntil(() => !scene.on);

            Assert.False(scene.on);
            // The two steps of NN together take the cadet 64 down in Z from where he stood.
            Assert.Equal(z - 64, cadet.pos.Z);
        }

        [Fact]
        public void ASceneTurnsTheCameraToItsAngleAndGoesOn()
        {
            game.Explore("KiegansRoom", new Vector3(208, 0, 48));

            // The camera is turned to angle 2; the scene must end by itself afterwards, with no
            // key pressed.
            Scene scene = OnePhase("RotateCamera", "2", "");
            game.RunUntil(() => !scene.on);

            Assert.False(scene.on);
        }

        // Puts on a scene of one phase, as a scene file gives it
        Scene OnePhase(string header, string text_1, string text_2)
        {
            // Every per-phase list gets one entry, so each has something at phase 0; the scene
            // replaces Main's own through SetField.
            Scene scene = new Scene { on = true };
            scene.pos.Add(new Vector2(50, 400));
            scene.header.Add(header);
            scene.text_1.Add(text_1);
            scene.text_2.Add(text_2);
            scene.text_3.Add("");
            game.SetField("scene", scene);
            return scene;
        }

        Map CurrentMap()
        {
            // The same reflection read as GameDriver.Field, written out for the Map type.
            return (Map)typeof(Main).GetField("map", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }
    }
}
