/*
 * Partial game-class helpers that load content for status effects, NPCs, transitions, the world
 * map, storyboards and dialogue faces, and that answer inventory and NPC queries. Several helpers
 * switch currentState, and LoadTransition and LoadStoryBoard also set oldState so a state to go
 * back to is kept. Assets are split across separate ContentManager instances (Content,
 * battle_content, map_content, transitionContent, world_content), so each asset lives only until
 * its own manager is unloaded. The shared static rand drives both transition construction and
 * loading-screen selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCross;
using AdventureRpg;
using BloomPostprocess;
using Intelligence;

namespace StarCrossII
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Main : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Shared by every caller in the class and handed to each Transition, so all randomness
        /// comes from one seeded stream.
        /// </summary>
        static public Random rand = new Random();
        /// <summary>
        /// LoadTransition copies the current value into oldState before switching to Transition;
        /// LoadStoryBoard instead sets oldState to Explore no matter what the current state was.
        /// </summary>
        public enum CurrentState { Start, Title, Explore, Menu, Shop, Battle, Mission, Movie, Transition, Loading, GameOver, Finish, Credits, WorldMap, StoryBoard, LoadingGame, SavingGame }

        /// <summary>
        /// A player's status list is filled only while it is empty, so repeat calls keep the
        /// player's existing effects and only load textures still missing. Enemies get the same
        /// seventeen effects appended on every call.
        /// </summary>
        public void LoadStatusEffects()
        {
            foreach (Player player in players)
            {
                if (player.statuses.Count <= 0)
                {
                    player.statuses.Add(new StatusEffect("Slow"));
                    player.statuses.Add(new StatusEffect("Paralyze"));
                    player.statuses.Add(new StatusEffect("Freeze"));
                    player.statuses.Add(new StatusEffect("Shield"));
                    player.statuses.Add(new StatusEffect("Veil"));
                    player.statuses.Add(new StatusEffect("Power"));
                    player.statuses.Add(new StatusEffect("Spark"));
                    player.statuses.Add(new StatusEffect("Fast"));
                    player.statuses.Add(new StatusEffect("Regen"));
                    player.statuses.Add(new StatusEffect("ManaRegen"));
                    player.statuses.Add(new StatusEffect("Poison"));
                    player.statuses.Add(new StatusEffect("Drain"));
                    player.statuses.Add(new StatusEffect("Weaken"));
                    player.statuses.Add(new StatusEffect("Berserk"));
                    player.statuses.Add(new StatusEffect("Unlimited"));
                    player.statuses.Add(new StatusEffect("Convert"));
                    player.statuses.Add(new StatusEffect("Stamina"));
                }
                // Textures come from the game-wide Content manager, so player status sprites stay
                // loaded for the whole session.
                foreach (StatusEffect status in player.statuses)
                {
                    if (status.animation_tex_walk == null)
                    {
                        status.animation_tex_walk = Content.Load<Texture2D>(status.animation_path_walk);
                    }
                }
            }
            // Enemy textures are loaded through battle_content, so unloading that manager frees
            // them; they are reloaded on every call.
            foreach (TEA.Enemy enemy in enemies)
            {
                enemy.statuses.Add(new StatusEffect("Slow"));
                enemy.statuses.Add(new StatusEffect("Paralyze"));
                enemy.statuses.Add(new StatusEffect("Freeze"));
                enemy.statuses.Add(new StatusEffect("Shield"));
                enemy.statuses.Add(new StatusEffect("Veil"));
                enemy.statuses.Add(new StatusEffect("Power"));
                enemy.statuses.Add(new StatusEffect("Spark"));
                enemy.statuses.Add(new StatusEffect("Fast"));
                enemy.statuses.Add(new StatusEffect("Regen"));
                enemy.statuses.Add(new StatusEffect("ManaRegen"));
                enemy.statuses.Add(new StatusEffect("Poison"));
                enemy.statuses.Add(new StatusEffect("Drain"));
                enemy.statuses.Add(new StatusEffect("Weaken"));
                enemy.statuses.Add(new StatusEffect("Berserk"));
                enemy.statuses.Add(new StatusEffect("Unlimited"));
                enemy.statuses.Add(new StatusEffect("Convert"));
                enemy.statuses.Add(new StatusEffect("Stamina"));
                foreach (StatusEffect status in enemy.statuses)
                {
                    status.animation_tex_walk = battle_content.Load<Texture2D>(status.animation_path_walk);
                }
            }
        }

        /// <summary>
        /// Only NPCs whose model is still null are loaded, so calling this again after AddNpc loads
        /// just the new ones.
        /// </summary>
        public void LoadNpc()
        {            
            foreach (TEA.Npc npc in map.npcs)
            {
                if (npc.model == null)
                {
                    npc.model = map_content.Load<Model>(npc.model_path);
                    npc.sprite_sheet = map_content.Load<Texture2D>(npc.animation_path_walk);
                    foreach (KeyValuePair<string, TEA.Animation> kvp in npc.animations)
                    {
                        // The bound is inclusive, so an animation with maxframes 3 gets four
                        // frames, taken left to right from x = 0 along the row at start.Y.
                        for (int frames = 0; frames <= kvp.Value.maxframes; frames++)
                        {
                            kvp.Value.sprite_data = new Color[(int)(kvp.Value.size.X * kvp.Value.size.Y)];
                            // Example: size 32x48, start.Y 96, frame 2 gives Rectangle(64, 96, 32,
                            // 48).
                            kvp.Value.source = new Rectangle(frames * (int)kvp.Value.size.X, (int)kvp.Value.start.Y, (int)kvp.Value.size.X, (int)kvp.Value.size.Y);
                            // Frames are appended, so textures[frames] below lines up only if the
                            // animation's texture list was empty before loading.
                            kvp.Value.textures.Add(new Texture2D(GraphicsDevice, (int)kvp.Value.size.X, (int)kvp.Value.size.Y, true, SurfaceFormat.Color));
                            // XNA does not allow GetData or SetData on a texture that is still set
                            // on the device, so sampler slot 0 is cleared before the copy.
                            GraphicsDevice.Textures[0] = null;
                            npc.sprite_sheet.GetData<Color>(0, kvp.Value.source, kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
                            kvp.Value.textures[frames].SetData<Color>(kvp.Value.sprite_data, 0, (int)(kvp.Value.size.X * kvp.Value.size.Y));
                            // The scratch buffer is reallocated for each frame and released after
                            // SetData.
                            kvp.Value.sprite_data = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both transitions share color and speed. tranType sets the transition that runs now and
        /// afterType the one stored in afterTransition. transitionContent must already exist,
        /// because it is unloaded first.
        /// </summary>
        public void LoadTransition(int tranType, int afterType, Color color, int speed)
        {
            // Recreating the manager frees the textures of the previous transition before new ones
            // are loaded.
            this.transitionContent.Unload();
            this.transitionContent.Dispose();
            this.transitionContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            this.oldState = this.currentState;
            this.currentState = CurrentState.Transition;
            transition = new Transition(tranType, color, speed, rand);
            transition.screenTex = this.transitionContent.Load<Texture2D>(transition.screenTexPath);
            transition.fadeTex = this.transitionContent.Load<Texture2D>(transition.fadeTexPath);
            // The fade texture's pixels are read into a row-major array and copied into a [x, y]
            // grid. Example: with width 4, pixel (1, 2) is fadeData[1 + 2 * 4] = fadeData[9].
            Color[] fadeData = new Color[transition.fadeTex.Width * transition.fadeTex.Height];
            transition.fadeTex.GetData(fadeData);
            transition.tranColors = new Color[transition.fadeTex.Width, transition.fadeTex.Height];
            for (int x = 0; x < transition.fadeTex.Width; x++)
            {
                for (int y = 0; y < transition.fadeTex.Height; y++)
                {
                    transition.tranColors[x, y] = fadeData[x + y * transition.fadeTex.Width];
                }
            }
            afterTransition = new Transition(afterType, color, speed, rand);
            afterTransition.screenTex = this.transitionContent.Load<Texture2D>(afterTransition.screenTexPath);
            afterTransition.fadeTex = this.transitionContent.Load<Texture2D>(afterTransition.fadeTexPath);
            Color[] afterData = new Color[afterTransition.fadeTex.Width * afterTransition.fadeTex.Height];
            afterTransition.fadeTex.GetData(afterData);
            afterTransition.tranColors = new Color[afterTransition.fadeTex.Width, afterTransition.fadeTex.Height];
            for (int x = 0; x < afterTransition.fadeTex.Width; x++)
            {
                for (int y = 0; y < afterTransition.fadeTex.Height; y++)
                {
                    afterTransition.tranColors[x, y] = afterData[x + y * afterTransition.fadeTex.Width];
                }
            }
            // Takes a snapshot of the last bloom scene. Its pixels are copied into a separate
            // 800x600 texture, so later drawing into the render target does not change the
            // captured frame. GetData needs the target to hold 800 * 600 pixels.
            transition.screen = bloom.sceneRenderTarget;
            Color[] data = new Color[800 * 600];
            transition.screen.GetData<Color>(data);
            transition.screen = new Texture2D(this.GraphicsDevice, 800, 600);
            transition.screen.SetData<Color>(data, 0, 800 * 600);
            data = null;
        }

        /// <summary>
        /// A new ContentManager rooted at "Content" is created on each call. The map texture is
        /// looked up under System/Screens/ using the path WorldMap reports.
        /// </summary>
        public void LoadWorldMap(string mapTexPath)
        {
            world_content = new ContentManager(Content.ServiceProvider, "Content");
            worldmap = new WorldMap(mapTexPath, this.locations);
            worldmap.tex = world_content.Load<Texture2D>("System/Screens/" + worldmap.texPath);
            this.currentState = CurrentState.WorldMap;        
        }

        public void AddNpc(string handle, Vector3 pos, Vector3 eventBox)
        {
            map.npcs.Add(new TEA.Npc(handle, pos, eventBox));
            // Loads only NPCs whose model is still unset, so the NPCs already on the map are not
            // reloaded.
            this.LoadNpc();
        }

        /// <summary>
        /// Hides every NPC whose name matches, without removing it from map.npcs. If no name
        /// matches, nothing changes.
        /// </summary>
        public void RemoveNpc(string handle)
        {
            foreach (TEA.Npc npc in map.npcs)
            {
                if (npc.name == handle)
                {
                    npc.is_hidden = true;
                }
            }
        }

        /// <summary>
        /// True if any inventory entry with this name has a positive quantity. The loop does not
        /// stop early, so duplicate entries are all checked.
        /// </summary>
        public bool HasItem(string itemName)
        {
            bool retval = false;
            foreach (TEA.Item item in items)
            {
                if (item.name == itemName && item.quantity > 0)
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Same scan with a minimum quantity. A quan of 0 or less is met by any entry with the
        /// name, even an empty one.
        /// </summary>
        public bool HasItem(string itemName, int quan)
        {
            bool retval = false;
            foreach (TEA.Item item in items)
            {
                if (item.name == itemName && item.quantity >= quan)
                {
                    retval = true;
                }
            }
            return retval;
        }

        public void BeginLoadingScreen()
        {
            // Next(4) returns 0 to 3, so a new screen is picked on about one call in four;
            // otherwise the handler keeps its current screen and timer.
            int n = rand.Next(4);
            if (n == 0)
            {
                // Picks an index from 0 to screens.Count - 1.
                loadingScreenHandler.currentScreen = rand.Next(loadingScreenHandler.screens.Count);
                loadingScreenHandler.isDone = false;
                loadingScreenHandler.timer = 1000;
            }
        }

        /// <summary>
        /// Storyboard images are loaded from System/Screens/ through the game-wide Content manager,
        /// so they are not freed with any scene manager.
        /// </summary>
        public void LoadStoryBoard(string filename, string music)
        {
            // oldState is always Explore, so leaving the storyboard returns to exploration
            // whatever state was active before.
            this.oldState = CurrentState.Explore;
            this.currentState = CurrentState.StoryBoard;
            storyBoard = new StoryBoard(filename);
            foreach (string path in storyBoard.texturePaths)
            {
                storyBoard.textures.Add(this.Content.Load<Texture2D>("System/Screens/" + path));
            }
            // Records the track playing before PlayMusic replaces it.
            storyBoard.oldMusic = sound.bgm.Name;
            sound.PlayMusic(music);
        }

        /// <summary>
        /// Builds a new dictionary on each call, so calling again does not hit duplicate keys.
        /// Faces are keyed by the speaker name shown in the dialogue window.
        /// </summary>
        public void LoadFaces()
        {
            window.faces = new Dictionary<string, Texture2D>();
            window.faces.Add("Royce Kiegan", Content.Load<Texture2D>("System/Faces/Royce"));
            window.faces.Add("Kayla Vault", Content.Load<Texture2D>("System/Faces/Kayla"));
            window.faces.Add("Commander Britz", Content.Load<Texture2D>("System/Faces/Britz"));
            window.faces.Add("Old Man Beckans", Content.Load<Texture2D>("System/Faces/Beckans"));
            // Two pairs of keys load the same asset name, and ContentManager caches by name, so
            // each pair shares one texture instance.
            window.faces.Add("????", Content.Load<Texture2D>("System/Faces/Rix"));
            window.faces.Add("Rix", Content.Load<Texture2D>("System/Faces/Rix"));
            window.faces.Add("Higan Loyen", Content.Load<Texture2D>("System/Faces/Higan"));
            window.faces.Add("Lord Vance", Content.Load<Texture2D>("System/Faces/Vance"));
            window.faces.Add("Vance Richtford", Content.Load<Texture2D>("System/Faces/Vance"));
            window.faces.Add("Raya Richtford", Content.Load<Texture2D>("System/Faces/Raya"));
            window.faces.Add("Filga Loyen", Content.Load<Texture2D>("System/Faces/Filga"));
        }
    }
}
