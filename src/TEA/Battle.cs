/*
 * Runs one turn-based fight. Update is called each frame to advance timers, read input and apply
 * actions; DrawWindow paints the 2D menus and status bar; Draw renders the 3D arena, models and
 * effect animations. Control moves through battle_state: an intro pan in begin, then turn gauges
 * filling in transit until a unit gets a player or enemy turn, then a timed Combo input window
 * after techs and items whose charge scales the effect, and finally end, win or run, which hand
 * out rewards and close the battle when confirmed. The pos cursors, last_menu, active_turn_slot
 * and the two countdowns timer and fight_scene_timer are shared between these methods. Update and
 * DrawWindow filter the passed-in item, tech and magick lists the same way, so stored indices
 * refer to the same entries in both. The fight is over when done is set, after Unload has emptied
 * the enemy list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using StarCrossII;
using StarCross;
using AdventureRpg;
using SpaceAdventure;

namespace TEA
{
    /// <summary>
    /// Holds all state for one fight. Update changes it once per frame and the draw methods render
    /// it, so any new field that steers a turn belongs in Update's ordered phase blocks.
    /// </summary>
    public class Battle
    {
        /// <summary>
        /// Kind of fight. Escape blocking is decided by non_escapable, which the constructor sets
        /// from its boss flag, not by this enum.
        /// </summary>
        public enum BattleType
        {
            boss,
            standard

        }; //end BattleType

        /// <summary>
        /// Top-level phase. begin runs the intro camera pan, transit fills turn gauges, player and
        /// enemy are the active turns, Combo is the timed input window after a tech or item, end is
        /// a party wipe, and win and run show the results page until confirmed.
        /// </summary>
        public enum BattleState
        {
            player,
            enemy,
            transit,
            end,
            win,
            run,
            begin,
            Combo

        }; //end BattleState

        /// <summary>
        /// Which panel the player turn is in. main through target_select are menu pages. The last
        /// four are Combo input modes: a tech's buttonComboType picks one (1 mash, 2 combo, 3
        /// alternate, 4 swirl), and items always use ButtonMash.
        /// </summary>
        public enum MenuState
        {
            main,
            items,
            techs,
            special,
            magicks,
            target_select,
            ButtonMash,
            ButtonCombo,
            StickSwirl,
            ButtonAlternate

        }; //end MenuState

        /// <summary>
        /// Names of dropped items, one entry per successful drop roll, listed on the results
        /// screen.
        /// </summary>
        protected List<string> total_items = new List<string>();

        /// <summary>
        /// Point the battle camera looks at. It moves together with camera_pos during the intro and
        /// the combo close-ups.
        /// </summary>
        public Vector3 ground_pos;
        public Vector3 rot;
        /// <summary>
        /// Three cursors shared by Update and DrawWindow. pos[0] is the live cursor: Y is the menu
        /// row, or in target_select 0 for the enemy row and 1 for the party row; X is the target
        /// index. pos[2].Y keeps the index of the chosen item or tech in the filtered list.
        /// pos[2].X is the party member whose page the results screen shows.
        /// </summary>
        public Vector2[] pos = new Vector2[3];

        public float aspect_ratio;
        /// <summary>
        /// Input cooldown in milliseconds, counted down to 0 by Update. Menu input is read only at
        /// 0, and each accepted press reloads it (150 for arrows, 300 to 400 for confirm and back)
        /// so a held key does not repeat every frame.
        /// </summary>
        protected int timer;
        /// <summary>
        /// Milliseconds left in the current action scene. While it is above 0 the turn gauges stop
        /// and no new action starts. In Combo, values above 1000 are the input window and 1000 or
        /// less triggers resolution.
        /// </summary>
        public int fight_scene_timer;
        /// <summary>
        /// Chooses which pos entry the arrow keys move. Nothing in this class assigns it, so here
        /// it is 0 and arrows move pos[0].
        /// </summary>
        protected int layer;
        /// <summary>
        /// Which menu the pending action came from: Main, Items, Techs, Special, Magicks or
        /// EnemySkill. Combo scoring, resolution, camera work and Draw all branch on this string,
        /// so it must be set before battle_state becomes Combo or enemy skills run.
        /// </summary>
        protected string last_menu;
        /// <summary>
        /// Milliseconds spent in the begin state. Divided by 2000, it picks which enemy the intro
        /// camera frames.
        /// </summary>
        public int introTimer;

        /// <summary>
        /// Sum of every enemy's reward_xp, filled on the first win frame and shown on the results
        /// screen; total_gold below is summed the same way.
        /// </summary>
        protected int total_exp;
        protected int total_gold;

        /// <summary>
        /// Set after the first reward pass so the totals and the experience are not added again on
        /// later frames or when the level-up pass reruns.
        /// </summary>
        public bool give_exp_done;
        /// <summary>
        /// Guards the reward loop in the win state. The continue button clears it again when a
        /// party member can still level up.
        /// </summary>
        protected bool give_rewards_done;

        /// <summary>
        /// Set once the results screen is confirmed and Unload has run.
        /// </summary>
        public bool done;
        /// <summary>
        /// Makes status durations tick only once per turn. It is set on the first frame of a player
        /// or enemy turn and cleared while in transit.
        /// </summary>
        public bool statusDone = false;
        /// <summary>
        /// When true, the Flee row of the main menu does nothing.
        /// </summary>
        public bool non_escapable;
        /// <summary>
        /// When true, a party wipe sends the game to GameOver. Otherwise everyone is revived at 1
        /// HP and the battle closes as a run.
        /// </summary>
        public bool isFatal;
        /// <summary>
        /// Turn gauges indexed by party_slot; a unit acts when its gauge reaches max_turn_timer.
        /// Only slots 0 to 2 exist, which is why the draw code compares party_slot with this
        /// array's length. enemy_turn_timer has four slots indexed by the enemy's party_slot.
        /// </summary>
        public float[] player_turn_timer = new float[3];
        public float[] enemy_turn_timer = new float[4];

        public int type;

        /// <summary>
        /// Number of party slots that fight. Members at party_slot 3 or above are reserves: they
        /// neither act nor count for the wipe check, and they receive 80% experience.
        /// </summary>
        public int maxPlayers = 3;

        /// <summary>
        /// Gauge value at which a turn starts. Gain is added once per frame rather than per
        /// millisecond, so a unit with total speed 20 needs five frames.
        /// </summary>
        public float max_turn_timer = 100;
        public int damage_header;
        /// <summary>
        /// Combo power passed to Tech.Use and item_handler.Use. It is reset to 100 whenever the
        /// scene timer runs out and kept within 0 to 200 while input is read.
        /// </summary>
        public int charge;
        /// <summary>
        /// Index into the current tech's buttonCombos: the next button to press in ButtonCombo, or
        /// the expected one of the pair in ButtonAlternate.
        /// </summary>
        public int comboPhase;

        /// <summary>
        /// Floating numbers for damage and healing. Each Counter advances itself in Update and is
        /// dropped once its lifetime passes maxLifeTime.
        /// </summary>
        public List<Counter> counters = new List<Counter>();

        /// <summary>
        /// Upper bound for each enemy's playerAgressions entries, which Update clamps to 0 to 50
        /// every frame. Attacks and techs raise the attacker's entry; guarding and each enemy move
        /// lower it.
        /// </summary>
        public int maxAgression = 50;

        /// <summary>
        /// Counter tints: light red for HP loss, light green for HP gain, light yellow for AP (mp)
        /// loss and pink for AP gain.
        /// </summary>
        public Color colorDamage = new Color(255, 150, 150);
        public Color colorHeal = new Color(150, 255, 150);
        public Color colorMpDamage = new Color(255, 255, 150);
        public Color colorMpHeal = new Color(255, 150, 255);

        /// <summary>
        /// Passed as the lifetime of every Counter created in this class.
        /// </summary>
        public int counterLife = 600;

        public BattleType battle_type;
        public BattleState battle_state;
        public MenuState battle_menu_state;

        public Texture2D bk_tex;
        public string bk_path;

        public Texture2D scenery_tex;
        public Sky sky;
        public string scenery_path;

        public Texture2D win_tex;
        public string win_path;

        public Texture2D menu_tex;
        public string menu_string;

        public Texture2D battle_cursor_tex;
        public string battle_cursor_path;

        public Model model;

        /// <summary>
        /// Arena for the fight. UpdateBattle runs on every frame, and the camera's GetBattleCamera
        /// and GetBattleGround derive the default view from it. It must be assigned before the
        /// first Update.
        /// </summary>
        public Map battleMap;

        public string scene_path;

        /// <summary>
        /// Eye position of the battle view. Update eases or snaps it between the intro pan, the
        /// combo close-ups and camera.GetBattleCamera.
        /// </summary>
        public Vector3 camera_pos;
        public Vector3 camera_target_pos;

        /// <summary>
        /// Index of whoever is acting: a player index during player turns, Combo and results logic,
        /// or an enemy index during enemy turns. The same field is read both ways, so it is set
        /// whenever a turn is granted.
        /// </summary>
        public int active_turn_slot;

        public string old_music;
        public int musicType;

        /// <summary>
        /// Text for the top box. Enemy actions fill it, and it is emptied when the scene timer runs
        /// out.
        /// </summary>
        public string message = "";

        /// <summary>
        /// Edge latch for combo input. A press counts only while this is false, and it clears only
        /// after the relevant buttons are released, so holding a button scores once.
        /// </summary>
        public bool comboButtonPressed;

        /// <summary>
        /// Milliseconds since the attack sound last replayed during ButtonMash or ButtonAlternate;
        /// the sound repeats every 1000 ms.
        /// </summary>
        public int soundTimer;

        #region Redundancey

        /// <summary>
        /// Builds a battle in the begin state. boss only blocks fleeing and deadly decides whether
        /// a wipe is a game over. Textures are kept as paths here, not loaded.
        /// </summary>
        public Battle(bool deadly, bool boss, string path, string scene_path, string win, string menu, string curs, GraphicsDevice device)
        {
            // Viewport width over height, for example 800 by 600 gives about 1.333.
            aspect_ratio = (float)device.Viewport.Width / device.Viewport.Height;

            rot.X = -1.575f;
            rot.Y = 0;

            camera_pos = new Vector3(0, 0, 0);

            bk_path = path;
            scenery_path = scene_path;

            win_path = win;

            menu_string = menu;

            battle_cursor_path = curs;

            // Starting in begin makes the first updates run the intro pan before any gauge fills.
            battle_state = BattleState.begin;

            // Only the boss flag sets non_escapable; battle_type is left at its default.
            non_escapable = boss;

            pos[2].X = 0;

            ground_pos = new Vector3(5, 0, 5);

            done = false;
            total_exp = 0;
            total_gold = 0;
            musicType = 0;

            // Totals, done and musicType are reset just above, so a reused object starts with no
            // rewards counted.
            isFatal = deadly;
        }
        /// <summary>
        /// Leaves every field at its default, including battle_state, whose default is player (the
        /// first enum member), and a null battleMap. A caller using this must fill in what Update
        /// relies on.
        /// </summary>
        public Battle()
        {

        }

        ~Battle()
        {

        }

        public void Dispose()
        {

        }

        #endregion

        /// <summary>
        /// Advances the battle by one frame. Keyboard and pad are read once, then phase blocks run
        /// in a fixed order. Several blocks change battle_state and later blocks see the new value
        /// in the same frame, so reordering them changes when turns start and end. Filtering
        /// reassigns the local list parameters, so the caller's lists keep all their entries, while
        /// changes to the objects inside them persist.
        /// </summary>
        public void Update(
            GameTime gametime, PlayerIndex pIndex,
            List<Player> players, List<Enemy> enemies, List<Item> items,
            List<Tech> techs, List<Magick> magicks, List<StatusEffect> statusEffects, Item_Handler item_handler,
            List<Achievement> achievements, AchievementHandler achievementHandler,
            ref Main.CurrentState current_state,
            Menu menu, Sound sound, GraphicsDevice device, ArcLancer.Camera camera, Controller controller)
        {
            // One snapshot of each device per frame, so every check below sees the same button
            // state.
            KeyboardState keyboardState = Keyboard.GetState();

            GamePadState gamePadState = GamePad.GetState(pIndex);
            #region Counters (Flashing Text)
            // Every counter advances first, then expired ones are pruned. The removal loop steps x
            // back after each Remove because the next element shifts into the freed index.
            foreach (var c in counters)
            {
                c.Update(gametime);
            }
            for (int x = 0; x < counters.Count; x++)
            {
                if (counters[x].lifetime > counters[x].maxLifeTime)
                {
                    counters.Remove(counters[x]);
                    x--;
                }
            }
            #endregion

            // The arena updates every frame whatever the phase.
            battleMap.UpdateBattle(gametime, pIndex, players);
            #region World Movement
            // Intro: the camera visits each enemy for 2000 ms, then drifts to the normal battle
            // view and hands over to transit once it is within 5 units.
            if (battle_state == BattleState.begin)
            {
                introTimer += gametime.ElapsedGameTime.Milliseconds;
                // With three enemies the pan lasts while introTimer is below 5999. introTimer /
                // 2000 then picks enemy 0 for 0 to 1999 ms, enemy 1 for 2000 to 3999 and enemy 2
                // for 4000 to 5998.
                if (introTimer < 2000 * enemies.Count - 1)
                {
                    // A lerp factor of 0.02 per frame moves the camera 2% of the remaining
                    // distance each update, so it eases in rather than cutting.
                    camera_pos = Vector3.Lerp(camera_pos, enemies[introTimer / 2000].battle_pos + camera.staticBattle, 0.02f);
                    ground_pos = enemies[introTimer / 2000].battle_pos + new Vector3(0, 0, 0);
                }
                else
                {
                    camera_pos = Vector3.Lerp(camera_pos, camera.GetBattleCamera(battleMap), 0.02f);
                    ground_pos = camera.GetBattleGround(battleMap);
                    // Snaps to the exact target once close, because the 2% lerp alone approaches
                    // it without ever arriving.
                    if (Vector3.Distance(camera_pos, camera.GetBattleCamera(battleMap)) < 5)
                    {
                        camera_pos = camera.GetBattleCamera(battleMap);
                        ground_pos = camera.GetBattleGround(battleMap);
                        battle_state = BattleState.transit;
                    }
                }
            }
            if (battle_state == BattleState.transit)
            {
                // Clearing this here re-arms the per-turn status tick for whoever acts next.
                statusDone = false;
            }
            // Players recompute their stats every frame. A status whose name matches autoStatus is
            // forced back into use, so it cannot expire.
            foreach (Player p in players)
            {
                p.UpdateStats();
                foreach (StatusEffect status in p.statuses)
                {
                    if (status.name == p.autoStatus)
                        status.isInUse = true;
                }
            }
            // Enemy modifiers are rebuilt from scratch each frame: all bonus and portion fields
            // are zeroed, then the values of each in-use status are added. Two in-use statuses
            // with bonusAttack 5 and 3 give bonusAttack 8.
            foreach (Enemy e in enemies)
            {
                e.bonusHp = 0;
                e.bonusMp = 0;
                e.bonusAttack = 0;
                e.bonusDefense = 0;
                e.bonusSattack = 0;
                e.bonusSdefense = 0;
                e.bonusMove = 0;

                e.portionHp = 0;
                e.portionMp = 0;
                e.portionAttack = 0;
                e.portionDefense = 0;
                e.portionSattack = 0;
                e.portionSdefense = 0;
                e.portionMove = 0;

                foreach (StatusEffect status in e.statuses)
                {
                    if (status.isInUse)
                    {
                        e.bonusHp += status.bonusHp;
                        e.bonusMp += status.bonusMp;
                        e.bonusAttack += status.bonusAttack;
                        e.bonusDefense += status.bonusDefense;
                        e.bonusSattack += status.bonusSattack;
                        e.bonusSdefense += status.bonusSdefense;
                        e.bonusMove += status.bonusMove;

                        e.portionHp += status.portionHp;
                        e.portionMp += status.portionMp;
                        e.portionAttack += status.portionAttack;
                        e.portionDefense += status.portionDefense;
                        e.portionSattack += status.portionSattack;
                        e.portionSdefense += status.portionSdefense;
                        e.portionMove += status.portionMove;
                    }
                }

                // Clamps each aggression entry to 0 to maxAgression, so 57 becomes 50 and -1
                // becomes 0.
                for (int x = 0; x < e.playerAgressions.Count; x++)
                {
                    if (e.playerAgressions[x] < 0)
                    {
                        e.playerAgressions[x] = 0;
                    }
                    if (e.playerAgressions[x] > maxAgression)
                    {
                        e.playerAgressions[x] = maxAgression;
                    }
                }
            }
            #endregion
            #region Menus and Action Reading
            // Rebuilds the lists the menus index into: battle items with quantity above zero,
            // battle techs owned by the acting player (only non-ultimate ones for Techs, only
            // ultimate ones for Special) and magicks for the player's level. DrawWindow applies
            // the same filters, so pos[0].Y and pos[2].Y name the same entry in both.
            if (battle_state == BattleState.player || battle_state == BattleState.Combo)
            {
                items = items.FindAll(i1 => i1.quantity > 0 && i1.for_battle == true);
                techs = techs.FindAll(t1 => t1.player == players[active_turn_slot].name);
                techs = techs.FindAll(t1 => t1.for_battle == true);
                if (last_menu == "Techs" || battle_menu_state == MenuState.techs)
                {
                    techs = techs.FindAll(t1 => t1.isUltimate == false);
                }
                if (last_menu == "Special" || battle_menu_state == MenuState.special)
                {
                    techs = techs.FindAll(t1 => t1.isUltimate == true);
                }
                // Magicks are limited first to those whose level_required is at or below the
                // acting player's level, then to battle ones.
                magicks = magicks.FindAll(m1 => m1.level_required <= players[active_turn_slot].level);
                for (int x = 0; x < magicks.Count; x++)
                    magicks = magicks.FindAll(m1 => m1.for_battle == true);
            }
            #endregion

            // The input cooldown never goes below 0, so checks for timer == 0 hold once it
            // expires.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;

            // When the scene timer drops below zero the action is over. In-use flags on techs,
            // magicks and enemy skills are cleared, charge returns to 100 and comboPhase to 0, the
            // message empties and rumble stops. Since 0 minus a frame's time is negative, this
            // reset also repeats on every idle frame.
            fight_scene_timer -= gametime.ElapsedGameTime.Milliseconds;
            if (fight_scene_timer < 0)
            {
                fight_scene_timer = 0;
                foreach (Tech t in techs)
                {
                    t.is_in_use = false;
                }
                foreach (Magick m in magicks)
                {
                    m.is_in_use = false;
                }
                foreach (Enemy e in enemies)
                {
                    foreach (EnemySkill s in e.skills)
                    {
                        s.is_in_use = false;
                    }
                }
                charge = 100;
                comboPhase = 0;
                soundTimer = 0;
                message = "";

                GamePad.SetVibration(pIndex, 0, 0);
            }
            #region Paralyze and KO check
            // Gauges, KO tallies and turn grants run only while no action scene is playing.
            if (fight_scene_timer == 0)
            {
                int koCount = 0;
                // Only fighting slots (below maxPlayers) are checked. Each is set to the Ready
                // animation every frame, which a KO overrides.
                foreach (Player p in players)
                {
                    if (p.party_slot < maxPlayers)
                    {
                        p.animation_handle = "Ready";
                        if (p.bad_status == "KO")
                        {
                            p.animation_handle = "KO";

                            koCount++;

                            // A wipe needs every fighter down: all members when the party has
                            // three or fewer, otherwise maxPlayers of them. With five members,
                            // three fighters KO end the battle regardless of the two reserves.
                            if (players.Count <= 3)
                            {
                                if (koCount == players.Count)
                                {
                                    battle_state = BattleState.end;
                                }
                            }
                            else
                            {
                                if (koCount == maxPlayers)
                                {
                                    battle_state = BattleState.end;
                                }
                            }
                        }
                        #region Player Turn Timer Logic

                        // Gauges fill only in transit, so a pending turn freezes everyone else's.
                        if (fight_scene_timer == 0 && battle_state == BattleState.transit && p.bad_status != "KO")
                        {
                            if (player_turn_timer[p.party_slot] < max_turn_timer)
                            {
                                // Gain per frame is move_speed + bonusMove + move_speed *
                                // portionMove. Speed 10, bonus 2 and portion 0.5 give 17, so the
                                // gauge passes 100 on the sixth frame (102).
                                player_turn_timer[p.party_slot] += p.move_speed + p.bonusMove + (p.move_speed * p.portionMove);
                            }
                            // On a full gauge the unit's per-turn status effects apply: bonusHp
                            // plus max_hp * portionHp is added to hp and shown as a counter. With
                            // max_hp 200, portionHp -0.1 and bonusHp 0, hp drops by 20 and a red
                            // -20 appears.
                            if (player_turn_timer[p.party_slot] >= max_turn_timer)
                            {
                                p.damage_header = 0;

                                // SP never exceeds 100, and this check runs as a turn begins.
                                if (p.sp > 100)
                                {
                                    p.sp = 100;
                                }

                                p.hp += p.bonusHp + (int)(p.max_hp * p.portionHp);
                                // The same amount is recomputed after hp is applied so the counter
                                // shows the change itself, not the new total.
                                int hp = p.bonusHp + (int)(p.max_hp * p.portionHp);

                                if (hp > 0) { counters.Add(new Counter(hp + "", GetScreenPosition(device, camera, p.battle_pos), colorHeal, new Vector2(0, -2), counterLife)); }
                                if (hp < 0) { counters.Add(new Counter(hp + "", GetScreenPosition(device, camera, p.battle_pos), colorDamage, new Vector2(0, -2), counterLife)); }

                                // Ticking damage can knock the unit out. Its gauge is cleared so
                                // it does not act this round.
                                if (p.hp < 0)
                                {
                                    p.hp = 0;
                                    p.bad_status = "KO";
                                    player_turn_timer[p.party_slot] = 0;
                                }
                                // HP may exceed max_hp by the supportHp share: max_hp 200 with
                                // supportHp 0.25 caps hp at 250.
                                if (p.hp > (p.max_hp + (p.max_hp * p.supportHp)))
                                {
                                    p.hp = p.max_hp + (int)(p.max_hp * p.supportHp);
                                }

                                // AP changes follow the HP rule, with the counter drawn 32 px
                                // lower so the two numbers do not overlap. The floor is 0 and the
                                // cap is max_mp plus its supportMp share.
                                p.mp += p.bonusMp + (int)(p.max_mp * p.portionMp);
                                int mp = p.bonusMp + (int)(p.max_mp * p.portionMp);
                                if (mp > 0) { counters.Add(new Counter(mp + "", GetScreenPosition(device, camera, p.battle_pos) + new Vector2(0, 32), colorMpHeal, new Vector2(0, -2), counterLife)); }
                                if (mp < 0) { counters.Add(new Counter(mp + "", GetScreenPosition(device, camera, p.battle_pos) + new Vector2(0, 32), colorMpDamage, new Vector2(0, -2), counterLife)); }
                               
                                if (p.mp < 0)
                                {
                                    p.mp = 0;
                                }
                                if (p.mp > (p.max_mp + (p.max_mp * p.supportMp)))
                                {
                                    p.mp = p.max_mp + (int)(p.max_mp * p.supportMp);
                                }
                                // Any visible change plays Hit and starts a one-second scene,
                                // which pauses the gauges until it ends.
                                if (hp != 0 || mp != 0)
                                {
                                    p.animation_handle = "Hit";
                                    fight_scene_timer = 1000;
                                }
                            }

                            #endregion

                            // Turn grant. It runs inside the loop over the unit's statuses and is
                            // keyed on the status named Paralyze. When that status is active, the
                            // unit acts on a roll of 0, 1 or 2 from Next(4) (three in four) and
                            // otherwise loses its gauge. When the status is present but inactive,
                            // the turn is granted outright.
                            if (player_turn_timer[p.party_slot] >= max_turn_timer)
                            {
                                foreach (StatusEffect status in p.statuses)
                                {
                                    if (status.isInUse && status.name == "Paralyze")
                                    {
                                        Random r = new Random();
                                        int choice = r.Next(4);

                                        if (choice < 3)
                                        {
                                            // Starting a turn sets defend to 1, which ends the 2
                                            // set by Guard. The menu opens on its first row with a
                                            // 300 ms input cooldown.
                                            p.defend = 1;
                                            battle_state = BattleState.player;
                                            active_turn_slot = p.party_slot;
                                            battle_menu_state = MenuState.main;
                                            last_menu = "Main";
                                            pos[0].Y = 0;
                                            timer = 300;
                                        }
                                        else
                                        {
                                            // A failed roll empties the gauge, so the paralysed
                                            // unit waits a full refill before its next chance.
                                            player_turn_timer[p.party_slot] = 0;
                                        }
                                    }
                                    else if (!status.isInUse && status.name == "Paralyze")
                                    {
                                        p.defend = 1;
                                        battle_state = BattleState.player;
                                        active_turn_slot = p.party_slot;
                                        battle_menu_state = MenuState.main;
                                        last_menu = "Main";
                                        pos[0].Y = 0;
                                        timer = 300;
                                    }
                                }
                            }
                        }
                    }
                }

                // A win needs every enemy in the list KO; kCount is compared with the whole list.
                int kCount = 0;
                foreach (Enemy e in enemies)
                {
                    e.animation_handle = "Ready";
                    if (e.bad_status == "KO")
                    {
                        e.animation_handle = "KO";

                        kCount++;

                        if (kCount == enemies.Count)
                        {
                            battle_state = BattleState.win;
                        }
                    }
                    #region Enemy Turn Timer Logic (ATB System :3)
                    if (fight_scene_timer == 0 && battle_state == BattleState.transit && e.bad_status != "KO")
                    {
                        if (enemy_turn_timer[e.party_slot] < max_turn_timer)
                        {
                            // Enemy gain is move_speed + bonusMove + movement_speed * portionMove,
                            // taken from the enemy's own fields.
                            enemy_turn_timer[e.party_slot] += e.move_speed + e.bonusMove + (e.movement_speed * e.portionMove);
                        }
                        if (enemy_turn_timer[e.party_slot] >= max_turn_timer)
                        {
                            e.damage_header = 0;

                            // Enemies get the same per-turn HP and AP effects as players, but
                            // capped at plain max_hp and max_mp with no support share.
                            e.hp += e.bonusHp + (int)(e.max_hp * e.portionHp);
                            int hp = e.bonusHp + (int)(e.max_hp * e.portionHp);

                            if (hp > 0) { counters.Add(new Counter(hp + "", GetScreenPosition(device, camera, e.battle_pos), colorHeal, new Vector2(0, -2), counterLife)); }
                            if (hp < 0) { counters.Add(new Counter(hp + "", GetScreenPosition(device, camera, e.battle_pos), colorDamage, new Vector2(0, -2), counterLife)); }

                            if (e.hp < 0)
                            {
                                e.hp = 0;
                                e.bad_status = "KO";
                                enemy_turn_timer[e.party_slot] = 0;
                            }
                            if (e.hp > e.max_hp)
                            {
                                e.hp = e.max_hp;
                            }

                            e.mp += e.bonusMp + (int)(e.max_mp * e.portionMp);
                            int mp = e.bonusMp + (int)(e.max_mp * e.portionMp);
                            if (mp > 0) { counters.Add(new Counter(mp + "", GetScreenPosition(device, camera, e.battle_pos) + new Vector2(0, 32), colorMpHeal, new Vector2(0, -2), counterLife)); }
                            if (mp < 0) { counters.Add(new Counter(mp + "", GetScreenPosition(device, camera, e.battle_pos) + new Vector2(0, 32), colorMpDamage, new Vector2(0, -2), counterLife)); }

                            if (e.mp < 0)
                            {
                                e.mp = 0;
                            }
                            if (e.mp > e.max_mp)
                            {
                                e.mp = e.max_mp;
                            }
                            if (hp != 0 || mp != 0)
                            {
                                e.animation_handle = "Hit";
                                fight_scene_timer = 1000;
                            }
                        }
                        #endregion

                        // Enemy turn grant uses the same three-in-four rule under an active
                        // Paralyze. It only switches state and slot; the AI block below picks the
                        // move.
                        if (enemy_turn_timer[e.party_slot] >= max_turn_timer)
                        {
                            foreach (StatusEffect status in e.statuses)
                            {
                                if (status.isInUse && status.name == "Paralyze")
                                {
                                    Random r = new Random();
                                    int choice = r.Next(4);

                                    if (choice < 3)
                                    {
                                        battle_state = BattleState.enemy;
                                        active_turn_slot = e.party_slot;
                                        last_menu = "Main";
                                    }
                                    else
                                    {
                                        enemy_turn_timer[e.party_slot] = 0;
                                    }
                                }
                                else if (!status.isInUse && status.name == "Paralyze")
                                {
                                    battle_state = BattleState.enemy;
                                    active_turn_slot = e.party_slot;
                                    last_menu = "Main";
                                }
                            }
                        }
                    }
                }

            }
            #endregion

            // Player turn: statuses tick once, then menu input is read while the cooldown is 0.
            if (battle_state == BattleState.player)
            {
                if (!statusDone)
                {
                    statusDone = true;
                    // Each in-use status loses a turn and ends at 0. numTurns 2 lasts through two
                    // turns; a status already at 0 ends at once; a negative count is never
                    // decremented and stays in use.
                    foreach (StatusEffect status in players[active_turn_slot].statuses)
                    {
                        if (status.isInUse)
                        {
                            if (status.numTurns > 0)
                                status.numTurns--;
                            if (status.numTurns == 0)
                                status.isInUse = false;
                        }
                    }
                }

                if (timer == 0)
                {
                    // Down moves the cursor and clamps it to the current page: six main rows (0
                    // Fight to 5 Flee), two target rows, or the last index of the item, tech or
                    // magick list.
                    if (keyboardState.IsKeyDown(Keys.Down) || gamePadState.DPad.Down == ButtonState.Pressed || gamePadState.ThumbSticks.Left.Y < -0.5f)
                    {
                        pos[layer].Y++;

                        timer = 150;

                        if (battle_menu_state == MenuState.main)
                        {
                            if (pos[layer].Y > 5)
                            {
                                pos[layer].Y = 5;
                            }
                        }
                        if (battle_menu_state == MenuState.target_select)
                        {
                            // A self-effect tech pins the row to the party (Y = 1).
                            if (last_menu == "Techs" || last_menu == "Special")
                            {
                                if (techs[(int)pos[2].Y].selfEffect == true)
                                {
                                    pos[0].Y = 1;
                                }
                            }
                            if (pos[layer].Y > 1)
                            {
                                pos[layer].Y = 1;
                            }
                        }
                        if (battle_menu_state == MenuState.items)
                        {
                            if (pos[layer].Y > (items.Count - 1))
                            {
                                pos[layer].Y = (items.Count - 1);
                            }
                        }
                        if (battle_menu_state == MenuState.techs || battle_menu_state == MenuState.special)
                        {
                            if (techs.Count > 0)
                            {
                                if (pos[layer].Y > (techs.Count - 1))
                                {
                                    pos[layer].Y = (techs.Count - 1);
                                }
                            }
                            else
                            {
                                // With no techs the cursor is held at 0.
                                pos[layer].Y = 0;
                            }
                        }
                        if (battle_menu_state == MenuState.magicks)
                        {
                            if (pos[layer].Y > (magicks.Count - 1))
                            {
                                pos[layer].Y = (magicks.Count - 1);
                            }
                        }

                    }
                    // Up stops at 0. During target selection it also wraps an out-of-range target
                    // back to 0 and skips KO enemies.
                    if (keyboardState.IsKeyDown(Keys.Up) || gamePadState.DPad.Up == ButtonState.Pressed || gamePadState.ThumbSticks.Left.Y > 0.5f)
                    {
                        pos[layer].Y--;

                        timer = 150;

                        if (pos[layer].Y < 0)
                        {
                            pos[layer].Y = 0;
                        }
                        if (battle_menu_state == MenuState.target_select && battle_state == BattleState.player)
                        {
                            if (last_menu == "Techs" || last_menu == "Special")
                            {
                                if (techs[(int)pos[2].Y].selfEffect == true)
                                {
                                    pos[0].Y = 1;
                                }
                            }
                            // On the party row GetCurrentMaxPlayers limits targets to fighting
                            // slots, so a five-member party offers 3.
                            if (pos[0].Y == 1 && pos[0].X >= GetCurrentMaxPlayers(players, maxPlayers))
                            {
                                pos[0].X = 0;
                            }
                            if (pos[0].Y == 0)
                            {
                                if (pos[0].X >= enemies.Count)
                                {
                                    pos[0].X = 0;
                                }

                                // Advances to the next living enemy and wraps from the end to 0.
                                // With enemies 0 and 1 KO out of three, X lands on 2.
                                while (enemies[(int)pos[0].X].bad_status == "KO")
                                {
                                    pos[0].X++;
                                    if (pos[0].X >= enemies.Count)
                                    {
                                        pos[0].X = 0;
                                    }
                                }
                            }
                        }
                    }
                    // Right moves to the next target with the same wrap and KO skip.
                    if (keyboardState.IsKeyDown(Keys.Right) || gamePadState.DPad.Right == ButtonState.Pressed || gamePadState.ThumbSticks.Left.X > 0.5f)
                    {
                        pos[layer].X++;

                        timer = 150;

                        if (battle_menu_state == MenuState.target_select && battle_state == BattleState.player)
                        {
                            if (last_menu == "Techs" || last_menu == "Special")
                            {
                                // For a self-effect tech the increment is undone, so X stays on
                                // the caster.
                                if (techs[(int)pos[2].Y].selfEffect == true)
                                {
                                    pos[0].X--;
                                }
                            }
                            if (pos[0].Y == 1 && pos[0].X >= GetCurrentMaxPlayers(players, maxPlayers))
                            {
                                pos[0].X = 0;
                            }
                            if (pos[0].Y == 0)
                            {
                                if (pos[0].X >= enemies.Count)
                                {
                                    pos[0].X = 0;
                                }

                                while (enemies[(int)pos[0].X].bad_status == "KO")
                                {
                                    pos[0].X++;
                                    if (pos[0].X >= enemies.Count)
                                    {
                                        pos[0].X = 0;
                                    }
                                }
                            }
                        }
                    }
                    if (keyboardState.IsKeyDown(Keys.Left) || gamePadState.DPad.Left == ButtonState.Pressed || gamePadState.ThumbSticks.Left.X < -0.5f)
                    {
                        pos[layer].X--;

                        timer = 150;

                        // For self-effect techs the decrement is cancelled. Otherwise X stops at 0
                        // rather than wrapping.
                        if (battle_menu_state == MenuState.target_select && battle_state == BattleState.player)
                        {
                            if (last_menu == "Techs" || last_menu == "Special")
                            {
                                if (techs[(int)pos[2].Y].selfEffect == true)
                                {
                                    pos[0].X++;
                                }
                            }
                        }

                        if (pos[layer].X < 0)
                        {
                            pos[layer].X = 0;
                        }
                    }

                    // Back (Backspace or the B button) returns from any page to the main menu with
                    // the cursor at the top.
                    if (keyboardState.IsKeyDown(Keys.Back) || gamePadState.Buttons.B == ButtonState.Pressed)
                    {
                        last_menu = "Main";
                        battle_menu_state = MenuState.main;
                        pos[0].Y = 0;
                        pos[0].X = 0;
                        timer = 300;
                    }
                    // Confirm. Pages are checked in order: target_select first, then items, techs
                    // and special, and main last. Each branch that changes page reloads timer, and
                    // the main branch needs timer == 0, so one press cannot cascade through
                    // several pages in one frame.
                    if (keyboardState.IsKeyDown(Keys.Enter) || gamePadState.Buttons.A == ButtonState.Pressed)
                    {
                        if (battle_menu_state == MenuState.target_select)
                        {
                            // Acts only when the chosen index exists in the chosen row.
                            if ((pos[0].Y == 1 && pos[0].X < players.Count) || (pos[0].Y == 0 && pos[0].X < enemies.Count))
                            {
                                if (fight_scene_timer == 0)
                                {
                                    // Tech or Special: picks the caster and target animations
                                    // (Helped for usage 1, Hit otherwise), starts the tech's
                                    // scene_time, marks it in use for drawing and enters Combo in
                                    // the mode named by buttonComboType. No cost is paid and no
                                    // effect applied yet; that happens once the scene drops to
                                    // 1000 ms or less.
                                    if (last_menu == "Techs" || last_menu == "Special")
                                    {
                                        // isMagick selects the caster's Magick animation instead
                                        // of Tech.
                                        if (techs[(int)pos[2].Y].isMagick == false)
                                        {
                                            players[active_turn_slot].animation_handle = "Tech";
                                        }
                                        if (techs[(int)pos[2].Y].isMagick == true)
                                        {
                                            players[active_turn_slot].animation_handle = "Magick";
                                        }
                                        string aniHandle = "Hit";
                                        if (techs[(int)pos[2].Y].usage == 0)
                                        {
                                            aniHandle = "Hit";
                                        }
                                        if (techs[(int)pos[2].Y].usage == 1)
                                        {
                                            aniHandle = "Helped";
                                        }
                                        if (pos[0].Y == 1)
                                        {
                                            // Single-target techs skip KO party members. Area
                                            // techs animate every living fighting slot.
                                            if (techs[(int)pos[2].Y].areaEffect == false && players[(int)pos[0].X].bad_status != "KO")
                                            {
                                                players[(int)pos[0].X].animation_handle = aniHandle;
                                                players[(int)pos[0].X].attack_timer = 500;
                                            }
                                            if (techs[(int)pos[2].Y].areaEffect == true)
                                            {
                                                foreach (Player target in players)
                                                {
                                                    if (target.party_slot < maxPlayers && target.bad_status != "KO")
                                                    {
                                                        target.animation_handle = aniHandle;
                                                        target.attack_timer = 500;
                                                    }
                                                }
                                            }
                                        }
                                        if (pos[0].Y == 0)
                                        {
                                            if (techs[(int)pos[2].Y].areaEffect == false)
                                            {
                                                enemies[(int)pos[0].X].animation_handle = aniHandle;
                                                enemies[(int)pos[0].X].attack_timer = 500;
                                            }
                                            if (techs[(int)pos[2].Y].areaEffect == true)
                                            {
                                                foreach (Enemy target in enemies)
                                                {
                                                    // For area techs on enemies, hp above 0 decides who
                                                    // reacts.
                                                    if (target.hp > 0)
                                                    {
                                                        target.animation_handle = aniHandle;
                                                        target.attack_timer = 500;
                                                    }
                                                }
                                            }
                                        }
                                        // The tech's scene length sets how long input lasts. Input
                                        // is read while fight_scene_timer is above 1000, so a
                                        // scene_time of 4000 gives about three seconds of input.
                                        fight_scene_timer = techs[(int)pos[2].Y].scene_time;
                                        techs[(int)pos[2].Y].is_in_use = true;
                                        #region Combo Menu Stuff
                                        battle_state = BattleState.Combo;
                                        if (techs[(int)pos[2].Y].buttonComboType == 1)
                                        {
                                            battle_menu_state = MenuState.ButtonMash;
                                        }
                                        if (techs[(int)pos[2].Y].buttonComboType == 2)
                                        {
                                            battle_menu_state = MenuState.ButtonCombo;
                                        }
                                        if (techs[(int)pos[2].Y].buttonComboType == 3)
                                        {
                                            battle_menu_state = MenuState.ButtonAlternate;
                                        }
                                        if (techs[(int)pos[2].Y].buttonComboType == 4)
                                        {
                                            battle_menu_state = MenuState.StickSwirl;
                                        }
                                        #endregion
                                        // The attack sound plays once on confirm. ButtonMash,
                                        // ButtonAlternate and ButtonCombo replay it during input.
                                        sound.PlaySfx(techs[(int)pos[2].Y].attack_sound);
                                    }

                                    // Item: the target animation follows the sign of change_hp or
                                    // change_mp (any negative gives Hit, a positive one Helped). A
                                    // KO party member is a valid target only for an item that
                                    // cures KO.
                                    if (last_menu == "Items")
                                    {
                                        if (pos[0].Y == 1)
                                        {
                                            if (players[(int)pos[0].X].bad_status != "KO" || items[(int)pos[2].Y].status_cure == "KO")
                                            {
                                                if (items[(int)pos[2].Y].change_hp < 0 || items[(int)pos[2].Y].change_mp < 0)
                                                {
                                                    players[(int)pos[0].X].animation_handle = "Hit";
                                                }
                                                else if (items[(int)pos[2].Y].change_hp > 0 || items[(int)pos[2].Y].change_mp > 0)
                                                {
                                                    players[(int)pos[0].X].animation_handle = "Helped";
                                                }
                                                else
                                                {
                                                    players[(int)pos[0].X].animation_handle = "Hit";
                                                }
                                                players[(int)pos[0].X].attack_timer = 500;
                                            }
                                        }
                                        if (pos[0].Y == 0)
                                        {
                                            if (items[(int)pos[2].Y].change_hp < 0 || items[(int)pos[2].Y].change_mp < 0)
                                            {
                                                enemies[(int)pos[0].X].animation_handle = "Hit";
                                            }
                                            else if (items[(int)pos[2].Y].change_hp > 0 || items[(int)pos[2].Y].change_mp > 0)
                                            {
                                                enemies[(int)pos[0].X].animation_handle = "Helped";
                                            }
                                            else
                                            {
                                                enemies[(int)pos[0].X].animation_handle = "Hit";
                                            }
                                            enemies[(int)pos[0].X].attack_timer = 500;
                                        }

                                        fight_scene_timer = 1000;
                                        #region Combo Menu For Items

                                        battle_menu_state = MenuState.main;
                                        // Using an item gives the user 1 SP, capped at 100.
                                        players[active_turn_slot].sp++;
                                        if (players[active_turn_slot].sp > 100)
                                        {
                                            players[active_turn_slot].sp = 100;
                                        }
                                        // Items always end up with a 4000 ms scene in ButtonMash,
                                        // giving about three seconds of mashing A before
                                        // resolution.
                                        fight_scene_timer = 4000;
                                        battle_state = BattleState.Combo;

                                        battle_menu_state = MenuState.ButtonMash;

                                        #endregion
                                    }

                                    // Plain Fight resolves at once. Player.Attack returns the
                                    // damage shown in the counter. The attacker gains 2 SP (capped
                                    // at 100), and the target enemy's aggression toward the
                                    // attacker rises by 2.
                                    if (last_menu == "Main")
                                    {
                                        if (pos[0].Y == 0)
                                        {
                                            if (enemies[(int)pos[0].X].bad_status != "KO")
                                            {
                                                players[active_turn_slot].animation_handle = "Fight";
                                                // Resetting the Fight animation makes it start from
                                                // its first frame on every attack.
                                                players[active_turn_slot].animations[players[active_turn_slot].animation_handle].Reset();

                                                enemies[(int)pos[0].X].animation_handle = "Hit";
                                                enemies[(int)pos[0].X].attack_timer = 500;

                                                fight_scene_timer = 1000;

                                                int damage = players[active_turn_slot].Attack
                                                (active_turn_slot, pos[0].Y, pos[0].X, ref enemies, ref players);

                                                counters.Add(new Counter(damage + "", GetScreenPosition(device, camera, enemies[(int)pos[0].X].battle_pos), colorDamage, new Vector2(0, -2), counterLife));

                                                players[active_turn_slot].sp += 2;
                                                if (players[active_turn_slot].sp > 100)
                                                {
                                                    players[active_turn_slot].sp = 100;
                                                }
                                                sound.PlaySfx(players[active_turn_slot].attack_sound);

                                                enemies[(int)pos[0].X].playerAgressions[active_turn_slot] += 2;
                                            }
                                        }

                                        // Attacking a party member uses the same Attack call with
                                        // row 1 and gives the same 2 SP.
                                        if (pos[0].Y == 1)
                                        {
                                            if (players[(int)pos[0].X].bad_status != "KO")
                                            {
                                                players[active_turn_slot].animation_handle = "Fight";
                                                players[(int)pos[0].X].animation_handle = "Hit";
                                                players[active_turn_slot].animations[players[active_turn_slot].animation_handle].Reset();
                                                players[(int)pos[0].X].attack_timer = 500;

                                                fight_scene_timer = 1000;

                                                int damage = players[active_turn_slot].Attack(active_turn_slot, pos[0].Y, pos[0].X, ref enemies, ref players);
                                                counters.Add(new Counter(damage + "", GetScreenPosition(device, camera, players[(int)pos[0].X].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                                sound.PlaySfx(players[active_turn_slot].attack_sound);

                                                players[active_turn_slot].sp += 2;
                                                if (players[active_turn_slot].sp > 100)
                                                {
                                                    players[active_turn_slot].sp = 100;
                                                }
                                            }
                                        }
                                        // Fight goes straight back to transit with no Combo phase.
                                        battle_state = BattleState.transit;

                                        battle_menu_state = MenuState.main;
                                    }

                                    // The acting player's gauge empties for every confirmed
                                    // action, including ones that entered Combo.
                                    player_turn_timer[active_turn_slot] = 0;

                                    // The 200 ms cooldown also keeps the main-menu check at the
                                    // end of this block from firing on the same press.
                                    timer = 200;
                                }
                            }
                        }
                        // Choosing an item stores its index in pos[2].Y. Target selection then
                        // opens on the enemy row if change_hp is negative, otherwise on the party
                        // row.
                        if (battle_menu_state == MenuState.items)
                        {
                            if (pos[0].Y <= (items.Count - 1))
                            {
                                battle_menu_state = MenuState.target_select;
                                last_menu = "Items";
                                pos[2].Y = pos[0].Y;
                                if (items[(int)pos[0].Y].change_hp < 0)
                                {
                                    pos[0].Y = 0;
                                }
                                else
                                {
                                    pos[0].Y = 1;
                                }
                                pos[0].X = 0;
                                timer = 400;
                            }
                        }
                        if (battle_menu_state == MenuState.techs)
                        {
                            if (techs.Count > 0)
                            {
                                // Techs are paid from AP (mp) and Special from SP; both compare
                                // against sp_consumption and block the selection when the player
                                // is short. The tech's usage becomes the starting row (0 enemies,
                                // 1 party).
                                if (players[active_turn_slot].mp >= techs[(int)pos[0].Y].sp_consumption)
                                {
                                    battle_menu_state = MenuState.target_select;
                                    last_menu = "Techs";
                                    pos[2].Y = pos[0].Y;
                                    pos[0].Y = techs[(int)pos[2].Y].usage;
                                    pos[0].X = 0;
                                    if (techs[(int)pos[2].Y].selfEffect == true)
                                    {
                                        // Self-effect techs start on the caster's own slot.
                                        pos[0].X = active_turn_slot;
                                    }
                                    timer = 400;
                                }
                            }
                        }
                        if (battle_menu_state == MenuState.special)
                        {
                            if (techs.Count > 0)
                            {
                                if (players[active_turn_slot].sp >= techs[(int)pos[0].Y].sp_consumption)
                                {
                                    battle_menu_state = MenuState.target_select;
                                    last_menu = "Special";
                                    pos[2].Y = pos[0].Y;
                                    pos[0].Y = techs[(int)pos[2].Y].usage;
                                    pos[0].X = 0;
                                    if (techs[(int)pos[2].Y].selfEffect == true)
                                    {
                                        pos[0].X = active_turn_slot;
                                    }
                                    timer = 400;
                                }
                            }
                        }

                        // Main menu rows: 0 Fight opens target selection, 1 Items, 2 Techs, 3
                        // Special, 4 Guard and 5 Flee. The cursor then returns to the top.
                        if (timer == 0 && battle_menu_state == MenuState.main)
                        {
                            if (pos[0].Y == 0)
                            {
                                battle_menu_state = MenuState.target_select;
                                last_menu = "Main";
                                pos[0].X = 0;
                                pos[0].Y = 0;
                            }
                            if (pos[0].Y == 1)
                            {
                                battle_menu_state = MenuState.items;
                            }
                            if (pos[0].Y == 2)
                            {
                                battle_menu_state = MenuState.techs;
                            }
                            if (pos[0].Y == 3)
                            {
                                battle_menu_state = MenuState.special;
                            }
                            // Guard doubles defend until the next turn start, lowers every enemy's
                            // aggression toward this player by 1 and ends the turn at once.
                            if (pos[0].Y == 4)
                            {
                                players[active_turn_slot].defend = 2;
                                battle_state = BattleState.transit;
                                player_turn_timer[active_turn_slot] = 0;
                                battle_menu_state = MenuState.main;

                                foreach (var ene in enemies)
                                {
                                    ene.playerAgressions[active_turn_slot]--;
                                }
                            }
                            // Flee switches straight to the results phase. In a boss fight this
                            // row does nothing besides resetting the cursor.
                            if (pos[0].Y == 5 && non_escapable == false)
                            {
                                battle_state = BattleState.run;
                            }
                            pos[0].Y = 0;
                            pos[0].X = 0;
                            timer = 400;

                        }
                    }
                }
            }

            // Combo: scores input and moves the camera while the scene plays.
            if (battle_state == BattleState.Combo)
            {
                if (timer == 0)
                {
                    // Input counts only while more than 1000 ms remain; the last second belongs to
                    // resolution.
                    if (fight_scene_timer > 1000)
                    {
                        if (last_menu == "Techs" || last_menu == "Special")
                        {
                            // ButtonMash: each fresh press of the tech's first combo button adds 2
                            // to charge, so 50 presses take it from 100 to the 200 cap.
                            if (battle_menu_state == MenuState.ButtonMash)
                            {
                                soundTimer += gametime.ElapsedGameTime.Milliseconds;
                                if (soundTimer >= 1000)
                                {
                                    soundTimer = 0;
                                    sound.PlaySfx(techs[(int)pos[2].Y].attack_sound);
                                }
                                if (!comboButtonPressed)
                                {
                                    // A button name is looked up in controller.windowsConfig for
                                    // the key and in controller.config for the pad button, so
                                    // either device counts.
                                    if (keyboardState.IsKeyDown(
                                        controller.windowsConfig[techs[(int)pos[2].Y].buttonCombos[0]]) ||
                                        gamePadState.IsButtonDown(controller.config[techs[(int)pos[2].Y].buttonCombos[0]]))
                                    {
                                        charge += 2;
                                        comboButtonPressed = true;
                                    }
                                }
                                // Release needs both the key and the pad button up before the next
                                // press scores.
                                if (comboButtonPressed 
                                    && keyboardState.IsKeyUp(controller.windowsConfig[techs[(int)pos[2].Y].buttonCombos[0]]) 
                                    && gamePadState.IsButtonUp(controller.config[techs[(int)pos[2].Y].buttonCombos[0]]))
                                {
                                    comboButtonPressed = false;
                                }
                            }
                            // ButtonCombo: the buttons are pressed in sequence. A correct press
                            // advances comboPhase and adds 15. Any other key or face button steps
                            // back a phase and costs 20. A clean four-button sequence adds 60,
                            // taking 100 to 160. After the last button, input is ignored.
                            if (battle_menu_state == MenuState.ButtonCombo && (comboPhase < techs[(int)pos[2].Y].buttonCombos.Length))
                            {
                                if (!comboButtonPressed)
                                {
                                    if (keyboardState.IsKeyDown(
                                        controller.windowsConfig[techs[(int)pos[2].Y].buttonCombos[comboPhase]]) ||
                                        gamePadState.IsButtonDown(controller.config[techs[(int)pos[2].Y].buttonCombos[comboPhase]]))
                                    {
                                        comboButtonPressed = true;
                                        comboPhase++;
                                        charge += 15;
                                        sound.PlaySfx(techs[(int)pos[2].Y].attack_sound);
                                    }
                                    else if (keyboardState.GetPressedKeys().Length > 0 ||
                                        gamePadState.IsButtonDown(controller.config["A"]) ||
                                        gamePadState.IsButtonDown(controller.config["B"]) ||
                                        gamePadState.IsButtonDown(controller.config["X"]) ||
                                        gamePadState.IsButtonDown(controller.config["Y"]))
                                    {
                                        comboButtonPressed = true;
                                        comboPhase--;
                                        charge -= 20;
                                    }
                                }
                                // Release waits until no key and none of A, B, X or Y is down.
                                if (comboButtonPressed
                                    && keyboardState.GetPressedKeys().Length <= 0 &&
                                        gamePadState.IsButtonUp(controller.config["A"]) &&
                                        gamePadState.IsButtonUp(controller.config["B"]) &&
                                        gamePadState.IsButtonUp(controller.config["X"]) &&
                                        gamePadState.IsButtonUp(controller.config["Y"]))
                                {
                                    comboButtonPressed = false;
                                }
                            }
                            // ButtonAlternate: the listed buttons are pressed in turn, wrapping to
                            // the first after the last. A correct press adds 3 and a wrong one
                            // costs 5.
                            if (battle_menu_state == MenuState.ButtonAlternate)
                            {
                                soundTimer += gametime.ElapsedGameTime.Milliseconds;
                                if (soundTimer >= 1000)
                                {
                                    soundTimer = 0;
                                    sound.PlaySfx(techs[(int)pos[2].Y].attack_sound);
                                }
                                if (!comboButtonPressed)
                                {
                                    if (keyboardState.IsKeyDown(
                                        controller.windowsConfig[techs[(int)pos[2].Y].buttonCombos[comboPhase]]) ||
                                        gamePadState.IsButtonDown(controller.config[techs[(int)pos[2].Y].buttonCombos[comboPhase]]))
                                    {
                                        comboButtonPressed = true;
                                        comboPhase++;
                                        if (comboPhase > (techs[(int)pos[2].Y].buttonCombos.Length - 1))
                                        {
                                            comboPhase = 0;
                                        }
                                        charge += 3;
                                    }
                                    else if (keyboardState.GetPressedKeys().Length > 0 ||
                                        gamePadState.IsButtonDown(controller.config["A"]) ||
                                        gamePadState.IsButtonDown(controller.config["B"]) ||
                                        gamePadState.IsButtonDown(controller.config["X"]) ||
                                        gamePadState.IsButtonDown(controller.config["Y"]))
                                    {
                                        comboButtonPressed = true;
                                        charge -= 5;
                                    }
                                }
                                if (comboButtonPressed
                                    && keyboardState.GetPressedKeys().Length <= 0 &&
                                        gamePadState.IsButtonUp(controller.config["A"]) &&
                                        gamePadState.IsButtonUp(controller.config["B"]) &&
                                        gamePadState.IsButtonUp(controller.config["X"]) &&
                                        gamePadState.IsButtonUp(controller.config["Y"]))
                                {
                                    comboButtonPressed = false;
                                }
                            }

                            // Keeps charge within 0 to 200 and comboPhase within 0 to the sequence
                            // length, since the wrong-press penalties can push them out.
                            if (charge > 200)
                            {
                                charge = 200;
                            }
                            if (charge <= 0)
                            {
                                charge = 0;
                            }
                            if (comboPhase >= techs[(int)pos[2].Y].buttonCombos.Length)
                            {
                                comboPhase = techs[(int)pos[2].Y].buttonCombos.Length;
                            }
                            if (comboPhase <= 0)
                            {
                                comboPhase = 0;
                            }
                        }
                        // Items: each fresh press of A adds 2.
                        if (last_menu == "Items")
                        {
                            if (battle_menu_state == MenuState.ButtonMash)
                            {
                                if (!comboButtonPressed)
                                {
                                    if (keyboardState.IsKeyDown(controller.windowsConfig["A"]) ||
                                        gamePadState.IsButtonDown(controller.config["A"]))
                                    {
                                        charge += 2;
                                        comboButtonPressed = true;
                                    }
                                }
                                if (comboButtonPressed && keyboardState.IsKeyUp(controller.windowsConfig["A"])
                                    && gamePadState.IsButtonUp(controller.config["A"]))
                                {
                                    comboButtonPressed = false;
                                }
                            }

                            if (charge > 200)
                            {
                                charge = 200;
                            }
                            if (charge <= 0)
                            {
                                charge = 0;
                            }
                        }
                        // Rumble is set to full on each frame of the input window and stops when
                        // the scene timer runs out.
                        GamePad.SetVibration(pIndex, 0, 0);
                        GamePad.SetVibration(pIndex, 1, 1);
                    }
                }
                // Tech camera for ButtonMash: close on the target while more than 1100 ms remain,
                // then back to the battle view.
                if (last_menu == "Techs" || last_menu == "Special")
                {
                    if (battle_menu_state == MenuState.ButtonMash)
                    {
                        if (pos[0].Y == 0)
                        {
                            if (fight_scene_timer > 1100)
                            {
                                // Height is 80 plus 80 / (maxSceneTime in seconds) for each whole
                                // second left, because fight_scene_timer / 1000 is integer
                                // division. With maxSceneTime 4000 and 3500 ms left, the height is
                                // 80 + 20 * 3 = 140, falling in steps as the seconds pass.
                                camera_pos = enemies[(int)pos[0].X].battle_pos + new Vector3(0, 80 + (80 / ((float)techs[(int)pos[2].Y].maxSceneTime / 1000f)) * (fight_scene_timer / 1000), 128 + (128 / (techs[(int)pos[2].Y].maxSceneTime / 1000)) * (fight_scene_timer / 1000));
                                ground_pos = enemies[(int)pos[0].X].battle_pos + new Vector3(0, 0, 0);
                            }
                            else
                            {
                                camera_pos = camera.GetBattleCamera(battleMap);
                                ground_pos = camera.GetBattleGround(battleMap);
                            }
                        }
                        else
                        {
                            if (fight_scene_timer > 1100)
                            {
                                camera_pos = players[(int)pos[0].X].battle_pos + new Vector3(0, 80 + ((80 / ((float)techs[(int)pos[2].Y].maxSceneTime / 1000f)) * (fight_scene_timer / 1000)), 128 + (128 / (techs[(int)pos[2].Y].maxSceneTime / 1000)) * (fight_scene_timer / 1000));
                                ground_pos = players[(int)pos[0].X].battle_pos + new Vector3(0, 0, 0);
                            }
                            else
                            {
                                camera_pos = camera.GetBattleCamera(battleMap);
                                ground_pos = camera.GetBattleGround(battleMap);
                            }
                        }
                    }
                    // The ButtonCombo camera leans toward the last button pressed: Y and A shift
                    // depth by -64 and +64, and X and B shift sideways by -64 and +64. After a B
                    // the offset from the target is (64, 160, 256).
                    if (battle_menu_state == MenuState.ButtonCombo)
                    {
                        int x = 0;
                        int y = 0;
                        int lastPhase = comboPhase - 1;
                        if (lastPhase >= 0)
                        {
                            if (techs[(int)pos[2].Y].buttonCombos[lastPhase] == "Y")
                            {
                                y = -64;
                            }
                            if (techs[(int)pos[2].Y].buttonCombos[lastPhase] == "A")
                            {
                                y = 64;
                            }
                            if (techs[(int)pos[2].Y].buttonCombos[lastPhase] == "X")
                            {
                                x = -64;
                            }
                            if (techs[(int)pos[2].Y].buttonCombos[lastPhase] == "B")
                            {
                                x = 64;
                            }
                            
                        }
                        if (pos[0].Y == 0)
                        {
                            if (fight_scene_timer > 1100)
                            {
                                camera_pos = enemies[(int)pos[0].X].battle_pos + new Vector3(x, 160, 256 + y);
                                ground_pos = enemies[(int)pos[0].X].battle_pos + new Vector3(0, 0, 0);
                            }
                            else
                            {
                                camera_pos = camera.GetBattleCamera(battleMap);
                                ground_pos = camera.GetBattleGround(battleMap);
                            }
                        }
                        else
                        {
                            if (fight_scene_timer > 1100)
                            {
                                camera_pos = players[(int)pos[0].X].battle_pos + new Vector3(x, 160, 256 + y);
                                ground_pos = players[(int)pos[0].X].battle_pos + new Vector3(0, 0, 0);
                            }
                            else
                            {
                                camera_pos = camera.GetBattleCamera(battleMap);
                                ground_pos = camera.GetBattleGround(battleMap);
                            }
                        }
                    }
                }
                // Item camera for ButtonMash, stepping once per whole second left.
                if (last_menu == "Items")
                {
                    if (battle_menu_state == MenuState.ButtonMash)
                    {
                        if (pos[0].Y == 0)
                        {
                            if (fight_scene_timer > 1100)
                            {
                                // With 4000 ms left the offset is (0, 160, 256); at 1500 ms it is
                                // (0, 100, 160).
                                camera_pos = enemies[(int)pos[0].X].battle_pos + new Vector3(0, 80 + (20 * (fight_scene_timer / 1000)), 128 + (32 * (fight_scene_timer / 1000)));
                                ground_pos = enemies[(int)pos[0].X].battle_pos + new Vector3(0, 0, 0);
                            }
                            else
                            {
                                camera_pos = camera.GetBattleCamera(battleMap);
                                ground_pos = camera.GetBattleGround(battleMap);
                            }
                        }
                        else
                        {
                            if (fight_scene_timer > 1100)
                            {
                                camera_pos = players[(int)pos[0].X].battle_pos + new Vector3(0, 80 + (20 * ((int)fight_scene_timer / 1000)), 128 + (32 * ((int)fight_scene_timer / 1000)));
                                ground_pos = players[(int)pos[0].X].battle_pos + new Vector3(0, 0, 0);
                            }
                            else
                            {
                                camera_pos = camera.GetBattleCamera(battleMap);
                                ground_pos = camera.GetBattleGround(battleMap);
                            }
                        }
                    }


                }
            }
            #region Combo Scene Update
            // Resolution runs once. When the scene reaches 1000 ms or less in an input mode, the
            // action is applied with the earned charge. The state then returns to transit and
            // main, which keeps this block from running again.
            if (battle_state == BattleState.Combo && fight_scene_timer <= 1000)
            {
                if (battle_menu_state == MenuState.ButtonMash ||
                    battle_menu_state == MenuState.ButtonCombo ||
                    battle_menu_state == MenuState.ButtonAlternate ||
                    battle_menu_state == MenuState.StickSwirl)
                {
                    if (last_menu == "Techs" || last_menu == "Special")
                    {

                        // Party-row tech: Use receives row, caster, target index and charge and
                        // returns the amount to display. usage 1 counters are green, usage 0 red,
                        // and 0 shows nothing.
                        if (pos[0].Y == 1)
                        {
                            if (techs[(int)pos[2].Y].areaEffect == false && 
                                players[(int)pos[0].X].bad_status != "KO")
                            {
                                int damageHit = techs[(int)pos[2].Y].Use
                                    ((int)pos[0].Y, active_turn_slot, (int)pos[0].X, ref players, ref enemies, charge);
                                if (damageHit != 0)
                                {
                                    if (techs[(int)pos[2].Y].usage == 1)
                                    {
                                        counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, players[(int)pos[0].X].battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                    }
                                    if (techs[(int)pos[2].Y].usage == 0)
                                    {
                                        counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, players[(int)pos[0].X].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                    }
                                }
                            }
                            // Area techs on the party apply to each living fighting slot, passing
                            // that member's party_slot as the target.
                            if (techs[(int)pos[2].Y].areaEffect == true)
                            {
                                foreach (Player target in players)
                                {
                                    if (target.party_slot < maxPlayers && target.bad_status != "KO")
                                    {
                                        int damageHit = techs[(int)pos[2].Y].Use
                                            ((int)pos[0].Y, active_turn_slot, target.party_slot, ref players, ref enemies, charge);
                                        if (damageHit != 0)
                                        {
                                            if (techs[(int)pos[2].Y].usage == 1)
                                            {
                                                counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, target.battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                            }
                                            if (techs[(int)pos[2].Y].usage == 0)
                                            {
                                                counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, target.battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (pos[0].Y == 0)
                        {
                            if (techs[(int)pos[2].Y].areaEffect == false)
                            {
                                
                                int damageHit = techs[(int)pos[2].Y].Use
                                    ((int)pos[0].Y, active_turn_slot, (int)pos[0].X, ref players, ref enemies, charge);
                                if (damageHit != 0)
                                {
                                    if (techs[(int)pos[2].Y].usage == 1)
                                    {
                                        counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, enemies[(int)pos[0].X].battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                    }
                                    if (techs[(int)pos[2].Y].usage == 0)
                                    {
                                        counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, enemies[(int)pos[0].X].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                    }
                                }
                            }
                            // Area techs on enemies: x follows the list index, so Use gets each
                            // living enemy's position even when KO enemies leave gaps.
                            if (techs[(int)pos[2].Y].areaEffect == true)
                            {
                                int x = 0;
                                foreach (Enemy target in enemies)
                                {
                                    if (target.hp > 0)
                                    {
                                        int damageHit = techs[(int)pos[2].Y].Use
                                            ((int)pos[0].Y, active_turn_slot, x, ref players, ref enemies, charge);
                                        if (damageHit != 0)
                                        {
                                            if (techs[(int)pos[2].Y].usage == 1)
                                            {
                                                counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, target.battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                            }
                                            if (techs[(int)pos[2].Y].usage == 0)
                                            {
                                                counters.Add(new Counter(damageHit + "", GetScreenPosition(device, camera, target.battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                            }
                                        }
                                    }
                                    x++;
                                }
                            }
                        }
                        // The cost is paid only after the effects apply. A Techs use also grants 3
                        // SP (Special does not), capped at 100.
                        techs[(int)pos[2].Y].ConsumeCost(players, active_turn_slot, sound);
                        sound.PlaySfx(techs[(int)pos[2].Y].attack_sound);
                        if (last_menu == "Techs")
                        {
                            players[active_turn_slot].sp += 3;
                        }
                        if (players[active_turn_slot].sp > 100)
                        {
                            players[active_turn_slot].sp = 100;
                        }
                        // Aggression from techs: damaging an enemy adds 6 toward the caster (4 to
                        // each enemy for area). A support tech adds 2 to every enemy (3 for area).
                        if (techs[(int)pos[2].Y].usage == 0 && pos[0].Y == 0)
                        {
                            if (techs[(int)pos[2].Y].areaEffect == false)
                            {
                                enemies[(int)pos[0].X].playerAgressions[active_turn_slot] += 6;
                            }

                            else
                            {
                                foreach (Enemy ene in enemies)
                                {
                                    ene.playerAgressions[active_turn_slot] += 4;
                                }
                            }
                        }
                        if (techs[(int)pos[2].Y].usage == 1)
                        {
                            foreach (Enemy ene in enemies)
                            {
                                if (techs[(int)pos[2].Y].areaEffect == false)
                                {
                                    ene.playerAgressions[active_turn_slot] += 2;
                                }

                                else
                                {
                                    ene.playerAgressions[active_turn_slot] += 3;
                                }
                            }
                        }
                    }

                    // Item resolution: the target index must still exist, and an enemy target must
                    // not be KO.
                    if ((pos[0].Y == 1 && pos[0].X < players.Count) || (pos[0].Y == 0 && pos[0].X < enemies.Count))
                    {
                        if (pos[0].Y == 1 || (pos[0].Y == 0 && enemies[(int)pos[0].X].bad_status != "KO"))
                        {
                            if (last_menu == "Items")
                            {
                                if (pos[0].Y == 1)
                                {
                                    if (players[(int)pos[0].X].bad_status != "KO" || items[(int)pos[2].Y].status_cure == "KO")
                                    {
                                        // item_handler.Use applies the item with the earned charge
                                        // and the user's supportItemPower, and returns the HP
                                        // change for the counter.
                                        int updateHp = item_handler.Use((int)pos[0].Y, (int)pos[2].Y,
                                         (int)pos[0].X, items, players, enemies, charge, players[active_turn_slot].supportItemPower);
                                        if (updateHp > 0)
                                        {
                                            counters.Add(new Counter(updateHp + "", GetScreenPosition(device, camera, players[(int)pos[0].X].battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                        }
                                        if (updateHp < 0)
                                        {
                                            counters.Add(new Counter(updateHp + "", GetScreenPosition(device, camera, players[(int)pos[0].X].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                        }
                                    }
                                }
                                if (pos[0].Y == 0)
                                {
                                    int updateHp = item_handler.Use((int)pos[0].Y, (int)pos[2].Y,
                                         (int)pos[0].X, items, players, enemies, charge, players[active_turn_slot].supportItemPower);
                                    if (updateHp > 0)
                                    {
                                        counters.Add(new Counter(updateHp + "", GetScreenPosition(device, camera, enemies[(int)pos[0].X].battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                    }
                                    if (updateHp < 0)
                                    {
                                        counters.Add(new Counter(updateHp + "", GetScreenPosition(device, camera, enemies[(int)pos[0].X].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                    }
                                }
                                // After an item, one more second of scene plays before the reset
                                // at the scene timer's end.
                                fight_scene_timer = 1000;
                                battle_menu_state = MenuState.main;
                                players[active_turn_slot].sp++;
                                if (players[active_turn_slot].sp > 100)
                                {
                                    players[active_turn_slot].sp = 100;
                                }
                                sound.PlaySfx(items[(int)pos[2].Y].use_sound);
                            }
                        }
                    }

                    // Back to gauge filling. Rumble stays on until the scene timer runs out.
                    battle_state = BattleState.transit;

                    battle_menu_state = MenuState.main;

                    GamePad.SetVibration(pIndex, 0, 0);
                    GamePad.SetVibration(pIndex, 1, 1);
                }
            }
            #endregion

            // On each frame of target selection, pos[0].X is kept on a valid target: it wraps past
            // the end and skips KO enemies.
            if (battle_menu_state == MenuState.target_select && battle_state == BattleState.player)
            {
                if (pos[0].Y == 1)
                {
                    if (pos[0].X >= players.Count)
                    {
                        pos[0].X = 0;
                    }
                }
                if (pos[0].Y == 0)
                {
                    if (pos[0].X >= enemies.Count)
                    {
                        pos[0].X = 0;
                    }

                    while (enemies[(int)pos[0].X].bad_status == "KO")
                    {
                        pos[0].X++;
                        if (pos[0].X >= enemies.Count)
                        {
                            pos[0].X = 0;
                        }
                    }
                }
            }

            // Enemy turn: statuses tick once, as for players, then the enemy acts when no scene is
            // running.
            if (battle_state == BattleState.enemy)
            {
                if (!statusDone)
                {
                    statusDone = true;
                    foreach (StatusEffect status in enemies[active_turn_slot].statuses)
                    {
                        if (status.isInUse)
                        {
                            if (status.numTurns > 0)
                                status.numTurns--;
                            if (status.numTurns == 0)
                                status.isInUse = false;
                        }
                    }
                }
                #region Enemy AI
                if (fight_scene_timer == 0)
                {
                    // The move is picked uniformly from the enemy's moves array. The string attack
                    // means a basic hit; any other name is looked up among the enemy's skills.
                    Random r = new Random();
                    int whichMove = r.Next(enemies[active_turn_slot].moves.Length);
                    if (enemies[active_turn_slot].moves[whichMove] == "attack")
                    {
                        // ChooseTarget is called until it returns a party member who is not KO.
                        pos[0].Y = enemies[active_turn_slot].ChooseTarget();

                        while (players[(int)pos[0].Y].bad_status == "KO")
                        {
                            pos[0].Y = enemies[active_turn_slot].ChooseTarget();
                        }

                        // Being attacked gives the target 1 SP, or 2 for skills, capped at 100.
                        players[(int)pos[0].Y].sp++;
                        if (players[(int)pos[0].Y].sp > 100)
                        {
                            players[(int)pos[0].Y].sp = 100;
                        }
                        players[(int)pos[0].Y].animation_handle = "Hit";
                        players[(int)pos[0].Y].attack_timer = 500;
                        enemies[active_turn_slot].animation_handle = "Fight";
                        enemies[active_turn_slot].attack_timer = 500;


                        // Attack receives row 0 and the chosen party index; the damage it returns
                        // is shown over that member.
                        int damage = enemies[active_turn_slot].Attack(active_turn_slot, 0, (int)pos[0].Y, ref enemies, ref players);
                        counters.Add(new Counter(damage + "", GetScreenPosition(device, camera, players[(int)pos[0].Y].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                        sound.PlaySfx(enemies[active_turn_slot].attack_sound);
                        
                        fight_scene_timer = 1000;
                        message = enemies[active_turn_slot].name + " attacks " + players[(int)pos[0].Y].name;
                    }
                    else
                    {
                        // EnemySkill tells Draw to show skill effects over the targets.
                        last_menu = "EnemySkill";
                        bool foundMove = false;
                        // Only the first skill whose name matches is used; foundMove skips the
                        // rest.
                        foreach (EnemySkill skill in enemies[active_turn_slot].skills)
                        {
                            if (!foundMove)
                            {
                                // usage 0 skills hit the party: one chosen target, or every living
                                // fighting slot for area skills.
                                if (skill.name == enemies[active_turn_slot].moves[whichMove] && skill.usage == 0)
                                {
                                    pos[0].Y = enemies[active_turn_slot].ChooseTarget();

                                    while (players[(int)pos[0].Y].bad_status == "KO")
                                    {
                                        pos[0].Y = enemies[active_turn_slot].ChooseTarget();
                                    }
                                    if (skill.areaEffect == false)
                                    {
                                        players[(int)pos[0].Y].sp += 2;
                                        if (players[(int)pos[0].Y].sp > 100)
                                        {
                                            players[(int)pos[0].Y].sp = 100;
                                        }
                                        players[(int)pos[0].Y].animation_handle = "Hit";
                                        players[(int)pos[0].Y].attack_timer = 500;
                                        enemies[active_turn_slot].animation_handle = "Fight";
                                        enemies[active_turn_slot].attack_timer = 500;

                                        int damage = skill.Use(skill.usage, active_turn_slot, (int)pos[0].Y, ref players, ref enemies,
                                            statusEffects, sound);
                                        if (damage != 0)
                                        {
                                            if (skill.usage == 1)
                                            {
                                                counters.Add(new Counter(damage + "", GetScreenPosition(device, camera, players[(int)pos[0].Y].battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                            }
                                            if (skill.usage == 0)
                                            {
                                                counters.Add(new Counter(damage + "", GetScreenPosition(device, camera, players[(int)pos[0].Y].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                            }
                                        }
                                    }

                                    if (skill.areaEffect == true)
                                    {
                                        foreach (Player target in players)
                                        {
                                            if (target.party_slot < maxPlayers && target.bad_status != "KO")
                                            {
                                                target.sp += 2;
                                                if (target.sp > 100)
                                                {
                                                    target.sp = 100;
                                                }
                                                target.animation_handle = "Hit";
                                                target.attack_timer = 500;
                                                enemies[active_turn_slot].animation_handle = "Fight";
                                                enemies[active_turn_slot].attack_timer = 500;

                                                int damage = skill.Use(skill.usage, active_turn_slot, target.party_slot, ref players, ref enemies,
                                                    statusEffects, sound);
                                                if (damage != 0)
                                                {
                                                    if (skill.usage == 1)
                                                    {
                                                        counters.Add(new Counter(damage + "", GetScreenPosition(device, camera, target.battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                                    }
                                                    if (skill.usage == 0)
                                                    {
                                                        counters.Add(new Counter(damage + "", GetScreenPosition(device, camera, target.battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    skill.is_in_use = true;
                                    // The skill's scene_time pauses the gauges while its effect
                                    // plays.
                                    fight_scene_timer = skill.scene_time;
                                    foundMove = true;
                                    message = enemies[active_turn_slot].name + " uses " + skill.name + " on " + players[(int)pos[0].Y].name;
                                }

                                // usage 1 skills support the enemies. The target is a random
                                // living enemy, or every enemy with hp above 0 for area skills.
                                if (skill.name == enemies[active_turn_slot].moves[whichMove] && skill.usage == 1)
                                {
                                    pos[0].Y = r.Next(enemies.Count);

                                    while (enemies[(int)pos[0].Y].bad_status == "KO")
                                    {
                                        pos[0].Y = r.Next(enemies.Count);
                                    }
                                    enemies[active_turn_slot].animation_handle = "Fight";
                                    enemies[active_turn_slot].attack_timer = 500;
                                    if (skill.areaEffect == false)
                                    {
                                        enemies[(int)pos[0].Y].animation_handle = "Helped";
                                        enemies[(int)pos[0].Y].attack_timer = 500;

                                        int heal = skill.Use(skill.usage, active_turn_slot, (int)pos[0].Y, ref players, ref enemies,
                                            statusEffects, sound);
                                        if (heal != 0)
                                        {
                                            if (skill.usage == 1)
                                            {
                                                counters.Add(new Counter(heal + "", GetScreenPosition(device, camera, enemies[(int)pos[0].Y].battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                            }
                                            if (skill.usage == 0)
                                            {
                                                counters.Add(new Counter(heal + "", GetScreenPosition(device, camera, enemies[(int)pos[0].Y].battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                            }
                                        }
                                    }

                                    if (skill.areaEffect == true)
                                    {
                                        int x = 0;
                                        foreach (Enemy target in enemies)
                                        {
                                            if (target.hp > 0)
                                            {
                                                target.animation_handle = "Helped";
                                                target.attack_timer = 500;

                                                // x is the list index of the current enemy, passed
                                                // as the target slot.
                                                int heal = skill.Use(skill.usage, active_turn_slot, (int)x, ref players, ref enemies,
                                                    statusEffects, sound);
                                                if (heal != 0)
                                                {
                                                    if (skill.usage == 1)
                                                    {
                                                        counters.Add(new Counter(heal + "", GetScreenPosition(device, camera, target.battle_pos), colorHeal, new Vector2(0, -2), counterLife));
                                                    }
                                                    if (skill.usage == 0)
                                                    {
                                                        counters.Add(new Counter(heal + "", GetScreenPosition(device, camera, target.battle_pos), colorDamage, new Vector2(0, -2), counterLife));
                                                    }
                                                }
                                            }
                                            x++;
                                        }
                                    }
                                    skill.is_in_use = true;
                                    fight_scene_timer = skill.scene_time;
                                    foundMove = true;
                                    message = enemies[active_turn_slot].name + " uses " + skill.name + " on " + enemies[(int)pos[0].Y].name;
                                }
                            }
                        }

                        GamePad.SetVibration(pIndex, 0, 0);
                        GamePad.SetVibration(pIndex, 1, 1);
                    }

                    // After any enemy move, that enemy's aggression toward each fighting slot
                    // drops by 1, for at most three slots.
                    if (players.Count > 3)
                    {
                        for (int x = 0; x < 3; x++)
                        {
                            enemies[active_turn_slot].playerAgressions[x]--;
                        }
                    }
                    else
                    {
                        for (int x = 0; x < (players.Count); x++)
                        {
                            enemies[active_turn_slot].playerAgressions[x]--;
                        }
                    }

                    // Ends the enemy turn in the same frame it acted.
                    enemy_turn_timer[active_turn_slot] = 0;
                    battle_state = BattleState.transit;
                }
                #endregion
            }

            // Party wipe: a fatal battle changes the game state to GameOver. Otherwise KO is
            // cleared with at least 1 HP and the battle closes like a retreat.
            if (battle_state == BattleState.end)
            {
                if (isFatal)
                {
                    current_state = Main.CurrentState.GameOver;
                }
                else
                {
                    foreach (Player p in players)
                    {
                        if (p.hp <= 0)
                            p.hp = 1;

                        p.bad_status = "";
                    }

                    battle_state = BattleState.run;
                }
            }

            // Results phase, shared by win and run. Statuses not flagged afterBattle end here.
            if (battle_state == BattleState.win || battle_state == BattleState.run)
            {
                foreach (Player p in players)
                {
                    foreach(StatusEffect status in p.statuses)
                    {
                        if (!status.afterBattle)
                            status.isInUse = false;
                    }
                }
                #region Find EXP and Gold
                if (battle_state == BattleState.win)
                {
                    // Totals are summed only on the first pass.
                    if (!give_rewards_done && !give_exp_done)
                    {
                        foreach (Enemy ene in enemies)
                        {
                            total_exp += ene.reward_xp;
                            total_gold += ene.reward_gold;
                        }
                    }
                    #endregion
                    // Runs once each time give_rewards_done is cleared.
                    while (!give_rewards_done)
                    {
                        #region Add xp
                        foreach (Player p in players)
                        {
                            // Fighting members get total_exp * (1 + supportXp) and reserves 80% of
                            // that. 100 exp with supportXp 0.1 gives 110 to a fighter and 88 to a
                            // reserve.
                            if (p.party_slot < maxPlayers && !give_exp_done)
                            {
                                p.current_experience += (int)(total_exp * (1f + p.supportXp));
                            }
                            if (p.party_slot >= maxPlayers && !give_exp_done)
                            {
                                p.current_experience += (int)((total_exp * 0.8) * (1f + p.supportXp));
                            }
                            // LevelUp repeats while experience exceeds needed_experience and level
                            // is below 99. Members without enough experience get level_up cleared,
                            // so their page shows no banner.
                            if (p.current_experience > p.needed_experience)
                            {
                                while (p.current_experience > p.needed_experience && p.level < 99)
                                {
                                    p.LevelUp(magicks, techs, device);
                                }
                            }
                            else
                            {
                                p.level_up = false;
                            }
                        }
                        #endregion

                        Random r = new Random();
                        #region Item Rewards
                        foreach (Enemy ene in enemies)
                        {
                            if (ene.reward_item != null && ene.reward_item != "")
                            {
                                // Each enemy with a reward_item drops it when Next(100) is at most
                                // 40 * (1 + the party's total supportDrop). With no bonus, 41 of
                                // the 100 rolls (0 to 40) pass; with a total of 0.5 the limit is
                                // 60, so 61 pass.
                                int roll = r.Next(100);
                                float drop = 0f;
                                foreach (Player p in players)
                                {
                                    drop += p.supportDrop;
                                }

                                if (roll <= (40 * (1 + drop)))
                                {
                                    total_items.Add(ene.reward_item);
                                    // The drop goes into the item list through item_handler and is
                                    // also recorded for the results screen.
                                    item_handler.Add(ene.reward_item, 1, items);
                                }
                            }
                        }
                        #endregion
                        float gp = 0f;
                        #region Gold
                        // Gold bonuses from all members add up: 200 gold with a total supportGp of
                        // 0.25 gives 250.
                        foreach (Player p in players)
                        {
                            gp += p.supportGp;
                        }
                        menu.gold += (int)(total_gold * (1 + gp));
                        #endregion
                        give_rewards_done = true;
                    }
                    // From here on the totals and experience are fixed, even if the reward loop
                    // runs again.
                    give_exp_done = true;

                }

                #region Continue Button
                // Continue button, read only when the cooldown is 0.
                if (timer == 0)
                {
                    if (keyboardState.IsKeyDown(Keys.Enter) || gamePadState.Buttons.A == ButtonState.Pressed)
                    {
                        // Each confirm turns to the next party member's page. Past the last page,
                        // the battle closes unless someone can still level.
                        pos[2].X++;

                        if (pos[2].X > (players.Count - 1))
                        {
                            int i = 0;
                            
                            foreach (Player p in players)
                            {
                                // If someone is still above needed_experience and below level 99,
                                // the pages restart at 0 and give_rewards_done is cleared, so the
                                // next frame runs the level-up loop again. Experience is not
                                // re-added because give_exp_done stays set.
                                if (p.current_experience > p.needed_experience && p.level < 99)
                                {
                                    pos[2].X = 0;
                                    give_rewards_done = false;
                                }
                                // i counts members who are finished. Only when all are finished
                                // are kills added to the four named achievements, the battle
                                // unloaded and done set. On a win, current_state is left as it is.
                                if (p.current_experience <= p.needed_experience || p.level >= 99)
                                {
                                    i++;
                                    if (i == players.Count)
                                    {
                                        foreach (Enemy ene in enemies)
                                        {
                                            if (ene.hp <= 0)
                                            {
                                                achievementHandler.GetAchievement("Monster Slayer", achievements).variable += 1;
                                                achievementHandler.GetAchievement("Monster Hunter", achievements).variable += 1;
                                                achievementHandler.GetAchievement("Rapid Exctinction", achievements).variable += 1;
                                                achievementHandler.GetAchievement("Death God", achievements).variable += 1;
                                            }
                                        }

                                        pos[2].X = 0;

                                        Unload(players, enemies);
                                        battle_state = BattleState.transit;

                                        done = true;
                                    }
                                }
                            }
                        }

                        // A run (a flight or a non-fatal wipe) closes on the first confirm and
                        // returns to exploration. Defeated enemies still count toward the
                        // achievements.
                        if (battle_state == BattleState.run)
                        {
                            foreach (Enemy ene in enemies)
                            {
                                if (ene.hp <= 0)
                                {
                                    achievementHandler.GetAchievement("Monster Slayer", achievements).variable += 1;
                                    achievementHandler.GetAchievement("Monster Hunter", achievements).variable += 1;
                                    achievementHandler.GetAchievement("Rapid Exctinction", achievements).variable += 1;
                                    achievementHandler.GetAchievement("Death God", achievements).variable += 1;
                                }
                            }
                            pos[2].X = 0;

                            Unload(players, enemies);
                            battle_state = BattleState.transit;

                            current_state = Main.CurrentState.Explore;

                            done = true;
                        }

                        // The 300 ms cooldown keeps one press from turning several pages.
                        timer = 300;

                    }
                }
                #endregion
            }
        }
        #region Drawing
        /// <summary>
        /// Draws the 2D layer. The party bar comes first, then the menu page for the current state,
        /// the target marker, the results screen, combo prompts, the message box and finally the
        /// floating counters, so later items overlap earlier ones. No Battle field is written here.
        /// </summary>
        public void DrawWindow(
            ArcLancer.Camera camera, SpriteBatch batch, Window window, Font font,
            List<Player> players, List<Enemy> enemies, List<Item> items, List<Tech> techs,
            List<Magick> magicks, List<StatusEffect> statusEffects, Cursor cursor, GraphicsDevice device,
            Controller controller, IconHandler iconHandler)
        {

            // Applies the same filters as Update so list indices match. A second pass follows for
            // player turns and for transit while active_turn_slot is a valid player index;
            // filtering an already filtered list again leaves it unchanged.
            if (battle_state == BattleState.player || battle_state == BattleState.Combo)
            {
                items = items.FindAll(i1 => i1.quantity > 0 && i1.for_battle == true);
                techs = techs.FindAll(t1 => t1.player == players[active_turn_slot].name);
                techs = techs.FindAll(t1 => t1.for_battle == true);
                if (last_menu == "Techs" || battle_menu_state == MenuState.techs)
                {
                    techs = techs.FindAll(t1 => t1.isUltimate == false);
                }
                if (last_menu == "Special" || battle_menu_state == MenuState.special)
                {
                    techs = techs.FindAll(t1 => t1.isUltimate == true);
                }
                magicks = magicks.FindAll(m1 => m1.level_required <= players[active_turn_slot].level);
                for (int x = 0; x < magicks.Count; x++)
                    magicks = magicks.FindAll(m1 => m1.for_battle == true);
            }
            // Bottom panel behind the party status bar.
            batch.Draw(win_tex, new Rectangle(50, 420, 700, 160), Color.White);
            if (battle_state == BattleState.player ||
                (battle_state == BattleState.transit && active_turn_slot < players.Count))
            {
                items = items.FindAll(i1 => i1.quantity > 0 && i1.for_battle == true);
                techs = techs.FindAll(t1 => t1.player == players[active_turn_slot].name);
                techs = techs.FindAll(t1 => t1.for_battle == true);
                if (last_menu == "Techs" || battle_menu_state == MenuState.techs)
                {
                    techs = techs.FindAll(t1 => t1.isUltimate == false);
                }
                if (last_menu == "Special" || battle_menu_state == MenuState.special)
                {
                    techs = techs.FindAll(t1 => t1.isUltimate == true);
                }
                magicks = magicks.FindAll(m1 => m1.level_required <= players[active_turn_slot].level);
                magicks = magicks.FindAll(m1 => m1.for_battle == true);
            }

            // Fighting slots only, each in a 200 px column starting at x = 96: face, name, HP and
            // AP with their support-boosted maxima, SP percent, and in-use status icons 32 px
            // apart above the face.
            foreach (Player u in players)
            {
                if (u.party_slot < player_turn_timer.Length)
                {
                    batch.Draw(window.faces[u.name],
                    new Rectangle(96 + (200 * u.party_slot), 452, 96, 96), Color.White);
                    font.Draw(batch, font.small, u.name, new Vector2(160 + (200 * u.party_slot), 482), font.color);
                    // The colour uses hp / max_hp, not the boosted maximum. A boosted value above
                    // max_hp gives a ratio over 1, which GetHealth returns as green.
                    font.Draw(batch, font.small, "Hp: " + u.hp + " / " + (int)(u.max_hp + (u.max_hp * u.supportHp)),
                        new Vector2(160 + (200 * u.party_slot), 498), GetHealth((float)u.hp / (float)u.max_hp), true);
                    font.Draw(batch, font.small, "Ap: " + u.mp + " / " + (int)(u.max_mp + (u.max_mp * u.supportMp)),
                        new Vector2(160 + (200 * u.party_slot), 514), GetHealth((float)u.mp / (float)u.max_mp), true);
                    font.Draw(batch, font.small, "Sp: " + u.sp + "%", new Vector2(160 + (200 * u.party_slot), 530), font.color);
                    int i = 0;
                    foreach(StatusEffect status in u.statuses)
                    {
                        if (status.isInUse)
                        {
                            status.Draw(batch, status.animation_tex_walk, new Vector2(96 + (200 * u.party_slot) + (32 * i), 448));
                            i++;
                        }
                    }
                }
            }

            if (battle_state == BattleState.player)
            {
                // Marks the acting member's face during a player turn.
                cursor.Draw(batch, 96, 96, new Vector2(96 + (200 * active_turn_slot), 452));
            }
            // Main command list: six rows 32 px apart from y = 192, matching the row numbers
            // Update acts on. Row 2 shows the player's own skillName.
            if (battle_state == BattleState.player && battle_menu_state == MenuState.main)
            {
                batch.Draw(menu_tex,
                    new Rectangle(48, 184, 192, 208),
                    new Color(255, 255, 255));
                font.Draw(batch, font.large, "Fight", new Vector2(64, 192), font.color);
                font.Draw(batch, font.large, "Items", new Vector2(64, 224), font.color);
                font.Draw(batch, font.large, players[active_turn_slot].skillName, new Vector2(64, 256), font.color);
                font.Draw(batch, font.large, "Special", new Vector2(64, 288), font.color);
                font.Draw(batch, font.large, "Guard", new Vector2(64, 320), font.color);
                font.Draw(batch, font.large, "Flee", new Vector2(64, 352), font.color);
                // The cursor's y is 192 + 32 * row, so row 4 sits at 320 on Guard.
                cursor.Draw(batch, 128, 32, new Vector2(56, 192 + (32 * pos[layer].Y)));
            }
            if (battle_state == BattleState.player && battle_menu_state == MenuState.target_select)
            {
                // Enemy target: its battle position is projected to the screen and shifted 100 px
                // left and up, then a name plate coloured by its hp ratio is drawn with status
                // icons above it. Hidden while a scene plays.
                if (pos[0].Y == 0 && fight_scene_timer == 0)
                {
                    Vector3 worldPos = device.Viewport.Project(enemies[(int)pos[0].X].battle_pos,
                         camera.projectionMatrix, camera.battleViewMatrix, Matrix.Identity);
                    Vector2 screenPos = new Vector2();
                    screenPos.X = worldPos.X - 100;
                    screenPos.Y = worldPos.Y - 100;

                    batch.Draw(win_tex,
                    new Rectangle((int)screenPos.X, (int)screenPos.Y - 64, 300, 64),
                    new Color(255, 255, 255, 180));
                    font.Draw(batch, font.medium, enemies[(int)pos[0].X].name,
                        new Vector2((int)screenPos.X + 24, screenPos.Y - 40), GetHealth((float)enemies[(int)pos[0].X].hp / (float)enemies[(int)pos[0].X].max_hp), true);

                    int x = 0;
                    foreach (StatusEffect status in enemies[(int)pos[0].X].statuses)
                    {
                        if (status.isInUse)
                        {
                            batch.Draw(status.animation_tex_walk, new Rectangle((int)screenPos.X + (32 * x), (int)screenPos.Y - 96, 32, 32), Color.White);
                            x++;
                        }
                    }

                    cursor.Draw(batch, 0, 0, new Vector2(screenPos.X, screenPos.Y));

                }
                // Party target: a cursor 64 px left of the projected member, also hidden during
                // scenes.
                if (pos[0].Y == 1 && fight_scene_timer == 0)
                {
                    Vector3 playerWorldPos = device.Viewport.Project(players[(int)pos[0].X].battle_pos,
                        camera.projectionMatrix, camera.battleViewMatrix,
                        Matrix.Identity);

                    Vector2 playerScreenPos = new Vector2();

                    playerScreenPos.X = playerWorldPos.X;
                    playerScreenPos.Y = playerWorldPos.Y - 100;

                    cursor.Draw(batch, 0, 0, new Vector2(playerScreenPos.X - 64, playerScreenPos.Y));
                }
            }

            // Items page on a full-height panel.
            if (battle_state == BattleState.player && battle_menu_state == MenuState.items)
            {
                batch.Draw(
                menu_tex,
                new Rectangle(50, 0, 700, 480),
                new Color(255, 255, 255));
                int i = 0;
                int page = 0;

                // Eleven rows per page: pos[0].Y above 10 is page 1, above 21 page 2, and so on.
                // Row i is drawn at 96 + 32 * (i - 11 * page), raised a further 384 for every 11
                // steps of pos[1].Y.
                if (pos[0].Y > 10)
                    page = 1;
                if (pos[0].Y > 21)
                    page = 2;
                if (pos[0].Y > 32)
                    page = 3;
                if (pos[0].Y > 43)
                    page = 4;

                int first = 11 * page;
                for (i = first; i <= (10 + first); i++)
                {
                    if (i < items.Count)
                    {
                        if (items[i].quantity > 0)
                        {
                            batch.Draw(items[i].iconTex, new Vector2(
                        128,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))),
                        new Rectangle(0, 0, 32, 32),
                        Color.White, 0f, Vector2.Zero, iconHandler.scale, SpriteEffects.None, 0f);
                            // Non-battle items are drawn greyed.
                            if (items[i].for_battle == true)
                            {
                                font.Draw(batch, font.medium, items[i].name, new Vector2(160,
                            (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))), 15);
                                font.Draw(batch, font.medium, "x" + items[i].quantity, new Vector2(160 + 192,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                            }
                            if (items[i].for_battle == false)
                            {
                                font.DrawGray(batch, font.medium, items[i].name, new Vector2(160,
                            (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))), 15);
                                font.DrawGray(batch, font.medium, "x" + items[i].quantity, new Vector2(160 + 192,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                            }
                        }
                    }
                }
                // The description shows only for a valid, stocked selection.
                if (items.Count > 0 && pos[0].Y <= (items.Count - 1) && items[(int)pos[0].Y].quantity > 0)
                {
                    font.Draw(batch, font.large, items[(int)pos[0].Y].description, new Vector2(160, 48), font.color);
                }
                // The cursor's y is 96 + 32 * Y, minus 352 for each full 11 rows, which lands on
                // the drawn row. Y = 13 gives 96 + 416 - 352 = 160, where item 13 is drawn on page
                // 1 (96 + 32 * 2).
                cursor.Draw(batch, 128, 32, new Vector2(120, 96 + (32 * pos[0].Y) - (352 * (int)(pos[0].Y / 11))));
                if (layer == 1)
                {
                    cursor.Draw(batch, 64, 64, new Vector2(304 + (192 * (int)(pos[1].Y / 4)),
                        (int)(64 + (96 * pos[1].Y) - (384 * (int)(pos[1].Y / 4)))));
                }
            }

            // Techs and Special table: name, cost (AP for Techs, SP for Special), attack bonus,
            // element, level and experience. Headers are drawn inside the row loop, so they appear
            // only when at least one row is visible.
            if (battle_state == BattleState.player && (battle_menu_state == MenuState.techs || battle_menu_state == MenuState.special))
            {
                batch.Draw(
                    menu_tex,
                    new Rectangle(50, 0, 700, 480),
                    new Color(255, 255, 255));
                int i = 0;
                int page = 0;

                if (pos[0].Y > 10)
                    page = 1;
                if (pos[0].Y > 21)
                    page = 2;
                if (pos[0].Y > 32)
                    page = 3;

                int first = 11 * page;
                for (i = first; i <= (10 + first); i++)
                {
                    if (i < techs.Count)
                    {
                        font.Draw(batch, font.medium, "Name", new Vector2(96, 64));
                        if (battle_menu_state == MenuState.techs)
                            font.Draw(batch, font.medium, "Ap", new Vector2(96 + 192, 64));
                        if (battle_menu_state == MenuState.special)
                            font.Draw(batch, font.medium, "Sp", new Vector2(96 + 192, 64));
                        font.Draw(batch, font.medium, "Atk", new Vector2(96 + 224, 64));
                        font.Draw(batch, font.medium, "Elem", new Vector2(96 + 288, 64));
                        font.Draw(batch, font.medium, "Lvl", new Vector2(96 + 352, 64));
                        font.Draw(batch, font.medium, "Xp", new Vector2(96 + 416, 64));

                        font.Draw(batch, font.medium, techs[i].name, new Vector2(96,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))), 12);
                        font.Draw(batch, font.medium, techs[i].sp_consumption + "", new Vector2(96 + 192,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        font.Draw(batch, font.medium, "+" + techs[i].attack_bonus, new Vector2(96 + 224,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        font.Draw(batch, font.medium, techs[i].element, new Vector2(96 + 288,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        font.Draw(batch, font.medium, techs[i].level + "", new Vector2(96 + 352,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        // Below level 5 the experience shows as current over needed; from 5 on it
                        // shows MAX.
                        if (techs[i].level < 5)
                        {
                            font.Draw(batch, font.medium, techs[i].current_xp + "/" + techs[i].needed_xp, new Vector2(96 + 416,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        }
                        else
                        {
                            font.Draw(batch, font.medium, techs[i].current_xp + "/MAX", new Vector2(96 + 416,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        }
                    }
                }
                if (pos[0].Y <= (techs.Count - 1))
                {
                    font.Draw(batch, font.medium, techs[(int)pos[0].Y].description, new Vector2(128, 32));
                }
                    // Same cursor arithmetic as the items page, with a wider box.
                    cursor.Draw(batch, 192, 32, new Vector2(88, 96 + (32 * pos[0].Y) - (352 * (int)(pos[0].Y / 11))));
                    if (layer == 1)
                {
                    cursor.Draw(batch, 192, 64, new Vector2(368 + (192 * (int)(pos[1].Y / 4)),
                        (int)(64 + (96 * pos[1].Y) - (384 * (int)(pos[1].Y / 4)))));
                }
            }

            // Magick list with the same eleven-row paging as items and techs.
            if (battle_state == BattleState.player && battle_menu_state == MenuState.magicks)
            {
                batch.Draw(
                    menu_tex,
                    new Rectangle(50, 0, 700, 480),
                    new Color(255, 255, 255));
                int i = 0;
                int page = 0;

                if (pos[0].Y > 10)
                    page = 1;
                if (pos[0].Y > 21)
                    page = 2;
                if (pos[0].Y > 32)
                    page = 3;

                int first = 11 * page;
                for (i = first; i <= (10 + first); i++)
                {
                    if (i < magicks.Count)
                    {
                        font.Draw(batch, font.medium, "Name", new Vector2(32, 64));
                        font.Draw(batch, font.medium, "Sp", new Vector2(160, 64));
                        font.Draw(batch, font.medium, "Atk", new Vector2(192, 64));
                        font.Draw(batch, font.medium, "Elem", new Vector2(240, 64));

                        font.Draw(batch, font.medium, magicks[i].name, new Vector2(32,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))), 12);
                        font.Draw(batch, font.medium, magicks[i].sp_consumption + "", new Vector2(160,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        font.Draw(batch, font.medium, "+" + magicks[i].attack_bonus, new Vector2(192,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                        font.Draw(batch, font.medium, magicks[i].element, new Vector2(240,
                        (96 + (32 * (i - (11 * page))) - (384 * (int)(pos[1].Y / 11)))));
                    }
                }
                if (pos[0].Y <= (magicks.Count - 1))
                    font.Draw(batch, font.medium, magicks[(int)pos[0].Y].description, new Vector2(32, 32));
                cursor.Draw(batch, 128, 32, new Vector2(24, 96 + (32 * pos[0].Y) - (352 * (int)(pos[0].Y / 11))));
                if (layer == 1)
                {
                    cursor.Draw(batch, 128, 64, new Vector2(304 + (192 * (int)(pos[1].Y / 4)),
                        (int)(64 + (96 * pos[1].Y) - (384 * (int)(pos[1].Y / 4)))));
                }
            }

            // Results screen: totals, dropped items 160 px apart, and the stats of the member on
            // the current page.
            if (battle_state == BattleState.win || battle_state == BattleState.run)
            {
                batch.Draw(
                   menu_tex,
                   new Rectangle(50, 0, 700, 480),
                   new Color(255, 255, 255));
                font.Draw(batch, font.large, "Battle Experience... " + total_exp, new Vector2(96, 32));
                font.Draw(batch, font.large, "Credits... " + total_gold, new Vector2(96, 64));
                font.Draw(batch, font.large, "Items... ", new Vector2(96, 96));
                int i = 0;
                foreach (string item in total_items)
                {
                    font.Draw(batch, font.medium, item, new Vector2(128 + (160 * i), 128));
                    i++;
                }
                // pos[2].X picks the member; Update advances it on each confirm.
                if (players[(int)pos[2].X].level_up)
                {
                    font.Draw(batch, font.medium, players[(int)pos[2].X].name + " Leveled Up!", new Vector2(96, 160));
                }
                if (!players[(int)pos[2].X].level_up)
                {
                    font.Draw(batch, font.medium, players[(int)pos[2].X].name, new Vector2(96, 160));
                }
                font.Draw(batch, font.medium, "HP: " + players[(int)pos[2].X].hp + " / " + players[(int)pos[2].X].max_hp, new Vector2(96, 192));
                font.Draw(batch, font.medium, "AP: " + players[(int)pos[2].X].mp + " / " + players[(int)pos[2].X].max_mp, new Vector2(96, 224));
                font.Draw(batch, font.medium, "ATK: " + players[(int)pos[2].X].base_attack, new Vector2(96, 256));
                font.Draw(batch, font.medium, "DEF: " + players[(int)pos[2].X].base_defense, new Vector2(96, 288));
                font.Draw(batch, font.medium, "S-ATK: " + players[(int)pos[2].X].s_attack, new Vector2(96, 320));
                font.Draw(batch, font.medium, "S-DEF: " + players[(int)pos[2].X].s_defense, new Vector2(96, 352));
            }

            // Combo prompts for the running input mode.
            if (battle_state == BattleState.Combo)
            {
                if (last_menu == "Techs" || last_menu == "Special")
                {
                    // ButtonMash shows the first button shrinking from 64 to 50 px while held,
                    // with the charge percent beside it.
                    if (battle_menu_state == MenuState.ButtonMash)
                    {
                        if (!comboButtonPressed)
                        {
                            batch.Draw(controller.buttons[techs[(int)pos[2].Y].buttonCombos[0]],
                        new Rectangle(368, 268, 64, 64), Color.White);
                        }
                        else
                        {
                            batch.Draw(controller.buttons[techs[(int)pos[2].Y].buttonCombos[0]],
                        new Rectangle(375, 275, 50, 50), Color.White);
                        }

                        font.Draw(batch, font.large, 496, 300, charge + "%");
                    }
                    // ButtonCombo lays the sequence out left to right 64 px apart. Buttons already
                    // pressed (index below comboPhase) are drawn small. Once all are pressed only
                    // the charge remains.
                    if (battle_menu_state == MenuState.ButtonCombo)
                    {
                        if (comboPhase < techs[(int)pos[2].Y].buttonCombos.Length)
                        {
                            for (int x = 0; x < techs[(int)pos[2].Y].buttonCombos.Length; x++)
                            {
                                if (x >= comboPhase)
                                {
                                    batch.Draw(controller.buttons[techs[(int)pos[2].Y].buttonCombos[x]],
                                    new Rectangle(128 + (64 * x), 268, 64, 64), Color.White);
                                }
                                else
                                {
                                    batch.Draw(controller.buttons[techs[(int)pos[2].Y].buttonCombos[x]],
                                        new Rectangle(128 + (64 * x), 275, 50, 50), Color.White);
                                }
                            }
                        }
                        font.Draw(batch, font.large, 224, 332, charge + "%");
                    }
                    // ButtonAlternate shows the first two buttons. While a press is held, the one
                    // that is not now expected (the one just pressed) is drawn small.
                    if (battle_menu_state == MenuState.ButtonAlternate)
                    {
                        for (int x = 0; x < 2; x++)
                        {
                            if (comboButtonPressed && comboPhase != x)
                            {
                                batch.Draw(controller.buttons[techs[(int)pos[2].Y].buttonCombos[x]],
                                    new Rectangle(128 + (64 * x), 275, 50, 50), Color.White);
                            }
                            else
                            {
                                batch.Draw(controller.buttons[techs[(int)pos[2].Y].buttonCombos[x]],
                                    new Rectangle(128 + (64 * x), 268, 64, 64), Color.White);
                            }
                        }
                        font.Draw(batch, font.large, 496, 300, charge + "%");
                    }
                }
                // Items always prompt for A.
                if (last_menu == "Items")
                {
                    if (battle_menu_state == MenuState.ButtonMash)
                    {
                        if (!comboButtonPressed)
                        {
                            batch.Draw(controller.buttons["A"],
                        new Rectangle(368, 268, 64, 64), Color.White);
                        }
                        else
                        {
                            batch.Draw(controller.buttons["A"],
                        new Rectangle(375, 275, 50, 50), Color.White);
                        }

                        font.Draw(batch, font.large, 496, 300, charge + "%");
                    }
                }
            }
            // The message box shows only while message holds text; it is emptied when the scene
            // timer runs out.
            if (message != "")
            {
                batch.Draw(win_tex, new Rectangle(50, 50, 600, 64), Color.White);
                font.Draw(batch, font.medium, message, new Vector2(82, 74), font.color);
            }
            // Counters are drawn last so numbers stay on top of the panels.
            foreach (var c in counters)
            {
                c.DrawMed(batch, font);
            }
        }

        /// <summary>
        /// Returns the smaller of the party size and max: 2 members with max 3 give 2, and 5
        /// members give 3.
        /// </summary>
        public int GetCurrentMaxPlayers(List<Player> players, int max)
        {
            int num = 0;
            if (players.Count <= max)
            {
                num = players.Count;
            }
            else
            {
                num = max;
            }
            return num;
        }
        /// <summary>
        /// Resets the party for the world: level-up flags off, gauges of fighting slots zeroed and
        /// the walking animation restored. The enemy list passed in is emptied, and that list is
        /// the caller's.
        /// </summary>
        public void Unload(List<Player> players, List<Enemy> enemies)
        {
            foreach (Player p in players)
            {
                p.level_up = false;
                if (p.party_slot < player_turn_timer.Length)
                {
                    player_turn_timer[p.party_slot] = 0;
                }
                p.animation_handle = "Walk_South";
            }
            enemies.Clear();
        }

        /// <summary>
        /// Ticks statuses outside Update's per-turn step. Types 0 and 1 act on the active player or
        /// the active enemy, counting down every status, in use or not, and switching it off at 0.
        /// Type 2 ends all non-afterBattle party statuses, as the results phase does.
        /// </summary>
        public void TakeAwayStatus(int type, ref List<Player> players, ref List<Enemy> enemies)
        {
            if (type == 0)
            {
                foreach (StatusEffect status in players[active_turn_slot].statuses)
                {
                    if (status.numTurns > 0)
                        status.numTurns--;
                    if (status.numTurns == 0)
                        status.isInUse = false;
                }
            }
            if (type == 1)
            {
                foreach (StatusEffect status in enemies[active_turn_slot].statuses)
                {
                    if (status.numTurns > 0)
                        status.numTurns--;
                    if (status.numTurns == 0)
                        status.isInUse = false;
                }
            }
            if (type == 2)
            {
                foreach (Player p in players)
                {
                    foreach (StatusEffect status in p.statuses)
                    {
                        if (!status.afterBattle)
                            status.isInUse = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the 3D layer: arena, enemies, then the fighting party models through BasicEffect
        /// at their battle positions. While a scene has more than 1000 ms left, each unit playing
        /// Hit or Helped also gets the effect chosen by last_menu, offset 5 along Z.
        /// </summary>
        public void Draw(ArcLancer.Camera camera, SpriteBatch batch, Window window, Font font,
            List<Player> players, List<Enemy> enemies, List<Item> items, List<Tech> techs, List<Magick> magicks, List<StatusEffect> statusEffects,
            Cursor cursor, GraphicsDevice device, GraphicsDeviceManager graphics)
        {
            #region battlemap
            battleMap.DrawBattle(camera, graphics, device);
            #endregion

            #region Enemies
            foreach (Enemy e in enemies)
            {
                e.Draw(camera, batch, this);
                // Hit and Helped are the target animations set when an action starts, so only
                // targets show effects.
                if (e.animation_handle == "Hit" || e.animation_handle == "Helped")
                {
                    if (fight_scene_timer > 1000)
                    {
                        if (last_menu == "Techs" || last_menu == "Special")
                        {
                            foreach (Tech t in techs)
                            {
                                if (t.is_in_use)
                                {
                                    t.Draw(camera,
                                        e.battle_pos + new Vector3(0, 0, 5), Vector3.Zero, camera_pos);
                                }
                            }
                        }
                        if (last_menu == "Magicks")
                        {
                            magicks[(int)pos[2].Y].Draw(
                                e.battle_pos + new Vector3(0, 0, 5), Vector3.Zero, camera_pos);
                        }
                        if (last_menu == "EnemySkill")
                        {
                            foreach (EnemySkill s in enemies[active_turn_slot].skills)
                            {
                                if (s.is_in_use)
                                {
                                    s.Draw(camera,
                                        e.battle_pos + new Vector3(0, 0, 5), Vector3.Zero, camera_pos);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Players
            foreach (Player p in players)
            {
                if (p.party_slot < player_turn_timer.Length)
                {
                    #region draw model
                    // Absolute bone transforms position each mesh. The world matrix is the mesh's
                    // bone transform followed by a translation to battle_pos, viewed through the
                    // battle camera.
                    Matrix[] transforms = new Matrix[p.battle_model.Bones.Count];
                    p.battle_model.CopyAbsoluteBoneTransformsTo(transforms);

                    foreach (ModelMesh mesh in p.battle_model.Meshes)
                    {
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.TextureEnabled = true;
                            effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(p.battle_pos);
                            effect.View = camera.battleViewMatrix;
                            effect.Projection = camera.projectionMatrix;
                            effect.Texture = p.current_tex;
                        }
                        mesh.Draw();
                    }
                    #endregion
                }

                if (p.party_slot < player_turn_timer.Length)
                {
                    if (p.animation_handle == "Hit" || p.animation_handle == "Helped")
                    {
                        if (fight_scene_timer > 1000)
                        {
                            if (last_menu == "Techs" || last_menu == "Special")
                            {
                                foreach (Tech t in techs)
                                {
                                    if (t.is_in_use)
                                    {
                                        t.Draw(camera,
                                            p.battle_pos + new Vector3(0, 0, 5), Vector3.Zero, camera_pos);
                                    }
                                }
                            }
                            if (last_menu == "Magicks")
                            {
                                magicks[(int)pos[2].Y].Draw(
                                    p.battle_pos + new Vector3(0, 0, 5), Vector3.Zero, camera_pos);
                            }
                            // Every enemy's skills are searched, since here the target is a player
                            // and the acting enemy is not known from it.
                            if (last_menu == "EnemySkill")
                            {
                                foreach (Enemy e in enemies)
                                {
                                    foreach (EnemySkill s in e.skills)
                                    {
                                        if (s.is_in_use)
                                        {
                                            s.Draw(camera,
                                                p.battle_pos + new Vector3(0, 0, 5), Vector3.Zero, camera_pos);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Stretches the texture over an 800 by 600 rectangle from the origin.
        /// </summary>
        public void DrawSky(SpriteBatch batch, Texture2D bkgTex)
        {
            batch.Draw(bkgTex, new Rectangle(0, 0, 800, 600), Color.White);
        }
        #endregion

        /// <summary>
        /// Projects a battle world position through the viewport with the battle view and
        /// projection, then raises it 100 px so counters and markers appear above the model.
        /// </summary>
        public Vector2 GetScreenPosition(GraphicsDevice device, ArcLancer.Camera camera, Vector3 worldPos)
        {
            Vector2 screenPos = Vector2.Zero;

            Vector3 newPos = device.Viewport.Project(worldPos,
                camera.projectionMatrix, camera.battleViewMatrix,
                Matrix.Identity);

            screenPos = new Vector2();

            screenPos.X = newPos.X;
            screenPos.Y = newPos.Y - 100;

            return screenPos;
        }

        /// <summary>
        /// Maps a ratio to a colour: green above 0.6 up to 1, yellow above 0.3 up to 0.6, red from
        /// 0 to 0.3. So 0.45 gives yellow, and a ratio outside 0 to 1, such as 1.2 or a negative
        /// one, keeps the green default.
        /// </summary>
        public Color GetHealth(float healthPercent)
        {
            Color color = new Color(150, 255, 150);
            if (healthPercent > 0.6f && healthPercent <= 1f)
            {
                color = new Color(150, 255, 150);
            }
            if (healthPercent > 0.3f && healthPercent <= 0.6f)
            {
                color = new Color(255, 255, 150);
            }
            if (healthPercent >= 0f && healthPercent <= 0.3f)
            {
                color = new Color(255, 150, 150);
            }

            return color;
        }
    }
}
