/*
 * Holds what a save slot shows, and writes it. The loading constructor asks Player_Handler for the
 * slot's party, then reads four lines from Saves_<slot>.tea under Data/SavedGames in the storage
 * container. Save writes those same four lines, so both must keep the order hours, minutes,
 * seconds, credits. Each read or write opens its own container through OpenContainer, stores it in
 * the caller's ref container and disposes it when done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using StarCrossII;
using TEA;

namespace StarCross
{
    /// <summary>
    /// One of the five save slots, as the title's Resume Story list and the
    /// pause menu show it: the saved party and the time played.
    /// </summary>
    public class SaveFile
    {
        public List<Player> players;
        public int hoursSaved;
        public int minutesSaved;
        public int secondsSaved;
        public int gametime;
        public int credits;

        /// <summary>
        /// An empty slot.
        /// </summary>
        public SaveFile()
        {
        }

        /// <summary>
        /// What the game saved in a slot; a slot never saved has no players.
        /// </summary>
        public SaveFile(int slot, List<Player> players, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            this.players = new Player_Handler().Load("Players", slot, device, deviceManager, ref container);
            // Any failure here, such as a slot never saved or a line that does not parse, is
            // swallowed: the time and credits stay 0 and only the container is disposed.
            try
            {
                container = OpenContainer();
                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                // For slot 2 the file is Saves_2.tea, in the folder named by the container's
                // DisplayName and then Data/SavedGames.
                Stream stream = container.OpenFile(path + "Saves_" + slot + ".tea", FileMode.Open);
                StreamReader reader = new StreamReader(stream);
                hoursSaved = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                minutesSaved = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                secondsSaved = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                credits = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                // gametime keeps only the whole hours, as Save also does.
                gametime = hoursSaved;
                reader.Close();
                container.Dispose();
            }
            catch
            {
                container.Dispose();
            }
        }

        public void Save(int slot, StorageDeviceManager deviceManager, Menu menu, List<Player> players, ref StorageContainer container)
        {
            hoursSaved = menu.hours_played;
            minutesSaved = menu.minutes_played;
            secondsSaved = menu.seconds_played;
            gametime = hoursSaved;
            credits = menu.gold;
            this.players = players;

            container = OpenContainer();
            string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
            // Makes sure the folder exists the first time any slot is saved.
            container.CreateDirectory(path);
            // Creating the file replaces any earlier save of this slot.
            Stream stream = container.CreateFile(path + "Saves_" + slot + ".tea");
            StreamWriter writer = new StreamWriter(stream);
            writer.WriteLine(hoursSaved);
            writer.WriteLine(minutesSaved);
            writer.WriteLine(secondsSaved);
            writer.WriteLine(credits);
            writer.Close();
            container.Dispose();
        }

        static StorageContainer OpenContainer()
        {
            IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
            StorageDevice device = StorageDevice.EndShowSelector(result);
            IAsyncResult res = device.BeginOpenContainer(Main.storagePath, null, null);
            // Blocks until the container is open, so EndOpenContainer has a result to return.
            res.AsyncWaitHandle.WaitOne();
            StorageContainer container = device.EndOpenContainer(res);
            res.AsyncWaitHandle.Close();
            return container;
        }
    }
}
