/*
 * Builds a battle enemy from its row of Database/Enemy.txt, sets up its five battle animations on
 * a sprite sheet, and drives its turn. ChooseTarget picks a player slot weighted by
 * playerAgressions, Attack deals a plain blow and marks a KO, and Draw renders the 3D model at
 * battle_pos. playerAgressions needs one entry per player for every slot to be reachable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StarCrossII;

namespace TEA
{
    public class Enemy : Sprite
    {
        public float move_speed;

        // How much of a blow of each element it takes
        public float fire;
        public float water;
        public float wind;
        public float earth;

        // Its biology, which some techs exploit
        public bool flying;
        public bool aquatic;
        public bool beast;
        public bool reptilian;
        public bool insect;
        public bool plant;
        public bool humanoid;

        public int reward_xp;
        public int reward_gold;
        public string reward_item;

        public string[] moves;
        public List<EnemySkill> skills = new List<EnemySkill>();
        public string attack_sound;
        public List<int> playerAgressions = new List<int>();

        public Enemy(string handle, List<Enemy> enemies, GraphicsDevice device)
        {
            // Row r of the sheet starts at y = 128 * r, since 32 pixels are scaled by 4; Hit, the
            // third row, starts at y = 256 with 128 by 128 frames. Only KO gets false as the
            // second argument, and Ready gets 240 where the others get 60.
            int scale = 4;
            string[] rows = { "Ready", "Fight", "Hit", "Helped", "KO" };
            for (int r = 0; r < rows.Length; r++)
            {
                this.animations.Add(rows[r], new Animation(
                    rows[r],
                    rows[r] != "KO",
                    rows[r] == "Ready" ? 240 : 60,
                    new Vector2(0, 32 * scale * r),
                    new Vector2(32 * scale, 32 * scale),
                    1));
            }
            this.animation_handle = "Ready";
            // The slot is the count of enemies already listed, so enemies made and appended one by
            // one get slots 0, 1, 2 matching their list index.
            this.party_slot = enemies.Count;

            // The row needs 28 tab-separated columns; a handle absent from the file throws once
            // the reader runs out of lines.
            StreamReader reader = new StreamReader("Database/Enemy.txt");
            string[] line = reader.ReadLine().Split('\t');
            while (line[0] != handle)
            {
                line = reader.ReadLine().Split('\t');
            }
            reader.Close();

            this.name = line[0];
            this.hp = int.Parse(line[1], CultureInfo.InvariantCulture);
            this.max_hp = this.hp;
            this.mp = int.Parse(line[2], CultureInfo.InvariantCulture);
            this.max_mp = this.mp;
            this.base_attack = int.Parse(line[3], CultureInfo.InvariantCulture);
            this.base_defense = int.Parse(line[4], CultureInfo.InvariantCulture);
            this.s_attack = int.Parse(line[5], CultureInfo.InvariantCulture);
            this.s_defense = int.Parse(line[6], CultureInfo.InvariantCulture);
            this.resistance = int.Parse(line[7], CultureInfo.InvariantCulture);
            this.move_speed = float.Parse(line[8], CultureInfo.InvariantCulture);
            this.movement_speed = (int)this.move_speed;
            this.fire = float.Parse(line[9], CultureInfo.InvariantCulture);
            this.water = float.Parse(line[10], CultureInfo.InvariantCulture);
            this.wind = float.Parse(line[11], CultureInfo.InvariantCulture);
            this.earth = float.Parse(line[12], CultureInfo.InvariantCulture);
            this.flying = bool.Parse(line[13]);
            this.aquatic = bool.Parse(line[14]);
            this.beast = bool.Parse(line[15]);
            this.reptilian = bool.Parse(line[16]);
            this.insect = bool.Parse(line[17]);
            this.plant = bool.Parse(line[18]);
            this.humanoid = bool.Parse(line[19]);
            this.reward_xp = int.Parse(line[20], CultureInfo.InvariantCulture);
            this.reward_gold = int.Parse(line[21], CultureInfo.InvariantCulture);
            this.reward_item = line[22];
            this.animation_path_walk = line[23];
            this.model_path = line[24];
            // moves keeps empty entries, so an empty column gives one empty move, while skills
            // drops them, so an empty column gives no skills.
            this.moves = line[25].Split('#');
            foreach (string skill in line[26].Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
            {
                this.skills.Add(new EnemySkill(skill, device));
            }
            this.attack_sound = line[27];
        }

        /// <summary>
        /// A plain blow from the enemy in slot source: on player y when x is 0, on enemy y when x is 1.
        /// </summary>
        public int Attack(int source, int x, int y, ref List<Enemy> enemies, ref List<Player> players)
        {
            // The attacker's stats come from enemies[source], not from this instance. With base
            // 20, bonus 5 and portion 0.5 this gives 20 + 5 + 10 = 35.
            int dam = enemies[source].base_attack + enemies[source].bonusAttack
                + (int)(enemies[source].base_attack * enemies[source].portionAttack);

            if (x == 0)
            {
                // A player's defense also counts armor and support abilities: base 10, armor 4, no
                // bonus, portion 0 and support 0.2 give 10 + 4 + 0 + 2 = 16. That leaves 35 - 16 =
                // 19, which RandomizeDamage turns into 18 to 20.
                dam -= players[y].base_defense + players[y].armor.stat_bonus + players[y].bonusDefense
                    + (int)(players[y].base_defense * (players[y].portionDefense + players[y].supportDefense));
                dam = RandomizeDamage(dam);
                // Clamping after the spread keeps a blow weaker than the defense from raising the
                // target's hp.
                if (dam < 0)
                    dam = 0;
                players[y].hp -= dam;
                if (players[y].hp <= 0)
                {
                    players[y].hp = 0;
                    players[y].bad_status = "KO";
                }
            }
            if (x == 1)
            {
                dam -= enemies[y].base_defense + enemies[y].bonusDefense
                    + (int)(enemies[y].base_defense * enemies[y].portionDefense);
                dam = RandomizeDamage(dam);
                if (dam < 0)
                    dam = 0;
                enemies[y].hp -= dam;
                if (enemies[y].hp <= 0)
                {
                    enemies[y].hp = 0;
                    enemies[y].bad_status = "KO";
                }
            }
            // Returns the damage dealt; when x is neither 0 nor 1, nobody is hit and the
            // attacker's unreduced damage comes back.
            return dam;
        }

        /// <summary>
        /// The slot of the player to strike: the more a player has provoked it, the likelier.
        /// </summary>
        public int ChooseTarget()
        {
            // Each player weighs its playerAgressions entry plus one, so an unprovoked player can
            // still be chosen. With [0, 2, 1] the weights are 1, 3 and 2, for a total of 6. A roll
            // of 0 picks slot 0, 1 to 3 pick slot 1, and 4 or 5 pick slot 2. An empty list rolls 0
            // and returns slot 0.
            int total = 0;
            foreach (int agression in playerAgressions)
                total += agression + 1;
            int roll = random.Next(Math.Max(total, 1));
            for (int x = 0; x < playerAgressions.Count; x++)
            {
                roll -= playerAgressions[x] + 1;
                if (roll < 0)
                    return x;
            }
            return 0;
        }

        public void Draw(ArcLancer.Camera camera, SpriteBatch batch, Battle battle)
        {
            // Absolute bone transforms place each mesh where its bone puts it before the move to
            // battle_pos; model must be loaded before Draw.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(battle_pos);
                    effect.View = camera.battleViewMatrix;
                    effect.Projection = camera.projectionMatrix;
                    effect.Texture = current_tex;
                }
                mesh.Draw();
            }
        }
    }
}
