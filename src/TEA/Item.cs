/*
 * Describes an inventory item, built either from explicit values or by scanning the tab-separated
 * Database/Item.txt for the row whose first column matches a handle. Neither constructor sets
 * quantity or iconTex, so they stay 0 and null.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class Item
    {
        public string name;
        public int change_hp;
        public int change_mp;
        public string status_cure;
        public string supportGive;
        public string description;
        public int quantity;
        public bool for_menu;
        public bool for_battle;
        public bool key_item;
        public int price_sell;
        public int price_buy;
        public string use_sound;
        public string iconPath;
        public Texture2D iconTex;

        /// <summary>
        /// Sets only name, HP, MP and description; the flags stay false, the prices stay 0 and the
        /// other strings stay null.
        /// </summary>
        public Item(string name, int hp, int mp, string description)
        {
            this.name = name;
            this.change_hp = hp;
            this.change_mp = mp;
            this.description = description;
        }

        /// <summary>
        /// Scans from the top and stops at the first row whose first field equals handle exactly,
        /// so later duplicates are ignored; if no row matches, ReadLine returns null at end of file
        /// and Split throws.
        /// </summary>
        public Item(string handle)
        {
            StreamReader file = new StreamReader("Database/Item.txt");

            string[] current_line = file.ReadLine().Split('\t');
            while (current_line[0] != handle)
            {
                current_line = file.ReadLine().Split('\t');
            }
            this.name = current_line[0];
            // Columns in order: name, HP, MP, description, battle, menu, key item, status cure,
            // support, buy price, sell price, sound, icon path; a row with fewer than 13 fields
            // throws here.
            this.change_hp = int.Parse(current_line[1], System.Globalization.CultureInfo.InvariantCulture);
            this.change_mp = int.Parse(current_line[2], System.Globalization.CultureInfo.InvariantCulture);
            this.description = current_line[3];
            this.for_battle = bool.Parse(current_line[4]);
            this.for_menu = bool.Parse(current_line[5]);
            this.key_item = bool.Parse(current_line[6]);
            this.status_cure = current_line[7];
            this.supportGive = current_line[8];
            this.price_buy = int.Parse(current_line[9], System.Globalization.CultureInfo.InvariantCulture);
            this.price_sell = int.Parse(current_line[10], System.Globalization.CultureInfo.InvariantCulture);
            this.use_sound = current_line[11];
            this.iconPath = current_line[12];

            file.Close();
        }

    }
}
