/*
 * Saves the names of a list of magicks, one per line, to Magicks_<slot>.tea under Data/SavedGames
 * in a storage container opened for player one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using StarCross;
using StarCrossII;

namespace TEA
{
    public class Magick_Handler
    {
        public void Save(List<Magick> magicks, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(Microsoft.Xna.Framework.PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                // Blocks until the container has opened, so EndOpenContainer can return it at
                // once.
                containerResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                // The save folder is nested under the container's display name and is created
                // before the file.
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);

                Stream stream = container.CreateFile(path + "Magicks_" + slot + ".tea");
                StreamWriter writer = new StreamWriter(stream);
                foreach (Magick magick in magicks)
                {
                    writer.WriteLine(magick.name);
                }
                writer.Close();

                container.Dispose();
            }
            catch
            {
                // On any failure the container is disposed and the exception is rethrown to the
                // caller.
                container.Dispose();
                throw;
            }
        }
    }
}
