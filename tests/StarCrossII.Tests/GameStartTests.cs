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
            Assert.Equal(Main.CurrentState.Start, fixture.StartState);
            Assert.Equal("Celestial End", game.Window.Title);
            Assert.Equal("Royce Kiegan", game.players[0].name);
            Assert.NotNull(game.players[0].model);
            Assert.Equal("Rising Blade", game.techs[0].name);
            Assert.Equal(24, game.achievements.Count);
        }
    }
}
