/*
 * Draws each frame according to the current game state and loads the content each state needs.
 * Draw tests currentState in turn and gives each layer its own SpriteBatch Begin/End pass (sky, 3D
 * geometry, additive fog, overlays), and every frame ends with the achievement pop-ups. During a
 * Transition, Draw also sets currentState back to oldState once the follow-up effect is done. The
 * Load methods replace whole ContentManager instances so a map, battle map or video is unloaded as
 * a group, and the player, tech, magick and enemy loaders cut every animation frame from a sprite
 * sheet into its own texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using StarCross;
using AdventureRpg;
using SpaceAdventure;
using ArcLancer;
using TEA;
using Intelligence;
using BloomPostprocess;

namespace StarCrossII
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public partial class Main : Game
    {
        protected override void Draw(GameTime gameTime)
        {
            // Starts the bloom pass for this frame with preset 1. The lines below replace that
            // preset when the lead player's special is active.
            bloom.BeginDraw();
            bloom.Settings = BloomSettings.PresetSettings[1];

            GraphicsDevice.Clear(Color.Black);

            // The exploration scene is drawn under Menu and Shop as well, so those overlays sit on
            // the live map. It is also drawn during a Transition that began in Explore, which
            // keeps the map visible behind the effect.
            if (currentState == CurrentState.Explore ||
                currentState == CurrentState.Menu ||
                currentState == CurrentState.Shop ||
                (currentState == CurrentState.Transition && oldState == CurrentState.Explore))
            {
                // The bloom preset is picked by the lead player's name, using presets 2 to 7. A
                // name matching none of these strings keeps preset 1.
                if (players[0].specialOn == true)
                {
                    if (players[0].name == "Royce Kiegan")  { bloom.Settings = BloomSettings.PresetSettings[2]; }
                    if (players[0].name == "Kayla Vault")   { bloom.Settings = BloomSettings.PresetSettings[4]; }
                    if (players[0].name == "Higan Loyen")   { bloom.Settings = BloomSettings.PresetSettings[6]; }
                    if (players[0].name == "Filga Loyen")   { bloom.Settings = BloomSettings.PresetSettings[7]; }
                    if (players[0].name == "Vance Richtford") { bloom.Settings = BloomSettings.PresetSettings[5]; }
                    if (players[0].name == "Raya Richtford")  { bloom.Settings = BloomSettings.PresetSettings[3]; }
                }
                
                
                // Until the loading screen handler reports isDone, it replaces the whole map view.
                if (loadingScreenHandler.isDone == false)
                {
                    batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    loadingScreenHandler.Draw(batch, controller, font);
                    batch.End();
                }
                else
                {
                    // The sky gets a pass of its own before the map, so the geometry drawn next
                    // covers it.
                    batch.Begin(SpriteSortMode.Immediate,
                        BlendState.AlphaBlend);
                    map.DrawSky(batch);
                    batch.End();

                    // SpriteSortMode.Immediate applies these states to the device at Begin.
                    // map.Draw takes no batch and draws through the device, so it renders with
                    // depth testing, no back-face culling and wrapped anisotropic sampling.
                    batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.AnisotropicWrap, DepthStencilState.Default, RasterizerState.CullNone);
                    map.Draw(camera, graphics, GraphicsDevice, players[0],
                        controller);
                    batch.End();

                    // Additive blending makes the fog texture brighten what lies beneath it
                    // instead of covering it.
                    batch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                    map.DrawFog(batch);
                    batch.End();

                    // Events, compass and special-ability display share one alpha-blended pass
                    // drawn above the fog.
                    batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    map.DrawEvents(batch, camera, GraphicsDevice, players[0],
                        controller);
                    map.DrawCompass(batch, players[0].camera_angle,
                        players[0].pos);
                    map.DrawSpecial(batch, font, players[0]);
                    batch.End();

                    batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    map.DrawTitle(batch, font, window);
                    batch.End();

                    // Cutscene, choice box, menu and shop are drawn last in this branch so they
                    // appear on top of everything else. The menu and shop appear only in their own
                    // states.
                    batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    if (scene.on == true)
                    {
                        scene.Draw(batch, font, window, controller);
                    }
                    if (choice.on == true)
                    {
                        choice.Draw(batch, window, font, cursor);
                    }
                    if (currentState == CurrentState.Menu)
                    {
                        menu.Draw(batch, window, font, cursor, players, items,
                            equips, techs, magicks, player_handler,
                            achievements, achievementHandler, files,
                            event_handle, iconHandler);
                    }
                    if (currentState == CurrentState.Shop)
                    {
                        shop.Draw(batch, gameTime, font, menu, cursor,
                            items, equips, players);
                    }
                    batch.End();
                }
            }

            if (currentState == CurrentState.LoadingGame)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                // The progress bar is 100 ticks, 4 pixels apart, starting at x = 256.
                font.Draw(batch, font.xLarge, "Loading Content", new Vector2(256, 224));
                for (int a = 0; a < 100; a++)
                {
                    // A tick is red when its index exceeds (int)(100 / percentComplete *
                    // percentLoaded), and green otherwise. For example, percentComplete 20 and
                    // percentLoaded 5 give 25, so ticks 0 to 25 are green and 26 to 99 are red.
                    if (a > (int)(100f / percentComplete * percentLoaded))
                        font.Draw(batch, font.xLarge, "|", new Vector2(256 + (4 * a), 320), new Color(255, 150, 150), true);
                    else font.Draw(batch, font.xLarge, "|", new Vector2(256 + (4 * a), 320), new Color(150, 255, 150), true);
                }
                    

                batch.End();
            }

            if (currentState == CurrentState.Start)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                font.Draw(batch, font.xLarge, "StarCross II", new Vector2(256, 224));
                font.Draw(batch, font.medium, "Press Start To Play", new Vector2(280, 320));
                batch.End();
            }

            if (currentState == CurrentState.Title)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                title.Draw(batch, font, cursor, window, files, menu.tex);
                batch.End();
            }

            // The battle is drawn in Battle, and in a Transition that began in Battle, but only
            // after transition.isDone. While the effect is still playing, the Transition block
            // below is the only thing drawn.
            if (currentState == CurrentState.Battle ||
                (currentState == CurrentState.Transition && oldState == CurrentState.Battle))
            {
                if (transition.isDone == true)
                {
                    batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    // The battle backdrop uses the exploration map's background texture, not a sky
                    // belonging to battleMap.
                    battle.DrawSky(batch, map.background_tex);
                    batch.End();

                    // Same immediate device state as the exploration map pass, so battle.Draw's 3D
                    // output depth-tests without culling.
                    batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.AnisotropicWrap, DepthStencilState.Default, RasterizerState.CullNone);
                    battle.Draw(camera, batch, window, font, players, enemies,
                        items, techs, magicks, statusEffects,
                        cursor, GraphicsDevice, graphics);
                    batch.End();

                    batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    battle.DrawWindow(camera, batch, window, font, players,
                        enemies, items, techs, magicks, statusEffects,
                        cursor, GraphicsDevice, controller, iconHandler);
                    batch.End();

                    batch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                    battle.battleMap.DrawFog(batch);
                    batch.End();
                }
            }

            if (currentState == CurrentState.Mission)
            {
                // The mission mini-game is given only the batch and game time, and it manages its
                // own Begin/End.
                miniGameSpaceShip.Draw(gameTime, batch);
            }

            

            if (currentState == CurrentState.Movie)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                // The current video frame is stretched over Main.screenSize only while the player
                // is not stopped. Once it stops, this pass draws nothing.
                if (vPlayer.State != MediaState.Stopped)
                {
                    Texture2D tex = vPlayer.GetTexture();
                    batch.Draw(tex, Main.screenSize, Color.White);
                }
                batch.End();
            }

            // A transition has two phases: the transition effect first, then the afterTransition
            // effect once the first reports isDone.
            if (currentState == CurrentState.Transition)
            {
                if (transition.isDone == false)
                {
                    batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    transition.Draw(batch);
                    batch.End();
                }

                if (transition.isDone == true)
                {
                    // The camera follows the lead player before the second phase draws, so the
                    // scene under the fade-in is already aimed correctly.
                    camera.Update(players[0]);
                    batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    afterTransition.Draw(batch);
                    batch.End();

                    if (afterTransition.isDone == true)
                    {
                        // The state is restored inside Draw. Blocks further down test currentState
                        // again, so if oldState is StoryBoard, Credits, WorldMap, GameOver or
                        // Finish, that screen is also drawn in this same frame.
                        currentState = oldState;
                    }
                }
            }

            if (currentState == CurrentState.StoryBoard)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                storyBoard.Draw(batch, font);
                batch.End();
            }

            if (currentState == CurrentState.Credits)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                credits.Draw(batch, font);
                batch.End();
            }

            if (currentState == CurrentState.WorldMap)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                worldmap.Draw(batch, font, window, cursor);
                batch.End();
            }


            if (currentState == CurrentState.GameOver)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                font.Draw(batch, font.xLarge, "Game Over", new Vector2(128, 160));
                font.Draw(batch, font.large, "And So The Tale Ends...", new Vector2(160, 224));
                font.Draw(batch, font.medium,
                    "Press Esc to Return to Title Screen",
                    new Vector2(128, 288));
                batch.End();
            }

            if (currentState == CurrentState.Finish)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                font.Draw(batch, font.xLarge, "The End...", new Vector2(128, 160));
                font.Draw(batch, font.medium,
                    "Press Esc to Return to Title Screen",
                    new Vector2(128, 288));
                batch.End();
            }

            // Achievement pop-ups come after every state's passes, so they overlay any screen.
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            achievementHandler.Draw(batch, font);
            batch.End();        
            
            // base.Draw then runs the Draw of the registered drawable game components after all
            // the scene passes.
            base.Draw(gameTime);
        }

        /// <summary>
        /// Switches to the Movie state and plays Videos/filename. The previous state is kept in
        /// oldState.
        /// </summary>
        public void LoadMovie(string filename)
        {
            oldState = currentState;
            currentState = CurrentState.Movie;
            
            
            // The video ContentManager is unloaded, disposed and rebuilt for each movie, which
            // releases the previous video before the next one loads. This means videoContent must
            // already exist when this is called.
            videoContent.Unload();
            videoContent.Dispose();
            videoContent = new ContentManager(Content.ServiceProvider, "Content");
            video = videoContent.Load<Video>("Videos/" + filename);
            vPlayer = new VideoPlayer();
            vPlayer.Play(video);
            // movieStopped is cleared so the new video counts as running.
            movieStopped = false;
        }

        /// <summary>
        /// Switches to the Credits state. The credits text and background come from a new Credits
        /// object built from filename and bkg.
        /// </summary>
        public void LoadCredits(string filename, string bkg, string music)
        {
            oldState = currentState;
            currentState = CurrentState.Credits;
            credits = new Credits(filename, bkg);
            // The name of the music playing now is stored on the credits object before the credits
            // track replaces it.
            credits.oldMusic = sound.bgm.Name;
            sound.PlayMusic(music);
            // The background texture is loaded from System/Screens using the path the Credits
            // object produced.
            credits.tex = Content.Load<Texture2D>("System/Screens/" + credits.texPath);
        }

        /// <summary>
        /// Replaces the exploration map. The outgoing map's object data is saved, its content is
        /// freed, then the new model, heightmap, textures, structures and NPCs are loaded, and
        /// finally the party is placed on the terrain. Any exception along the way sends the game
        /// back to the start screen.
        /// </summary>
        public void LoadMap(string map_name, bool has_monsters)
        {
            try
            {
                // Saving must happen first, while the outgoing map and its objects still exist.
                map.SaveObjectData(deviceManager, ref container);
                map_content.Unload();
                map_content.Dispose();
                // Each texture in every NPC animation is disposed explicitly, in addition to
                // unloading map_content.
                foreach (Npc n in map.npcs)
                {
                    foreach (KeyValuePair<string, Animation> pairs in n.animations)
                    {
                        foreach (Texture2D t in pairs.Value.textures)
                            t.Dispose();
                    }
                }
                map_content = new ContentManager(Content.ServiceProvider, "Content");
                // When loaded_game is set, the map object already prepared by the game load is
                // kept and map_name is ignored. Its object data is also not read back from the
                // container below.
                if (!loaded_game)
                {
                    map = new Map(map_name);
                }
                // Structure models must be loaded before the s.Set calls below, which place them
                // using this map.
                LoadStructures();
                map.contains_enemies = has_monsters;
                map.model = map_content.Load<Model>("Maps/Floors/" + map.model_path);
                // The heightmap comes from the floor model's Tag. If the Tag is not a
                // HeightMapInfo, the as cast yields null, and the next line throws into the catch.
                map.height_info = map.model.Tag as HeightMapInfo;
                map.height_info.Set(Vector3.Zero);
                map.compass = map_content.Load<Texture2D>("Objects/Compass");
                map.blip = map_content.Load<Texture2D>("Objects/Blip");
                foreach (Structure s in map.structures)
                {
                    s.Set(map, s.pos);
                }
                map.background_tex = map_content.Load<Texture2D>("Maps/Skies/" + map.bkg_path);
                map.floor_tex = map_content.Load<Texture2D>("Maps/Textures/" + map.tex_path);
                map.fogTex = map_content.Load<Texture2D>("Fogs/" + map.fogTexPath);
                LoadNpc();
                if (!loaded_game)
                {
                    map.LoadObjectData(deviceManager, ref container);
                }
                // Cleared here so the next map change builds its map from map_name again.
                loaded_game = false;
                // Runs after the heightmap is set, so the party is snapped onto the new terrain at
                // the lead player's position.
                SetPlayer(players[0].pos);
            }
            catch
            {
                // On any load failure the game returns to the Start screen with the title on its
                // main menu and a timer of 300, and LoadContent reloads all content.
                currentState = CurrentState.Start;
                title.titlestate = TEA.Title.TitleState.Main;
                title.timer = 300;
                LoadContent();
            }
        }

        /// <summary>
        /// Does not load the map itself. It starts a black transition and stores the target map and
        /// monster flag in mapName and hasMonsters for later use.
        /// </summary>
        public void LoadWarp(string map_name, bool has_monsters)
        {
            LoadTransition(0, 1, Color.Black, 5);
            mapName = map_name;
            hasMonsters = has_monsters;
        }

        /// <summary>
        /// Same sequence as LoadMap, applied to the battle map with its own ContentManager. There
        /// is no object-data save or restore, no NPC loading, and the map is always marked as
        /// having no enemies.
        /// </summary>
        public void LoadBattleMap(string map_name)
        {
            battleMap_content.Unload();
            battleMap_content.Dispose();
            battleMap_content = new ContentManager(Content.ServiceProvider, "Content");
            battle.battleMap = new Map(map_name);
            LoadBattleStructures();
            battle.battleMap.contains_enemies = false;
            battle.battleMap.model = battleMap_content.Load<Model>("Maps/Floors/" + battle.battleMap.model_path);
            battle.battleMap.height_info = battle.battleMap.model.Tag as HeightMapInfo;
            battle.battleMap.height_info.Set(Vector3.Zero);
            foreach (Structure s in battle.battleMap.structures)
            {
                s.Set(battle.battleMap, s.pos);
            }
            battle.battleMap.background_tex = battleMap_content.Load<Texture2D>("Maps/Skies/" + battle.battleMap.bkg_path);
            battle.battleMap.floor_tex = battleMap_content.Load<Texture2D>("Maps/Textures/" + battle.battleMap.tex_path);
            battle.battleMap.fogTex = battleMap_content.Load<Texture2D>("Fogs/" + battle.battleMap.fogTexPath);
        }

        /// <summary>
        /// Players whose model is already set are skipped, so repeated calls do not slice their
        /// sprite sheets again. Status effects are loaded after all players.
        /// </summary>
        public void LoadPlayers()
        {
            foreach (Player p in players)
            {
                if (p.model == null)
                {
                    p.battle_model = Content.Load<Model>("Models/WideSpriteLarge");
                    p.model = Content.Load<Model>(p.model_path);
                    p.sprite_sheet = Content.Load<Texture2D>(p.animation_path_walk);
                    foreach (KeyValuePair<string, Animation> pairs in p.animations)
                    {
                        // Frames run from 0 to maxframes inclusive, so each animation gets
                        // maxframes + 1 textures.
                        for (int i = 0; i <= pairs.Value.maxframes; i += 1)
                        {
                            pairs.Value.sprite_data = new Color[(int)(pairs.Value.size.X * pairs.Value.size.Y)];
                            //source = region of texture to draw
                            pairs.Value.source = new Rectangle((int)pairs.Value.start.X + (i * (int)pairs.Value.size.X), (int)pairs.Value.start.Y, (int)pairs.Value.size.X, (int)pairs.Value.size.Y);
                            // textures[i] below refers to this texture only when the animation's
                            // list was empty before the loop.
                            pairs.Value.textures.Add(new Texture2D(GraphicsDevice, (int)pairs.Value.size.X, (int)pairs.Value.size.Y, true, SurfaceFormat.Color));
                            // XNA does not allow reading or writing the data of a texture bound to
                            // the device, so texture slot 0 is cleared before GetData and SetData.
                            GraphicsDevice.Textures[0] = null;
                            p.sprite_sheet.GetData(0, pairs.Value.source, pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            pairs.Value.textures[i].SetData(pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            // The pixel buffer is used for one frame only and is dropped once it
                            // has been copied.
                            pairs.Value.sprite_data = null;
                        }
                    }
                }
            }
            LoadStatusEffects();
        }

        /// <summary>
        /// Moves every party member to newPos with zero velocity and the lead player's rotation.
        /// </summary>
        public void SetPlayer(Vector3 newPos)
        {
            foreach (Player p in players)
            {
                p.rotation = players[0].rotation;
                p.pos = newPos;
                p.velocity = Vector3.Zero;
                // Y is snapped to the terrain height plus terrainBumpiness only when the point
                // lies on the heightmap. Otherwise newPos.Y is kept as given.
                if (map.height_info.IsOnHeightmap(p.pos))
                {
                    p.pos.Y = map.terrainBumpiness + map.height_info.GetHeight(new Vector3(p.pos.X, 0, p.pos.Z));
                }
            }
        }

        /// <summary>
        /// Structures that already have a model are skipped. These assets load through the main
        /// Content manager, so unloading map_content does not release them.
        /// </summary>
        public void LoadStructures()
        {
            foreach (Structure s in map.structures)
            {
                if (s.model == null)
                {
                    s.model = Content.Load<Model>("Models/" + s.model_path);
                    s.tex = Content.Load<Texture2D>("Textures/" + s.tex_path);
                }
            }
        }

        /// <summary>
        /// Same as LoadStructures, but for the battle map's structures.
        /// </summary>
        public void LoadBattleStructures()
        {
            foreach (Structure s in battle.battleMap.structures)
            {
                if (s.model == null)
                {
                    s.model = Content.Load<Model>("Models/" + s.model_path);
                    s.tex = Content.Load<Texture2D>("Textures/" + s.tex_path);
                }
            }
        }

        /// <summary>
        /// Slices each tech's animations as LoadPlayers does, except that frame x starts at 0, so
        /// start.X is not used.
        /// </summary>
        public void LoadTechs()
        {
            foreach (Tech t in techs)
            {
                if (t.model == null)
                {
                    t.model = Content.Load<Model>(t.model_path);
                    t.sprite_sheet = Content.Load<Texture2D>(t.animation_handle);
                    foreach (KeyValuePair<string, Animation> pairs in t.animations)
                    {
                        for (int i = 0; i <= pairs.Value.maxframes; i += 1)
                        {
                            pairs.Value.sprite_data = new Color[(int)(pairs.Value.size.X * pairs.Value.size.Y)];
                            //source = region of texture to draw
                            pairs.Value.source = new Rectangle(i * (int)pairs.Value.size.X, (int)pairs.Value.start.Y, (int)pairs.Value.size.X, (int)pairs.Value.size.Y);
                            pairs.Value.textures.Add(new Texture2D(GraphicsDevice, (int)pairs.Value.size.X, (int)pairs.Value.size.Y, true, SurfaceFormat.Color));
                            GraphicsDevice.Textures[0] = null;
                            t.sprite_sheet.GetData(0, pairs.Value.source, pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            pairs.Value.textures[i].SetData(pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            pairs.Value.sprite_data = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same slicing as LoadTechs, applied to magicks that have no model yet.
        /// </summary>
        public void LoadMagicks()
        {
            foreach (Magick m in magicks)
            {
                if (m.model == null)
                {
                    m.model = Content.Load<Model>(m.model_path);
                    m.sprite_sheet = Content.Load<Texture2D>(m.animation_handle);
                    foreach (KeyValuePair<string, Animation> pairs in m.animations)
                    {
                        for (int i = 0; i <= pairs.Value.maxframes; i += 1)
                        {
                            pairs.Value.sprite_data = new Color[(int)(pairs.Value.size.X * pairs.Value.size.Y)];
                            //source = region of texture to draw
                            pairs.Value.source = new Rectangle(i * (int)pairs.Value.size.X, (int)pairs.Value.start.Y, (int)pairs.Value.size.X, (int)pairs.Value.size.Y);
                            pairs.Value.textures.Add(new Texture2D(GraphicsDevice, (int)pairs.Value.size.X, (int)pairs.Value.size.Y, true, SurfaceFormat.Color));
                            GraphicsDevice.Textures[0] = null;
                            m.sprite_sheet.GetData(0, pairs.Value.source, pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            pairs.Value.textures[i].SetData(pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            pairs.Value.sprite_data = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first line of each database file is skipped. Each following line is split on tabs,
        /// and only its first field is used.
        /// </summary>
        public void LoadItems()
        {
            StreamReader sr = new StreamReader("Database/Item.txt");
            sr.ReadLine();
            while (!sr.EndOfStream)
            {
                string[] word = sr.ReadLine().Split('\t');
                // The item file has no blank-line or '#' filter, so every line after the first is
                // passed to item_handler.
                item_handler.Add(word[0], 0, items);
            }
            // Icons are loaded for every item in the list, including any that were already there
            // before this call.
            foreach (Item i in items)
            {
                i.iconTex = Content.Load<Texture2D>("System/Icons/" + i.iconPath);
            }
            sr.Close();
            sr = new StreamReader("Database/Equip.txt");
            sr.ReadLine();
            while (!sr.EndOfStream)
            {
                string[] word = sr.ReadLine().Split('\t');
                
                // In the equipment file, empty lines and lines starting with '#' are skipped.
                if (word[0] != "" && !word[0].StartsWith("#"))
                    equip_handler.Add(equips, word[0], 0);
            }
            sr.Close();
        }

        /// <summary>
        /// Builds one Achievement from the first tab-separated field of each line after the header.
        /// Each achievement then loads both its normal and its mystery icon from System/Icons.
        /// </summary>
        public void LoadAchievements()
        {
            StreamReader sr = new StreamReader("Database/Achievement.txt");
            sr.ReadLine();
            while (!sr.EndOfStream)
            {
                string[] word = sr.ReadLine().Split('\t');

                achievements.Add(new Achievement(word[0]));
            }

            foreach (Achievement a in achievements)
            {
                a.tex = Content.Load<Texture2D>("System/Icons/" + a.texPath);
                a.mysteryTex = Content.Load<Texture2D>("System/Icons/" + a.mysteryTexPath);
            }
            sr.Close();
        }

        /// <summary>
        /// Positions enemies and players facing each other around the battle map's centre, with the
        /// ground height looked up for each position.
        /// </summary>
        public void SetBattle()
        {
            int z = 0;
            foreach (Enemy e in enemies)
            {
                // Enemies spread across 290 units using integer spacing 290 / (count + 1), offset
                // by party_slot. With 3 enemies and size.X = 1000 the spacing is 72, so slots 0, 1
                // and 2 land at x = 422, 494 and 566.
                e.battle_pos.X = (battle.battleMap.size.X / 2) - 150 + ((290 / (enemies.Count + 1))) + (((290 / (enemies.Count + 1)) * e.party_slot));
                // z falls by 5 per enemy and is subtracted here, so each later enemy in the list
                // sits 5 units further along Z: -80, -75, -70 from the centre.
                e.battle_pos.Z = (battle.battleMap.size.Z / 2) - 80 - z;
                e.battle_pos.Y = battle.battleMap.terrainBumpiness + battle.battleMap.height_info.GetHeight(e.battle_pos);
                z -= 5;
            }
            z = 0;
            foreach (Player p in players)
            {
                if (players.Count <= 3)
                {
                    // Up to three players share 210 units with spacing 210 / (count + 1). For
                    // example, 2 players give spacing 70, placing slots 0 and 1 at 35 units either
                    // side of the centre.
                    p.battle_pos.X = (battle.battleMap.size.X / 2) - 105 + ((210 / (players.Count + 1))) + (((210 / (players.Count + 1)) * p.party_slot));
                    p.battle_pos.Z = (battle.battleMap.size.Z / 2) + 70 + z;
                    p.battle_pos.Y = battle.battleMap.terrainBumpiness + battle.battleMap.height_info.GetHeight(p.battle_pos);
                }
                // With more than three players, only slots 0 to 2 are placed, at fixed 52-unit
                // spacing (-53, -1, +51 from the centre). Players in higher slots keep their
                // previous battle_pos.
                if (players.Count > 3 && p.party_slot < 3)
                {
                    p.battle_pos.X = (battle.battleMap.size.X / 2) - 105 + 52 + (52 * p.party_slot);
                    p.battle_pos.Z = (battle.battleMap.size.Z / 2) + 70 + z;
                    p.battle_pos.Y = battle.battleMap.terrainBumpiness + battle.battleMap.height_info.GetHeight(p.battle_pos);
                }
                // The Z offset grows by 5 for every player in the list, including those not placed
                // above.
                z += 5;
            }
        }

        /// <summary>
        /// Copies non_escapable into battleEscape and isFatal into battleFatal, sets the Battle
        /// state and starts a white transition.
        /// </summary>
        public void LoadBattle(bool non_escapable, string floortex, string sky, bool isFatal)
        {
            battleEscape = non_escapable;
            battleFatal = isFatal;
            currentState = CurrentState.Battle;
            LoadTransition(0, 1, Color.White, 5);
        }

        /// <summary>
        /// The overload taking music does the same as the first one.
        /// </summary>
        public void LoadBattle(int music, bool non_escapable,
            string floortex, string sky, bool isFatal)
        {
            battleEscape = non_escapable;
            battleFatal = isFatal;
            currentState = CurrentState.Battle;
            LoadTransition(0, 1, Color.White, 5);
        }


        /// <summary>
        /// Prepares each enemy for battle: aggression counters, its sliced animation textures and
        /// its skills' textures. Status effects are loaded at the end.
        /// </summary>
        public void LoadEnemy()
        {
            foreach (Enemy e in enemies)
            {
                // Each enemy gets one aggression entry per party member, up to three, which
                // matches the three slots SetBattle places. The entries are appended, so a second
                // call on the same enemy adds more.
                if (players.Count > 3)
                {
                    for (int r = 0; r < 3; r++)
                        e.playerAgressions.Add(0);
                }
                else
                {
                    for (int r = 0; r < players.Count; r++)
                    {
                        e.playerAgressions.Add(0);
                    }
                }
                if (e.model == null)
                {
                    // Enemy models and sheets load through battle_content, while enemy skills
                    // below load through the main Content manager.
                    e.model = battle_content.Load<Model>(e.model_path);
                    e.sprite_sheet = battle_content.Load<Texture2D>(e.animation_path_walk);
                    
                    foreach (KeyValuePair<string, Animation> pairs in e.animations)
                    {
                        for (int i = 0; i <= pairs.Value.maxframes; i += 1)
                        {
                            pairs.Value.sprite_data = new Color[(int)(pairs.Value.size.X * pairs.Value.size.Y)];
                            //source = region of texture to draw
                            pairs.Value.source = new Rectangle(i * (int)pairs.Value.size.X, (int)pairs.Value.start.Y, (int)pairs.Value.size.X, (int)pairs.Value.size.Y);
                            pairs.Value.textures.Add(new Texture2D(GraphicsDevice, (int)pairs.Value.size.X, (int)pairs.Value.size.Y, true, SurfaceFormat.Color));
                            GraphicsDevice.Textures[0] = null;
                            e.sprite_sheet.GetData(0, pairs.Value.source, pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            pairs.Value.textures[i].SetData(pairs.Value.sprite_data,
                                0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                            pairs.Value.sprite_data = null;
                        }
                    }
                }
                // A failure while loading any skill silently ends that enemy's skill loop. Its
                // remaining skills stay without models, and the next enemy is processed.
                try
                {
                    foreach (EnemySkill s in e.skills)
                    {
                        if (s.model == null)
                        {
                            s.model = Content.Load<Model>(s.model_path);
                            s.sprite_sheet = Content.Load<Texture2D>(s.animation_handle);
                            foreach (KeyValuePair<string, Animation> pairs in s.animations)
                            {
                                for (int i = 0; i <= pairs.Value.maxframes; i += 1)
                                {
                                    pairs.Value.sprite_data = new Color[(int)(pairs.Value.size.X * pairs.Value.size.Y)];
                                    //source = region of texture to draw
                                    pairs.Value.source = new Rectangle(i * (int)pairs.Value.size.X, (int)pairs.Value.start.Y, (int)pairs.Value.size.X, (int)pairs.Value.size.Y);
                                    pairs.Value.textures.Add(new Texture2D(GraphicsDevice, (int)pairs.Value.size.X, (int)pairs.Value.size.Y, true, SurfaceFormat.Color));
                                    GraphicsDevice.Textures[0] = null;
                                    s.sprite_sheet.GetData(0, pairs.Value.source, pairs.Value.sprite_data,
                                        0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                                    pairs.Value.textures[i].SetData(pairs.Value.sprite_data,
                                        0, (int)(pairs.Value.size.X * pairs.Value.size.Y));
                                    pairs.Value.sprite_data = null;
                                }
                            }
                        }
                    }
                }
                catch {}
            }
            LoadStatusEffects();
        }
    }
}
