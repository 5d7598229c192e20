/*
 * Drives real battles through the shared Main one frame at a time. StartBattle puts the party on
 * the battle simulator map, loads a battle and waits until enemies exist; the tests then fill a
 * turn gauge, press menu keys through GameDriver and read the private battle field. Party health
 * is raised first so the enemy turns that run between key presses cannot end a test early. A
 * member added for a test is removed in a finally block, since the game is shared with the other
 * test classes. The last test calls Tech.Use on lists it builds itself, with no frames.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using StarCross;
using TEA;
using Xunit;

namespace StarCrossII.Tests
{
    [Collection("Game")]
    public class BattleTests
    {
        readonly Main game;

        public BattleTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// nonEscapable and fatal go straight to LoadBattle; the party is reset before each battle
        /// so a KO left by an earlier test does not carry over.
        /// </summary>
        Battle StartBattle(bool nonEscapable, bool fatal)
        {
            game.Explore("CenturyStation_BattleSimulator", new Vector3(160, 0, 112));
            // Enough health that the enemies' turns while a test plays cannot knock the party out
            foreach (Player player in game.players)
            {
                player.max_hp = player.hp = 5000;
                // Clearing bad_status undoes the KO that the fatal battle test sets by hand.
                player.bad_status = "";
            }
            game.LoadBattle(nonEscapable, "", "", fatal);
            // RunUntil stops after 600 frames without failing, so a battle that never starts shows
            // up in the asserts that follow.
            game.RunUntil(() => game.currentState == Main.CurrentState.Battle && game.enemies.Count > 0);
            return game.Field<Battle>("battle");
        }

        // Lets the turn gauge fill, then waits for the party's turn.
        void PlayersTurn(Battle battle)
        {
            // Only the gauge at index 0 is filled, which is enough to hand the turn to the party.
            battle.player_turn_timer[0] = battle.max_turn_timer;
            game.RunUntil(() => battle.battle_state == Battle.BattleState.player);
            Assert.Equal(Battle.BattleState.player, battle.battle_state);
        }

        void Attack(Battle battle, int target)
        {
            // Enter opens the attack, each Right moves the target one enemy along, and the last
            // Enter strikes; target 0 is the first enemy.
            game.Press(Keys.Enter);
            for (int i = 0; i < target; i++)
                game.Press(Keys.Right);
            game.Press(Keys.Enter);
        }

        [Fact]
        public void AnAttackDealsItsDamageASingleTargetSkillStrikesOneAndTheSimulatorLetsThePartyEscape()
        {
            // A second member gives the enemy's single-target skill two players to choose from;
            // LoadPlayers has to run after the party list changes.
            game.players.Add(new Player("Kayla Vault", game.players));
            game.LoadPlayers();
            try
            {
                Battle battle = StartBattle(false, false);
                Enemy enemy = Assert.Single(game.enemies);
                Assert.Contains(enemy.name, new[] { "Ache Snake", "Pepper Bat" });

                PlayersTurn(battle);
                Attack(battle, 0);
                // 14 attack + 4 of the Foil Blade, less the enemy's defense, spread by up to a tenth
                int damage = enemy.max_hp - enemy.hp;
                // The range is 18 less the enemy's base defense, one either way for the spread.
                Assert.InRange(damage, 18 - enemy.base_defense - 1, 18 - enemy.base_defense + 1);

                // The enemy's skill (Venom Bite, Pepper Breath) has no area effect: one of the two is struck
                enemy.moves = new[] { enemy.skills[0].name };
                int mp = enemy.mp;
                // The enemy's gauge is found by its party_slot, and filling it starts its turn at
                // once.
                battle.enemy_turn_timer[enemy.party_slot] = battle.max_turn_timer;
                game.RunUntil(() => game.players.Exists(p => p.hp < p.max_hp));
                // Exactly one of the two players may have lost hp.
                Assert.Single(game.players, p => p.hp < p.max_hp);
                // and strikes once
                Assert.Equal(mp - enemy.skills[0].sp_consumption, enemy.mp);

                // The party's gauge is filled only once the enemy's turn is over, so the two turns
                // do not overlap.
                game.RunUntil(() => battle.battle_state != Battle.BattleState.enemy);
                PlayersTurn(battle);
                // Five Downs from the top of the command list reach the escape command, which this
                // escapable battle accepts.
                for (int i = 0; i < 5; i++)
                    game.Press(Keys.Down);
                game.Press(Keys.Enter);
                Assert.Equal(Battle.BattleState.run, battle.battle_state);
                // A second Enter confirms the escape, which ends the battle and empties the enemy
                // list.
                game.Press(Keys.Enter);
                game.RunUntil(() => game.currentState == Main.CurrentState.Explore);
                Assert.True(battle.done);
                Assert.Empty(game.enemies);
            }
            finally
            {
                // Kayla is removed even if an assert fails, so she does not stay in the shared
                // party.
                game.players.RemoveAll(p => p.name == "Kayla Vault");
            }
        }

        [Fact]
        public void AStoryBattleRefusesEscapeAndItsVictoryRewardsAndLevelsUp()
        {
            Battle battle = StartBattle(true, false);
            // This non-escapable battle always brings the same two enemies.
            Assert.Equal(new[] { "Holy Acolyte", "Holy Acolyte" }, game.enemies.ConvertAll(e => e.name));
            Menu menu = game.Field<Menu>("menu");
            Player royce = game.players[0];
            int gold = menu.gold;
            // One experience point short of the next level, so the victory's reward must level
            // Royce up.
            royce.current_experience = royce.needed_experience - 1;

            PlayersTurn(battle);
            // The same five Downs and Enter as the escape above, but here the battle must not
            // enter its run state.
            for (int i = 0; i < 5; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.NotEqual(Battle.BattleState.run, battle.battle_state);

            // One hp each makes any blow that gets through a kill.
            foreach (Enemy enemy in game.enemies)
                enemy.hp = 1;
            // Royce's blow takes the first one's last hit point and no more
            game.enemies[0].base_defense = royce.base_attack + royce.weapon.stat_bonus + royce.bonusAttack - 1;
            Attack(battle, 0);
            game.RunUntil(() => battle.battle_state != Battle.BattleState.player);
            PlayersTurn(battle);
            // One Right press aims the second blow at the other Acolyte.
            Attack(battle, 1);
            game.RunUntil(() => battle.battle_state == Battle.BattleState.win);

            Assert.Equal(Battle.BattleState.win, battle.battle_state);
            // Two Holy Acolytes together are expected to give 120 gold.
            Assert.Equal(gold + 120, menu.gold);
            // 19 + 60 experience: past level 2's 20 and level 3's 45, learning Rising Heat at 3
            Assert.Equal(3, royce.level);
            Assert.Contains(game.techs, t => t.name == "Rising Heat");
            // Enter leaves the victory screen and the game goes back to exploring.
            game.Press(Keys.Enter);
            game.RunUntil(() => game.currentState == Main.CurrentState.Explore);
            Assert.True(battle.done);
        }

        [Fact]
        public void LosingAFatalBattleIsGameOverAndEscReturnsToTheTitle()
        {
            // Non-escapable and fatal, so losing cannot be run from and ends the game.
            Battle battle = StartBattle(true, true);
            PlayersTurn(battle);
            // The KO is set by hand on the party's turn instead of waiting for the enemies to deal
            // 5000 damage.
            game.players[0].hp = 0;
            game.players[0].bad_status = "KO";

            game.RunUntil(() => game.currentState == Main.CurrentState.GameOver);
            Assert.Equal(Main.CurrentState.GameOver, game.currentState);
            // Escape on the game over screen reaches the title within the press's two frames.
            game.Press(Keys.Escape);
            Assert.Equal(Main.CurrentState.Title, game.currentState);
        }

        [Fact]
        public void AFireTechStrikesByTheEnemysFireWeaknessAndPutsItsStatusOn()
        {
            List<Player> players = new List<Player>();
            players.Add(new Player("Royce Kiegan", players));
            // The Weaken status is put in the Ent-Ling's list so the tech has one to switch on,
            // and its resistance is zeroed before the tech is used.
            List<Enemy> enemies = new List<Enemy> { new Enemy("Ent-Ling", new List<Enemy>(), game.GraphicsDevice) };
            enemies[0].statuses.Add(new StatusEffect("Weaken"));
            enemies[0].resistance = 0;
            Tech tech = new Tech("Char Blade", game.GraphicsDevice);

            int damage = tech.Use(0, 0, 0, ref players, ref enemies, 100);

            // (bonus + 14 attack + 4 blade) * 1.5 for the Ent-Ling's fire weakness, less its 9 defense
            int expected = (int)((tech.attack_bonus + 18) * 1.5f) - 9;
            Assert.InRange(damage, expected - expected / 10, expected + expected / 10);
            // The Ent-Ling is taken to start at 120 hp, so the damage Use returns must match the
            // hp lost.
            Assert.Equal(120 - damage, enemies[0].hp);
            Assert.True(enemies[0].statuses[0].isInUse);
        }
    }
}
