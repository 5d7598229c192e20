/*
 * Checks battle arithmetic and stat bookkeeping on Player, Enemy, skill, StatusEffect and Battle
 * objects that each test builds itself, with no frames run. The shared game in the "Game"
 * collection is only borrowed for its GraphicsDevice, which an Enemy needs. Each test keeps its
 * own player and enemy lists, so nothing it changes reaches game.players.
 */
using System.Collections.Generic;
using StarCross;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class BattleClassTests
    {
        readonly Main game;

        public BattleClassTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void AnEnemysFireSkillIsHalvedByAPlayersFireResistance()
        {
            List<Enemy> enemies = new List<Enemy> { new Enemy("Pepper Bat", new List<Enemy>(), game.GraphicsDevice) };
            List<Player> players = new List<Player>();
            players.Add(new Player("Royce Kiegan", players));
            Sound sound = new Sound();

            // (8 bonus + 9 s-attack) - 6 s-defense = 11, spread by up to a tenth
            enemies[0].skills[0].Use(0, 0, 0, ref players, ref enemies, null, sound);
            // The player is taken to start at 120 hp, the value restored below, so the loss is 11
            // give or take its spread, landing between 10 and 12.
            Assert.InRange(120 - players[0].hp, 10, 12);

            // Restoring 120 hp lets the next loss be read straight off the hp.
            players[0].hp = 120;
            players[0].supportFireRes = 0.5f;
            enemies[0].skills[0].Use(0, 0, 0, ref players, ref enemies, null, sound);
            // With half the fire damage resisted, the loss is expected to come out at exactly 5,
            // leaving 115.
            Assert.Equal(115, players[0].hp);
            // After two uses of the same skill the bat's mp must stand at 4, so its cost is taken
            // on each use.
            Assert.Equal(4, enemies[0].mp);
        }

        [Fact]
        public void AnEquippedSupportLendsItsBonusesOnceHoweverOftenTheStatsAreTakenUp()
        {
            List<Player> players = new List<Player>();
            players.Add(new Player("Royce Kiegan", players));
            SupportAbility support = new SupportAbility("Vp Up I") { isEquipped = true, supportXp = 0.5f, supportFireRes = 0.25f };
            players[0].supportAbilities.Add(support);

            // Two calls in a row: the second must not add the support's bonuses on top of the
            // first, so each value stays as set once.
            players[0].UpdateStats();
            players[0].UpdateStats();

            Assert.Equal(0.1f, players[0].supportHp);
            Assert.Equal(0.5f, players[0].supportXp);
            Assert.Equal(0.25f, players[0].supportFireRes);
        }

        [Fact]
        public void AStatusLendsItsModifiersUntilItsTurnsWearOff()
        {
            List<Player> players = new List<Player>();
            players.Add(new Player("Royce Kiegan", players));
            List<Enemy> enemies = new List<Enemy>();
            // The status must be in the player's list before InflictStatus can switch it on for
            // slot 0.
            players[0].statuses.Add(new StatusEffect("Power"));
            players[0].InflictStatus(0, "Power", ref players[0].statuses, 100);

            players[0].UpdateStats();
            // While in use, Power lends 0.5 to portionAttack.
            Assert.Equal(0.5f, players[0].portionAttack);

            Battle battle = new Battle();
            // Three turns of TakeAwayStatus for slot 0 must leave Power running and the fourth
            // must wear it off.
            for (int turn = 0; turn < 3; turn++)
                battle.TakeAwayStatus(0, ref players, ref enemies);
            Assert.True(players[0].statuses[0].isInUse);
            battle.TakeAwayStatus(0, ref players, ref enemies);
            Assert.False(players[0].statuses[0].isInUse);

            // UpdateStats recomputes the portion from the statuses still in use, so it falls back
            // to 0.
            players[0].UpdateStats();
            Assert.Equal(0f, players[0].portionAttack);
        }
    }
}
