/*
 * Saves, loads and tracks achievements. Save and Load each ask for a storage device and open the
 * container at Main.storagePath. They then write or read one small text file per achievement under
 * Data/SavedGames/Achievements, named by the achievement's handle. Update, called each frame,
 * unlocks any achievement whose variable has reached its goal, plays a sound and creates a Counter
 * popup held in the counter field. Draw renders that popup until Update clears it after its
 * lifetime, and since only one popup is kept, two unlocks in the same update show only the last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using StarCross;

using ArcLancer;
using AdventureRpg;
using TEA;
using SpaceAdventure;

namespace StarCrossII
{
    public class AchievementHandler
    {
        /// <summary>
        /// Popup for the latest unlock, or null when none is showing. Update replaces it on each
        /// unlock and clears it once its lifetime passes maxLifeTime; Draw only renders it.
        /// </summary>
        AdventureRpg.Counter counter;

        public AchievementHandler()
        {
        }

        /// <summary>
        /// Writes two lines per achievement, isUnlocked as True or False and then variable, into a
        /// file named after its handle with a .tea extension, replacing any earlier file. Through
        /// ref, the caller's container variable receives the opened container. On failure the
        /// container is disposed and the exception is rethrown.
        /// </summary>
        public void Save(StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);
                // Blocking on the wait handle makes the open synchronous, so the container can be
                // used on the next line.
                containerResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/Achievements/");
                container.CreateDirectory(path);

                foreach (Achievement ach in achievements)
                {
                    Stream stream = container.CreateFile(path + ach.handle + ".tea");
                    StreamWriter writer = new StreamWriter(stream);

                    writer.WriteLine(ach.isUnlocked);
                    writer.WriteLine(ach.variable);

                    writer.Close();
                    stream.Close();
                }
                container.Dispose();
            }
            catch
            {
                if (container != null)
                {
                    container.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Reads the two-line layout that Save writes and updates each achievement in the passed
        /// list in place, then returns that same list. OpenOrCreate turns a missing file into an
        /// empty one, and an empty file leaves that achievement's values as they were. Any
        /// exception, such as a line that does not parse, is caught: the container is disposed and
        /// the list comes back with whatever was read before the failure.
        /// </summary>
        public List<Achievement> Load(StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements)
        {
            try
            {
                IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(result);

                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);
                containerResult.AsyncWaitHandle.WaitOne();

                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/Achievements/");
                container.CreateDirectory(path);

                foreach (Achievement ach in achievements)
                {
                    Stream stream = container.OpenFile(path + ach.handle + ".tea", FileMode.OpenOrCreate);
                    StreamReader reader = new StreamReader(stream);

                    if (!reader.EndOfStream)
                    {
                        ach.isUnlocked = bool.Parse(reader.ReadLine());
                        ach.variable = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    }

                    reader.Close();
                    stream.Close();
                }
                container.Dispose();
            }
            catch
            {
                if (container != null)
                {
                    container.Dispose();
                }
            }
            return achievements;
        }

        public void Unlock(Achievement achievement)
        {
            achievement.isUnlocked = true;
        }

        /// <summary>
        /// Linear scan that does not stop at a match, so with duplicate handles the last entry
        /// wins; returns null when no handle matches.
        /// </summary>
        public Achievement GetAchievement(string name, List<Achievement> achievements)
        {
            Achievement achievement = null;
            foreach (Achievement x in achievements)
            {
                if (x.handle == name)
                {
                    achievement = x;
                }
            }
            return achievement;
        }

        public void Update(GameTime gametime, List<Achievement> achievements, Sound sound)
        {
            foreach (Achievement x in achievements)
            {
                // The isUnlocked check makes each achievement fire once, so the sound and popup
                // don't repeat. For example, variable 10 with variableGoal 10 unlocks on the next
                // update.
                if (x.variable >= x.variableGoal && !x.isUnlocked)
                {
                    sound.PlaySfx("Achievement");
                    x.isUnlocked = true;
                    counter = new AdventureRpg.Counter(x.handle + " Unlocked!", new Vector2(320, 416), Color.White);
                    counter.tex = x.tex;
                }
            }

            if (counter != null)
            {
                counter.Update(gametime);
                if (counter.lifetime > counter.maxLifeTime)
                {
                    counter = null;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            if (counter != null)
            {
                counter.DrawLarge(batch, font);
            }
        }
    }
}
