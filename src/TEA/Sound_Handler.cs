/*
 * Stores the name of the background track in a per-slot file and restores it later. Save writes
 * the name of sound.bgm as the only line of Sounds_{slot}.tea, and Load reads that line back and
 * passes it to sound.PlayMusic. Both methods show the device selector, open the container named by
 * Main.storagePath, and dispose it when done. On failure they dispose the container if it was
 * opened and rethrow.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StarCross;
using StarCrossII;

using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace TEA
{
    public class Sound_Handler
    {
        /// <summary>
        /// save a sound object's bgm to its own file location/name
        /// </summary>
        /// <param name="sound">sound object</param>
        /// <param name="slot">save to slot</param>
        /// <param name="deviceManager">the device manager</param>
        /// <param name="container">the container to save to</param>
        public void Save(Sound sound, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                // EndShowSelector is called straight after BeginShowSelector, so this blocks until
                // the player picks a storage device.
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                containerResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                // Sound saves sit in Data/SavedGames/ under the container's DisplayName, a
                // different folder from the StarShipData slot files.
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);

                Stream stream = container.CreateFile(path + "Sounds_" + slot + ".tea");
                StreamWriter writer = new StreamWriter(stream);
                // Only the track name is written, so Load can replay the track by name.
                writer.WriteLine(sound.bgm.Name);
                writer.Close();

                container.Dispose();
            }
            catch
            {
                if (container != null)
                    container.Dispose();
                throw;
            }
        }

        /// <summary>
        /// load a savefile from a sound object
        /// </summary>
        /// <param name="sound">sound class</param>
        /// <param name="slot">load from slot</param>
        /// <param name="deviceManager">the device manager</param>
        /// <param name="container">the container to save to</param>
        public void Load(Sound sound, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                containerResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);

                // OpenOrCreate turns a slot that was never saved into an empty file. ReadLine then
                // returns null, and that null is what reaches PlayMusic.
                Stream stream = container.OpenFile(path + "Sounds_" + slot + ".tea", FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(stream);
                string song_name = reader.ReadLine();
                reader.Close();

                // The container is disposed before playback starts, so the music begins only after
                // storage access is finished.
                container.Dispose();

                sound.PlayMusic(song_name);
            }
            catch
            {                
                if (container != null)
                    container.Dispose();
                throw;
            }
        }
    }
}
