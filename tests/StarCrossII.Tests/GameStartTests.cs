/*
 * Checks the game as the fixture left it after its first two frames, and what the title's first
 * choice does: it loads Royce's room with the Start scene on and shows the Prologue credits, which
 * Back skips to exploring.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AdventureRpg;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class GameStartTests
    {
        readonly GameFixture fixture;
        readonly Main game;

        public GameStartTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        [Fact]
        public void MainReachesItsStartScreenWithItsContentLoaded()
        {
            // The fixture records the state after its first frames, because other tests change
            // currentState on the shared game.
            Assert.Equal(Main.CurrentState.Start, fixture.StartState);
            Assert.Equal("Celestial End", game.Window.Title);
            Assert.Equal("Royce Kiegan", game.players[0].name);
            Assert.NotNull(game.players[0].model);
            Assert.Equal("Rising Blade", game.techs[0].name);
            Assert.Equal(24, game.achievements.Count);
        }

        [Fact]
        public void BeginStoryWakesRoyceInHisRoomAfterThePrologue()
        {
            Title title = game.Field<Title>("title");
            title.titlestate = Title.TitleState.Main;
            // Position zero puts the cursor on the title's first choice; OpenResumeStory uses (0,
            // 1) for the second.
            title.pos = Vector2.Zero;
            game.currentState = Main.CurrentState.Title;
            // With no velocity left from earlier tests, he stays at the position the room puts
            // him.
            game.players[0].velocity = Vector3.Zero;

            game.Press(Keys.Enter);

            Assert.Equal("KiegansRoom", game.Field<Map>("map").name);
            Assert.Equal(new Vector3(32, 0, 32), game.players[0].pos);
            Scene scene = game.Field<Scene>("scene");
            Assert.Equal("Start", scene.handle);
            Assert.True(scene.on);
            Assert.Equal(Main.CurrentState.Credits, game.currentState);
            Assert.Equal("Prologue", game.Field<Credits>("credits").name);

            // Back is held until the credits give way, and the room must still be the one loaded
            // before them.
            game.Hold(Keys.Back, () => game.currentState != Main.CurrentState.Credits);
            Assert.Equal(Main.CurrentState.Explore, game.currentState);
            Assert.Equal("KiegansRoom", game.Field<Map>("map").name);
        }
    }
}
