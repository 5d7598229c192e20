using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using StarCross;
using StarCrossII;

namespace TEA
{
    public class Tech_Handler
    {
        public void Save(List<Tech> techs, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult asyncResult = StorageDevice.BeginShowSelector(Microsoft.Xna.Framework.PlayerIndex.One, null, null);
                StorageDevice device = StorageDevice.EndShowSelector(asyncResult);
                IAsyncResult deviceresult = device.BeginOpenContainer(Main.storagePath, null, null);

                deviceresult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(deviceresult);
                deviceresult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);

                Stream stream = container.CreateFile(path + "Techs_" + slot + ".tea");
                StreamWriter Writer = new StreamWriter(stream);
                foreach (Tech tech in techs)
                {
                    Writer.WriteLine(tech.name);
                    Writer.WriteLine(tech.attack_bonus);
                    Writer.WriteLine(tech.level);
                    Writer.WriteLine(tech.current_xp);
                    Writer.WriteLine(tech.needed_xp);
                }
                Writer.Close();
                

                container.Dispose();
            }
            catch
            {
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
                IAsyncResult deviceresult = device.BeginOpenContainer(Main.storagePath, null, null);

                deviceresult.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(deviceresult);
                deviceresult.AsyncWaitHandle.Close();

                string path = Path.Combine(container.DisplayName, "Data/SavedGames/");
                container.CreateDirectory(path);

                Stream stream = container.OpenFile(path + "Techs_" + slot + ".tea", FileMode.OpenOrCreate);
                StreamReader reader = new StreamReader(stream);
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
