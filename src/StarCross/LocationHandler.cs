/*
 * Saves and restores a list of locations for one save slot as a text file in the title's storage
 * container, with one world_name per line in Locations_<slot>.tea. Both methods block on the
 * device selector and on opening the container, and store the opened container in the caller's ref
 * argument. They dispose it before returning, and on any exception they dispose it and rethrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using TEA;

namespace StarCross
{
    public class LocationHandler
    {
        #region Methods

        #region Saving Management
        public void Save(List<Location> locations, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                // Calling EndShowSelector right after BeginShowSelector blocks until a device is
                // chosen for PlayerIndex.One.
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult res = device.BeginOpenContainer(StarCrossII.Main.storagePath, null, null);
                // Waits for the container to open before EndOpenContainer, then releases the wait
                // handle.
                res.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(res);
                res.AsyncWaitHandle.Close();

                string titleSaveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(titleSaveDirectory);

                // CreateFile replaces any earlier file for the slot; for example, slot 2 writes
                // Locations_2.tea.
                Stream stream = container.CreateFile(titleSaveDirectory + "Locations_" + slot + ".tea");
                
                StreamWriter writer = new StreamWriter(stream);
                foreach(Location loc in locations)
                {
                    writer.WriteLine(loc.world_name);
                }
                // Closing the writer flushes the lines before the container is disposed.
                writer.Close();
                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }
        }

        public List<Location> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Location> locations = new List<Location>();
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult res = device.BeginOpenContainer(StarCrossII.Main.storagePath, null, null);
                res.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(res);
                res.AsyncWaitHandle.Close();

                string titleSaveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(titleSaveDirectory);

                // OpenOrCreate makes a never-saved slot return an empty list instead of throwing.
                Stream stream = container.OpenFile(titleSaveDirectory + "Locations_" + slot + ".tea", FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(stream);
                while (!reader.EndOfStream)
                {
                    // Each line becomes one Location in saved order; an empty line still yields an
                    // entry.
                    locations.Add(new Location(reader.ReadLine()));
                }
                reader.Close();
                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }
            return locations;
        }
        #endregion

        #endregion
    }
}
