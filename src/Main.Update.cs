/*
 * Runs one frame of game logic. It first advances the shared timers, audio, achievement notices
 * and icons. It then folds the current inventory, tech and party numbers into achievement counters
 * and reads input once. After that it dispatches on currentState to one branch per mode: start
 * screen, world map, title, staged save loading, exploration with scene and choice scripting,
 * menu, shop, transition, storyboard, battle, mini-game, movie and credits. The branches are plain
 * ifs in sequence, not else-ifs, so a state set by one branch lets a later branch run in the same
 * frame. Story progress lives in the shared integer array event_handle, whose slots gate warps,
 * scenes and choices. When a scene or choice ends, its handle string is matched against long if
 * chains to queue the next scene, choice, warp, battle, shop or party change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace StarCrossII
{
    public partial class Main : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // These ticks run before any state check, so the menu timer, audio, achievement
            // notices, icons and map title timer advance in every state, including the start
            // screen and save loading.
            menu.UpdateTimer(gameTime);

            // The XNA AudioEngine must be pumped regularly for its cues to progress. Here it is
            // pumped once per frame, before the sound wrapper runs its own per-frame update.
            sound.audio_engine.Update();
            sound.Update(gameTime);

            // The handler runs before the counters below are raised, so a counter changed further
            // down this frame is seen by the handler only on the next frame.
            achievementHandler.Update(gameTime, achievements, sound);
            // Icon and map-title updates take no input state, so they also tick while a menu, shop
            // or battle is open.
            iconHandler.Update();
            map.UpdateTitleTimer(gameTime);

            #region locals

            // The keyboard and pad snapshots are filled once per frame and reused by nearly every
            // branch. The start-screen check polls the pads directly instead, because no pad has
            // been chosen yet.
            KeyboardState keyboardState;
            GamePadState gamePadState;

            #endregion

            #region handle achievement systems

            //collector
            int score = 0;
            // The Collector score counts distinct item kinds with a quantity above zero. For
            // example, quantities {3, 0, 1} give a score of 2.
            foreach (TEA.Item i in items)
            { if (i.quantity > 0) { score++; } }
            // Each counter only ratchets upward: the stored value is replaced only when the new
            // score is larger. Using or selling items never lowers recorded progress. Each
            // achievement is looked up by name twice, once to compare and once to assign.
            if (achievementHandler.GetAchievement("Collector", achievements).variable < score)
            { achievementHandler.GetAchievement("Collector", achievements).variable = score; }

            //item hoarder
            score = 0;
            // The score is reset to 0 and reused. Item Hoarder keeps the single largest stack, so
            // quantities {3, 0, 12} give 12.
            foreach (TEA.Item i in items)
            { if (i.quantity > score) { score = i.quantity; } }
            if (achievementHandler.GetAchievement("Item Hoarder", achievements).variable < score)
            { achievementHandler.GetAchievement("Item Hoarder", achievements).variable = score; }

            //pumped
            score = 0;
            // Pumped tracks the highest level among owned techs. With no techs the score stays 0,
            // so the stored value is never lowered.
            foreach (TEA.Tech t in techs)
            { if (t.level > score) { score = t.level; } }
            if (achievementHandler.GetAchievement("Pumped", achievements).variable < score)
            { achievementHandler.GetAchievement("Pumped", achievements).variable = score; }

            //master grinder & team grinder
            int totalLevels = 0;
            // The score is reset again so the party loop below measures only player levels.
            score = 0;
            // One pass over the party gives both the level sum and the top level. Levels {5, 7, 3}
            // give totalLevels 15 and score 7. Members stashed in players_holding are not counted
            // while they are out of players.
            foreach (Player p in players)
            { totalLevels = totalLevels + p.level;
            if (p.level > score) { score = p.level; } }
            // Master Grinder keeps the best single level. The Team Grinder check that follows uses
            // the level sum, and the Skill Master check after it uses the number of owned techs,
            // under the same upward-only rule.
            if (achievementHandler.GetAchievement("Master Grinder", achievements).variable < score)
            { achievementHandler.GetAchievement("Master Grinder", achievements).variable = score; }
            // Party changes by the story scripts below can make totalLevels drop for a while, but
            // because of the ratchet the stored Team Grinder value stays at its highest.
            if (achievementHandler.GetAchievement("Team Grinder", achievements).variable < totalLevels)
            { achievementHandler.GetAchievement("Team Grinder", achievements).variable = totalLevels; }

            //skill master
            if (achievementHandler.GetAchievement("Skill Master", achievements).variable < techs.Count)
            { achievementHandler.GetAchievement("Skill Master", achievements).variable = techs.Count; }

            #endregion

            // trialMode is cleared on every frame before input is read. The load-slot condition in
            // the title branch requires it to be false.
            trialMode = false;
            // This is the single keyboard and pad snapshot for the frame. pIndex is the pad chosen
            // on the start screen, and most branches below pass it on.
            keyboardState = Keyboard.GetState();
            gamePadState = GamePad.GetState(pIndex);

            if (currentState != CurrentState.Start)
            { gamePadState = GamePad.GetState(pIndex); }

            // While F1 is held, the game switches to full screen and ApplyChanges runs on every
            // frame the key stays down. This code only ever sets full screen on and never turns it
            // back off.
            if (keyboardState.IsKeyDown(Keys.F1))
            {
                if (graphics.IsFullScreen == false)
                {
                    graphics.IsFullScreen = true;
                }
                graphics.ApplyChanges();
            }

            #region title check

            // On the start screen, Space on the keyboard or Start on any of the four pads
            // advances. The pad checks run in order, so if several pads press Start together the
            // highest-numbered one becomes pIndex. With Space alone, pIndex keeps its previous
            // value.
            if (currentState == CurrentState.Start)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.Space) ||
                    GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                {
                    // The pad that pressed Start becomes the active pad, and all later updates
                    // read only that pad through pIndex.
                    if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
                    { pIndex = PlayerIndex.One; }
                    if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
                    { pIndex = PlayerIndex.Two; }
                    if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
                    { pIndex = PlayerIndex.Three; }
                    if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                    { pIndex = PlayerIndex.Four; }

                    // Moving to Title here lets the title branch below run in this same frame,
                    // using the snapshot taken before pIndex changed.
                    sound.PlaySfx("decision");
                    sound.PlayMusic("Opening");
                    currentState = CurrentState.Title;
                }
            }

            #endregion

            // The world map updates with the active pad until its done flag is set. Exploration
            // then resumes. If a world was picked, the location entry at cursor row pos.Y supplies
            // the start map, the spawn point and the music.
            if (currentState == CurrentState.WorldMap)
            {
                worldmap.Update(gameTime, pIndex);

                if (worldmap.done)
                {
                    // The state is switched to Explore before the selection is examined, so
                    // backing out of the map without a selection also returns to exploration.
                    currentState = CurrentState.Explore;

                    if (worldmap.worldSelected)
                    {
                        // The row index comes from the truncated Y of the cursor, and it must be a
                        // valid index into worldmap.locations. The same flag slot is given as
                        // map.contains_enemies when a save is reloaded; here it is false.
                        LoadMap(worldmap.locations[(int)worldmap.pos.Y].start_map, false);
                        SetPlayer(worldmap.locations[(int)worldmap.pos.Y].start_pos);
                        sound.PlayMusic(worldmap.locations[(int)worldmap.pos.Y].start_music);

                        // worldID values 2 to 6 each set one arrival achievement's variable
                        // straight to 1, without the upward-only check used above. Any other ID,
                        // for example 1, sets nothing.
                        if (worldmap.locations[(int)worldmap.pos.Y].worldID == 2)
                        { achievementHandler.GetAchievement("Off World", achievements).variable = 1; }
                        if (worldmap.locations[(int)worldmap.pos.Y].worldID == 3)
                        { achievementHandler.GetAchievement("Pteros", achievements).variable = 1; }
                        if (worldmap.locations[(int)worldmap.pos.Y].worldID == 4)
                        { achievementHandler.GetAchievement("Return To Avia", achievements).variable = 1; }
                        if (worldmap.locations[(int)worldmap.pos.Y].worldID == 5)
                        { achievementHandler.GetAchievement("Beneath The Sands", achievements).variable = 1; }
                        if (worldmap.locations[(int)worldmap.pos.Y].worldID == 6)
                        { achievementHandler.GetAchievement("Krux", achievements).variable = 1; }
                    }

                    // The world map's content manager is unloaded and disposed whether or not a
                    // world was chosen, so its assets are released every time the map closes.
                    world_content.Unload();
                    world_content.Dispose();
                }
            }

            #region title

            // A title selection needs Enter or A and a title.timer of 0. Branches that return here
            // set the timer to 300, so a press carried over from the previous screen is ignored
            // until the timer is back at 0.
            if (currentState == CurrentState.Title)
            {
                if (keyboardState.IsKeyDown(Keys.Enter) ||
                     gamePadState.IsButtonDown(Buttons.A))
                {
                    // The timer gate wraps both the main-menu and load-menu handling, so neither
                    // responds while a return delay is still running.
                    if (title.timer == 0)
                    {
                        #region menu selection

                        // The main-menu rows are read from title.pos.Y: row 0 starts a new game,
                        // row 2 exits and row 3 shows the end credits. Row 1, like any other row,
                        // takes no action in this block.
                        if (title.titlestate == TEA.Title.TitleState.Main)
                        {
                            if (title.pos.Y == 0)
                            {
                                // A new game is set up in this order. The starting room loads, the
                                // leader is placed at x 32, z 32 and the music starts. Then one
                                // player update runs against the new map, taking scene by ref.
                                // Scene is replaced with "Start" right after, so any scene that
                                // update produced is dropped.
                                try
                                {
                                    LoadMap("KiegansRoom", false);
                                    SetPlayer(new Vector3(32, 0, 32));
                                    sound.PlayMusic("In Orbit");
                                    players[0].Update(gameTime, PlayerIndex.One, map, ref scene);
                                    scene = new TEA.Scene("Start");
                                    // Achievements are read from storage through the shared
                                    // container, which is passed by ref because the handler may
                                    // replace it.
                                    achievements = achievementHandler.Load(deviceManager, ref container, achievements);
                                    currentState = CurrentState.Explore;

                                    // Prologue credits start only after the state has become
                                    // Explore. A failure here also falls into the catch below.
                                    LoadCredits("Prologue", "Sun", "Sounding Strong");
                                }
                                catch
                                {
                                    // Any exception anywhere in the new-game sequence, whether
                                    // from content, storage or credits, lands here. All content is
                                    // reloaded and the state is forced back to Title, so
                                    // exploration never begins on a half-built game.
                                    LoadContent();
                                    currentState = CurrentState.Title;
                                }
                            }
                            if (title.pos.Y == 2)
                            {
                                // Game.Exit asks the XNA loop to stop once the current frame
                                // finishes.
                                this.Exit();
                            }
                            if (title.pos.Y == 3)
                            {
                                // End credits are started from the title. The credits branch below
                                // returns to Title when its oldState is Title.
                                LoadCredits("End Credits", "Sun", "Sounding Strong");
                            }

                        }

                        // The load submenu starts loading only when slot files[pos.Y] has a
                        // non-null, non-empty player list, so empty slots are ignored. Loading
                        // begins at stage 0. percentComplete is set to 12, the index of the last
                        // loading stage.
                        if (title.titlestate == TEA.Title.TitleState.Load && title.timer == 0 && !trialMode && files[(int)title.pos.Y].players != null && files[(int)title.pos.Y].players.Count > 0)
                        {
                            currentState = CurrentState.LoadingGame;
                            percentLoaded = 0;
                            percentComplete = 12;
                        }

                        #endregion
                    }
                }

                // The title screen updates only if no selection above left the Title state. On the
                // frame a new game or a load starts, the title menu does not update. It receives
                // nearly all game lists and handlers, plus the storage container by ref, because
                // its save and load screens work on them directly.
                if (currentState == CurrentState.Title)
                { title.Update(gameTime, pIndex, sound, players, map.npcs, equips, items, techs, magicks, map_handler, player_handler, item_handler, equip_handler, tech_handler, magick_handler, files, GraphicsDevice, deviceManager, ref container); }
            }

            #endregion

            #region loading game

            // Loading does one stage per frame. percentLoaded selects the stage from 0 to 12, and
            // the counter is bumped after each one. Loading slot 2 therefore takes 13 frames: main
            // players, side players, equips, items, techs, map, quests, locations, achievements,
            // mini-game, sound, events file, then the final set-up.
            if (currentState == CurrentState.LoadingGame)
            {
                try
                {
                    // Every stage reads the slot at the truncated title.pos.Y. The title branch
                    // does not run in this state, so the cursor, and with it the slot, stays fixed
                    // for the whole load.
                    if (percentLoaded == 0)
                    { players = player_handler.Load("Players", (int)title.pos.Y, GraphicsDevice, deviceManager, ref container); }
                    // Side players are the party members held outside the active list, the same
                    // list the story scripts swap in and out through players_holding.
                    if (percentLoaded == 1)
                    { players_holding = player_handler.Load("SidePlayers", (int)title.pos.Y, GraphicsDevice, deviceManager, ref container); }
                    if (percentLoaded == 2)
                    { equips = equip_handler.Load((int)title.pos.Y, deviceManager, ref container); }
                    if (percentLoaded == 3)
                    { items = item_handler.Load((int)title.pos.Y, deviceManager, ref container); }
                    if (percentLoaded == 4)
                    { techs = tech_handler.Load((int)title.pos.Y, GraphicsDevice, deviceManager, ref container); }
                    // The current map's NPC list is handed over by ref before map itself is
                    // reassigned to the loaded map.
                    if (percentLoaded == 5)
                    { map = map_handler.Load(ref map.npcs, (int)title.pos.Y, deviceManager, ref container); }
                    if (percentLoaded == 6)
                    { quests = quest_handler.Load((int)title.pos.Y, deviceManager, ref container); }
                    if (percentLoaded == 7)//locations
                    { locations = location_handler.Load((int)title.pos.Y, deviceManager, ref container); }
                    if (percentLoaded == 8)//achievements
                    { achievements = achievementHandler.Load(deviceManager, ref container, achievements); }
                    // Mini-game state is restored straight into the space-ship mini-game's fields:
                    // missions, menu, store ships, mails and ships, all by ref.
                    if (percentLoaded == 9)//minigame
                    {
                        miniGameSystem.Load((int)title.pos.Y, ref container, deviceManager, ref miniGameSpaceShip.missions, ref miniGameSpaceShip.menu,
                        ref miniGameSpaceShip.storeShips, ref miniGameSpaceShip.mails, ref miniGameSpaceShip.m_Ships);
                    }
                    if (percentLoaded == 10)//sound
                    { sound_handler.Load(sound, (int)title.pos.Y, deviceManager, ref container); }
                    // This stage reads the events file directly instead of through a handler. It
                    // opens a storage container and waits on it, reads fixed header lines into the
                    // menu and screen size, then reads one event flag per line into event_handle.
                    if (percentLoaded == 11)//local save
                    {
                        #region Initialize storage

                        //pick save device
                        IAsyncResult result = StorageDevice.BeginShowSelector(
                                                    PlayerIndex.One, null, null);
                        // EndShowSelector blocks until the device choice completes, so this stage
                        // can stall the frame until storage is ready.
                        StorageDevice device = StorageDevice.EndShowSelector(result);

                        // Open a storage container.
                        IAsyncResult containerResult =
                            device.BeginOpenContainer(storagePath, null, null);

                        // Wait for the WaitHandle to become signaled.
                        containerResult.AsyncWaitHandle.WaitOne();

                        // The container opened here overwrites the shared container field that the
                        // other stages received by ref, and it is disposed at the end of this
                        // stage.
                        container = device.EndOpenContainer(containerResult);

                        // Close the wait handle.
                        containerResult.AsyncWaitHandle.Close();

                        #endregion

                        #region Read the event data

                        // i is the next event_handle slot to fill, starting from slot 0.
                        int i = 0;
                        //Load Game Saves
                        string titleDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");
                        // The saved-games folder is created under the container's display name if
                        // needed. Opening with FileMode.Open still throws when the slot's events
                        // file is missing, and the catch below then handles it.
                        container.CreateDirectory(titleDirectory);

                        // The file name is built from the slot, so slot 1 reads "events_1.tea" in
                        // that folder.
                        Stream events_Stream = container.OpenFile(titleDirectory + "events_" + (int)title.pos.Y + ".tea", System.IO.FileMode.Open);
                        StreamReader events_reader = new StreamReader(events_Stream);

                        // Line order is fixed: gold, guild rank, hours, minutes and seconds
                        // played, then four screen-size numbers. Parsing uses InvariantCulture, so
                        // the format does not depend on the machine's locale. A short file makes
                        // ReadLine return null and Parse throw, which reaches the catch.
                        menu.gold = Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture);
                        menu.guildRank = Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture);
                        menu.hours_played = Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture);
                        menu.minutes_played = Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture);
                        menu.seconds_played = Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture);
                        // C# evaluates arguments left to right, so the next four lines map in file
                        // order to the Rectangle's X, Y, width and height.
                        screenSize = new Rectangle(Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture),
                            Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture), Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture), Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture));


                        //while not at the end of the file
                        while (!(events_reader.EndOfStream))
                        {
                            // Each remaining line is one flag, filled from slot 0 upward. Slots
                            // past the last line keep the values they already had. A file with
                            // more lines than event_handle has elements throws, which reaches the
                            // catch.
                            event_handle[i] = Int32.Parse(events_reader.ReadLine(), CultureInfo.InvariantCulture);
                            i++;
                        }
                        // Closing the StreamReader also closes the stream it wraps.
                        events_reader.Close();


                        container.Dispose();
                        #endregion
                    }
                    // The final stage reloads the saved map by name with its saved enemy flag.
                    // LoadPlayers then sets up the loaded party.
                    if (percentLoaded == 12)//fin
                    {
                        // loaded_game is set before the map is loaded, so the LoadMap and
                        // LoadPlayers calls that follow already see it as true.
                        loaded_game = true;
                        LoadMap(map.name, map.contains_enemies);
                        LoadPlayers();

                        // Saved status effects are stored as names. Any StatusEffect on a player
                        // whose name appears in that player's savedStatuses is switched on.
                        // Effects not named are left as they are.
                        foreach (Player p in players)
                        {
                            foreach (StarCross.StatusEffect s in p.statuses)
                            {
                                foreach (string se in p.savedStatuses)
                                {
                                    if (s.name == se)
                                    { s.isInUse = true; }
                                }
                            }

                            // The saved names are consumed here: the list is set to null once the
                            // effects are restored.
                            p.savedStatuses = null;
                        }

                        // Techs and magicks are set up only when their lists are non-empty. Items
                        // are set up in every case.
                        if (techs.Count > 0)
                        { LoadTechs(); }
                        if (magicks.Count > 0)
                        { LoadMagicks(); }
                        LoadItems();

                        currentState = CurrentState.Explore;

                        // The new scene is built with a null handle, so no handle comparison in
                        // the explore branch matches on the first frame after a load.
                        scene = new TEA.Scene(null);
                    }

                    // The counter advances after every stage, the final one included, so after
                    // stage 12 the LoadingGame branch is no longer entered because the state is
                    // now Explore.
                    percentLoaded++;
                    // Draw and Present are called from inside Update so each stage's progress
                    // frame reaches the screen before the next stage's blocking load.
                    Draw(gameTime);
                    GraphicsDevice.Present();
                }
                catch
                {
                    // A failure in any stage returns the title to its main menu, reloads content
                    // and sets the 300 delay. This catch does not itself change currentState or
                    // percentLoaded.
                    title.titlestate = TEA.Title.TitleState.Main;
                    LoadContent();
                    title.timer = 300;
                }

            }

            #endregion

            #region game over

            // From game over or the finish screen, Escape or Back returns to the title main menu
            // with the 300 delay, freshly loaded content and the opening music.
            if ((currentState == CurrentState.GameOver || currentState == CurrentState.Finish) &&
                (keyboardState.IsKeyDown(Keys.Escape) || gamePadState.IsButtonDown(Buttons.Back)))
            {
                currentState = CurrentState.Title;
                title.titlestate = TEA.Title.TitleState.Main;
                title.timer = 300;
                LoadContent();
                sound.PlayMusic("Opening");
            }

            #endregion

            #region explore

            // Exploration updates the world only once the loading screen is done. Until then only
            // the loading screen runs. The scene and choice resolution further down runs in both
            // cases.
            if (currentState == CurrentState.Explore)
            {
                if (loadingScreenHandler.isDone)
                {
                    // Free movement, random encounters, opening the menu and the map update run
                    // only while no scene and no choice is active, so cutscenes and dialogue
                    // freeze the leader.
                    if (scene.on == false && choice.on == false)
                    {
                        //player update
                        players[0].Update(gameTime, pIndex, map, ref scene);
                        // The player update sets encounter_bingo to 1 to signal a random
                        // encounter. A battle is started with a first argument of false, unlike
                        // the scripted battles below, and the flag is cleared at once so one
                        // encounter starts exactly one battle.
                        if (players[0].encounter_bingo == 1)
                        { LoadBattle(false, map.tex_path, map.bkg_path, true); players[0].encounter_bingo = 0; }

                        // Opening the menu only switches state. The map still updates this frame,
                        // and the menu branch takes over from the next check on.
                        if (keyboardState.IsKeyDown(Keys.M) || gamePadState.IsButtonDown(Buttons.Start))
                        { currentState = CurrentState.Menu; }

                        map.Update(gameTime, pIndex, players);
                    }

                    //npc update
                    foreach (TEA.Npc n in map.npcs)
                    { n.Update(players[0], gameTime, scene, choice, map, GraphicsDevice); }

                    //scene update
                    if (scene.on)
                    {
                        // During a scene the leader is moved by the scene's script, and the camera
                        // is placed from the scene instead of following the player.
                        players[0].UpdateSceneMove(gameTime, ref scene);
                        players[0].UpdateCamera(scene, camera);
                    }

                    //nothing on or it is on and is at the last phase, so move the camera normally
                    if (scene.on == false || (scene.on && scene.header[scene.phase] == "MovePlayer"))
                    {
                        // The follow camera runs when no scene is on, or when the current phase
                        // header is "MovePlayer". The ground adjustment is applied after the
                        // follow step.
                        camera.Update(players[0]);
                        camera.UpdateForGround(map);
                    }

                    //update scene
                    scene.Update(gameTime, pIndex, event_handle, sound);

                    //choice update
                    if (choice.on)
                    { choice.Update(gameTime, pIndex); }
                }
                else
                {
                    // While a loading screen is active, nothing else in the world updates,
                    // including NPCs, scenes and choices.
                    loadingScreenHandler.Update(gameTime, pIndex);
                }

                #region scene settings

                //scene handling
                if (choice.end)
                {
                    // When a choice finishes, its handle names the prompt and choiceMade is the
                    // index of the option picked, in the order the labels were given to the
                    // Choice. For the battle simulator, option 0 starts a battle and queues
                    // "BattleSimOver" for when exploration resumes.
                    if (choice.handle == "Choice BattleSim001")
                    {
                        if (choice.choiceMade == 0)
                        {
                            LoadBattle(false, map.tex_path, map.bkg_path, false);
                            scene = new TEA.Scene("BattleSimOver");

                            // Slot 4 marks the battle simulator as done, and slot 5 marks the VR
                            // space mission as done (set by the mini-game branch). When both are 1
                            // and slot 2 is below 2, slot 2 becomes 2. For example, with slot 2 at
                            // 1 and slot 5 already 1, slot 2 becomes 2, and "New Mission" then
                            // offers Mission001.
                            event_handle[4] = 1;
                            if (event_handle[4] == 1 && event_handle[5] == 1 && event_handle[2] < 2)
                            { event_handle[2] = 2; }
                        }
                        else
                        { scene = new TEA.Scene("BattleSimOver"); }
                    }

                    // Accepting the space simulator saves the current music name for the return
                    // trip, stops the music and enters Mission. The mini-game is reset to its
                    // in-game state: main menu, cursor row 0, layer 0, a 300 timer and the active
                    // pad. Its separate audio engine is pumped once before its music starts.
                    if (choice.handle == "Choice SpaceSim001")
                    {
                        if (choice.choiceMade == 0)
                        {
                            oldMiniGameMusic = sound.bgm.Name;
                            sound.StopMusic();
                            currentState = CurrentState.Mission;
                            miniGameSpaceShip.isDone = false;
                            miniGameSpaceShip.currentState = SpaceAdventure.SpaceShip.CurrentState.isInGame;
                            miniGameSpaceShip.menu.currentState = SpaceAdventure.m_Menu.CurrentState.isInMainMenu;
                            miniGameSpaceShip.menu.pos[0].Y = 0;
                            miniGameSpaceShip.menu.layer = 0;
                            miniGameSpaceShip.menu.timer = 300;
                            miniGameSpaceShip.pIndex = pIndex;
                            miniGameSpaceShip.sound.audio_engine.Update();
                            miniGameSpaceShip.sound.PlayMusic("Ancient Wonder");
                            // The follow-up scene is queued now but only plays once the mini-game
                            // ends and the state returns to Explore.
                            scene = new TEA.Scene("SpaceSimOver");
                        }
                        else
                        { scene = new TEA.Scene("SpaceSimOver"); }
                    }

                    // The science lab shop opens only while guildRank is in the range 0 to 4.
                    // Outside that range, accepting does nothing further. The shop is built with
                    // the quests list by ref and a single item name.
                    if (choice.handle == "Choice ScienceLab001")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (menu.guildRank >= 0 && menu.guildRank < 5)
                            { shop = new TEA.Shop(ref quests, new string[] { "Pepper Bomb" }); currentState = CurrentState.Shop; }
                        }
                        else
                        { scene = new TEA.Scene("SpaceSimOver"); }
                    }

                    // Option 0 of the tribute needs one Brittle Claw, which is then removed.
                    // Option 1 needs one Brittle Fang, keeps it and adds a Mid-Potion. Both
                    // successes set slot 14 to 2, which opens the castle entrance warp. The third
                    // option matches neither check, so only the reset below runs.
                    if (choice.handle == "Choice Tribute")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Brittle Claw", 1))
                            { scene = new TEA.Scene("You May Enter"); event_handle[14] = 2; item_handler.Remove("Brittle Claw", 1, items); }
                            else
                            { scene = new TEA.Scene("Dont Lie To Me"); }
                        }

                        if (choice.choiceMade == 1)
                        {
                            if (HasItem("Brittle Fang", 1))
                            { scene = new TEA.Scene("You May Especially Enter"); event_handle[14] = 2; item_handler.Add("Mid-Potion", 1, items); }
                            else
                            { scene = new TEA.Scene("Dont Lie To Me"); }
                        }
                    }

                    // Option 0 hands over ten Thin Needles and sets slot 32. With fewer than ten,
                    // "Try Again" plays and nothing is removed. Slot 32 is one of the two flags
                    // the "Elder Key" scene requires.
                    if (choice.handle == "Choice Herbs")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Thin Needle", 10))
                            { scene = new TEA.Scene("Thankyou Much"); event_handle[32] = 1; item_handler.Remove("Thin Needle", 10, items); }
                            else
                            { scene = new TEA.Scene("Try Again"); }
                        }
                        else
                        { scene = new TEA.Scene("Keep Looking"); }
                    }

                    // Option 0 hands over ten Onyx Fangs and sets slot 33, the second flag
                    // required by "Elder Key".
                    if (choice.handle == "Choice Pelts")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Onyx Fang", 10))
                            { scene = new TEA.Scene("Thankyou Much"); event_handle[33] = 1; item_handler.Remove("Onyx Fang", 10, items); }
                            else
                            { scene = new TEA.Scene("Try Again"); }
                        }
                        else
                        { scene = new TEA.Scene("Keep Looking"); }
                    }

                    // Each of the four altar prompts takes ten of its own item and sets one slot
                    // from 34 to 37. With all four at 1, "Altar Luxon005" warps to the village.
                    // Declining these prompts sets nothing.
                    if (choice.handle == "Choice Altar Luxon001")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Viper Needle", 10))
                            { scene = new TEA.Scene("Altar001 Opens"); event_handle[34] = 1; item_handler.Remove("Viper Needle", 10, items); }
                            else
                            { scene = new TEA.Scene("Not Enough Items"); }
                        }
                    }
                    if (choice.handle == "Choice Altar Luxon002")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Apple Bomb", 10))
                            { scene = new TEA.Scene("Altar002 Opens"); event_handle[35] = 1; item_handler.Remove("Apple Bomb", 10, items); }
                            else
                            { scene = new TEA.Scene("Not Enough Items"); }
                        }
                    }
                    if (choice.handle == "Choice Altar Luxon003")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Adamant Fang", 10))
                            { scene = new TEA.Scene("Altar003 Opens"); event_handle[36] = 1; item_handler.Remove("Adamant Fang", 10, items); }
                            else
                            { scene = new TEA.Scene("Not Enough Items"); }
                        }
                    }
                    if (choice.handle == "Choice Altar Luxon004")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Onyx Claw", 10))
                            { scene = new TEA.Scene("Altar004 Opens"); event_handle[37] = 1; item_handler.Remove("Onyx Claw", 10, items); }
                            else
                            { scene = new TEA.Scene("Not Enough Items"); }
                        }
                    }

                    // Depositing seven Enigma Shards only leads to a question. Slots 45 and 46 are
                    // set by answering correctly, not by depositing.
                    if (choice.handle == "Choice GiveShard001")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Enigma Shard", 7))
                            { scene = new TEA.Scene("AbyssQuestion001"); item_handler.Remove("Enigma Shard", 7, items); }
                            else
                            { scene = new TEA.Scene("Not Enough Items"); }
                        }
                    }
                    if (choice.handle == "Choice GiveShard002")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (HasItem("Enigma Shard", 7))
                            { scene = new TEA.Scene("AbyssQuestion002"); item_handler.Remove("Enigma Shard", 7, items); }
                            else
                            { scene = new TEA.Scene("Not Enough Items"); }
                        }
                    }
                    // Question one is passed only by option index 1, and question two only by
                    // index 2. Any other answer plays "Incorrect Answer". The shards are already
                    // spent, and the altar offers the deposit again while its slot is still 0.
                    if (choice.handle == "Choice AbyssQuestion001")
                    {
                        if (choice.choiceMade == 1)
                        { event_handle[45] = 1; scene = new TEA.Scene("Correct Answer001"); }
                        else
                        { scene = new TEA.Scene("Incorrect Answer"); }
                    }
                    if (choice.handle == "Choice AbyssQuestion002")
                    {
                        if (choice.choiceMade == 2)
                        { event_handle[46] = 1; scene = new TEA.Scene("Correct Answer002"); }
                        else
                        { scene = new TEA.Scene("Incorrect Answer"); }
                    }

                    // Slot 8 is a meter from 0 to 100. Option 0 subtracts 10, floored at 0, except
                    // that a value of exactly 100 is left alone. Option 1 adds 10, capped at 100.
                    // For example, 95 plus 10 gives 105, clamped to 100; 5 minus 10 gives -5,
                    // raised to 0.
                    if (choice.handle == "Choice BefriendKayla001")
                    {
                        if (choice.choiceMade == 0)
                        {
                            if (event_handle[8] != 100)
                            {
                                event_handle[8] = event_handle[8] - 10;
                                if (event_handle[8] < 0)
                                { event_handle[8] = 0; }
                            }
                            scene = new TEA.Scene("Into The Ruins Immature");
                        }
                        if (choice.choiceMade == 1)
                        {
                            event_handle[8] = event_handle[8] + 10;
                            if (event_handle[8] > 100)
                            { event_handle[8] = 100; }
                            scene = new TEA.Scene("Into The Ruins Mature");
                        }
                    }

                    //reset
                    choice = new AdventureRpg.Choice();
                    // After any finished choice, matched or not, choice is replaced by a blank one
                    // and the leader's timer is set to 300, the same value the scene reset at the
                    // end of this block uses.
                    players[0].timer = 300;
                }

                // Scene outcomes are handled only when the scene has ended and the event slot it
                // names in event_handle_switch is still below 1. When that slot is 1 or more, none
                // of the handlers below run, and neither does the reset at the end of this block.
                // The checks are sequential ifs that read scene each time, so once a handler
                // replaces scene, later checks test the new scene.
                if (scene.end && event_handle[scene.event_handle_switch] < 1)
                {
                    #region reset

                    // When "Explorer Extrordinaire" ends, it offers the two-option prompt that
                    // moves the slot 8 meter.
                    if (scene.handle == "Explorer Extrordinaire" && scene.end)
                    {
                        choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice BefriendKayla001", "We're actually engaged.", "Sorry, but you got the wrong idea.", "", 2);
                    }
                    // Both endings of the ruins prompt hide the NPC named Beckans001 on the
                    // current map instead of removing it.
                    if (scene.handle == "Into The Ruins Mature" && scene.end)
                    {
                        foreach (TEA.Npc n in map.npcs)
                        {
                            if (n.name == "Beckans001")
                            { n.is_hidden = true; }
                        }
                    }
                    if (scene.handle == "Into The Ruins Immature" && scene.end)
                    {
                        foreach (TEA.Npc n in map.npcs)
                        {
                            if (n.name == "Beckans001")
                            { n.is_hidden = true; }
                        }
                    }
                    // When "Am I Dead" ends, the whole party is fully healed and returned to the
                    // starting room at the same spot a new game uses. "Deja Vu" is queued and a
                    // credits sequence starts.
                    if (scene.handle == "Am I Dead" && scene.end)
                    {
                        player_handler.FullHeal(players);
                        sound.PlayMusic("In Orbit");
                        LoadMap("KiegansRoom", false);
                        SetPlayer(new Vector3(32, 0, 32));
                        scene = new TEA.Scene("Deja Vu");
                        LoadCredits("Unrest", "Sun", "Electro Static");
                    }
                    // This tribute prompt has three options, and only the first two are acted on
                    // by the choice handler above.
                    if (scene.handle == "Have It Yet" && scene.end)
                    {
                        choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice Tribute", "Here's the claw.", "Heres the fang.", "Not yet.", 3);
                    }
                    // "Voice Of Reason" restores the full party that "Meet Lord Vance" had stashed
                    // in players_holding. It renumbers party_slot from 0 to match list order,
                    // gives the holding field a new empty list and chains into "Vacant Room".
                    if (scene.handle == "Voice Of Reason" && scene.end)
                    {
                        players = players_holding;

                        for (int p = 0; p < players.Count; p++)
                        { players[p].party_slot = p; }

                        players_holding = new List<Player>();
                        scene = new TEA.Scene("Vacant Room");
                        sound.PlayMusic("Throbbing Heart");
                    }
                    // Hides the NPC Vance002, warps to the lord's quarters and chains into "Shes
                    // Gone".
                    if (scene.handle == "Vacant Room" && scene.end)
                    {
                        foreach (TEA.Npc n in map.npcs)
                        {
                            if (n.name == "Vance002")
                            { n.is_hidden = true; }
                        }

                        LoadWarp("OracleCastle_LordsQuarters", false);
                        SetPlayer(new Vector3(160, 0, 48));
                        scene = new TEA.Scene("Shes Gone");
                    }
                    // "Shes Gone" adds a new member to the full party and sets it up. It then
                    // stores that full list in players_holding and makes players a new filtered
                    // list (FindAll builds a copy) without one named member. The remaining
                    // members' slots are renumbered.
                    if (scene.handle == "Shes Gone" && scene.end)
                    {
                        players.Add(new Player("Vance Richtford", players));
                        LoadPlayers();
                        players_holding = players;
                        players = players.FindAll(p1 => p1.name != "Higan Loyen");
                        for (int p = 0; p < players.Count; p++)
                        { players[p].party_slot = p; }

                        // The new member was appended last and is not the one filtered out, so it
                        // is still the last element. It takes the leader's experience and levels
                        // up until that experience no longer exceeds needed_experience; when the
                        // two are equal the loop stops.
                        players[players.Count - 1].current_experience = players[0].current_experience;
                        while (players[players.Count - 1].current_experience > players[players.Count - 1].needed_experience)
                        { players[players.Count - 1].LevelUp(magicks, techs, GraphicsDevice); }

                        sound.PlayMusic("Brick And Stone");
                    }
                    // Hides the NPC Higan003 once "The Ritual" ends.
                    if (scene.handle == "The Ritual" && scene.end)
                    {
                        foreach (TEA.Npc n in map.npcs)
                        {
                            if (n.name == "Higan003")
                            { n.is_hidden = true; }
                        }
                    }
                    // "SecretKey" pays out only while slot 20 is 1, which the terminal warp sets
                    // when it is tried without its key. The player receives the crypt key and slot
                    // 20 moves to 2, so the payout happens once. The crypt warp checks for that
                    // key.
                    if (scene.handle == "SecretKey" && scene.end && event_handle[20] == 1)
                    {
                        scene = new TEA.Scene("The Ritual Pt2");
                        item_handler.Add("Key Crypt", 1, items);
                        event_handle[20] = 2;
                    }
                    // When "Repentance" ends, the player warps to the throne room without an
                    // explicit SetPlayer and "Demon And Wife" is queued.
                    if (scene.handle == "Repentance" && scene.end)
                    {
                        LoadWarp("OracleCastle_ThroneRoom", false);
                        scene = new TEA.Scene("Demon And Wife");
                    }
                    // "Demon And Wife" adds two new members, each given the leader's experience
                    // and levelled up with the same loop as above. It then appends the member held
                    // back in players_holding since "Shes Gone" and clears that holding list.
                    if (scene.handle == "Demon And Wife" && scene.end)
                    {
                        players.Add(new Player("Raya Richtford", players));
                        players[players.Count - 1].current_experience = players[0].current_experience;
                        while (players[players.Count - 1].current_experience > players[players.Count - 1].needed_experience)
                        { players[players.Count - 1].LevelUp(magicks, techs, GraphicsDevice); }

                        players.Add(new Player("Filga Loyen", players));
                        players[players.Count - 1].current_experience = players[0].current_experience;
                        while (players[players.Count - 1].current_experience > players[players.Count - 1].needed_experience)
                        { players[players.Count - 1].LevelUp(magicks, techs, GraphicsDevice); }

                        foreach (Player p in players_holding)
                        {
                            if (p.name == "Higan Loyen")
                            { players.Add(p); }
                        }
                        players_holding.Clear();

                        // The slots are renumbered after the additions. Slot 22 set to 1 locks the
                        // chapel west warp, slot 10 set to 3 lets neither Aracas check in "New
                        // Mission" fire, and slot 23 set to 1 makes "New Mission" offer
                        // Mission003.
                        for (int p = 0; p < players.Count; p++)
                        { players[p].party_slot = p; }

                        LoadPlayers();
                        event_handle[22] = 1;
                        event_handle[10] = 3;
                        event_handle[23] = 1;
                    }
                    // "Key To The Kingdom" is queued only while slot 30 is 0, and the slot is then
                    // set, so it plays once. That scene in turn leads to a battle and then
                    // "Revelation".
                    if (scene.handle == "Shrine Kriss" && scene.end && event_handle[30] == 0)
                    {
                        scene = new TEA.Scene("Key To The Kingdom");
                        event_handle[30] = 1;
                    }
                    // "Revelation" sets slot 23 to 3, so the Avia mission is no longer offered,
                    // and slot 31 to 1, so "New Mission" offers Mission004.
                    if (scene.handle == "Revelation" && scene.end)
                    {
                        event_handle[23] = 3;
                        event_handle[31] = 1;
                    }
                    // "Elder Key" needs both gathering quests done (slots 32 and 33). The mountain
                    // key is handed over only when the player does not already hold it, and repeat
                    // visits play "Elder Key Has". That key opens the winding-path warp.
                    if (scene.handle == "Elder Key" && scene.end)
                    {
                        if (event_handle[32] == 1 && event_handle[33] == 1)
                        {
                            if (!HasItem("Key Mtn"))
                            {
                                scene = new TEA.Scene("Elder Key Give");
                                item_handler.Add("Key Mtn", 1, items);
                            }
                            else
                            { scene = new TEA.Scene("Elder Key Has"); }
                        }
                        else
                        { scene = new TEA.Scene("Need Elder Key"); }
                    }

                    // The gathering prompts appear only while their slot is still 0. After the
                    // hand-in, "The Deed Is Done" plays instead.
                    if (scene.handle == "Gather Herbs" && scene.end)
                    {
                        if (event_handle[32] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice Herbs", "Here are the Needles.", "Sorry, not yet.", "", 2); }
                        else
                        { scene = new TEA.Scene("The Deed Is Done"); }
                    }
                    if (scene.handle == "Gather Pelts" && scene.end)
                    {
                        if (event_handle[33] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice Pelts", "Here are the Fangs.", "Sorry, not yet.", "", 2); }
                        else
                        { scene = new TEA.Scene("The Deed Is Done"); }
                    }

                    // Each Luxon altar offers the deposit prompt only while its slot is 0.
                    // Afterwards it plays "Altar Is Active".
                    if (scene.handle == "Altar Luxon001" && scene.end)
                    {
                        if (event_handle[34] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice Altar Luxon001", "Deposit Items.", "Leave the spire.", "", 2); }
                        else
                        { scene = new TEA.Scene("Altar Is Active"); }
                    }
                    if (scene.handle == "Altar Luxon002" && scene.end)
                    {
                        if (event_handle[35] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice Altar Luxon002", "Deposit Items.", "Leave the spire.", "", 2); }
                        else
                        { scene = new TEA.Scene("Altar Is Active"); }
                    }
                    if (scene.handle == "Altar Luxon003" && scene.end)
                    {
                        if (event_handle[36] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice Altar Luxon003", "Deposit Items.", "Leave the spire.", "", 2); }
                        else
                        { scene = new TEA.Scene("Altar Is Active"); }
                    }
                    if (scene.handle == "Altar Luxon004" && scene.end)
                    {
                        if (event_handle[37] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice Altar Luxon004", "Deposit Items.", "Leave the spire.", "", 2); }
                        else
                        { scene = new TEA.Scene("Altar Is Active"); }
                    }

                    // "Grand Interruption" adds the abyss key, which the Descent warp requires.
                    // This handler has no ownership check; the scene itself is queued once through
                    // slot 41.
                    if (scene.handle == "Grand Interruption" && scene.end)
                    { item_handler.Add("Key Abyss", 1, items); }
                    // The abyss altars follow the Luxon pattern, gated by the answer slots 45 and
                    // 46, not by a deposit flag.
                    if (scene.handle == "Altar Abyss001" && scene.end)
                    {
                        if (event_handle[45] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice GiveShard001", "Deposit Shards.", "Leave the Altar.", "", 2); }
                        else
                        { scene = new TEA.Scene("Altar Is Active"); }
                    }
                    if (scene.handle == "Altar Abyss002" && scene.end)
                    {
                        if (event_handle[46] == 0)
                        { choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice GiveShard002", "Deposit Shards.", "Leave the Altar.", "", 2); }
                        else
                        { scene = new TEA.Scene("Altar Is Active"); }
                    }
                    // The two question scenes open the three-option prompts whose answers are
                    // judged in the choice handler above.
                    if (scene.handle == "AbyssQuestion001" && scene.end)
                    {
                        choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice AbyssQuestion001", "Progress", "Survival", "Well Being", 3);
                    }
                    if (scene.handle == "AbyssQuestion002" && scene.end)
                    {
                        choice = new AdventureRpg.Choice(new Vector2(64, 400), "Choice AbyssQuestion002", "The Whole", "The Parts", "", 3);
                    }
                    // "Prophecy Fulfilled" hides ErgoSum001 and sets slots 23 and 31 to the same
                    // values "Revelation" sets.
                    if (scene.handle == "Prophecy Fulfilled" && scene.end)
                    {
                        foreach (TEA.Npc n in map.npcs)
                        {
                            if (n.name == "ErgoSum001")
                            { n.is_hidden = true; }
                        }
                        event_handle[23] = 3;
                        event_handle[31] = 1;
                    }

                    #endregion

                    #region transitions

                    // Each scene here starts a story battle (first LoadBattle argument true) and
                    // queues the scene that plays once the battle is over. "Awakening" passes
                    // false as the last argument, unlike most of the others.
                    if (scene.handle == "Awakening" && scene.end)
                    {
                        LoadBattle(true, map.tex_path, map.bkg_path, false);
                        scene = new TEA.Scene("Am I Dead");
                    }
                    // "Meet Lord Vance" stashes the full party in players_holding and keeps only
                    // one named member as a new single-element list in slot 0, so that member must
                    // be in the party or players[0] fails. "Voice Of Reason" restores the party
                    // after the battle.
                    if (scene.handle == "Meet Lord Vance" && scene.end)
                    {
                        SetPlayer(players[0].pos);
                        players_holding = players;
                        players = players.FindAll(p1 => p1.name == "Higan Loyen");
                        players[0].party_slot = 0;
                        LoadBattle(true, map.tex_path, map.bkg_path, false);
                        scene = new TEA.Scene("Voice Of Reason");
                    }
                    if (scene.handle == "Ergo Sum One" && scene.end)
                    {
                        LoadBattle(true, map.tex_path, map.bkg_path, true);
                        scene = new TEA.Scene("What On Earth");
                    }
                    if (scene.handle == "Waking God" && scene.end)
                    {
                        LoadBattle(true, map.tex_path, map.bkg_path, true);
                        scene = new TEA.Scene("Repentance");
                    }
                    if (scene.handle == "Key To The Kingdom" && scene.end)
                    {
                        LoadBattle(true, map.tex_path, map.bkg_path, true);
                        scene = new TEA.Scene("Revelation");
                    }
                    if (scene.handle == "Barren Remains" && scene.end)
                    {
                        LoadBattle(true, map.tex_path, map.bkg_path, true);
                        scene = new TEA.Scene("Prophecy Fulfilled");
                    }

                    #endregion

                    #region warps

                    // Each warp handle loads the named map through LoadWarp with its flag and
                    // places the leader at a fixed spot given as x, 0, z. For example, this first
                    // warp puts the leader in CenturyStation_Halls at x 800, z 233.
                    if (scene.handle == "Warp CenturyStation_Halls_OutsideKiegansRoom" && scene.end)
                    {
                        LoadWarp("CenturyStation_Halls", false);
                        SetPlayer(new Vector3(800, 0, 233));
                    }
                    if (scene.handle == "Warp CenturyStation_Halls_OutsideBarracksA" && scene.end)
                    {
                        LoadWarp("CenturyStation_Halls", false);
                        SetPlayer(new Vector3(100, 0, 233));
                    }
                    if (scene.handle == "Warp CenturyStation_Halls_OutsideBarracksB" && scene.end)
                    {
                        LoadWarp("CenturyStation_Halls", false);
                        SetPlayer(new Vector3(300, 0, 233));
                    }

                    if (scene.handle == "Warp CenturyStation_KiegansRoom_South" && scene.end)
                    {
                        LoadWarp("KiegansRoom", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp CenturyStation_BarracksA_South" && scene.end)
                    {
                        LoadWarp("CenturyStation_BarracksA", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp CenturyStation_BarracksB_South" && scene.end)
                    {
                        LoadWarp("CenturyStation_BarracksB", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp CenturyStation_GuardRoom_South" && scene.end)
                    {
                        LoadWarp("CenturyStation_GuardRoom", false);
                        SetPlayer(new Vector3(160, 0, 272));
                    }
                    if (scene.handle == "Warp CenturyStation_Halls_North" && scene.end)
                    {
                        LoadWarp("CenturyStation_Halls", false);
                        SetPlayer(new Vector3(480, 0, 48));
                    }
                    // The lobby east door opens once slot 2 is above 0, which "New Mission" sets
                    // on its first run. Before that, "Other Things To Do" plays instead.
                    if (scene.handle == "Warp CenturyStation_Lobby_East" && scene.end)
                    {
                        if (event_handle[2] > 0)
                        {
                            LoadWarp("CenturyStation_Lobby", false);
                            SetPlayer(new Vector3(592, 0, 320));
                        }
                        else
                        { scene = new TEA.Scene("Other Things To Do"); }
                    }
                    // Slot 1 at 0 refuses entry and slot 1 at 1 allows it. Any other value does
                    // nothing, leaving the ended warp scene to the reset.
                    if (scene.handle == "Warp CenturyStation_FemaleHalls_South" && scene.end)
                    {
                        if (event_handle[1] == 0)
                        { scene = new TEA.Scene("Id Better Not"); }
                        if (event_handle[1] == 1)
                        {
                            LoadWarp("CenturyStation_FemaleHalls", false);
                            SetPlayer(new Vector3(480, 0, 48));
                        }
                    }
                    if (scene.handle == "Warp CenturyStation_BattleSimulator_South" && scene.end)
                    {
                        LoadWarp("CenturyStation_BattleSimulator", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp CenturyStation_GeneralStore_South" && scene.end)
                    {
                        LoadWarp("CenturyStation_GeneralStore", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp CenturyStation_SpaceSimulator_North" && scene.end)
                    {
                        LoadWarp("CenturyStation_SpaceSimulator", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp CenturyStation_Armory_North" && scene.end)
                    {
                        LoadWarp("CenturyStation_Armory", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp CenturyStation_GuardRoom_West" && scene.end)
                    {
                        LoadWarp("CenturyStation_GuardRoom", false);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp CenturyStation_Lobby_OutsideBattleSimulator" && scene.end)
                    {
                        LoadWarp("CenturyStation_Lobby", false);
                        SetPlayer(new Vector3(160, 0, 233));
                    }
                    if (scene.handle == "Warp CenturyStation_Lobby_OutsideGeneralStore" && scene.end)
                    {
                        LoadWarp("CenturyStation_Lobby", false);
                        SetPlayer(new Vector3(480, 0, 233));
                    }
                    if (scene.handle == "Warp CenturyStation_Lobby_OutsideSpaceSimulator" && scene.end)
                    {
                        LoadWarp("CenturyStation_Lobby", false);
                        SetPlayer(new Vector3(160, 0, 407));
                    }
                    if (scene.handle == "Warp CenturyStation_Lobby_OutsideArmory" && scene.end)
                    {
                        LoadWarp("CenturyStation_Lobby", false);
                        SetPlayer(new Vector3(480, 0, 407));
                    }
                    // The hangar and the lab need slot 2 above 2, a value that "New Mission" sets
                    // only when it offers Mission001.
                    if (scene.handle == "Warp CenturyStation_Hangar_East" && scene.end)
                    {
                        if (event_handle[2] > 2)
                        {
                            LoadWarp("CenturyStation_Hangar", false);
                            SetPlayer(new Vector3(592, 0, 320));
                        }
                        else
                        { scene = new TEA.Scene("Other Things To Do"); }
                    }
                    if (scene.handle == "Warp CenturyStation_Lobby_West" && scene.end)
                    {
                        LoadWarp("CenturyStation_Lobby", false);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    if (scene.handle == "Warp CenturyStation_Lab_South" && scene.end)
                    {
                        if (event_handle[2] > 2)
                        {
                            LoadWarp("CenturyStation_Lab", false);
                            SetPlayer(new Vector3(160, 0, 112));
                        }
                        else
                        { scene = new TEA.Scene("Other Things To Do"); }
                    }
                    if (scene.handle == "Warp CenturyStation_Lobby_North" && scene.end)
                    {
                        LoadWarp("CenturyStation_Lobby", false);
                        SetPlayer(new Vector3(320, 0, 48));
                    }
                    // The residence opens only while slot 3 is exactly 1.
                    if (scene.handle == "Warp CenturyStation_Residence_North" && scene.end)
                    {
                        if (event_handle[3] == 1)
                        {
                            LoadWarp("CenturyStation_Residence", false);
                            SetPlayer(new Vector3(320, 0, 48));
                        }
                        else
                        { scene = new TEA.Scene("Other Things To Do"); }
                    }
                    if (scene.handle == "Warp CenturyStation_PartyRoomA_East" && scene.end)
                    {
                        LoadWarp("CenturyStation_PartyRoomA", false);
                        SetPlayer(new Vector3(272, 0, 80));
                    }
                    if (scene.handle == "Warp CenturyStation_PartyRoomB_East" && scene.end)
                    {
                        LoadWarp("CenturyStation_PartyRoomB", false);
                        SetPlayer(new Vector3(272, 0, 80));
                    }
                    if (scene.handle == "Warp CenturyStation_PartyRoomC_East" && scene.end)
                    {
                        LoadWarp("CenturyStation_PartyRoomC", false);
                        SetPlayer(new Vector3(272, 0, 80));
                    }
                    if (scene.handle == "Warp CenturyStation_PartyRoomD_West" && scene.end)
                    {
                        LoadWarp("CenturyStation_PartyRoomD", false);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp CenturyStation_PartyRoomE_West" && scene.end)
                    {
                        LoadWarp("CenturyStation_PartyRoomE", false);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp CenturyStation_PartyRoomF_West" && scene.end)
                    {
                        LoadWarp("CenturyStation_PartyRoomF", false);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp CenturyStation_Residence_OutsidePartyRoomA" && scene.end)
                    {
                        LoadWarp("CenturyStation_Residence", false);
                        SetPlayer(new Vector3(233, 0, 100));
                    }
                    if (scene.handle == "Warp CenturyStation_Residence_OutsidePartyRoomB" && scene.end)
                    {
                        LoadWarp("CenturyStation_Residence", false);
                        SetPlayer(new Vector3(233, 0, 320));
                    }
                    if (scene.handle == "Warp CenturyStation_Residence_OutsidePartyRoomC" && scene.end)
                    {
                        LoadWarp("CenturyStation_Residence", false);
                        SetPlayer(new Vector3(233, 0, 450));
                    }
                    if (scene.handle == "Warp CenturyStation_Residence_OutsidePartyRoomD" && scene.end)
                    {
                        LoadWarp("CenturyStation_Residence", false);
                        SetPlayer(new Vector3(407, 0, 100));
                    }
                    if (scene.handle == "Warp CenturyStation_Residence_OutsidePartyRoomE" && scene.end)
                    {
                        LoadWarp("CenturyStation_Residence", false);
                        SetPlayer(new Vector3(407, 0, 320));
                    }
                    if (scene.handle == "Warp CenturyStation_Residence_OutsidePartyRoomF" && scene.end)
                    {
                        LoadWarp("CenturyStation_Residence", false);
                        SetPlayer(new Vector3(407, 0, 450));
                    }

                    if (scene.handle == "Warp CenturyStation_Lobby_South" && scene.end)
                    {
                        LoadWarp("CenturyStation_Lobby", false);
                        SetPlayer(new Vector3(320, 0, 592));
                    }

                    // The first arrival here, with slot 6 at 0, also queues a scene and sets the
                    // slot. Many warps below use the same one-time pattern (check a slot for 0,
                    // queue a scene, set it to 1), with slots 9, 11, 12, 13, 17, 18, 28, 39, 40,
                    // 41, 42, 43 and 44.
                    if (scene.handle == "Warp Aracas_BarrenField_North" && scene.end)
                    {
                        LoadWarp("Aracas_BarrenField", true);
                        SetPlayer(new Vector3(640, 0, 48));

                        if (event_handle[6] == 0)
                        { scene = new TEA.Scene("Old Coot"); event_handle[6] = 1; }
                    }
                    if (scene.handle == "Warp Aracas_LandingSite_South" && scene.end)
                    {
                        LoadWarp("Aracas_LandingSite", false);
                        SetPlayer(new Vector3(160, 0, 272));
                    }
                    if (scene.handle == "Warp Aracas_WitheredField_North" && scene.end)
                    {
                        LoadWarp("Aracas_WitheredField", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp Aracas_BarrenField_South" && scene.end)
                    {
                        LoadWarp("Aracas_BarrenField", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    if (scene.handle == "Warp AracasRuins_Outside_East" && scene.end)
                    {
                        LoadWarp("AracasRuins_Outside", false);
                        SetPlayer(new Vector3(592, 0, 320));
                    }
                    if (scene.handle == "Warp Aracas_WitheredField_West" && scene.end)
                    {
                        LoadWarp("Aracas_WitheredField", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    // The music changes before the map loads. On the first visit (slot 7), an NPC
                    // is added at x 864, z 160, LoadNpc loads it, and "Explorer Extrordinaire" is
                    // queued.
                    if (scene.handle == "Warp AracasRuins_Entrance_East" && scene.end)
                    {
                        sound.PlayMusic("Ancient Wonder");
                        LoadWarp("AracasRuins_Entrance", true);
                        SetPlayer(new Vector3(912, 0, 160));
                        if (event_handle[7] == 0)
                        {
                            map.npcs.Add(new TEA.Npc("Beckans001", new Vector3(864, 0, 160), Vector3.Zero));
                            LoadNpc();
                            scene = new TEA.Scene("Explorer Extrordinaire");
                            event_handle[7] = 1;
                        }
                    }
                    // Leaving the ruins by this exit switches the music back before the map loads.
                    if (scene.handle == "Warp AracasRuins_Outside_West" && scene.end)
                    {
                        sound.PlayMusic("Quiet Night");
                        LoadWarp("AracasRuins_Outside", false);
                        SetPlayer(new Vector3(208, 0, 320));
                    }
                    if (scene.handle == "Warp AracasRuins_Maze_East" && scene.end)
                    {
                        LoadWarp("AracasRuins_Maze", true);
                        SetPlayer(new Vector3(912, 0, 480));
                    }
                    if (scene.handle == "Warp AracasRuins_Junction_East" && scene.end)
                    {
                        LoadWarp("AracasRuins_Junction", true);
                        SetPlayer(new Vector3(272, 0, 160));
                    }
                    if (scene.handle == "Warp AracasRuins_Entrance_West" && scene.end)
                    {
                        LoadWarp("AracasRuins_Entrance", true);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp AracasRuins_Maze_West" && scene.end)
                    {
                        LoadWarp("AracasRuins_Maze", true);
                        SetPlayer(new Vector3(48, 0, 480));
                    }
                    if (scene.handle == "Warp AracasRuins_Crypt_East" && scene.end)
                    {
                        LoadWarp("AracasRuins_Crypt", true);
                        SetPlayer(new Vector3(432, 0, 80));
                    }
                    // The control room's first visit plays "Active Ruins" once through slot 9.
                    if (scene.handle == "Warp AracasRuins_ControlRoom_South" && scene.end)
                    {
                        LoadWarp("AracasRuins_ControlRoom", false);
                        SetPlayer(new Vector3(240, 0, 272));

                        if (event_handle[9] == 0)
                        { scene = new TEA.Scene("Active Ruins"); event_handle[9] = 1; }
                    }
                    if (scene.handle == "Warp AracasRuins_Junction_West" && scene.end)
                    {
                        LoadWarp("AracasRuins_Junction", true);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp AracasRuins_Junction_North" && scene.end)
                    {
                        LoadWarp("AracasRuins_Junction", true);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    // The first entry into the dark wood plays "I Was Dead" once through slot 11.
                    if (scene.handle == "Warp Cindervale_DarkWood_East" && scene.end)
                    {
                        LoadWarp("Cindervale_DarkWood", true);
                        SetPlayer(new Vector3(1232, 0, 640));

                        if (event_handle[11] == 0)
                        { scene = new TEA.Scene("I Was Dead"); event_handle[11] = 1; }
                    }
                    if (scene.handle == "Warp Cindervale_LandingSite_West" && scene.end)
                    {
                        LoadWarp("Cindervale_LandingSite", false);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp Cindervale_CrookedPath_East" && scene.end)
                    {
                        LoadWarp("Cindervale_CrookedPath", true);
                        SetPlayer(new Vector3(1232, 0, 640));
                    }
                    if (scene.handle == "Warp Cindervale_DarkWood_West" && scene.end)
                    {
                        LoadWarp("Cindervale_DarkWood", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    // The first arrival at the city gates plays "Settling In" once through slot
                    // 12.
                    if (scene.handle == "Warp OracleCity_Gates_East" && scene.end)
                    {
                        LoadWarp("OracleCity_Gates", false);
                        SetPlayer(new Vector3(592, 0, 320));

                        if (event_handle[12] == 0)
                        { scene = new TEA.Scene("Settling In"); event_handle[12] = 1; }
                    }
                    if (scene.handle == "Warp Cindervale_CrookedPath_West" && scene.end)
                    {
                        LoadWarp("Cindervale_CrookedPath", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    // Entering the plaza from this side switches to the town music.
                    if (scene.handle == "Warp OracleCity_Plaza_East" && scene.end)
                    {
                        sound.PlayMusic("Gray Town");
                        LoadWarp("OracleCity_Plaza", false);
                        SetPlayer(new Vector3(592, 0, 320));
                    }
                    if (scene.handle == "Warp OracleCity_Gates_West" && scene.end)
                    {
                        sound.PlayMusic("Lurking Shadows");
                        LoadWarp("OracleCity_Gates", false);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    // The park's first visit plays "Looking For Answers" once through slot 13.
                    if (scene.handle == "Warp OracleCity_Park_East" && scene.end)
                    {
                        LoadWarp("OracleCity_Park", false);
                        SetPlayer(new Vector3(592, 0, 320));

                        if (event_handle[13] == 0)
                        { scene = new TEA.Scene("Looking For Answers"); event_handle[13] = 1; }
                    }
                    if (scene.handle == "Warp OracleCity_HutA_South" && scene.end)
                    {
                        LoadWarp("OracleCity_HutA", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp OracleCity_Plaza_OutsideHutA" && scene.end)
                    {
                        LoadWarp("OracleCity_Plaza", false);
                        SetPlayer(new Vector3(100, 0, 223));
                    }
                    if (scene.handle == "Warp OracleCity_HutB_North" && scene.end)
                    {
                        LoadWarp("OracleCity_HutB", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp OracleCity_Plaza_OutsideHutB" && scene.end)
                    {
                        LoadWarp("OracleCity_Plaza", false);
                        SetPlayer(new Vector3(540, 0, 417));
                    }
                    if (scene.handle == "Warp OracleCity_Armory_South" && scene.end)
                    {
                        LoadWarp("OracleCity_Armory", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp OracleCity_Plaza_OutsideArmory" && scene.end)
                    {
                        LoadWarp("OracleCity_Plaza", false);
                        SetPlayer(new Vector3(540, 0, 223));
                    }
                    if (scene.handle == "Warp OracleCity_GeneralStore_North" && scene.end)
                    {
                        LoadWarp("OracleCity_GeneralStore", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp OracleCity_Plaza_OutsideGeneralStore" && scene.end)
                    {
                        LoadWarp("OracleCity_Plaza", false);
                        SetPlayer(new Vector3(100, 0, 417));
                    }
                    if (scene.handle == "Warp OracleCity_Plaza_West" && scene.end)
                    {
                        LoadWarp("OracleCity_Plaza", false);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    // Slot 14 is a three-step gate: 0 plays the tribute request and sets it to 1,
                    // 1 plays "Have It Yet", which opens the tribute prompt, and 2 lets the player
                    // in. The checks run in the order 2, 1, 0, so raising 0 to 1 here does not
                    // also fire the 1 branch in the same pass.
                    if (scene.handle == "Warp OracleCastle_Entrance_East" && scene.end)
                    {
                        if (event_handle[14] == 2)
                        {
                            sound.PlayMusic("Brick And Stone");
                            LoadWarp("OracleCastle_Entrance", false);
                            SetPlayer(new Vector3(912, 0, 80));
                        }
                        if (event_handle[14] == 1)
                        { scene = new TEA.Scene("Have It Yet"); }
                        if (event_handle[14] == 0)
                        { scene = new TEA.Scene("Tribute To His Lordship"); event_handle[14] = 1; }
                    }
                    // The war path stays sealed while slot 15 is 0 and opens at 1.
                    if (scene.handle == "Warp Cindervale_WarPath_South" && scene.end)
                    {
                        if (event_handle[15] == 0)
                        { scene = new TEA.Scene("Sealed Entrance"); }
                        if (event_handle[15] == 1)
                        {
                            LoadWarp("Cindervale_WarPath", true);
                            SetPlayer(new Vector3(640, 0, 1232));
                        }
                    }
                    // The first entry to the throne room (slot 16) triggers "Meet Lord Vance",
                    // which splits the party.
                    if (scene.handle == "Warp OracleCastle_ThroneRoom_East" && scene.end)
                    {
                        LoadWarp("OracleCastle_ThroneRoom", false);
                        SetPlayer(new Vector3(592, 0, 320));

                        if (event_handle[16] == 0)
                        { scene = new TEA.Scene("Meet Lord Vance"); event_handle[16] = 1; }
                    }
                    if (scene.handle == "Warp OracleCity_Park_West" && scene.end)
                    {
                        sound.PlayMusic("Gray Town");
                        LoadWarp("OracleCity_Park", false);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    if (scene.handle == "Warp OracleCastle_Entrance_West" && scene.end)
                    {
                        LoadWarp("OracleCastle_Entrance", false);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp OracleCastle_LordsQuarters_North" && scene.end)
                    {
                        LoadWarp("OracleCastle_LordsQuarters", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp OracleCastle_ThroneRoom_South" && scene.end)
                    {
                        LoadWarp("OracleCastle_ThroneRoom", false);
                        SetPlayer(new Vector3(320, 0, 592));
                    }
                    // The first entry to the waterway plays "They Are Quick" once through slot 17.
                    if (scene.handle == "Warp Waterway_OracleEntrance_West" && scene.end)
                    {
                        LoadWarp("Waterway_OracleEntrance", true);
                        SetPlayer(new Vector3(48, 0, 800));

                        if (event_handle[17] == 0)
                        { scene = new TEA.Scene("They Are Quick"); event_handle[17] = 1; }
                    }
                    if (scene.handle == "Warp OracleCastle_InsideLordsChambers" && scene.end)
                    {
                        LoadWarp("OracleCastle_LordsQuarters", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp Waterway_AnteChamber_West" && scene.end)
                    {
                        LoadWarp("Waterway_AnteChamber", true);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    // The waterway key gates three warps: the main channel north, the thick stench
                    // west and the south-east entrance. Without it, "Its Locked" plays.
                    if (scene.handle == "Warp Waterway_MainChannel_North" && scene.end)
                    {
                        if (HasItem("Key Waterway"))
                        {
                            LoadWarp("Waterway_MainChannel", true);
                            SetPlayer(new Vector3(480, 0, 48));
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp Waterway_ThickStench_West" && scene.end)
                    {
                        if (HasItem("Key Waterway"))
                        {
                            LoadWarp("Waterway_ThickStench", true);
                            SetPlayer(new Vector3(48, 0, 160));
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp Waterway_OracleEntrance_South" && scene.end)
                    {
                        LoadWarp("Waterway_OracleEntrance", true);
                        SetPlayer(new Vector3(160, 0, 912));
                    }
                    if (scene.handle == "Warp Waterway_SecondChannel_West" && scene.end)
                    {
                        LoadWarp("Waterway_SecondChannel", true);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp Waterway_OracleEntrance_East" && scene.end)
                    {
                        LoadWarp("Waterway_OracleEntrance", true);
                        SetPlayer(new Vector3(272, 0, 480));
                    }
                    if (scene.handle == "Warp Waterway_ThickStench_North" && scene.end)
                    {
                        LoadWarp("Waterway_ThickStench", true);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp Waterway_OracleEntrance_SouthEast" && scene.end)
                    {
                        if (HasItem("Key Waterway"))
                        {
                            LoadWarp("Waterway_OracleEntrance", true);
                            SetPlayer(new Vector3(272, 0, 800));
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp Waterway_AnteChamber_South" && scene.end)
                    {
                        LoadWarp("Waterway_AnteChamber", true);
                        SetPlayer(new Vector3(800, 0, 272));
                    }
                    if (scene.handle == "Warp Waterway_MainChannel_East" && scene.end)
                    {
                        LoadWarp("Waterway_MainChannel", true);
                        SetPlayer(new Vector3(912, 0, 160));
                    }
                    // The first entry to the third channel (slot 18) plays "Ergo Sum One", which
                    // leads into a story battle.
                    if (scene.handle == "Warp Waterway_ThirdChannel_West" && scene.end)
                    {
                        LoadWarp("Waterway_ThirdChannel", true);
                        SetPlayer(new Vector3(48, 0, 160));

                        if (event_handle[18] == 0)
                        { scene = new TEA.Scene("Ergo Sum One"); event_handle[18] = 1; }
                    }
                    if (scene.handle == "Warp Waterway_SecondChannel_East" && scene.end)
                    {
                        LoadWarp("Waterway_SecondChannel", true);
                        SetPlayer(new Vector3(912, 0, 160));
                    }
                    // The chapel west door is usable only while slot 22 is 0; "Demon And Wife"
                    // later sets it to 1. The first entry also plays "The Ritual" through slot 19.
                    if (scene.handle == "Warp PuristVillage_Chapel_West" && scene.end)
                    {
                        if (event_handle[22] == 0)
                        {
                            LoadWarp("PuristVillage_Chapel", false);
                            SetPlayer(new Vector3(48, 0, 400));

                            if (event_handle[19] == 0)
                            { scene = new TEA.Scene("The Ritual"); event_handle[19] = 1; }
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp Waterway_ThirdChannel_East" && scene.end)
                    {
                        LoadWarp("Waterway_ThirdChannel", true);
                        SetPlayer(new Vector3(912, 0, 160));
                    }
                    if (scene.handle == "Warp PuristVillage_Plaza_West" && scene.end)
                    {
                        LoadWarp("PuristVillage_Plaza", true);
                        SetPlayer(new Vector3(48, 0, 400));
                    }
                    if (scene.handle == "Warp PuristVillage_Chapel_East" && scene.end)
                    {
                        LoadWarp("PuristVillage_Chapel", false);
                        SetPlayer(new Vector3(592, 0, 320));
                    }
                    if (scene.handle == "Warp PuristVillage_Gates_South" && scene.end)
                    {
                        LoadWarp("PuristVillage_Gates", true);
                        SetPlayer(new Vector3(320, 0, 592));
                    }
                    if (scene.handle == "Warp PuristVillage_Plaza_North" && scene.end)
                    {
                        LoadWarp("PuristVillage_Plaza", true);
                        SetPlayer(new Vector3(480, 0, 48));
                    }
                    if (scene.handle == "Warp Cindervale_RedWood_South" && scene.end)
                    {
                        LoadWarp("Cindervale_RedWood", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    if (scene.handle == "Warp PuristVillage_Gates_North" && scene.end)
                    {
                        LoadWarp("PuristVillage_Gates", true);
                        SetPlayer(new Vector3(320, 0, 48));
                    }

                    if (scene.handle == "Warp RestingPlace_Entrance_South" && scene.end)
                    {
                        LoadWarp("RestingPlace_Entrance", true);
                        SetPlayer(new Vector3(160, 0, 272));
                    }
                    if (scene.handle == "Warp Cindervale_RedWood_North" && scene.end)
                    {
                        LoadWarp("Cindervale_RedWood", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp RestingPlace_Steps_South" && scene.end)
                    {
                        LoadWarp("RestingPlace_Steps", true);
                        SetPlayer(new Vector3(160, 0, 912));
                    }
                    if (scene.handle == "Warp RestingPlace_Entrance_North" && scene.end)
                    {
                        LoadWarp("RestingPlace_Entrance", true);
                        SetPlayer(new Vector3(160, 0, 192));
                    }
                    if (scene.handle == "Warp RestingPlace_Chamber_South" && scene.end)
                    {
                        LoadWarp("RestingPlace_Chamber", true);
                        SetPlayer(new Vector3(160, 0, 272));
                    }
                    if (scene.handle == "Warp RestingPlace_Steps_North" && scene.end)
                    {
                        LoadWarp("RestingPlace_Steps", true);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    // With its key, the terminal opens, and the first entry (slot 21) plays
                    // "Waking God". Without the key, the first attempt sets slot 20 to 1 and plays
                    // "Missing Piece", which arms the "SecretKey" payout. Later attempts without
                    // the key just play "Its Locked".
                    if (scene.handle == "Warp RestingPlace_Terminal_South" && scene.end)
                    {
                        if (HasItem("Key RestingPlace"))
                        {
                            LoadWarp("RestingPlace_Terminal", false);
                            SetPlayer(new Vector3(160, 0, 272));

                            if (event_handle[21] == 0)
                            { event_handle[21] = 1; scene = new TEA.Scene("Waking God"); }
                        }
                        else if (event_handle[20] == 0)
                        {
                            event_handle[20] = 1;
                            scene = new TEA.Scene("Missing Piece");
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    // The crypt warp checks for the key that "SecretKey" hands out.
                    if (scene.handle == "Warp RestingPlace_Crypt_East" && scene.end)
                    {
                        if (HasItem("Key Crypt"))
                        {
                            LoadWarp("RestingPlace_Crypt", true);
                            SetPlayer(new Vector3(432, 0, 80));
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp RestingPlace_Chamber_West" && scene.end)
                    {
                        LoadWarp("RestingPlace_Chamber", true);
                        SetPlayer(new Vector3(48, 0, 160));
                    }

                    // The mountain, rising and narrow trail warps have no gates.
                    if (scene.handle == "Warp Avia_MountainPath_West" && scene.end)
                    {
                        LoadWarp("Avia_MountainPath", true);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    if (scene.handle == "Warp Avia_LandingSite_East" && scene.end)
                    {
                        LoadWarp("Avia_LandingSite", false);
                        SetPlayer(new Vector3(272, 0, 160));
                    }
                    if (scene.handle == "Warp Avia_RisingPath_West" && scene.end)
                    {
                        LoadWarp("Avia_RisingPath", true);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    if (scene.handle == "Warp Avia_MountainPath_East" && scene.end)
                    {
                        LoadWarp("Avia_MountainPath", true);
                        SetPlayer(new Vector3(1232, 0, 320));
                    }
                    if (scene.handle == "Warp Avia_NarrowTrail_West" && scene.end)
                    {
                        LoadWarp("Avia_NarrowTrail", true);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp Avia_RisingPath_East" && scene.end)
                    {
                        LoadWarp("Avia_RisingPath", true);
                        SetPlayer(new Vector3(1232, 0, 320));
                    }
                    if (scene.handle == "Warp AvianVillage_Gates_West" && scene.end)
                    {
                        LoadWarp("AvianVillage_Gates", false);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    if (scene.handle == "Warp Avia_NarrowTrail_East" && scene.end)
                    {
                        LoadWarp("Avia_NarrowTrail", true);
                        SetPlayer(new Vector3(1232, 0, 80));
                    }
                    if (scene.handle == "Warp AvianVillage_Plaza_West" && scene.end)
                    {
                        LoadWarp("AvianVillage_Plaza", false);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    if (scene.handle == "Warp AvianVillage_Gates_East" && scene.end)
                    {
                        LoadWarp("AvianVillage_Gates", false);
                        SetPlayer(new Vector3(592, 0, 320));
                    }
                    if (scene.handle == "Warp AvianVillage_OutsideEldersEstate_West" && scene.end)
                    {
                        LoadWarp("AvianVillage_OutsideEldersEstate", false);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp AvianVillage_HutA_South" && scene.end)
                    {
                        LoadWarp("AvianVillage_HutA", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp AvianVillage_Plaza_OutsideHutA" && scene.end)
                    {
                        LoadWarp("AvianVillage_Plaza", false);
                        SetPlayer(new Vector3(100, 0, 223));
                    }
                    if (scene.handle == "Warp AvianVillage_HutB_North" && scene.end)
                    {
                        LoadWarp("AvianVillage_HutB", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp AvianVillage_Plaza_OutsideHutB" && scene.end)
                    {
                        LoadWarp("AvianVillage_Plaza", false);
                        SetPlayer(new Vector3(540, 0, 417));
                    }
                    if (scene.handle == "Warp AvianVillage_Armory_South" && scene.end)
                    {
                        LoadWarp("AvianVillage_Armory", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp AvianVillage_Plaza_OutsideArmory" && scene.end)
                    {
                        LoadWarp("AvianVillage_Plaza", false);
                        SetPlayer(new Vector3(540, 0, 223));
                    }
                    if (scene.handle == "Warp AvianVillage_GeneralStore_North" && scene.end)
                    {
                        LoadWarp("AvianVillage_GeneralStore", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp AvianVillage_Plaza_OutsideGeneralStore" && scene.end)
                    {
                        LoadWarp("AvianVillage_Plaza", false);
                        SetPlayer(new Vector3(100, 0, 417));
                    }
                    if (scene.handle == "Warp AvianVillage_Plaza_East" && scene.end)
                    {
                        LoadWarp("AvianVillage_Plaza", false);
                        SetPlayer(new Vector3(592, 0, 320));
                    }
                    if (scene.handle == "Warp AvianVillage_InsideEldersEstate_West" && scene.end)
                    {
                        LoadWarp("AvianVillage_InsideEldersEstate", false);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp AvianVillage_OutsideEldersEstate_Outside" && scene.end)
                    {
                        LoadWarp("AvianVillage_OutsideEldersEstate", false);
                        SetPlayer(new Vector3(48, 0, 160));
                    }

                    // The winding path needs the mountain key from "Elder Key".
                    if (scene.handle == "Warp SacredMountain_WindingPath_South" && scene.end)
                    {
                        if (HasItem("Key Mtn"))
                        {
                            LoadWarp("SacredMountain_WindingPath", true);
                            SetPlayer(new Vector3(80, 0, 1232));
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp AvianVillage_Plaza_North" && scene.end)
                    {
                        LoadWarp("AvianVillage_Plaza", false);
                        SetPlayer(new Vector3(320, 0, 48));
                    }
                    if (scene.handle == "Warp SacredMountain_WobbledRoad_South" && scene.end)
                    {
                        LoadWarp("SacredMountain_WobbledRoad", true);
                        SetPlayer(new Vector3(80, 0, 1232));
                    }
                    if (scene.handle == "Warp SacredMountain_WindingPath_North" && scene.end)
                    {
                        LoadWarp("SacredMountain_WindingPath", true);
                        SetPlayer(new Vector3(80, 0, 48));
                    }
                    // The rest stop's first visit plays "Reliving The Past" once through slot 28.
                    if (scene.handle == "Warp SacredMountain_RestStop_South" && scene.end)
                    {
                        LoadWarp("SacredMountain_RestStop", false);
                        SetPlayer(new Vector3(160, 0, 272));

                        if (event_handle[28] == 0)
                        { scene = new TEA.Scene("Reliving The Past"); event_handle[28] = 1; }
                    }
                    if (scene.handle == "Warp SacredMountain_WobbledRoad_North" && scene.end)
                    {
                        LoadWarp("SacredMountain_WobbledRoad", true);
                        SetPlayer(new Vector3(80, 0, 48));
                    }
                    if (scene.handle == "Warp SacredMountain_NoblePath_West" && scene.end)
                    {
                        LoadWarp("SacredMountain_NoblePath", true);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp SacredMountain_LoversPath_West" && scene.end)
                    {
                        LoadWarp("SacredMountain_LoversPath", true);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp SacredMountain_PiousPath_East" && scene.end)
                    {
                        LoadWarp("SacredMountain_PiousPath", true);
                        SetPlayer(new Vector3(1232, 0, 80));
                    }
                    if (scene.handle == "Warp SacredMountain_GreedyPath_East" && scene.end)
                    {
                        LoadWarp("SacredMountain_GreedyPath", true);
                        SetPlayer(new Vector3(1232, 0, 80));
                    }
                    // The summit opens only when all four shrine slots, 24 to 27, are 1. Otherwise
                    // nothing happens and no scene explains it. The first entry plays "The
                    // Forgotten One" through slot 29.
                    if (scene.handle == "Warp SacredMountain_Summit_South" && scene.end)
                    {
                        if (event_handle[24] == 1 && event_handle[25] == 1
                            && event_handle[26] == 1 && event_handle[27] == 1)
                        {
                            LoadWarp("SacredMountain_Summit", false);
                            SetPlayer(new Vector3(320, 0, 592));

                            if (event_handle[29] == 0)
                            { scene = new TEA.Scene("The Forgotten One"); event_handle[29] = 1; }
                        }
                    }
                    if (scene.handle == "Warp SacredMountain_RestStop_OutsideNoblePath" && scene.end)
                    {
                        LoadWarp("SacredMountain_RestStop", false);
                        SetPlayer(new Vector3(272, 0, 80));
                    }
                    if (scene.handle == "Warp SacredMountain_RestStop_OutsideLoversPath" && scene.end)
                    {
                        LoadWarp("SacredMountain_RestStop", false);
                        SetPlayer(new Vector3(272, 0, 240));
                    }
                    if (scene.handle == "Warp SacredMountain_RestStop_OutsideGreedyPath" && scene.end)
                    {
                        LoadWarp("SacredMountain_RestStop", false);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp SacredMountain_RestStop_OutsidePiousPath" && scene.end)
                    {
                        LoadWarp("SacredMountain_RestStop", false);
                        SetPlayer(new Vector3(48, 0, 240));
                    }
                    if (scene.handle == "Warp SacredMountain_RestStop_North" && scene.end)
                    {
                        LoadWarp("SacredMountain_RestStop", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }

                    // The first arrival on this dune map plays "Golden City" once through slot 39.
                    // The other dune warps that follow have no gates.
                    if (scene.handle == "Warp Luxon_Dunes_21_East" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_21", true);
                        SetPlayer(new Vector3(1232, 0, 640));

                        if (event_handle[39] == 0)
                        { scene = new TEA.Scene("Golden City"); event_handle[39] = 1; }
                    }
                    if (scene.handle == "Warp Luxon_Dunes_10_West" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_10", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_01_North" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_01", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_11_West" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_11", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_02_North" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_02", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_00_South" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_00", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_12_West" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_12", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_01_South" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_01", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_20_West" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_20", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_11_North" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_11", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_00_East" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_00", true);
                        SetPlayer(new Vector3(1232, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_21_West" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_21", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_12_North" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_12", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_01_East" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_01", true);
                        SetPlayer(new Vector3(1232, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_10_South" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_10", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_22_West" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_22", true);
                        SetPlayer(new Vector3(48, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_02_East" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_02", true);
                        SetPlayer(new Vector3(1232, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_11_South" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_11", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_21_North" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_21", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_10_East" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_10", true);
                        SetPlayer(new Vector3(1232, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_LandingSite_West" && scene.end)
                    {
                        LoadWarp("Luxon_LandingSite", false);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_20_North" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_20", true);
                        SetPlayer(new Vector3(640, 0, 48));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_11_East" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_11", true);
                        SetPlayer(new Vector3(1232, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_22_South" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_22", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_12_East" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_12", true);
                        SetPlayer(new Vector3(1232, 0, 640));
                    }
                    if (scene.handle == "Warp Luxon_Dunes_21_South" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_21", true);
                        SetPlayer(new Vector3(640, 0, 1232));
                    }
                    // This dune entry point is the only one placed at x 740 rather than at an edge
                    // value.
                    if (scene.handle == "Warp Luxon_Dunes_11_OutsideVillage" && scene.end)
                    {
                        LoadWarp("Luxon_Dunes_11", true);
                        SetPlayer(new Vector3(740, 0, 640));
                    }

                    // "Altar Luxon005" acts as a warp. It opens only when all four deposits (slots
                    // 34 to 37) are made, sends the player to the village steps, and on the first
                    // entry plays "The Rainbow Village" through slot 38.
                    if (scene.handle == "Altar Luxon005" && scene.end)
                    {
                        if (event_handle[34] == 1 && event_handle[35] == 1
                            && event_handle[36] == 1 && event_handle[37] == 1)
                        {
                            LoadWarp("RainbowVillage_Steps", false);
                            SetPlayer(new Vector3(912, 0, 160));

                            if (event_handle[38] == 0)
                            { scene = new TEA.Scene("The Rainbow Village"); event_handle[38] = 1; }
                        }
                        else
                        { scene = new TEA.Scene("Altar Still Closed"); }
                    }
                    // The plaza's first visit plays "Outsiders" once through slot 40.
                    if (scene.handle == "Warp RainbowVillage_Plaza_East" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Plaza", false);
                        SetPlayer(new Vector3(592, 0, 320));

                        if (event_handle[40] == 0)
                        { scene = new TEA.Scene("Outsiders"); event_handle[40] = 1; }
                    }
                    if (scene.handle == "Warp RainbowVillage_Steps_West" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Steps", false);
                        SetPlayer(new Vector3(48, 0, 160));
                    }
                    // The descent needs at least one abyss key, checked here with an explicit
                    // count of 1.
                    if (scene.handle == "Warp AbyssalRuins_Descent_East" && scene.end)
                    {
                        if (HasItem("Key Abyss", 1))
                        {
                            LoadWarp("AbyssalRuins_Descent", true);
                            SetPlayer(new Vector3(1232, 0, 80));
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp RainbowVillage_HutA_South" && scene.end)
                    {
                        LoadWarp("RainbowVillage_HutA", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp RainbowVillage_Plaza_OutsideHutA" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Plaza", false);
                        SetPlayer(new Vector3(100, 0, 223));
                    }
                    if (scene.handle == "Warp RainbowVillage_HutB_North" && scene.end)
                    {
                        LoadWarp("RainbowVillage_HutB", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp RainbowVillage_Plaza_OutsideHutB" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Plaza", false);
                        SetPlayer(new Vector3(540, 0, 417));
                    }
                    if (scene.handle == "Warp RainbowVillage_Armory_South" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Armory", false);
                        SetPlayer(new Vector3(160, 0, 112));
                    }
                    if (scene.handle == "Warp RainbowVillage_Plaza_OutsideArmory" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Plaza", false);
                        SetPlayer(new Vector3(540, 0, 223));
                    }
                    if (scene.handle == "Warp RainbowVillage_GeneralStore_North" && scene.end)
                    {
                        LoadWarp("RainbowVillage_GeneralStore", false);
                        SetPlayer(new Vector3(160, 0, 48));
                    }
                    if (scene.handle == "Warp RainbowVillage_Plaza_OutsideGeneralStore" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Plaza", false);
                        SetPlayer(new Vector3(100, 0, 417));
                    }
                    if (scene.handle == "Warp RainbowVillage_Plaza_North" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Plaza", false);
                        SetPlayer(new Vector3(320, 0, 48));
                    }
                    // The courts' first visit plays "Grand Interruption" once through slot 41, and
                    // that scene grants the abyss key.
                    if (scene.handle == "Warp RainbowVillage_Courts_South" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Courts", false);
                        SetPlayer(new Vector3(160, 0, 272));

                        if (event_handle[41] == 0)
                        { scene = new TEA.Scene("Grand Interruption"); event_handle[41] = 1; }
                    }
                    if (scene.handle == "Warp RainbowVillage_Plaza_West" && scene.end)
                    {
                        LoadWarp("RainbowVillage_Plaza", false);
                        SetPlayer(new Vector3(48, 0, 320));
                    }
                    // The depths' first visit plays "Lurking Shadows" once through slot 42.
                    if (scene.handle == "Warp AbyssalRuins_Depths_East" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Depths", true);
                        SetPlayer(new Vector3(1232, 0, 80));

                        if (event_handle[42] == 0)
                        { scene = new TEA.Scene("Lurking Shadows"); event_handle[42] = 1; }
                    }
                    if (scene.handle == "Warp AbyssalRuins_Descent_West" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Descent", true);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp AbyssalRuins_Maze_East" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Maze", true);
                        SetPlayer(new Vector3(912, 0, 480));
                    }
                    if (scene.handle == "Warp AbyssalRuins_Depths_West" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Depths", true);
                        SetPlayer(new Vector3(48, 0, 80));
                    }
                    if (scene.handle == "Warp AbyssalRuins_NorthCrypt_South" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_NorthCrypt", false);
                        SetPlayer(new Vector3(240, 0, 112));
                    }
                    if (scene.handle == "Warp AbyssalRuins_Maze_North" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Maze", true);
                        SetPlayer(new Vector3(480, 0, 48));
                    }
                    if (scene.handle == "Warp AbyssalRuins_SouthCrypt_North" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_SouthCrypt", false);
                        SetPlayer(new Vector3(240, 0, 48));
                    }
                    if (scene.handle == "Warp AbyssalRuins_Maze_South" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Maze", true);
                        SetPlayer(new Vector3(480, 0, 592));
                    }
                    // The junction opens only when both abyss questions were answered correctly
                    // (slots 45 and 46). The first entry plays "Climax" through slot 43.
                    if (scene.handle == "Warp AbyssalRuins_Junction_East" && scene.end)
                    {
                        if (event_handle[45] == 1 && event_handle[46] == 1)
                        {
                            LoadWarp("AbyssalRuins_Junction", true);
                            SetPlayer(new Vector3(272, 0, 160));

                            if (event_handle[43] == 0)
                            { scene = new TEA.Scene("Climax"); event_handle[43] = 1; }
                        }
                        else
                        { scene = new TEA.Scene("Its Locked"); }
                    }
                    if (scene.handle == "Warp AbyssalRuins_Maze_West" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Maze", true);
                        SetPlayer(new Vector3(48, 0, 480));
                    }
                    // The first entry to this room (slot 44) plays "Barren Remains", which starts
                    // a story battle followed by "Prophecy Fulfilled".
                    if (scene.handle == "Warp AbyssalRuins_CryoStasis_East" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_CryoStasis", false);
                        SetPlayer(new Vector3(272, 0, 160));

                        if (event_handle[44] == 0)
                        { scene = new TEA.Scene("Barren Remains"); event_handle[44] = 1; }
                    }
                    if (scene.handle == "Warp AbyssalRuins_Junction_West" && scene.end)
                    {
                        LoadWarp("AbyssalRuins_Junction", true);
                        SetPlayer(new Vector3(48, 0, 160));
                    }

                    #endregion

                    #region shops & minigames

                    // Each shop scene builds a Shop from a type number and a list of stock names,
                    // then switches state. Consumable stores pass 0, armories pass 1, and the
                    // science lab uses a different constructor that takes the quests list.
                    if (scene.handle == "Shop001" && scene.end)
                    {
                        shop = new TEA.Shop(0, new string[] { "Potion", "Tonic", "Elixir", "Fire Cracker", "Amplifier", "Regulator",
                            "Vp Up I", "Ap Up I", "Atk Up I", "Def Up I", "S-Atk Up I", "S-Def Up I" });

                        currentState = CurrentState.Shop;
                    }
                    if (scene.handle == "Shop002" && scene.end)
                    {
                        shop = new TEA.Shop(0, new string[] { "Potion", "Tonic", "Elixir", "Fire Cracker", "Amplifier", "Regulator", "Thaw Agent", "Anti-Biotic", 
                        "Mental Stim", "Phys Stim", "Vp Up II", "Ap Up II", "Atk Up II", "Def Up II", "S-Atk Up II", "S-Def Up II", "Auto Shield", "Auto Veil", "Auto Power", "Auto Spark" });

                        currentState = CurrentState.Shop;
                    }
                    if (scene.handle == "Shop003" && scene.end)
                    {
                        shop = new TEA.Shop(0, new string[] { "Potion", "Mid-Potion", "Tonic", "Mid-Tonic", "Elixir", "Super Elixir", "Small Explosive", "Amplifier", "Regulator", "Thaw Agent", "Anti-Biotic",
                        "Mental Stim", "Phys Stim", "Fire Res I", "Water Res I", "Wind Res I", "Earth Res I", "Res Up I", "Spd Up I", "Xp Up I", "Credits Up I", "Drop Up I" });

                        currentState = CurrentState.Shop;
                    }

                    // All three armories pass the same six names.
                    if (scene.handle == "Armory001" && scene.end)
                    {
                        shop = new TEA.Shop(1, new string[] { "Foil Blade", "Cotton Jacket",
                         "Shiny Blade", "Flack Jacket", "Blue Ring", "Blue Necklace" });

                        currentState = CurrentState.Shop;
                    }
                    if (scene.handle == "Armory002" && scene.end)
                    {
                        shop = new TEA.Shop(1, new string[] { "Foil Blade", "Cotton Jacket",
                         "Shiny Blade", "Flack Jacket", "Blue Ring", "Blue Necklace" });

                        currentState = CurrentState.Shop;
                    }
                    if (scene.handle == "Armory003" && scene.end)
                    {
                        shop = new TEA.Shop(1, new string[] { "Foil Blade", "Cotton Jacket",
                         "Shiny Blade", "Flack Jacket", "Blue Ring", "Blue Necklace" });

                        currentState = CurrentState.Shop;
                    }

                    // These scenes open yes/no prompts whose results are handled in the choice
                    // block above.
                    if (scene.handle == "BattleSim001" && scene.end)
                    {
                        choice = new AdventureRpg.Choice(new Vector2(80, 400), "Choice BattleSim001", "Lets go!", "No way.", "", 2);
                    }
                    if (scene.handle == "SpaceSim001" && scene.end)
                    {
                        choice = new AdventureRpg.Choice(new Vector2(80, 400), "Choice SpaceSim001", "Bring it on!", "Not interested.", "", 2);
                    }
                    // "LaunchShip" opens the world map. Its branch then returns to Explore and
                    // disposes world_content when done.
                    if (scene.handle == "LaunchShip" && scene.end)
                    { LoadWorldMap("Galaxy"); }

                    if (scene.handle == "Science001" && scene.end)
                    {
                        choice = new AdventureRpg.Choice(new Vector2(80, 400), "Choice ScienceLab001", "Sure, why not?", "No Thanks.", "", 2);
                    }

                    #endregion

                    #region missions

                    // "New Mission" advances the campaign from progress slots. Slot 2 at 0 becomes
                    // 1 and queues "Your Late". At 2, "Mission001" is queued and the slot becomes
                    // 3. Every check also re-reads scene.end, so once one check replaces scene,
                    // the later checks fire only if the new scene is already ended.
                    if (scene.handle == "New Mission" && scene.end)
                    {
                        //sandcastle
                        if (event_handle[2] == 0 && scene.end)
                        { event_handle[2] = 1; scene = new TEA.Scene("Your Late"); }
                        if (event_handle[2] == 1 && scene.end)
                        { scene = new TEA.Scene("Complete Your Mission"); }
                        if (event_handle[2] == 2 && scene.end)
                        { scene = new TEA.Scene("Mission001"); event_handle[2] = 3; }

                        if (event_handle[2] == 2 && scene.end)
                        { scene = new TEA.Scene("Complete Your Mission"); event_handle[2] = 3; }

                        //aracas
                        if (event_handle[10] == 1 && scene.end)
                        { scene = new TEA.Scene("Mission002"); event_handle[10] = 2; }
                        if (event_handle[10] == 2 && scene.end)
                        { scene = new TEA.Scene("Complete Your Mission"); }

                        if (event_handle[10] == 1 && scene.end)
                        { scene = new TEA.Scene("Mission002"); event_handle[10] = 2; }

                        if (event_handle[10] == 2 && scene.end)
                        { scene = new TEA.Scene("Complete Your Mission"); }

                        //avia
                        if (event_handle[23] == 1 && scene.end)
                        { scene = new TEA.Scene("Mission003"); event_handle[23] = 2; }
                        if (event_handle[23] == 2 && scene.end)
                        { scene = new TEA.Scene("Complete Your Mission"); }

                        //luxon
                        if (event_handle[31] == 1 && scene.end)
                        { scene = new TEA.Scene("Mission004"); event_handle[31] = 2; }
                        if (event_handle[31] == 2 && scene.end)
                        { scene = new TEA.Scene("Complete Your Mission"); }
                    }

                    // Mission001 adds the NPC Kayla002 at x 160, z 48, with a second vector of 16,
                    // 24, 16, and chains to part two.
                    if (scene.handle == "Mission001" && scene.end)
                    {
                        AddNpc("Kayla002", new Vector3(160, 0, 48), new Vector3(16, 24, 16));
                        scene = new TEA.Scene("Mission001pt2");
                    }
                    // Part two removes that NPC and adds a matching party member plus a tech, then
                    // reruns the player and tech set-up so the new entries get their assets. This
                    // member is not levelled to the leader.
                    if (scene.handle == "Mission001pt2" && scene.end)
                    {
                        RemoveNpc("Kayla002");
                        players.Add(new Player("Kayla Vault", players));
                        LoadPlayers();
                        techs.Add(new TEA.Tech("Healing Drop", GraphicsDevice));
                        LoadTechs();
                    }


                    // Mission002 adds a location entry and a temporary NPC, then chains to part
                    // two.
                    if (scene.handle == "Mission002" && scene.end)
                    {
                        locations.Add(new TEA.Location("Cindervale-III"));
                        AddNpc("Higan002", new Vector3(48, 0, 160), new Vector3(16, 24, 16));
                        scene = new TEA.Scene("Mission002pt2");
                    }

                    // Part two replaces the NPC with a party member and a tech. The new last
                    // member then takes the leader's experience and levels up until it no longer
                    // exceeds needed_experience.
                    if (scene.handle == "Mission002pt2" && scene.end)
                    {
                        RemoveNpc("Higan002");
                        players.Add(new Player("Higan Loyen", players));
                        LoadPlayers();
                        techs.Add(new TEA.Tech("Bow Blitz", GraphicsDevice));
                        LoadTechs();

                        players[players.Count - 1].current_experience = players[0].current_experience;
                        while (players[players.Count - 1].current_experience > players[players.Count - 1].needed_experience)
                        { players[players.Count - 1].LevelUp(magicks, techs, GraphicsDevice); }
                    }

                    // The last two missions only add a location entry each.
                    if (scene.handle == "Mission003" && scene.end)
                    {
                        locations.Add(new TEA.Location("Avia-II"));
                    }

                    if (scene.handle == "Mission004" && scene.end)
                    {
                        locations.Add(new TEA.Location("Luxon-III"));
                    }

                    #endregion

                    #region switches

                    // The ruins switch plays its effect and music every time. Only the first use
                    // (slot 10 at 0) queues "Awakening", and sets slot 10 to 1 so that "New
                    // Mission" offers Mission002.
                    if (scene.handle == "Switch AracasRuins001" && scene.end)
                    {
                        sound.PlaySfx("decision");
                        sound.PlayMusic("Roaring Footsteps");

                        if (event_handle[10] == 0)
                        { scene = new TEA.Scene("Awakening"); event_handle[10] = 1; }
                    }
                    // Each shrine switch plays its story once and sets its slot. The summit warp
                    // needs all four of slots 24 to 27.
                    if (scene.handle == "Switch RielShrine" && scene.end)
                    {
                        if (event_handle[24] == 0)
                        { event_handle[24] = 1; scene = new TEA.Scene("Riels Story"); }
                    }
                    if (scene.handle == "Switch AngelShrine" && scene.end)
                    {
                        if (event_handle[25] == 0)
                        { event_handle[25] = 1; scene = new TEA.Scene("Angels Story"); }
                    }
                    if (scene.handle == "Switch ValforShrine" && scene.end)
                    {
                        if (event_handle[26] == 0)
                        { event_handle[26] = 1; scene = new TEA.Scene("Valfors Story"); }
                    }
                    if (scene.handle == "Switch SarahShrine" && scene.end)
                    {
                        if (event_handle[27] == 0)
                        { event_handle[27] = 1; scene = new TEA.Scene("Sarahs Story"); }
                    }

                    // The waterway key is picked up by removing the NPC of the same name and
                    // adding the item, followed by "Key Obtained".
                    if (scene.handle == "Key Waterway" && scene.end)
                    {
                        RemoveNpc("Key Waterway");
                        item_handler.Add("Key Waterway", 1, items);
                        scene = new TEA.Scene("Key Obtained");
                    }
                    // The resting-place key is granted only when not already held. Its NPC is
                    // hidden rather than removed, and no follow-up scene is queued.
                    if (scene.handle == "Key RestingPlace" && scene.end)
                    {
                        if (HasItem("Key RestingPlace") == false)
                        {
                            item_handler.Add("Key RestingPlace", 1, items);

                            foreach (TEA.Npc n in map.npcs)
                            {
                                if (n.name == "Key RestingPlace")
                                { n.is_hidden = true; }
                            }
                        }
                    }
                    #endregion

                    #region reset

                    // Once the handlers have run, the camera snaps to the leader and the leader's
                    // timer is set to 300. A scene that is no longer on is swapped for a default
                    // Scene before the next frame.
                    camera.Update(players[0]);
                    players[0].timer = 300;
                    if (!scene.on)
                    { scene = new TEA.Scene(); }

                    #endregion
                }
                #endregion

            }

            #endregion

            #region menu

            // The menu closes on B or Back only from its hub and only when menu.timer is 0, the
            // same delay rule the title uses.
            if (currentState == CurrentState.Menu)
            {

                #region call/close menu

                if (keyboardState.IsKeyDown(Keys.Back) || gamePadState.IsButtonDown(Buttons.B))
                {
                    if (menu.current_state == TEA.Menu.MenuState.Hub && menu.timer == 0)
                    { currentState = CurrentState.Explore; }
                }

                // On the hub, Enter or A on row 10 returns to exploration and on row 11 exits the
                // game. Other rows are left to menu.Update.
                if (keyboardState.IsKeyDown(Keys.Enter) || gamePadState.IsButtonDown(Buttons.A))
                {
                    if (menu.current_state == TEA.Menu.MenuState.Hub && menu.timer == 0)
                    {
                        if (menu.pos[0].Y == 10)
                        { currentState = CurrentState.Explore; }

                        if (menu.pos[0].Y == 11)
                        { this.Exit(); }
                    }
                }

                #endregion

                // The menu gets nearly every game list and handler because its sub-screens edit
                // them in place. screenSize and the storage container are passed by ref because
                // the menu may replace them, for example when it saves or changes settings.
                menu.Update(gameTime, pIndex, map, map_handler, sound, sound_handler, items, players, players_holding, item_handler,
                    equips, equip_handler, techs, magicks, statusEffects, player_handler, tech_handler, magick_handler, enemies, quests, quest_handler,
                    locations, location_handler, achievements, achievementHandler, event_handle, deviceManager, GraphicsDevice, files, ref screenSize,
                    ref container, miniGameSystem, miniGameSpaceShip);

            }

            #endregion

            #region shop

            // The shop updates before the exit check, so a B press on the same frame is seen by
            // both. B or Back then leaves whatever shop screen is open.
            if (currentState == CurrentState.Shop)
            {
                shop.Update(gameTime, pIndex, sound, items, equips, quests, item_handler, equip_handler, quest_handler, achievements, achievementHandler, menu, players);

                if (keyboardState.IsKeyDown(Keys.Back) || gamePadState.IsButtonDown(Buttons.B))
                { currentState = CurrentState.Explore; }
            }

            #endregion

            #region transition

            // A transition runs in two phases. The first effect runs until done. On the frame it
            // finishes, an Explore origin starts the loading screen and loads the pending map,
            // while a Battle origin builds a new Battle from battleFatal and battleEscape. The
            // second effect then runs, and when it is done the state goes back to oldState.
            if (currentState == CurrentState.Transition)
            {
                if (!transition.isDone)
                {
                    transition.Update();

                    if (transition.isDone)
                    {
                        if (oldState == CurrentState.Explore)
                        {
                            BeginLoadingScreen();
                            // Draw is called before the blocking map load so the loading screen
                            // started just above is the last frame drawn while the map loads.
                            Draw(gameTime);
                            LoadMap(mapName, hasMonsters);
                        }

                        if (oldState == CurrentState.Battle)
                        {
                            battle = null;
                            battle = new TEA.Battle(battleFatal, battleEscape, "", "", "System/Screens/MessageWindow", "System/Screens/Menu", "System/Cursors/CrossHair", GraphicsDevice);
                        }
                    }
                }

                if (transition.isDone)
                {
                    afterTransition.Update();

                    // Only Explore and Battle origins are returned from. Any other oldState leaves
                    // the game in Transition after both effects are done.
                    if (afterTransition.isDone)
                    {
                        if (oldState == CurrentState.Explore)
                        { currentState = CurrentState.Explore; }

                        if (oldState == CurrentState.Battle)
                        { currentState = CurrentState.Battle; }
                    }
                }
            }
            #endregion

            #region storyBoard

            // The storyboard runs until its done flag is set, then exploration resumes with the
            // music it saved.
            if (currentState == CurrentState.StoryBoard)
            {
                storyBoard.Update(gameTime, pIndex, sound);

                if (storyBoard.isDone)
                {
                    currentState = CurrentState.Explore;
                    sound.PlayMusic(storyBoard.oldMusic);
                }
            }

            #endregion

            #region battle

            // The battle branch also runs during the second phase of a transition out of a battle,
            // so enemies are chosen and loaded while the closing effect is still playing. The
            // first-phase gate keeps setup from running before the new Battle exists.
            if (currentState == CurrentState.Battle || (currentState == CurrentState.Transition && oldState == CurrentState.Battle))
            {
                if (transition.isDone)
                {
                    //load
                    if (battle.old_music == null)
                    { battle.old_music = sound.bgm.Name; }

                    // Setup repeats for as long as no enemy has been added. Each pass picks the
                    // music, loads the battle textures, rolls a number and looks up the encounter
                    // table for the current map.name.
                    while (enemies.Count <= 0)
                    {
                        // An escapable battle plays one track and a non-escapable one plays the
                        // other. The musicType check replays the same track as the non-escapable
                        // case.
                        if (battle.non_escapable == false)
                        { sound.PlayMusic("Throbbing Heart"); }
                        if (battle.non_escapable == true)
                        { sound.PlayMusic("Thunder Clap"); }
                        if (battle.non_escapable == true && battle.musicType == 1)
                        { sound.PlayMusic("Thunder Clap"); }

                        // These textures are loaded into battle_content, which is unloaded,
                        // disposed and replaced when the battle ends.
                        battle.win_tex = battle_content.Load<Texture2D>(battle.win_path);
                        battle.menu_tex = battle_content.Load<Texture2D>(battle.menu_string);
                        battle.battle_cursor_tex = battle_content.Load<Texture2D>("System/Cursors/" + cursor.tex_path);

                        //enemies
                        Random r = new Random();
                        // r.Next(100) returns 0 to 99, and each table splits that range into bands
                        // of 20, or of 25 in the simulator. For example, i = 47 on the Aracas
                        // fields falls in the 40 to 59 band and gives two Pepper Bats.
                        int i = r.Next(100);
                        //battle simulator
                        if (map.name == "CenturyStation_BattleSimulator")
                        {
                            // The arena is chosen from the map before enemies are added. In the
                            // simulator, two bands share each enemy type, so each of the two
                            // appears half the time.
                            LoadBattleMap("Fight_BattleSim");
                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 25)
                                { enemies.Add(new TEA.Enemy("Ache Snake", enemies, GraphicsDevice)); }
                                if (i >= 25 && i < 50)
                                { enemies.Add(new TEA.Enemy("Pepper Bat", enemies, GraphicsDevice)); }
                                if (i >= 50 && i < 75)
                                { enemies.Add(new TEA.Enemy("Pepper Bat", enemies, GraphicsDevice)); }
                                if (i >= 75 && i < 100)
                                { enemies.Add(new TEA.Enemy("Ache Snake", enemies, GraphicsDevice)); }
                            }

                            // A non-escapable fight on a map replaces the roll with a fixed group,
                            // here two Holy Acolytes.
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Holy Acolyte", enemies, GraphicsDevice));
                                enemies.Add(new TEA.Enemy("Holy Acolyte", enemies, GraphicsDevice));
                            }
                        }

                        //aracas
                        if (map.name == "Aracas_BarrenField" || map.name == "Aracas_WitheredField")
                        {
                            // On the Aracas fields each band is a 20% chance. The last band is the
                            // only one that brings Buzzards, and there are no non-escapable groups
                            // here.
                            LoadBattleMap("Fight_Aracas");

                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Ache Snake", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Pepper Bat", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Pepper Bat", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Pepper Bat", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Ache Snake", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Pepper Bat", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Buzzard", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Buzzard", enemies, GraphicsDevice));
                                }
                            }
                        }

                        //aracas ruins
                        if (map.name == "AracasRuins_Entrance" || map.name == "AracasRuins_Maze"
                            || map.name == "AracasRuins_Junction" || map.name == "AracasRuins_Crypt"
                            || map.name == "AracasRuins_ControlRoom")
                        {
                            // The ruins have a fixed three-enemy boss group for story battles. The
                            // "Awakening" battle, triggered by the ruins switch, uses this table.
                            LoadBattleMap("Fight_AracasRuins");

                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Auto Drone", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Auto Drone", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Ancient Drone", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Byte", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Byte", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Ancient Drone", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Byte", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Auto Drone", enemies, GraphicsDevice));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Auto Drone", enemies, GraphicsDevice));
                                enemies.Add(new TEA.Enemy("Krux Ravager", enemies, GraphicsDevice));
                                enemies.Add(new TEA.Enemy("Auto Drone", enemies, GraphicsDevice));
                            }
                        }

                        //cindervale
                        if (map.name == "Cindervale_DarkWood" || map.name == "Cindervale_CrookedPath")
                        {
                            // In the dark wood, the 40 to 59 band is the only one with an Alpha
                            // Wolfling, in a group of three.
                            LoadBattleMap("Fight_DarkWood");

                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Wolfling", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Cherry Bat", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Wolfling", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Wolfling", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Wolfling", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Alpha Wolfling", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Wolfling", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Cherry Bat", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Cherry Bat", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Cherry Bat", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Wolfling", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Cherry Bat", enemies, GraphicsDevice));
                                }
                            }

                            // The story group here is the same trio the ruins use.
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Auto Drone", enemies, GraphicsDevice));
                                enemies.Add(new TEA.Enemy("Krux Ravager", enemies, GraphicsDevice));
                                enemies.Add(new TEA.Enemy("Auto Drone", enemies, GraphicsDevice));
                            }
                        }

                        //oracle castle
                        if (map.name == "OracleCastle_ThroneRoom")
                        {
                            // The throne room has no random table. Only its non-escapable fight
                            // adds an enemy.
                            LoadBattleMap("Fight_Castle");
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Lord Vance", enemies, GraphicsDevice));
                            }
                        }

                        //sewers
                        if (map.name == "Waterway_OracleEntrance" || map.name == "Waterway_AnteChamber"
                            || map.name == "Waterway_MainChannel" || map.name == "Waterway_SecondChannel"
                            || map.name == "Waterway_ThickStench" || map.name == "Waterway_ThirdChannel")
                        {
                            // All six waterway maps share one table. The "Ergo Sum One" story
                            // battle from the third channel uses the boss entry.
                            LoadBattleMap("Fight_Sewers");
                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Spider Crab", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Jam", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Spider Crab", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Spider Crab", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Jam", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Jam", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Spider Crab", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Jam", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Spider Crab", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Jam", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Spider Crab", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Jam", enemies, GraphicsDevice));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Strange Creature", enemies, GraphicsDevice));
                            }
                        }

                        //red wood
                        if (map.name == "PuristVillage_Plaza" || map.name == "PuristVillage_Gates"
                            || map.name == "Cindervale_RedWood" || map.name == "RestingPlace_Entrance")
                        {
                            // This table has only random groups, so it is used only for escapable
                            // fights.
                            LoadBattleMap("Fight_RedWood");
                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Jester Imp", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Salapoli", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Jester Imp", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Jester Imp", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Salapoli", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Salapoli", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Jester Imp", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Salapoli", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Jester Imp", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Salapoli", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Jester Imp", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Salapoli", enemies, GraphicsDevice));
                                }
                            }
                        }

                        //resting place
                        if (map.name == "RestingPlace_Steps" || map.name == "RestingPlace_Chamber"
                            || map.name == "RestingPlace_Crypt" || map.name == "RestingPlace_Terminal")
                        {
                            // The resting-place maps add a single-enemy story group. The
                            // terminal's "Waking God" battle starts from one of these maps.
                            LoadBattleMap("Fight_RestingPlace");
                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Worker Bot", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Worker Bot", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Medic Bot", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("War Bot", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Medic Bot", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Worker Bot", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Worker Bot", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Medic Bot", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("War Bot", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("War Bot", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Medic Bot", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("War Bot", enemies, GraphicsDevice));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Ergo Sum", enemies, GraphicsDevice));
                            }
                        }

                        //avia
                        if (map.name == "Avia_MountainPath" || map.name == "Avia_RisingPath" || map.name == "Avia_NarrowTrail")
                        {
                            // The Avia table has random groups only. The 80 to 99 band is three
                            // Beta Wolves.
                            LoadBattleMap("Fight_Avia");
                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Ent-Ling", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Ent-Ling", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Ent-Ling", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Ent-Ling", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Beta Wolf", enemies, GraphicsDevice));
                                }
                            }
                        }

                        //Sacred Mountain
                        if (map.name == "SacredMountain_WindingPath" || map.name == "SacredMountain_WobbledRoad"
                            || map.name == "SacredMountain_Summit" || map.name == "SacredMountain_NoblePath"
                            || map.name == "SacredMountain_LoversPath" || map.name == "SacredMountain_PiousPath"
                            || map.name == "SacredMountain_GreedyPath")
                        {
                            // All seven mountain maps share one table, with a single-boss story
                            // group.
                            LoadBattleMap("Fight_Mountain");

                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Thunder Bird", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Wil-o-Wisp", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Thunder Bird", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Totem Wolf", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Thunder Bird", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Thunder Bird", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Wil-o-Wisp", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Thunder Bird", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Wil-o-Wisp", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Totem Wolf", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Thunder Bird", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Totem Wolf", enemies, GraphicsDevice));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Alpha Ergo Sum", enemies, GraphicsDevice));
                            }
                        }

                        //Luxon Dunes
                        if (map.name == "Luxon_Dunes_00" || map.name == "Luxon_Dunes_01" || map.name == "Luxon_Dunes_02"
                            || map.name == "Luxon_Dunes_10" || map.name == "Luxon_Dunes_11" || map.name == "Luxon_Dunes_12"
                            || map.name == "Luxon_Dunes_20" || map.name == "Luxon_Dunes_21" || map.name == "Luxon_Dunes_22")
                        {
                            // All nine dune maps share one table, which has random groups only.
                            LoadBattleMap("Fight_Dunes");

                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Apple Bat", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Sand Imp", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Sand Imp", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Rouge Scorpion", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Apple Bat", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Apple Bat", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Rouge Scorpion", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Rip Viper", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Rouge Scorpion", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Rip Viper", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Sand Imp", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Rip Viper", enemies, GraphicsDevice));
                                }
                            }
                        }

                        //Abyssal Ruins
                        if (map.name == "AbyssalRuins_Descent" || map.name == "AbyssalRuins_Depths" || map.name == "AbyssalRuins_Maze"
                            || map.name == "AbyssalRuins_Junction" || map.name == "AbyssalRuins_CryoStasis")
                        {
                            // The abyss table ends with a single-boss story group, which the
                            // "Barren Remains" battle in the cryo-stasis room uses.
                            LoadBattleMap("Fight_Abyss");

                            if (!battle.non_escapable)
                            {
                                if (i >= 0 && i < 20)
                                {
                                    enemies.Add(new TEA.Enemy("Evil Spirit", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Goblin Tinkerer", enemies, GraphicsDevice));
                                }
                                if (i >= 20 && i < 40)
                                {
                                    enemies.Add(new TEA.Enemy("Goblin Tinkerer", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Goblin Tinkerer", enemies, GraphicsDevice));
                                }
                                if (i >= 40 && i < 60)
                                {
                                    enemies.Add(new TEA.Enemy("Evil Spirit", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Goblin Tinkerer", enemies, GraphicsDevice));
                                }
                                if (i >= 60 && i < 80)
                                {
                                    enemies.Add(new TEA.Enemy("Evil Spirit", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Grape Bat", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Evil Spirit", enemies, GraphicsDevice));
                                }
                                if (i >= 80 && i < 100)
                                {
                                    enemies.Add(new TEA.Enemy("Grape Bat", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Goblin Tinkerer", enemies, GraphicsDevice));
                                    enemies.Add(new TEA.Enemy("Grape Bat", enemies, GraphicsDevice));
                                }
                            }
                            if (battle.non_escapable)
                            {
                                enemies.Add(new TEA.Enemy("Omega Ergo Sum", enemies, GraphicsDevice));
                            }
                        }

                        // Enemy assets are loaded only after the chosen enemies are in the list,
                        // and then the battle is set up from them.
                        LoadEnemy();
                        SetBattle();
                    }

                    if (enemies.Count > 0)
                    {
                        // The camera follows the battle's fixed ground and camera positions.
                        // battle.Update takes currentState by ref, so it can move the game to
                        // another state such as GameOver.
                        camera.UpdateForBattle(battle.ground_pos, battle.camera_pos);
                        battle.Update(gameTime, pIndex, players, enemies, items, techs, magicks, statusEffects, item_handler, achievements, achievementHandler, ref currentState, menu, sound, GraphicsDevice, camera, controller);

                        // Each animation step returns the frame index. A party member's texture is
                        // swapped only when that frame's texture differs from the current one.
                        foreach (Player p in players)
                        {
                            p.animation_frame = p.animations[p.animation_handle].Update(gameTime);
                            if (p.animations[p.animation_handle].textures[p.animation_frame] != p.current_tex)
                            { p.current_tex = p.animations[p.animation_handle].textures[p.animation_frame]; }
                        }

                        // Enemies animate the same way, and their skills animate only while in
                        // use, always from the "Main" animation.
                        foreach (TEA.Enemy en in enemies)
                        {
                            en.animation_frame = en.animations[en.animation_handle].Update(gameTime);
                            if (en.animations[en.animation_handle].textures[en.animation_frame] != en.current_tex)
                            { en.current_tex = en.animations[en.animation_handle].textures[en.animation_frame]; }

                            foreach (TEA.EnemySkill s in en.skills)
                            {
                                if (s.is_in_use == true)
                                {
                                    s.animation_frame = s.animations["Main"].Update(gameTime);
                                    if (s.animations["Main"].textures[s.animation_frame] != s.current_tex)
                                    { s.current_tex = s.animations["Main"].textures[s.animation_frame]; }
                                }
                            }
                        }

                        // Magicks and techs advance their "Main" animation only while in use.
                        foreach (TEA.Magick m in magicks)
                        {
                            if (m.is_in_use == true)
                            {
                                m.animation_frame = m.animations["Main"].Update(gameTime);
                                if (m.animations["Main"].textures[m.animation_frame] != m.current_tex)
                                { m.current_tex = m.animations["Main"].textures[m.animation_frame]; }
                            }
                        }

                        foreach (TEA.Tech t in techs)
                        {
                            if (t.is_in_use == true)
                            {
                                t.animation_frame = t.animations["Main"].Update(gameTime);
                                if (t.animations["Main"].textures[t.animation_frame] != t.current_tex)
                                { t.current_tex = t.animations["Main"].textures[t.animation_frame]; }
                            }
                        }

                        // When the battle is over, every member's encounter flag is cleared and
                        // the saved music resumes. The battle content manager is unloaded,
                        // disposed and replaced with a new one rooted at "Content".
                        if (battle.done)
                        {
                            foreach (Player p in players)
                            { p.encounter_bingo = 0; }

                            sound.PlayMusic(battle.old_music);
                            battle_content.Unload();
                            battle_content.Dispose();
                            battle_content = new ContentManager(Content.ServiceProvider, "Content");

                            // Each enemy's current texture and every texture in its animations are
                            // disposed before the list is cleared. An empty list lets the setup
                            // loop run again for the next battle.
                            foreach (TEA.Enemy e in enemies)
                            {
                                e.current_tex.Dispose();
                                foreach (KeyValuePair<string, TEA.Animation> pair in e.animations)
                                {
                                    foreach (Texture2D tex in pair.Value.textures)
                                    { tex.Dispose(); }
                                }
                            }

                            enemies.Clear();
                            // Techs and magicks are set up again after the battle content manager
                            // has been replaced, and exploration resumes.
                            LoadTechs();
                            LoadMagicks();
                            currentState = CurrentState.Explore;
                        }
                    }
                }
            }
            #endregion

            // mini game
            if (currentState == CurrentState.Mission)
            {              
                // The space mini-game updates with the main content manager and its own sound
                // object until it reports done.
                miniGameSpaceShip.Update(gameTime, Content, miniGameSpaceShip.sound);
                if (miniGameSpaceShip.isDone == true)
                {
                    try
                    {               
                        // On return, the mini-game menu's timer is set to its click delay, its
                        // music stops and the music saved at launch resumes.
                        miniGameSpaceShip.menu.timer = miniGameSpaceShip.menu.clickDelay;
                        currentState = CurrentState.Explore;
                        miniGameSpaceShip.sound.StopMusic();
                        sound.PlayMusic(oldMiniGameMusic);

                        // Finishing a run whose first mission has isVr set marks slot 5 and
                        // applies the same slot 2 rule as the battle simulator. Both must be done
                        // before slot 2 reaches 2.
                        if (miniGameSpaceShip.missions[0].isVr == true)
                        {
                            event_handle[5] = 1;
                            if (event_handle[4] == 1 && event_handle[5] == 1 && event_handle[2] < 2)
                            { event_handle[2] = 2; }
                        }
                    }
                    catch
                    {
                        // If anything in the hand-back throws, the mini-game is marked not done
                        // and stays in Mission, so the hand-back is tried again after it reports
                        // done once more.
                        miniGameSpaceShip.isDone = false;
                        currentState = CurrentState.Mission;
                    }
                }
                
            }

            #region opening movie

            // The movie ends when Escape or B is pressed or when the video player reports Stopped.
            // The player is then disposed and the previous state restored.
            if (currentState == CurrentState.Movie)
            {
                if (keyboardState.IsKeyDown(Keys.Escape) || gamePadState.IsButtonDown(Buttons.B))
                { movieStopped = true; }

                if (vPlayer.State == MediaState.Stopped)
                { movieStopped = true; }

                if (movieStopped == true)
                {
                    vPlayer.Dispose();
                    currentState = oldState;
                }
            }

            #endregion

            #region credits

            // Credits return to the title when they were started from it, and to exploration
            // otherwise. The music saved by the credits is then resumed.
            if (currentState == CurrentState.Credits)
            {
                credits.Update(gameTime, pIndex);

                if (credits.isDone)
                {
                    if (oldState == CurrentState.Title)
                    { currentState = CurrentState.Title; }
                    else
                    { currentState = CurrentState.Explore; }

                    sound.PlayMusic(credits.oldMusic);
                }
            }

            #endregion


            // The base XNA Update lets registered game components update after the game's own
            // logic for this frame.
            base.Update(gameTime);

        }
    }
}
