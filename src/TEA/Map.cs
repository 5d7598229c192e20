/*
 * Builds a tile-based map from a text file under Data/Maps, turning three digit grids into walls,
 * NPCs and custom structures placed on a 32-unit grid, and then drives that map each frame. The
 * constructor fills the npcs and structures lists once. SaveObjectData and LoadObjectData persist
 * per-object flags by list position, so they line up only with a map built from the same file.
 * Update and UpdateBattle advance the shared timer and the fog list, and Update also rotates the
 * party. The draw methods layer the floor model, structures, NPCs, the player and HUD pieces in a
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using StarCross;
using TEA;
using AdventureRpg;
using ArcLancer;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceAdventure;
using StarCrossII;

namespace TEA
{
    /// <summary>
    /// Both constructors leave model, floor_tex, background_tex, fogTex, compass and blip unset,
    /// and the draw methods read them, so they must be assigned before drawing.
    /// </summary>
    public class Map
    {
        #region Fields
        public string name;
        public string title;
        /// <summary>
        /// Milliseconds left before the title starts to fade; UpdateTitleTimer counts it down from
        /// 2000 to 0.
        /// </summary>
        public int titleTimer;
        /// <summary>
        /// Alpha from 0 to 255 that DrawTitle uses for both the window and the text.
        /// </summary>
        public int titleFade;

        public bool contains_enemies;

        public Texture2D floor_tex;
        public Texture2D background_tex;
        public Sky sky;
        public Texture2D fogTex;
        public string fogTexPath;
        public Texture2D compass;
        public Texture2D blip;

        public Model model;

        public string tex_path;
        public string bkg_path;
        public string model_path;

        /// <summary>
        /// World offset for the floor model; the file constructor sets it to the map's center.
        /// </summary>
        public Vector3 pos;
        public Vector3 rot;
        /// <summary>
        /// Map extent in world units: X and Z are cell counts times 32, and Y stays 0.
        /// </summary>
        public Vector3 size;

        public bool has_effect;
        public Effect cartoon_effect;

        public HeightMapInfo height_info;
        public float terrainBumpiness;

        /// <summary>
        /// Update and UpdateBattle keep this list topped up to 8 fogs.
        /// </summary>
        public List<Fog> fogs = new List<Fog>();
        public List<Structure> structures = new List<Structure>();
        public List<Npc> npcs = new List<Npc>();

        //Some fields
        public float aspect_ratio;
        /// <summary>
        /// Milliseconds until the party can be rotated again; Update sets it to 300 after each
        /// rotation and clamps it at 0.
        /// </summary>
        public int timer;
        public float gravity;
        #endregion

        #region Constructors
        /// <summary>
        /// Parses the map file in a fixed order: title, width and depth in cells, four asset paths,
        /// three separator-prefixed digit grids, an outer-wall line, an inner-wall line, then any
        /// number of #Structure and #Npc definitions. Every grid character must be a digit and no
        /// grid line may be longer than the width, or parsing throws.
        /// </summary>
        public Map(string map_name)
        {
            gravity = 0.2f; //Default gravity is 0.2f
            terrainBumpiness = 0.0f; //Default bumpiness is 0.0f
            aspect_ratio = Main.aspect_ratio; //Default aspect ratio
            name = map_name;
            titleTimer = 2000;
            titleFade = 255;

            StreamReader file = File.OpenText("Data/Maps/" + map_name + ".tea");

            title = file.ReadLine();

            size = new Vector3(int.Parse(file.ReadLine(),
                System.Globalization.CultureInfo.InvariantCulture) * 32,
                0, int.Parse(file.ReadLine(), System.Globalization.CultureInfo.InvariantCulture) * 32);

            model_path = file.ReadLine();
            bkg_path = file.ReadLine();
            tex_path = file.ReadLine();
            fogTexPath = file.ReadLine();

            // With that example size, pos becomes (160, 0, 96).
            pos = size/2;
            rot = Vector3.Zero;

            // Skips the separator line above the structure grid; the same skip comes before the
            // NPC and wall grids.
            file.ReadLine();
            // Arrays are indexed [column, row], that is [x, z], with one file line per row and one
            // character per column.
            int[,] normal_structures = new int[(int) (size.X/32), (int) (size.Z/32)];
            int row = 0;
            while (row < size.Z/32)
            {
                string line = file.ReadLine();
                for (int i = 0; i < line.Length; i++)
                {
                    // A digit 0 leaves the cell empty, and 1 to 9 pick an entry from the
                    // definitions read further down.
                    normal_structures[i, row] = int.Parse(line[i] + "");
                }
                row++;
            }

            file.ReadLine();
            int[,] npc_data = new int[(int)(size.X / 32), (int)(size.Z / 32)];
            row = 0;
            while (row < size.Z / 32)
            {
                string line = file.ReadLine();
                for (int i = 0; i < line.Length; i++)
                {
                    npc_data[i, row] = int.Parse(line[i] + "");
                }
                row++;
            }

            file.ReadLine();
            int[,] wall_structures = new int[(int) (size.X/32), (int) (size.Z/32)];
            row = 0;
            while (row < size.Z/32)
            {
                string line = file.ReadLine();
                for (int i = 0; i < line.Length; i++)
                {
                    wall_structures[i, row] = int.Parse(line[i] + "");
                }
                row++;
            }

            // The outer-wall line is model#tex; segments are placed every 160 units along each
            // border, centered at 80, 240 and so on.
            string[] outer_walls = file.ReadLine().Split('#');
            // The loop count compares against size/160 as a float, so a 320-wide map gets 2
            // segments at X = 80 and 240, while a 336-wide map gets 3 because 2 < 2.1; this
            // northern row sits at Z = 1.
            for (int i = 0; i < size.X/160; i++)
                structures.Add(new Structure(outer_walls[0], outer_walls[1],
                                             new Vector3(80 + 160*i, 0, 1), new Vector3(0, 0, 0), Vector3.Zero));
            // The southern row sits at Z = size.Z - 1.
            for (int i = 0; i < size.X/160; i++)
                structures.Add(new Structure(outer_walls[0], outer_walls[1],
                                             new Vector3(80 + 160*i, 0, size.Z - 1), new Vector3(0, 0, 0), Vector3.Zero));
            // East and west segments are turned 1.57 radians, about a quarter turn, around Y so
            // they run along Z.
            for (int i = 0; i < size.Z/160; i++)
                structures.Add(new Structure(outer_walls[0], outer_walls[1],
                                             new Vector3(size.X - 1, 0, 80 + 160*i), new Vector3(0, 1.57f, 0), Vector3.Zero));
            for (int i = 0; i < size.Z/160; i++)
                structures.Add(new Structure(outer_walls[0], outer_walls[1],
                                             new Vector3(1, 0, 80 + 160*i), new Vector3(0 , 1.57f, 0), Vector3.Zero));

            //Read from file
            string[] walls = file.ReadLine().Split('#');
            // Inner walls all use the model#tex pair just read. Digits 1 to 4 shift the wall 13
            // units from the cell center toward one side, and 3 and 4 also turn it a quarter turn;
            // digits 5 to 9 place it unrotated at the center.
            for (int x = 0; x < size.X / 32; x++)
            {
                for (int z = 0; z < size.Z / 32; z++)
                {
                    int index = wall_structures[x, z];
                    // For example, cell (2, 3) holding digit 3 gives position (67, 0, 112) and
                    // rotation 1.57.
                    if (index > 0 && index <= 9)
                    {
                        int offset_z = 0;
                        int offset_x = 0;
                        float rotation = 0;
                        if (index == 1)
                        {
                            offset_z = -13;
                        }
                        else if (index == 2)
                        {
                            offset_z = 13;
                        }
                        else if (index == 3)
                        {
                            offset_x = -13;
                            rotation = 1.57f;
                        }
                        else if (index == 4)
                        {
                            offset_x = 13;
                            rotation = 1.57f;
                        }
                        structures.Add(new Structure(walls[0], walls[1],
                                                     new Vector3((x*32) + 16 + offset_x, 0, (z*32) + 16 + offset_z),
                                                     new Vector3(0, rotation, 0), Vector3.Zero));
                    }
                }
            }


            //Read Custom structures
            List<Npc> npc_list = new List<Npc>();
            List<Structure> custom_list = new List<Structure>();
            // Definitions are numbered per kind in file order: the first #Structure is digit 1 in
            // the structure grid and the first #Npc is digit 1 in the NPC grid. Lines other than
            // the two markers are read and ignored.
            while (!file.EndOfStream)
            {
                string separator = file.ReadLine();
                // Templates are built at the origin; only their paths, Y rotation and box size are
                // copied when they are placed.
                if (separator == "#Structure")
                {
                    string[] info = file.ReadLine().Split('#');
                    //folder/model#tex#bb_x#bb_y#bb_z#y_rot
                    custom_list.Add(new Structure(
                        info[0], info[1], Vector3.Zero,
                        new Vector3(0, float.Parse(info[5], System.Globalization.CultureInfo.InvariantCulture), 0), 
                        new Vector3(int.Parse(info[2], System.Globalization.CultureInfo.InvariantCulture),
                                    int.Parse(info[3], System.Globalization.CultureInfo.InvariantCulture),
                                    int.Parse(info[4], System.Globalization.CultureInfo.InvariantCulture))));
                }
                if (separator == "#Npc")
                {
                    string[] info = file.ReadLine().Split('#');
                    // Only the name is taken from an #Npc line, and every NPC gets the same
                    // 16×24×16 size.
                    npc_list.Add(new Npc(info[0], Vector3.Zero, new Vector3(16, 24, 16)));
                }
            }
            //Generate all NPCs
            for (int x = 0; x < size.X / 32; x++)
            {
                for (int z = 0; z < size.Z / 32; z++)
                {
                    int index = npc_data[x, z];
                    // A digit with no matching definition makes the list index throw.
                    if (index > 0 && index <= 9)
                    {
                        // Converts the 1-based digit to a 0-based list index; the NPC goes at the
                        // cell center, so cell (0, 0) gives (16, 0, 16).
                        index--;
                        npcs.Add(new Npc(npc_list[index].name,
                                         new Vector3(32 * x + 16, 0, 32 * z + 16),
                                         new Vector3(16, 24, 16)));
                    }
                }
            }
            //Generate custom structures
            for (int x = 0; x < size.X / 32; x++)
            {
                for (int z = 0; z < size.Z / 32; z++)
                {
                    int index = normal_structures[x, z];
                    if (index > 0 && index <= 9)
                    {
                        index--;
                        // A new Structure is built for each cell instead of reusing the template,
                        // so each placed copy has its own position and hidden flag.
                        structures.Add(new Structure(
                                           custom_list[index].model_path, custom_list[index].tex_path,
                                           new Vector3(x * 32 + 16, 0, z * 32 + 16),
                                           new Vector3(0, custom_list[index].rot.Y, 0),
                                           new Vector3(custom_list[index].bounding_box_size.X, custom_list[index].bounding_box_size.Y, custom_list[index].bounding_box_size.Z)));
                    }
                }
            }
            npc_list.Clear();
            custom_list.Clear();

            file.Close();
        }

        /// <summary>
        /// Leaves every field at its default with empty lists; the model and the other assets must
        /// be set before any draw call.
        /// </summary>
        public Map()
        {
        }

        ~Map()
        {
        }
        #endregion

        #region Saving / Loading
        /// <summary>
        /// Writes two lines per NPC (is_hidden, then event_group) to &lt;name&gt;.tea and one line
        /// per structure (isHidden) to &lt;name&gt;_S.tea under MapData, truncating both with
        /// FileMode.Create. Any exception is caught, the container is disposed and nothing is
        /// rethrown.
        /// </summary>
        public void SaveObjectData(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult res = device.BeginOpenContainer(Main.storagePath, null, null);
                res.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(res);
                res.AsyncWaitHandle.Close();

                string titleSaveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
                container.CreateDirectory(titleSaveDirectory);

                Stream stream = container.OpenFile(titleSaveDirectory + name + ".tea", FileMode.Create);
                StreamWriter writer = new StreamWriter(stream);

                // LoadObjectData reads these lines back by list position, so the npcs and
                // structures lists must be in the same order when loading as when saving.
                foreach (Npc npc in npcs)
                {
                    writer.WriteLine(npc.is_hidden);
                    writer.WriteLine(npc.event_group);
                }
                writer.Close();
                //Save structures
                stream = container.OpenFile(titleSaveDirectory + name + "_S.tea", FileMode.Create);
                writer = new StreamWriter(stream);

                foreach (Structure str in structures)
                {
                    writer.WriteLine(str.isHidden);
                }
                writer.Close();

                container.Dispose();
            }
            catch
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Reads back the files written by SaveObjectData in list order. OpenOrCreate means a map
        /// that was never saved loads empty files and leaves every flag unchanged, and a shorter
        /// file updates only the leading objects.
        /// </summary>
        public void LoadObjectData(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult res = device.BeginOpenContainer(Main.storagePath, null, null);
                res.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(res);
                res.AsyncWaitHandle.Close();

                string titleSaveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
                container.CreateDirectory(titleSaveDirectory);

                Stream stream = container.OpenFile(titleSaveDirectory + name + ".tea", FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(stream);

                foreach (Npc npc in npcs)
                {
                    // End of file is checked only before each pair; if the file ends after
                    // is_hidden, the second ReadLine gives null, int.Parse throws, and the catch
                    // swallows it.
                    if (!reader.EndOfStream)
                    {
                        npc.is_hidden = bool.Parse(reader.ReadLine());
                        npc.event_group = int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }

                reader.Close();
                //Load structures
                stream = container.OpenFile(titleSaveDirectory + name + "_S.tea", FileMode.OpenOrCreate);
                reader = new StreamReader(stream);

                foreach (Structure str in structures)
                {
                    if (!reader.EndOfStream)
                    {
                        str.isHidden = bool.Parse(reader.ReadLine());
                    }
                }

                reader.Close();

                container.Dispose();
            }
            catch
            {
                container.Dispose();
            }
        }
        #endregion

        #region Updating
        /// <summary>
        /// Per-frame overworld update: rotates the party on arrow or D-pad Up/Down once the 300 ms
        /// timer has run out, then tops up, advances and prunes the fogs.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, List<Player> players)
        {
            //Get the games state
            KeyboardState key = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);

            //Do some delays
            timer -= gametime.ElapsedGameTime.Milliseconds; if (timer <= 0){timer = 0;}

            
            //Cycle through party
            if (timer == 0)
            {
                // Up moves the leader to the back. With slots A=0, B=1, C=2: C takes 1, B takes 0,
                // A takes 2, and the sort gives B, C, A.
                if (key.IsKeyDown(Keys.Up) || pad.IsButtonDown(Buttons.DPadUp))
                {
                    // Every member is first snapped to the leader's position and camera, so the
                    // new leader appears where the old one stood.
                    foreach (Player p in players)
                    {
                        p.pos = players[0].pos;
                        p.rotation = players[0].rotation;
                        p.cameraRot = players[0].cameraRot;
                        p.camera_angle = players[0].camera_angle;
                    }
                    // Runs from the back so each member reads its predecessor's slot before that
                    // slot is overwritten; only the first min(count, 3) members rotate, and the
                    // rest keep their slots.
                    for (int i = GetCurrentMaxPlayers(players, 3) - 1; i > 0; i--)
                    {
                        players[i].party_slot = players[i - 1].party_slot;
                    }
                    players[0].party_slot = GetCurrentMaxPlayers(players, 3) - 1;

                    // Sorting by slot makes players[0] the new leader; the rotation above assumes
                    // the list was already ordered by slot.
                    players.Sort(delegate(Player p1, Player p2)
                    {
                        return p1.party_slot.CompareTo(p2.party_slot);
                    });

                    // Blocks the next rotation for 300 ms so that a held key does not cycle the
                    // party every frame.
                    timer = 300;
                }
                // Down is the reverse: with A=0, B=1, C=2, A takes 1, B takes 2, C takes 0, and
                // the sort gives C, A, B.
                if (key.IsKeyDown(Keys.Down) || pad.IsButtonDown(Buttons.DPadDown))
                {
                    foreach (Player p in players)
                    {
                        p.pos = players[0].pos;
                        p.rotation = players[0].rotation;
                        p.cameraRot = players[0].cameraRot;
                        p.camera_angle = players[0].camera_angle;
                    }
                    // Runs front to back so each member reads its successor's slot before that
                    // slot changes.
                    for (int i = 0; i < GetCurrentMaxPlayers(players, 3) - 1; i++)
                    {
                        players[i].party_slot = players[i + 1].party_slot;
                    }
                    players[GetCurrentMaxPlayers(players, 3) - 1].party_slot = 0;

                    players.Sort(delegate(Player p1, Player p2)
                    {
                        return p1.party_slot.CompareTo(p2.party_slot);
                    });

                    timer = 300;
                }
            }

            // Refills the list to 8 on every call, so fogs removed below are replaced on the next
            // update.
            while (fogs.Count < 8)
            {
                fogs.Add(new Fog(new Vector2(800, 600)));
            }

            foreach (Fog f in fogs)
            {
                f.Update(gametime);
            }
            // Uses an index loop with i-- after each removal so the element that shifts into slot
            // i is not skipped.
            for (int i = 0; i < fogs.Count; i++)
            {
                if (fogs[i].isDone)
                {
                    fogs.Remove(fogs[i]);
                    i--;
                }
            }
        }

        /// <summary>
        /// The fade is applied per call, not per millisecond: once the title has shown for 1500 ms,
        /// alpha drops by 3 each call and reaches 0 after 85 calls, about 1.4 s at 60 calls per
        /// second.
        /// </summary>
        public void UpdateTitleTimer(GameTime gametime)
        {
            //Do some delays
            titleTimer -= gametime.ElapsedGameTime.Milliseconds; if (titleTimer <= 0) { titleTimer = 0; }

            if (titleTimer > 500)
            {
                titleFade = 255;
            }
            else
            {
                titleFade-=3;
                if (titleFade <= 0)
                {
                    titleFade = 0;
                }
            }
        }

        /// <summary>
        /// Battle counterpart of Update: it counts down the shared timer and maintains the fogs but
        /// does no party rotation.
        /// </summary>
        public void UpdateBattle(GameTime gametime, PlayerIndex pIndex, List<Player> players)
        {
            //Get the games state
            KeyboardState key = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);

            //Do some delays
            timer -= gametime.ElapsedGameTime.Milliseconds; if (timer <= 0) { timer = 0; }

            while (fogs.Count < 8)
            {
                fogs.Add(new Fog(new Vector2(800, 600)));
            }

            foreach (Fog f in fogs)
            {
                f.Update(gametime);
            }
            for (int i = 0; i < fogs.Count; i++)
            {
                if (fogs[i].isDone)
                {
                    fogs.Remove(fogs[i]);
                    i--;
                }
            }
        }
        
        /// <summary>
        /// Returns min(players.Count, max); for example, 5 players with max 3 give 3, and 2 players
        /// give 2.
        /// </summary>
        public int GetCurrentMaxPlayers(List<Player> players, int max)
        {
            int max_players = 0;
            if (players.Count <= max)
            {
                max_players = players.Count;
            }
            else
            {
                max_players = max;
            }
            return max_players;
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Draws back to front: the floor model, structures whose box does not hold the camera,
        /// NPCs farther from the camera than the player, the player, nearer NPCs, and finally any
        /// structure whose box holds the camera. This order lets nearer items overlay farther ones.
        /// </summary>
        public void Draw(Camera camera, GraphicsDeviceManager graphics, GraphicsDevice device, Player player, Controller controller)
        {
            //Draw the Model for the map
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect baseEffect in mesh.Effects)
                {
                    // The cast requires every mesh effect to be a BasicEffect; any other effect
                    // type throws InvalidCastException.
                    BasicEffect effect = (BasicEffect)baseEffect;
                    effect.TextureEnabled = true;
                    // Each mesh is placed by its bone transform and then moved by pos, the map
                    // center set by the constructor.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(pos);
                    effect.View = camera.viewMatrix;
                    effect.Projection = camera.projectionMatrix;
                    effect.Texture = floor_tex;
                }
                mesh.Draw();
            }

            //Draw Structures behind
            foreach (Structure str in structures)
            {
                // Structures whose box contains the camera are held back for the final pass.
                if (str.box.Contains(camera.pos) == ContainmentType.Disjoint)
                {
                    str.Draw(camera, size, graphics, device, player, "Toon");
                }
            }

            //Draw some Npcs
            float player_distance = Vector3.Distance(camera.pos, player.pos);

            // Comparing with player_distance splits the NPCs into those behind and those in front
            // of the player as seen from the camera; ties go to the front pass.
            foreach (Npc npc in npcs)
            {
                float npc_distance = Vector3.Distance(camera.pos, npc.pos);
                if (npc_distance > player_distance)
                {
                    npc.Draw(camera, player);
                }
            }
            //Draw player after some Npcs in front of player
            player.Draw(camera);

            //Draw some Npc's in front of player too
            foreach (Npc npc in npcs)
            {
                float npc_distance = Vector3.Distance(camera.pos, npc.pos);
                if (npc_distance <= player_distance)
                {
                    npc.Draw(camera, player);
                }
            }

            //Draw Structures in-front
            foreach (Structure str in structures)
            {
                if (str.box.Contains(camera.pos) == ContainmentType.Contains)
                {
                    str.Draw(camera, size, graphics, device, player, "Toon");
                }
            }
        }

        /// <summary>
        /// Same floor draw as Draw, but it uses the camera's battle view matrix and draws every
        /// structure with no containment or player checks.
        /// </summary>
        public void DrawBattle(Camera camera, GraphicsDeviceManager graphics, GraphicsDevice device)
        {
            //Draw the Model for the map
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect baseEffect in mesh.Effects)
                {
                    BasicEffect effect = (BasicEffect)baseEffect;
                    effect.TextureEnabled = true;
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(pos);
                    effect.View = camera.battleViewMatrix;
                    effect.Projection = camera.projectionMatrix;
                    effect.Texture = floor_tex;
                }
                mesh.Draw();
            }

            //Draw Structures behind
            foreach (Structure str in structures)
            {
                str.Draw(camera, size, graphics, device, "Toon");
            }

        }

        /// <summary>
        /// Stretches the background over a fixed 800×600 screen rectangle.
        /// </summary>
        public void DrawSky(SpriteBatch batch)
        {
            batch.Draw(background_tex, new Rectangle(0, 0, 800, 600), Color.White);
        }

        public void DrawEvents(SpriteBatch batch, Camera camera, GraphicsDevice device, Player player, Controller controller)
        {
            foreach (Npc npc in npcs)
            {
                npc.DrawEvent(batch, camera, device, player, controller);
            }
        }

        /// <summary>
        /// Draws a 128-pixel dial centered at (672, 128), turned by -rot, then one blip for each
        /// radar-visible, unhidden NPC. NPCs within 200 units get a blip inside the dial, and
        /// farther ones get a blip on the rim pointing toward them.
        /// </summary>
        public void DrawCompass(SpriteBatch batch, float rot, Vector3 playerPos)
        {
            Vector2 compass_pos = new Vector2(672, 128);

            // Origin (96, 96) is the center of the 192-pixel source, so the dial turns about its
            // middle, which lands on compass_pos.
            batch.Draw(compass, new Rectangle((int)compass_pos.X, (int)compass_pos.Y, 128, 128),
                new Rectangle(0, 0, 192, 192), Color.White, -rot, new Vector2(96, 96), SpriteEffects.None, 0);
            // Only radarType 0 to 3 set col (blue, yellow, green, red); any other value keeps
            // whatever col held from the previous NPC, starting from white.
            Color col = Color.White;

            foreach (Npc npc in npcs)
            {
                if (npc.radarType == 0)
                {
                    col = new Color(100, 100, 255);
                }
                if (npc.radarType == 1)
                {
                    col = new Color(255, 255, 100);
                }
                if (npc.radarType == 2)
                {
                    col = new Color(100, 255, 100);
                }
                if (npc.radarType == 3)
                {
                    col = new Color(255, 100, 100);
                }
                if (npc.radarVisible && !npc.is_hidden)
                {
                    float dist = Vector3.Distance(npc.pos, playerPos);

                    if (dist <= 200)
                    {
                        // The 0.32 scale maps the 200-unit range to 64 pixels, half the dial
                        // width; for example, an NPC 100 units along +X gives an offset of (32, 0)
                        // before rotation.
                        Vector2 pos = new Vector2(0.32f * (npc.pos.X - playerPos.X), 0.32f * (npc.pos.Z - playerPos.Z));
                        // Rotating by -rot keeps the blips aligned with the dial, which turns by
                        // the same angle.
                        pos = Vector2.Transform(pos, Matrix.CreateRotationZ(-rot));
                        batch.Draw(blip, compass_pos + pos, col);
                    }
                    else
                    {
                        Vector3 dir = npc.pos - playerPos;

                        // The origin sits 64 pixels below the blip's center, so the rotation
                        // swings the blip around the dial at that radius; atan2 of the X and Z
                        // offsets, less 3.14 and rot, points it toward the NPC.
                        batch.Draw(blip, new Rectangle((int)compass_pos.X, (int)compass_pos.Y, 8, 8), new Rectangle(0, 0, blip.Width, blip.Height),
                            col, (float)-Math.Atan2(dir.X, dir.Z) - 3.14f - rot, new Vector2(blip.Width / 2, blip.Height / 2 + 64), SpriteEffects.None, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one bar per point of max_sp, 4 pixels apart from x = 320 at y = 488, green for
        /// filled points and red for spent ones. With max_sp 5 and sp 3, the bars at 320, 324 and
        /// 328 are green and those at 332 and 336 are red.
        /// </summary>
        public void DrawSpecial(SpriteBatch batch, Font font, Player player)
        {
            for (int i = 0; i < player.max_sp; i++)
            {
                if (i >= player.sp)
                {
                    font.Draw(batch, font.large, "|", new Vector2(320 + (i * 4), 488),
                              new Color(255, 150, 150), true);
                }
                else
                {
                    font.Draw(batch, font.large, "|", new Vector2(320 + (i * 4), 488),
                              new Color(150, 255, 150), true);
                }
            }
        }

        /// <summary>
        /// Every fog is drawn with the same shared fogTex.
        /// </summary>
        public void DrawFog(SpriteBatch batch)
        {
            foreach (Fog f in fogs)
            {
                f.Draw(batch, fogTex);
            }
        }

        /// <summary>
        /// The window and the title text both take titleFade as their alpha, so they fade together
        /// as UpdateTitleTimer runs.
        /// </summary>
        public void DrawTitle(SpriteBatch batch, Font font, Window window)
        {
            batch.Draw(window.wide_tex,
                       new Rectangle(96, 408, 608, 128),
                       new Color(255, 255, 255, titleFade));
            font.Draw(batch, font.large, title, new Vector2(128, 456),
                      new Color((int)font.color.R, (int)font.color.G, (int)font.color.B, titleFade), true);
        }
        #endregion

        #region Unloading
        /// <summary>
        /// Clears the NPCs and structures and drops the model, while the fogs, textures and timers
        /// stay; Draw then needs a new model before it can run.
        /// </summary>
        public void Unload()
        {
            npcs.Clear();
            structures.Clear();
            model = null;
        }
        #endregion
    }
}
