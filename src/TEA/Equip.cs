/*
 * Represents one equipment entry, built either directly from values or looked up by name in the
 * tab-separated Database/Equip.txt. The lookup fills name, description, stat bonus, user, type and
 * both prices. quantity is never read from the file and starts at 0, so the inventory code in
 * Equipment_Handler sets it.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using StarCrossII;
using Microsoft.Xna.Framework.Storage;
using StarCross;

namespace TEA
{
    public class Equip
    {
         #region Variables

        public string name;
        public string description;
        public string type;
        public int stat_bonus;
        public string bad_status;
        public string good_status;
        public string support_skill;
        public string element;
        public int quantity;
        public int price_sell;
        public int price_buy;
        public string who_can_use;

        #endregion

        /// <summary>
        /// Leaves prices, quantity, statuses and element at their defaults.
        /// </summary>
        public Equip(string type, string who_can_use, string name, string 
            description, int statbonus) {

            this.name = name;
            this.description = description;
            this.type = type;
            this.who_can_use = who_can_use;
            this.stat_bonus = statbonus;

        }

        public Equip(string handle)
        {
            // An empty or null handle skips the file entirely and leaves every field at its
            // default, name included.
            if (handle != ""&&handle!=null)
            {
                StreamReader reader;
                reader = new StreamReader("Database/Equip.txt");
                string[] line = reader.ReadLine().Split('\t');
                while (line[0] != handle)
                {
                    line = reader.ReadLine().Split('\t');
                }
                //set them up
                this.name = line[0];
                this.description = line[1];
                // The column order differs from Quest.txt: stat bonus is column 2, the user column
                // 3 and type column 4. The handle must be present in the file's first column.
                this.stat_bonus = int.Parse(line[2], CultureInfo.InvariantCulture);
                this.who_can_use = line[3];
                this.type = line[4];
                this.price_buy = int.Parse(line[5], CultureInfo.InvariantCulture);
                this.price_sell = int.Parse(line[6], CultureInfo.InvariantCulture);
                reader.Close();
            }
        }
    }
}
