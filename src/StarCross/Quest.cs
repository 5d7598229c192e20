/*
 * Builds a quest by reading Database/Quest.txt until the first tab-separated column equals the
 * handle. It then fills the requirement, completion and reward fields from that entry's columns.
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

namespace StarCross
{
    public class Quest : TEA.Sprite
    {
        #region Variables
        public string name; //Quest Name
        public string itemRequired; //Item Required
        public int numRequired; //The number of the item to collect
        public string description; //Description

        public bool isDone; //Is the quest done?
        public bool repeatable;

        //Rewards
        public string rewardEquip;
        public string rewardItem;
        public int rewardQuantity;


        #endregion

        #region Constructor

        public Quest(string handle)
        {
            StreamReader reader;
            reader = new StreamReader("Database/Quest.txt");
            // The handle must appear in the first column of some entry, because the loop stops
            // only on a match. That entry needs at least nine columns. Numbers are parsed with the
            // invariant culture, and the two flags use bool.Parse, which accepts True or False in
            // any letter case.
            string[] line = reader.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = reader.ReadLine().Split('\t');
            }
            this.name = line[0];
            this.description = line[1];
            this.itemRequired = line[2];
            this.numRequired = int.Parse(line[3], CultureInfo.InvariantCulture);
            this.isDone = bool.Parse(line[4]);
            this.repeatable = bool.Parse(line[5]);
            this.rewardItem = line[6];
            this.rewardEquip = line[7];
            this.rewardQuantity = int.Parse(line[8], CultureInfo.InvariantCulture);

            reader.Close();
        }
        #endregion
    }
}
