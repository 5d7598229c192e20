/*
 * Keeps menu-level game state, such as credits, the selected ship, textures and a sky model, and
 * persists it to numbered slot files inside a storage container. Save writes fifteen lines per
 * slot in a fixed order. Load reads the same fifteen lines back in that order, rebuilds the
 * mission and ship lists, and sets the static difficulty and screen settings on SpaceShip.
 * LoadSaveFiles reads only the first four lines of slots 0 to 4 to build slot summaries. Each
 * storage method shows the device selector, opens the container, and disposes it when done, also
 * on failure.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using SpaceAdventure;
using System.IO;
using Microsoft.Xna.Framework.Input;
using StarCross;

namespace SpaceAdventure
{
    public class System
    {
        public string[] maps;
        public int credits;
        /// <summary>
        /// Filled by LoadSaveFiles with one entry per slot, where the index equals the slot number.
        /// </summary>
        public List<SaveFile> saveFiles;
        public Texture2D titleTex, windowTex, cursorTex;
        public string selectedShip;
        public Texture2D skyTex;
        public Model skyModel;
        public Dictionary<string, Texture2D> buttons;

        public System()
        {
            saveFiles = new List<SaveFile>();
            // This ship stays selected until Load reads one from a save.
            selectedShip = "Zip Stream";
        }

        /// <summary>
        /// draw the cursor in your hand
        /// </summary>
        /// <param name="batch">spritebatch object</param>
        /// <param name="size">size and position of cursor</param>
        public void DrawCursor(SpriteBatch batch, Rectangle size)
        {
            // Stretches cursorTex over the size rectangle with a white tint whose alpha is 150 out
            // of 255.
            batch.Draw(cursorTex, size, new Color(255, 255, 255, 150));
        }

        /// <summary>
        /// Writes slot pos to system_{pos}.tea, which is created with CreateFile. The line order
        /// used here is the format that Load and LoadSaveFiles depend on. container is passed by
        /// ref, so the caller's variable ends up holding the opened container, which is disposed
        /// before the method returns.
        /// </summary>
        public void Save(int pos, ref StorageContainer container, StorageDeviceManager deviceManager,
           m_Menu menu, List<m_Mission> missions, List<m_Ship> ships, List<m_Mail> mails, List<m_Ship> storeShips)
        {
            try
            {
                // EndShowSelector is called straight after BeginShowSelector, so the call waits
                // until the player picks a storage device.
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult containerResult = device.BeginOpenContainer(SpaceShip.storagePath, null, null);

                containerResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                // Saves go in a fixed subfolder under the container's DisplayName. CreateDirectory
                // runs before the file is created inside it.
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/MiniGame/StarShipData/");
                container.CreateDirectory(path);

                Stream stream = container.CreateFile(path + "system_" + pos + ".tea");
                StreamWriter writer = new StreamWriter(stream);
                // The first four lines hold play time in seconds, minutes and hours, then credits.
                writer.WriteLine(menu.seconds_played);
                writer.WriteLine(menu.minutes_played);
                writer.WriteLine(menu.hours_played);
                writer.WriteLine(credits);
                writer.WriteLine(selectedShip);
                // Each list is written as one line of names joined by '#', with the trailing '#'
                // removed. For example, missions A and B give "A#B", and an empty list gives an
                // empty line. A name containing '#' would be read back by Load as two names.
                string names = "";
                foreach (m_Mission mission in missions)
                {
                    names += mission.name + "#";
                }
                if (names.Length > 0)
                    names = names.Remove(names.Length - 1, 1);
                writer.WriteLine(names);
                names = "";
                foreach (m_Mission mission in missions)
                {
                    // isVr is written as bool text, True or False, in the same order as the
                    // mission names, so Load can pair each value with its mission by index.
                    names += mission.isVr + "#";
                }
                if (names.Length > 0)
                    names = names.Remove(names.Length - 1, 1);
                writer.WriteLine(names);
                names = "";
                foreach (m_Ship ship in storeShips)
                {
                    names += ship.name + "#";
                }
                if (names.Length > 0)
                    names = names.Remove(names.Length - 1, 1);
                writer.WriteLine(names);
                names = "";
                foreach (m_Ship ship in ships)
                {
                    names += ship.name + "#";
                }
                if (names.Length > 0)
                    names = names.Remove(names.Length - 1, 1);
                writer.WriteLine(names);
                // Difficulty is stored twice. First comes the enum name in title case, so rookie
                // becomes Rookie and matches Load's comparisons. Then comes the numeric
                // SpaceShip.difficulty.
                writer.WriteLine(global::System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(SpaceShip.currentDifficulty.ToString()));
                writer.WriteLine(SpaceShip.difficulty);
                // The last four lines are the screen rectangle: X, Y, Width, Height.
                writer.WriteLine(SpaceShip.screenSize.X);
                writer.WriteLine(SpaceShip.screenSize.Y);
                writer.WriteLine(SpaceShip.screenSize.Width);
                writer.WriteLine(SpaceShip.screenSize.Height);
                writer.Close();
                stream.Close();

                container.Dispose();
            }
            catch
            {
                // On any failure, the container is disposed if it was opened, and the exception
                // passes on to the caller.
                if (container != null)
                    container.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads slot pos back and writes the play time into menu. It replaces the caller's
        /// missions, storeShips and ships lists with new lists built from the saved names. The file
        /// is opened with OpenOrCreate, so a missing slot becomes an empty file. Its first ReadLine
        /// then returns null, int.Parse throws, and the catch rethrows.
        /// </summary>
        public void Load(int pos, ref StorageContainer container, StorageDeviceManager deviceManager,
           ref List<m_Mission> missions, ref m_Menu menu, ref List<m_Ship> storeShips, ref List<m_Mail> mails, ref List<m_Ship> ships)
        {
            try
            {
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult containerResult = device.BeginOpenContainer(SpaceShip.storagePath, null, null);

                containerResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/MiniGame/StarShipData/");
                container.CreateDirectory(path);

                Stream stream = container.OpenFile(path + "system_" + pos + ".tea", FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(stream);
                menu.seconds_played = int.Parse(reader.ReadLine(), global::System.Globalization.NumberStyles.Integer);
                menu.minutes_played = int.Parse(reader.ReadLine(), global::System.Globalization.NumberStyles.Integer);
                menu.hours_played = int.Parse(reader.ReadLine(), global::System.Globalization.NumberStyles.Integer);
                credits = int.Parse(reader.ReadLine(), global::System.Globalization.NumberStyles.Integer);
                selectedShip = reader.ReadLine();
                missions = new List<m_Mission>();
                // RemoveEmptyEntries turns an empty line into no names, so an empty saved list
                // loads as an empty list.
                string[] names = reader.ReadLine().Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in names)
                {
                    missions.Add(new m_Mission(s));
                }
                names = reader.ReadLine().Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                // The isVr values are matched to missions by position. Save writes one value per
                // mission, so the two counts agree.
                for (int i = 0; i < names.Length; i++)
                {
                    missions[i].isVr = bool.Parse(names[i]);
                }
                storeShips = new List<m_Ship>();
                names = reader.ReadLine().Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in names)
                {
                    storeShips.Add(new m_Ship(s));
                }
                ships = new List<m_Ship>();
                names = reader.ReadLine().Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in names)
                {
                    ships.Add(new m_Ship(s));
                }
                // Only Rookie, Pilot and Lancer are recognised; any other text leaves
                // SpaceShip.currentDifficulty unchanged.
                var difficulty = reader.ReadLine();
                if (difficulty == "Rookie")
                    SpaceShip.currentDifficulty = SpaceAdventure.SpaceShip.Difficulty.rookie;
                if (difficulty == "Pilot")
                    SpaceShip.currentDifficulty = SpaceAdventure.SpaceShip.Difficulty.pilot;
                if (difficulty == "Lancer")
                    SpaceShip.currentDifficulty = SpaceAdventure.SpaceShip.Difficulty.lancer;
                SpaceShip.difficulty = float.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                SpaceShip.screenSize.X = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                SpaceShip.screenSize.Y = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                SpaceShip.screenSize.Width = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                SpaceShip.screenSize.Height = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                reader.Close();
                stream.Close();

                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Fills saveFiles with five summaries, one for each slot from 0 to 4, showing the selector
        /// and reopening the container for every slot. i and j advance together because i is
        /// incremented on both the success path and the failure path, so saveFiles[i] is the entry
        /// just added for this slot.
        /// </summary>
        public void LoadSaveFiles(ref StorageContainer container, StorageDeviceManager deviceManager)
        {
            int i = 0;
            saveFiles = new List<SaveFile>();
            for (int j = 0; j < 5; j++)
            {
                try
                {
                    saveFiles.Add(new SaveFile());
                    IAsyncResult asyncResult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                    StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                    IAsyncResult containerResult = device.BeginOpenContainer(SpaceShip.storagePath, null, null);

                    containerResult.AsyncWaitHandle.WaitOne();
                    container = device.EndOpenContainer(containerResult);
                    containerResult.AsyncWaitHandle.Close();

                    string path = Path.Combine(container.DisplayName, "Data/SavedGames/MiniGame/StarShipData/");
                    container.CreateDirectory(path);

                    Stream stream = container.OpenFile(path + "system_" + i + ".tea", FileMode.OpenOrCreate);
                    StreamReader reader = new StreamReader(stream);
                    // Only the first four lines, play time and credits, go into the summary; the
                    // seven reads after them are discarded.
                    saveFiles[i].secondsSaved = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                    saveFiles[i].minutesSaved = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                    saveFiles[i].hoursSaved = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                    saveFiles[i].credits = int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.Close();
                    stream.Close();

                    container.Dispose();
                    i++;
                }
                catch
                {
                    // An empty or unreadable slot, such as one just created empty by OpenOrCreate,
                    // is kept as a summary with gametime and credits set to 0. The loop then moves
                    // on to the next slot.
                    saveFiles[i].gametime = 0;
                    saveFiles[i].credits = 0;
                    container.Dispose();
                    i++;
                }
            }
        }

        /// <summary>
        /// Draws skyModel with skyTex on every mesh. The foreach casts each effect to BasicEffect,
        /// so the model must use only BasicEffect.
        /// </summary>
        public void DrawSky(Matrix view, Matrix proj)
        {
            foreach (ModelMesh mesh in skyModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    // View and projection come from the caller. World is not set here, so each
                    // effect keeps whatever World it already has.
                    effect.View = view;
                    effect.Projection = proj;

                    effect.Texture = skyTex;
                }

                mesh.Draw();
            }
        }
    }
}
