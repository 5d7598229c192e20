/*
 * Keeps a list of map base names found on disk and saves or restores per-map state inside a
 * storage container. Save writes the current map's name, enemy flag, NPC fields and structure
 * hidden flags into per-slot files, and Load reads them back in the same order. SaveObjectData
 * copies each map's files from the shared MapData working directory into a MapData_slot directory,
 * and LoadObjectData copies them back. Each method opens its own container through the device
 * selector and disposes it before it ends. The container is passed by ref, so the caller's
 * variable is left holding the last container that was opened.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using StarCross;
using StarCrossII;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace TEA
{
    public class Map_Handler
    {
        #region Fields

        /// <summary>
        /// Base names of the files in Data/Maps. Both copy methods append ".tea" and "_S.tea" to
        /// each name to build the per-map file names.
        /// </summary>
        public string[] maps;

        #endregion

        #region Constructor

        public Map_Handler()
        {
            // Each entry still carries the directory prefix and extension. The loop strips both,
            // so a path such as "Data/Maps\Town.tea" becomes "Data/Maps\Town" and then "Town".
            maps = Directory.GetFiles("Data/Maps");
            for (int i = 0; i < maps.Length; i++)
            {
                // Replace removes every ".tea" in the string, not just the one at the end.
                maps[i] = maps[i].Replace(".tea", "");
                // Ten characters is the length of "Data/Maps" plus one separator. The cut assumes
                // the prefix always has this form.
                maps[i] = maps[i].Substring(10);
            }
        }

        #endregion

        #region NPC data Save & Load
        /// <summary>
        /// Deletes every file that the container lists under the MapData working directory. Any
        /// exception is swallowed after the container is disposed.
        /// </summary>
        public void ClearNpcData(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                // EndShowSelector right after BeginShowSelector blocks until a device is chosen.
                // The same pattern is repeated in every method below.
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.

                containerResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(containerResult);



                //Close the wait handle.

                containerResult.AsyncWaitHandle.Close();



                // Get the path of the save game.

                string fileDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");

                // The returned names are passed straight to DeleteFile, so they have to be usable
                // as paths within the container.
                string[] files = container.GetFileNames(fileDirectory);

                foreach (string file in files)
                {
                    container.DeleteFile(file);
                }

                // Dispose the container, to commit changes.

                container.Dispose();
            }
            catch { container.Dispose(); }
        }

        /// <summary>
        /// Order matters here. The working map data is first copied into the slot, then the map and
        /// structure files are written. After map.SaveObjectData runs, the working directory is
        /// copied to the slot again so the slot reflects that call. Exceptions are rethrown after
        /// the container is disposed.
        /// </summary>
        public void Save(Map map,int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            SaveObjectData(slot, deviceManager, ref container);
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.

                containerResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(containerResult);



                //Close the wait handle.

                containerResult.AsyncWaitHandle.Close();



                // Get the path of the save game.

                string fileDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");

                // Create the directory if it doesn't exist.

                container.CreateDirectory(fileDirectory);
                // Open the file, creating it if necessary.
                Stream stream = container.OpenFile(fileDirectory + "Maps_" + slot + ".tea", FileMode.Create);

                StreamWriter write = new StreamWriter(stream);

                write.WriteLine(map.name);

                write.WriteLine(map.contains_enemies);

                foreach (Npc npc in map.npcs)
                {
                    write.WriteLine(npc.event_group);
                    write.WriteLine(npc.is_hidden);
                }

                write.Close();

                // Written after the map file is closed. It holds one is_hidden line per structure
                // in list order.
                stream = container.OpenFile(fileDirectory + "Structures_" + slot + ".tea", FileMode.Create);

                write = new StreamWriter(stream);

                foreach (Structure structure in map.structures)
                {
                    write.WriteLine(structure.isHidden);
                }

                write.Close();

                // Dispose the container, to commit changes.

                container.Dispose();

                // The container was disposed just above. map.SaveObjectData gets the ref and may
                // replace it before the final copy reuses the variable.
                map.SaveObjectData(deviceManager, ref container);
                SaveObjectData(slot, deviceManager, ref container);
            }
            catch { container.Dispose(); throw; }
        }

        /// <summary>
        /// Loads the saved map state of a slot.
        /// </summary>
        public Map Load(ref List<Npc> npcs, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Copies the slot's map data into the working directory before the saved map state is
            // read.
            LoadObjectData(slot, deviceManager, ref container);
            Map map;
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.

                containerResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(containerResult);



                //Close the wait handle.

                containerResult.AsyncWaitHandle.Close();



                // Get the path of the save game.

                string fileDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");

                // Create the directory if it doesn't exist.

                container.CreateDirectory(fileDirectory);

                // Open the file, giving the option to create it if necessary.

                Stream stream = container.OpenFile(fileDirectory + "Maps_" + slot + ".tea", FileMode.OpenOrCreate);

                StreamReader read = new StreamReader(stream);

                // The Map is rebuilt from the saved name. The NPCs and structures that get filled
                // in are the ones this new map holds, so their counts must match what Save wrote.
                map = new Map(read.ReadLine());

                // Boolean.Parse throws on a missing line, since ReadLine then returns null. If the
                // file was just created empty by OpenOrCreate, the catch returns null.
                map.contains_enemies = Boolean.Parse(read.ReadLine());

                foreach (Npc npc in map.npcs) {
                    npc.event_group = int.Parse(read.ReadLine());
                    npc.is_hidden = Boolean.Parse(read.ReadLine());
                }

                read.Close();

                // Same rule as the map file: one line per structure. Too few lines makes
                // Boolean.Parse throw.
                stream = container.OpenFile(fileDirectory + "Structures_" + slot + ".tea", FileMode.OpenOrCreate);

                read = new StreamReader(stream);

                foreach (Structure structure in map.structures)
                {
                    structure.isHidden = Boolean.Parse(read.ReadLine());
                }

                read.Close();

                // Dispose the container, to commit changes.

                container.Dispose();
                // Only reached after every line parsed. Any failure before this disposes the
                // container and returns null rather than throwing.
                return map;
            }
            catch { container.Dispose(); return null; }
        }
        
        /// <summary>
        /// Restores the slot's copy of every map's data into the shared working directory. This is
        /// the reverse of SaveObjectData. Failures are swallowed at both the per-map and the outer
        /// level.
        /// </summary>
        public void LoadObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.

                containerResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(containerResult);

                //Close the wait handle.

                containerResult.AsyncWaitHandle.Close();

                // Get the path of the save game.
                string fileDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
                // Per-slot directory, e.g. "MapData_2/" for slot 2, next to the shared "MapData/"
                // working directory.
                string fileLoad = Path.Combine(container.DisplayName, "Data/SavedGames/MapData_" + slot + "/");

                // Create the directory if it doesn't exist.

                container.CreateDirectory(fileDirectory);
                // Both directories are created up front so the OpenFile calls below have a place
                // to put files.
                container.CreateDirectory(fileLoad);

                // Open the file, giving the option to create it if necessary.

                foreach (string map in maps)
                {
                    // A failure on one map skips the rest of that map's copy and moves on to the
                    // next name.
                    try
                    {
                        // OpenOrCreate turns a missing source into an empty file, and
                        // FileMode.Create truncates the target. A map with no slot data therefore
                        // ends with an empty working file.
                        Stream source = container.OpenFile(fileLoad + map + ".tea", FileMode.OpenOrCreate);
                        Stream target = container.OpenFile(fileDirectory + map + ".tea", FileMode.Create);

                        StreamReader reader = new StreamReader(source);
                        StreamWriter writer = new StreamWriter(target);

                        // The copy goes line by line. WriteLine adds a line terminator to each
                        // line, including the last.
                        while (!reader.EndOfStream)
                        {
                            writer.WriteLine(reader.ReadLine());
                        }

                        reader.Close();
                        writer.Close();

                        // Open the file, giving the option to create it if necessary.
                        source = container.OpenFile(fileLoad + map + "_S.tea", FileMode.OpenOrCreate);
                        target = container.OpenFile(fileDirectory + map + "_S.tea", FileMode.Create);

                        reader = new StreamReader(source);
                        writer = new StreamWriter(target);

                        while (!reader.EndOfStream)
                        {
                            writer.WriteLine(reader.ReadLine());
                        }

                        reader.Close();
                        writer.Close();
                    }
                    catch
                    {
                        
                    }
                }

                // Dispose the container, to commit changes.

                container.Dispose();
            }
            catch { container.Dispose();  }
        }

        /// <summary>
        /// Copies each map's working files into the slot directory so they can later be restored by
        /// LoadObjectData. Per-map failures are swallowed, but an outer failure is rethrown after
        /// the container is disposed.
        /// </summary>
        public void SaveObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.

                containerResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(containerResult);

                //Close the wait handle.

                containerResult.AsyncWaitHandle.Close();

                // Get the path of the save game.
                string fileDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
                string fileLoad = Path.Combine(container.DisplayName, "Data/SavedGames/MapData_" + slot + "/");

                // Create the directory if it doesn't exist.

                container.CreateDirectory(fileDirectory);
                container.CreateDirectory(fileLoad);

                    // Open the file, giving the option to create it if necessary.

                foreach (string map in maps)
                {
                    try
                    {
                        // The source is the working directory here and the target is the slot. A
                        // missing working file creates an empty one and empties the slot copy.
                        Stream source = container.OpenFile(fileDirectory + map + ".tea", FileMode.OpenOrCreate);
                        Stream target = container.OpenFile(fileLoad + map + ".tea", FileMode.Create);

                        StreamReader reader = new StreamReader(source);
                        StreamWriter writer = new StreamWriter(target);

                        while (!reader.EndOfStream)
                        {
                            writer.WriteLine(reader.ReadLine());
                        }

                        reader.Close();
                        writer.Close();

                        // Open the file, giving the option to create it if necessary.
                        source = container.OpenFile(fileDirectory + map + "_S.tea", FileMode.OpenOrCreate);
                        // The "_S" companion file goes in the same direction, working directory to
                        // slot.
                        target = container.OpenFile(fileLoad + map + "_S.tea", FileMode.Create);

                        reader = new StreamReader(source);
                        writer = new StreamWriter(target);

                        while (!reader.EndOfStream)
                        {
                            writer.WriteLine(reader.ReadLine());
                        }

                        reader.Close();
                        writer.Close();
                    }
                    catch
                    {
                        
                    }
                }

                // Dispose the container, to commit changes.

                container.Dispose();
            }
            catch { container.Dispose(); throw; }
        }
        #endregion
    }
}
