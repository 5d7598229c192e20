/*
 * Describes one status by reading its row from Database/StatusEffect.txt. The constructor scans
 * for the row whose first column is the handle and parses eighteen tab-separated columns into the
 * name, turn count, after-battle flag, walk animation path, seven flat bonuses and seven portions.
 * isInUse and numTurns start at false and 0. Sprite.InflictStatus sets them to true and maxTurns,
 * and CureStatus sets them back.
 */
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace StarCross
{
    /// <summary>
    /// A status that a tech, magick, skill or item puts on or takes off,
    /// and what it lends to whoever has it while it is in use.
    /// </summary>
    public class StatusEffect
    {
        public string name;
        public bool isInUse;
        public int numTurns;
        public int maxTurns;
        public bool afterBattle;
        public string animation_path_walk;
        public Texture2D animation_tex_walk;

        public int bonusHp, bonusMp, bonusAttack, bonusDefense, bonusSattack, bonusSdefense, bonusMove;
        /// <summary>
        /// The flat bonuses add to a stat and the portions scale its base value; Enemy.Attack, for
        /// instance, reads the same-named Sprite fields as base_attack + bonusAttack +
        /// (int)(base_attack * portionAttack).
        /// </summary>
        public float portionHp, portionMp, portionAttack, portionDefense, portionSattack, portionSdefense, portionMove;

        public StatusEffect(string handle)
        {
            StreamReader reader = new StreamReader("Database/StatusEffect.txt");
            string[] line = reader.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            this.name = line[0];
            this.maxTurns = int.Parse(line[1], CultureInfo.InvariantCulture);
            // bool.Parse takes True or False in any letter case and throws on anything else, such
            // as 1.
            this.afterBattle = bool.Parse(line[2]);
            this.animation_path_walk = line[3];
            this.bonusHp = int.Parse(line[4], CultureInfo.InvariantCulture);
            this.bonusMp = int.Parse(line[5], CultureInfo.InvariantCulture);
            this.bonusAttack = int.Parse(line[6], CultureInfo.InvariantCulture);
            this.bonusDefense = int.Parse(line[7], CultureInfo.InvariantCulture);
            this.bonusSattack = int.Parse(line[8], CultureInfo.InvariantCulture);
            this.bonusSdefense = int.Parse(line[9], CultureInfo.InvariantCulture);
            this.bonusMove = int.Parse(line[10], CultureInfo.InvariantCulture);
            this.portionHp = float.Parse(line[11], CultureInfo.InvariantCulture);
            this.portionMp = float.Parse(line[12], CultureInfo.InvariantCulture);
            this.portionAttack = float.Parse(line[13], CultureInfo.InvariantCulture);
            this.portionDefense = float.Parse(line[14], CultureInfo.InvariantCulture);
            this.portionSattack = float.Parse(line[15], CultureInfo.InvariantCulture);
            this.portionSdefense = float.Parse(line[16], CultureInfo.InvariantCulture);
            this.portionMove = float.Parse(line[17], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Draws the texture it is given, not one held here, as a 32 by 32 icon at pos, whose
        /// coordinates are cut to whole pixels.
        /// </summary>
        public void Draw(SpriteBatch batch, Texture2D tex, Vector2 pos)
        {
            batch.Draw(tex, new Rectangle((int)pos.X, (int)pos.Y, 32, 32), Color.White);
        }
    }
}
