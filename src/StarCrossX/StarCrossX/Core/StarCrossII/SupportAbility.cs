using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using TEA;

namespace StarCrossII
{
    public class SupportAbility : Sprite
    {
        public int cost;
        public bool isEquipped;
        public string description;

        /// <summary>
        /// if you use this, you might be doing it wrong
        /// </summary>
        public SupportAbility()
        {

        }
        /// <summary>
        /// make a new support ability by stating a file
        /// </summary>
        /// <param name="filename">the file desired</param>
        public SupportAbility(string filename)
        {
            StreamReader reader = new StreamReader("Database/Support.txt");
            var line = reader.ReadLine().Split('\t');

            while (line[0] != filename)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            name = line[0];
            cost = int.Parse(line[1]);
            supportHp = float.Parse(line[2]);
            supportMp = float.Parse(line[3]);
            supportAttack = float.Parse(line[4]);
            supportDefense = float.Parse(line[5]);
            supportSattack = float.Parse(line[6]);
            supportSdefense = float.Parse(line[7]);
            supportResistance = float.Parse(line[8]);
            supportMove = float.Parse(line[9]);
            supportSp = float.Parse(line[10]);
            supportAp = float.Parse(line[11]);
            supportXp += float.Parse(line[12]);
            supportGp += float.Parse(line[13]);
            supportDrop += float.Parse(line[14]);
            supportFireRes += float.Parse(line[15]);
            supportWaterRes += float.Parse(line[16]);
            supportWindRes += float.Parse(line[17]);
            supportEarthRes += float.Parse(line[18]);
            autoStatus = line[19];
            statusImmune = line[20];
            supportItemPower += float.Parse(line[21]);
            description = line[22];
        }
    }
}
