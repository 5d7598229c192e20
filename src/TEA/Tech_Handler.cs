using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using StarCross;
using StarCrossII;

namespace TEA
{
    /// <summary>
    /// Saves and loads tech progress for one save slot as a text file with five lines per tech.
    /// </summary>
    public class Tech_Handler
    {
        public void Save(List<Tech> techs, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(Microsoft.Xna.Framework.PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                // Blocks until the container is open, so EndOpenContainer below returns without
                // waiting.
                containerResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);

                // The file name and the five-line field order here must match what Load reads
                // back: name, attack bonus, level, current xp, needed xp.
                Stream stream = container.CreateFile(path + "Techs_" + slot + ".tea");
                StreamWriter writer = new StreamWriter(stream);
                foreach (Tech tech in techs)
                {
                    writer.WriteLine(tech.name);
                    writer.WriteLine(tech.attack_bonus);
                    writer.WriteLine(tech.level);
                    writer.WriteLine(tech.current_xp);
                    writer.WriteLine(tech.needed_xp);
                }
                writer.Close();
                

                container.Dispose();
            }
            catch
            {
                // Container is still null when the failure came before EndOpenContainer returned.
                if (container != null)
                    container.Dispose();
                throw;
            }
        }

        public List<Tech> Load(int slot, GraphicsDevice graphics, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            System.Collections.Generic.List<Tech> techs = new System.Collections.Generic.List<Tech>();
            try
            {
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(Microsoft.Xna.Framework.PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult containerResult = device.BeginOpenContainer(Main.storagePath, null, null);

                containerResult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(containerResult);
                containerResult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);

                // OpenOrCreate makes a missing slot file an empty one, so Load then returns an
                // empty list.
                Stream stream = container.OpenFile(path + "Techs_" + slot + ".tea", FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(stream);
                // Each pass reads one full five-line record. A cut-off record makes ReadLine give
                // null and int.Parse throw, and the catch below then disposes the container and
                // rethrows.
                while (!reader.EndOfStream)
                {
                    techs.Add(new Tech(reader.ReadLine(), graphics));
                    techs[techs.Count - 1].attack_bonus = int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                    techs[techs.Count - 1].level = int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                    techs[techs.Count - 1].current_xp = int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                    techs[techs.Count - 1].needed_xp = int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                }
                reader.Close();
                
                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }

            return techs;
        }
    }
}
