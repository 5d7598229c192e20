/*
 * Saves and loads the done flag of each quest for one save slot. Both methods show the device
 * selector for player one, block until the container at Main.storagePath opens, return it through
 * the ref parameter and dispose it before finishing. The file Data/SavedGames/Quests_<slot>.tea
 * holds two lines per quest, written by Save in the same order that Load reads them: the first is
 * passed to the Quest constructor, and the second is the done flag as text.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using SpaceAdventure;
using StarCrossII;

namespace StarCross
{
    public class QuestHandler
    {
        public void Save(List<Quest> quests, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult result;

                result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                result = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                result.AsyncWaitHandle.WaitOne();

                // Store the container for later use.
                container = device.EndOpenContainer(result);

                // Close the wait handle.
                result.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");

                container.CreateDirectory(path);
                Stream file = container.CreateFile(path + "Quests_" + slot + ".tea");
                StreamWriter writer = new StreamWriter(file);

                foreach (Quest quest in quests)
                {
                    writer.WriteLine(quest.name);
                    // bool is written as True or False, which bool.Parse in Load reads back.
                    writer.WriteLine(quest.isDone);
                }

                writer.Close();
                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }
        }

        public List<Quest> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Quest> quests = new List<Quest>();

            try
            {
                IAsyncResult result;

                result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                result = device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                result.AsyncWaitHandle.WaitOne();

                // Store the container for later use.
                container = device.EndOpenContainer(result);

                // Close the wait handle.
                result.AsyncWaitHandle.Close();


                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");

                container.CreateDirectory(path);
                // OpenOrCreate makes a slot that has no file give an empty file, so Load returns
                // an empty list.
                Stream file = container.OpenFile(path + "Quests_" + slot + ".tea", FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(file);

                // Reads the lines in pairs. If the file ends after a name, ReadLine returns null
                // and bool.Parse throws, so control goes to the catch block.
                while (!reader.EndOfStream)
                {
                    quests.Add(new Quest(reader.ReadLine()));
                    quests[quests.Count - 1].isDone = bool.Parse(reader.ReadLine());
                }

                reader.Close();
                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }

            return quests;
        }
    }
}
