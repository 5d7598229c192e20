/*
 * Builds a support ability from one row of the tab-separated table Database/Support.txt, which is
 * opened relative to the working directory. The constructor reads rows until the first column
 * equals the given name, then closes the file. It then copies the row's 23 columns into the name,
 * cost, bonus, status and description fields. cost and description are declared here; the other
 * fields come from the base type.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using System.Globalization;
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

            // The loop has no other exit, so the file must contain a row whose first column
            // matches filename exactly, including case.
            while (line[0] != filename)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            name = line[0];
            // Numbers are parsed with the invariant culture, so decimals in the file use a dot, as
            // in 1.5.
            cost = int.Parse(line[1], CultureInfo.InvariantCulture);
            supportHp = float.Parse(line[2], CultureInfo.InvariantCulture);
            supportMp = float.Parse(line[3], CultureInfo.InvariantCulture);
            supportAttack = float.Parse(line[4], CultureInfo.InvariantCulture);
            supportDefense = float.Parse(line[5], CultureInfo.InvariantCulture);
            supportSattack = float.Parse(line[6], CultureInfo.InvariantCulture);
            supportSdefense = float.Parse(line[7], CultureInfo.InvariantCulture);
            supportResistance = float.Parse(line[8], CultureInfo.InvariantCulture);
            supportMove = float.Parse(line[9], CultureInfo.InvariantCulture);
            supportSp = float.Parse(line[10], CultureInfo.InvariantCulture);
            supportAp = float.Parse(line[11], CultureInfo.InvariantCulture);
            supportXp += float.Parse(line[12], CultureInfo.InvariantCulture);
            supportGp += float.Parse(line[13], CultureInfo.InvariantCulture);
            supportDrop += float.Parse(line[14], CultureInfo.InvariantCulture);
            supportFireRes += float.Parse(line[15], CultureInfo.InvariantCulture);
            supportWaterRes += float.Parse(line[16], CultureInfo.InvariantCulture);
            supportWindRes += float.Parse(line[17], CultureInfo.InvariantCulture);
            supportEarthRes += float.Parse(line[18], CultureInfo.InvariantCulture);
            // Columns at index 19 and 20 are kept as raw text, and index 22 is the description.
            autoStatus = line[19];
            statusImmune = line[20];
            supportItemPower += float.Parse(line[21], CultureInfo.InvariantCulture);
            description = line[22];
        }
    }
}
