/*
 * Loads one enemy skill's stats from a tab-separated database row and applies that skill in
 * battle, changing a target's HP, KO state and statuses. The constructor must run first, because
 * it fills the fields that Use reads, such as usage, attack_bonus, is_magick, the element flags,
 * status and attack_sound. Use always takes the attacker from the enemies list and picks the
 * target list by side_choice, so one method serves both enemy-on-player and enemy-on-enemy skills.
 * Draw renders the skill's model with the battle camera, using members inherited from Sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using StarCross;
namespace TEA
{
    public class EnemySkill : Sprite
    {
        public string description;
        /// <summary>
        /// A value of 0 makes Use subtract the computed amount from the target's HP, and 1 adds it.
        /// Any other value leaves damage at 0, so only status infliction, the sound and the MP cost
        /// apply.
        /// </summary>
        public int usage;
        public string type;
        /// <summary>
        /// Subtracted from the source enemy's mp at the end of every Use call, whatever the side or
        /// the result.
        /// </summary>
        public int sp_consumption;
        /// <summary>
        /// Flat amount added to the attacker's stat. Zero makes Use skip all HP math and only try
        /// to inflict status.
        /// </summary>
        public int attack_bonus;
        public int[] button_combination;
        public int level_required;
        public bool for_menu;
        public bool for_battle;
        public string element;
        /// <summary>
        /// The four element flags are passed to getResistance together with the target player, so
        /// they only scale skills aimed at players.
        /// </summary>
        public bool fire;
        public bool water;
        public bool wind;
        public bool earth;
        public string attack_sound;
        public int scene_time;

        public Animation animation;
        public Texture2D animation_tex;
        public bool is_in_use = false;
        public bool is_magick;
        /// <summary>
        /// Selects the stat set: false uses base_attack against base_defense plus armor, and true
        /// uses s_attack against s_defense plus necklace.
        /// </summary>
        public bool areaEffect;
        /// <summary>
        /// Returns the HP amount applied after randomizing (clamped at zero for attacks), not the
        /// target's new HP. side_choice 0 targets players[target_slot] and 1 targets
        /// enemies[target_slot]. Any other value changes no HP or status but still plays the sound
        /// and charges MP. The lists are passed by ref, but only their elements are changed.
        /// </summary>
        public int Use(int side_choice, int source_slot, int target_slot, ref List<StarCrossII.Player> players, ref List<Enemy> enemies, List<StatusEffect> statusEffects, Sound sound)
        {
            int damage = 0;
            if (side_choice == 0)
            {
                if (attack_bonus != 0)//If this skill damages or heals a player
                {
                    if (is_magick == false)//Physical
                    {
                        if (usage == 0)//attack
                        {
                            // Attack power is attack_bonus plus base_attack, bonusAttack and a
                            // truncated base_attack share; defense adds the armor bonus and a
                            // share scaled by portionDefense plus supportDefense. Example: bonus
                            // 10, attack 20, bonusAttack 5 and portion 0.5 give 45; defense 15,
                            // armor 5, bonus 0 and shares summing to 0.2 give 23; raw damage is
                            // 22.
                            damage = (attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * (enemies[source_slot].portionAttack))) - (players[target_slot].base_defense + players[target_slot].armor.stat_bonus + players[target_slot].bonusDefense + (int)(players[target_slot].base_defense * (players[target_slot].portionDefense + players[target_slot].supportDefense)));
                            // Scaled by the player's elemental resistance factor, then truncated
                            // to int.
                            damage = (int)(damage * this.getResistance(this.fire, this.water, this.wind, this.earth, players[target_slot]));
                            damage = RandomizeDamage(damage);
                            // Clamping here stops a defense higher than the attack from healing
                            // the target.
                            if (damage < 0)
                                damage = 0;
                            players[target_slot].hp -= damage;
                        }
                        if (usage == 1)//recovery HPs
                        {
                            // Healing uses attack power only; the target's defense is not
                            // subtracted.
                            damage = attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * (enemies[source_slot].portionAttack));
                            damage = (int)(damage * this.getResistance(this.fire, this.water, this.wind, this.earth, players[target_slot]));
                            damage = RandomizeDamage(damage);
                            if (damage < 0)
                                damage = 0;
                            players[target_slot].hp += damage;
                        }
                    }
                    if (is_magick == true)//Magick
                    {
                        if (usage == 0)
                        {
                            damage = (attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * (enemies[source_slot].portionSattack))) - (players[target_slot].s_defense + players[target_slot].necklace.stat_bonus + players[target_slot].bonusSdefense + (int)(players[target_slot].s_defense * (players[target_slot].portionSdefense + players[target_slot].supportSdefense)));
                            damage = (int)(damage * this.getResistance(this.fire, this.water, this.wind, this.earth, players[target_slot]));
                            damage = RandomizeDamage(damage);
                            if (damage < 0)
                                damage = 0;
                            players[target_slot].hp -= damage;
                        }
                        if (usage == 1)
                        {
                            damage = attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * (enemies[source_slot].portionSattack));
                            damage = (int)(damage * this.getResistance(this.fire, this.water, this.wind, this.earth, players[target_slot]));
                            damage = RandomizeDamage(damage);
                            players[target_slot].hp += damage;
                        }
                    }
                    // Clamps overflow from healing so HP never stays above max_hp.
                    if (players[target_slot].hp > players[target_slot].max_hp)
                        players[target_slot].hp = players[target_slot].max_hp;
                    // Any HP at or below zero becomes exactly 0 with the KO status, and a KO'd
                    // target gets no further status.
                    if (players[target_slot].hp <= 0)
                    {
                        players[target_slot].hp = 0;
                        players[target_slot].bad_status = "KO";
                    }
                    else
                    {
                        // The effective resistance adds a truncated supportResistance share. For
                        // example, resistance 40 with supportResistance 0.25 passes 50.
                        if (!this.isImmune(this.status, players[target_slot]))
                            InflictStatus(players[target_slot].resistance + (int)(players[target_slot].resistance * players[target_slot].supportResistance), this.status, ref players[target_slot].statuses, 100);
                    }
                }
                else
                {
                    // With no attack_bonus the skill is purely a status effect, still gated by the
                    // player's immunity check.
                    if (!this.isImmune(this.status, players[target_slot]))
                        InflictStatus(players[target_slot].resistance + (int)(players[target_slot].resistance * players[target_slot].supportResistance), this.status, ref players[target_slot].statuses, 100);
                }
            }

            if (side_choice == 1)
            {
                if (attack_bonus != 0)//If this skill damages or heals an enemy
                {
                    if (is_magick == false)//Physical
                    {
                        if (usage == 0)//attack
                        {
                            // Against enemies there is no equipment term, no support share and no
                            // elemental resistance scaling.
                            damage = (attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * (enemies[source_slot].portionAttack))) - (enemies[target_slot].base_defense + enemies[target_slot].bonusDefense + (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense));
                            damage = RandomizeDamage(damage);
                            if (damage < 0)
                                damage = 0;
                            enemies[target_slot].hp -= damage;
                        }
                        if (usage == 1)//recovery HPs
                        {
                            damage = attack_bonus + enemies[source_slot].base_attack + enemies[source_slot].bonusAttack + (int)(enemies[source_slot].base_attack * (enemies[source_slot].portionAttack));
                            damage = RandomizeDamage(damage);
                            enemies[target_slot].hp += damage;
                        }
                    }
                    if (is_magick == true)//Magick
                    {
                        if (usage == 0)
                        {
                            damage = (attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * (enemies[source_slot].portionSattack))) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                            damage = RandomizeDamage(damage);
                            if (damage < 0)
                                damage = 0;
                            enemies[target_slot].hp -= damage;
                        }
                        if (usage == 1)
                        {
                            damage = attack_bonus + enemies[source_slot].s_attack + enemies[source_slot].bonusSattack + (int)(enemies[source_slot].s_attack * (enemies[source_slot].portionSattack));
                            damage = RandomizeDamage(damage);
                            enemies[target_slot].hp += damage;
                        }
                    }
                    if (enemies[target_slot].hp > enemies[target_slot].max_hp)
                        enemies[target_slot].hp = enemies[target_slot].max_hp;
                    if (enemies[target_slot].hp <= 0)
                    {
                        enemies[target_slot].hp = 0;
                        enemies[target_slot].bad_status = "KO";
                    }
                    else
                    {
                        // Enemy targets get no immunity check and are passed their plain
                        // resistance value.
                        InflictStatus(enemies[target_slot].resistance, this.status, ref enemies[target_slot].statuses, 100);
                    }
                }
                else
                {
                    InflictStatus(enemies[target_slot].resistance, this.status, ref enemies[target_slot].statuses, 100);
                }
            }
            // Runs for every call, including calls that changed nothing.
            sound.PlaySfx(this.attack_sound);
            enemies[source_slot].mp -= this.sp_consumption;
            return damage;
        }
        /// <summary>
        /// Each mesh's world matrix is its absolute bone transform, then a rotation about X by
        /// rot.X, then the translation to position, so the model turns in place before it is moved.
        /// </summary>
        public void Draw(ArcLancer.Camera camera, Vector3 position, Vector3 lookat_pos, Vector3 camera_pos)
        {
            // Absolute transforms are needed because a mesh's bone may be nested under parent
            // bones.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            //Draw the model
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The foreach casts each effect to BasicEffect, so a model using another effect
                // type throws InvalidCastException here.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateTranslation(position);
                    effect.View = camera.battleViewMatrix;
                    effect.Projection = camera.projectionMatrix;
                    effect.Texture = current_tex;
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// handle must equal column 0 of a row. The file is read from the top on each call, so the
        /// first matching row wins. If no row matches, ReadLine returns null at the end and Split
        /// throws NullReferenceException.
        /// </summary>
        public EnemySkill(string handle, GraphicsDevice graphics)
        {
            aspect_ratio = (float)graphics.Viewport.Width / graphics.Viewport.Height;
            animations.Add("Main", new Animation(true, 60, new Vector2(0, 0), new Vector2(64, 64), 3));
            System.IO.StreamReader reader = new System.IO.StreamReader("Database/EnemySkill.txt");
            string[] info = reader.ReadLine().Split('\t');
            while (info[0] != handle)
            {
                info = reader.ReadLine().Split('\t');
            }
            this.name = info[0];
            this.description = info[1];
            // Numbers parse with the invariant culture, so reading does not depend on the
            // machine's locale. A malformed field throws FormatException.
            this.usage = int.Parse(info[2], System.Globalization.CultureInfo.InvariantCulture);
            this.model_path = info[3];
            this.level_required = int.Parse(info[4], System.Globalization.CultureInfo.InvariantCulture);
            this.animation_handle = info[5];
            this.attack_bonus = int.Parse(info[6], System.Globalization.CultureInfo.InvariantCulture);
            this.sp_consumption = int.Parse(info[7], System.Globalization.CultureInfo.InvariantCulture);
            // Column 9 is for_battle and column 8 is for_menu. Only the indexes matter, not the
            // order of the assignments.
            this.for_battle = bool.Parse(info[9]);
            this.for_menu = bool.Parse(info[8]);
            // bool.Parse accepts True or False in any letter case.
            this.areaEffect = bool.Parse(info[10]);
            this.element = info[11];
            this.fire = bool.Parse(info[12]);
            this.water = bool.Parse(info[13]);
            this.wind = bool.Parse(info[14]);
            this.earth = bool.Parse(info[15]);
            this.is_magick = bool.Parse(info[16]);
            this.status = info[17];
            // Rows need at least 19 tab-separated fields, or this indexing throws
            // IndexOutOfRangeException.
            this.attack_sound = info[18];
            reader.Close();
            this.scene_time = 2000;
        }
    }
}
