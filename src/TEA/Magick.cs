/*
 * Magick is a sprite-based spell read from one tab-separated row of Database/Magick.txt and
 * applied in battle through Use. Use chooses the target list by side and computes damage or
 * healing from the caster player's special attack against the target's special defense. It then
 * clamps HP, sets KO or passes the spell's status to InflictStatus, and applies CureStatus.
 * Finally it plays the sound and takes the spell's cost from the caster's mp. Draw renders the
 * inherited model using the aspect ratio captured at construction.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using StarCross;

namespace TEA
{
    public class Magick : TEA.Sprite
    {
        //default constructor
        public Magick(string handle, GraphicsDevice graphics)
        {
            // The aspect ratio is read once here, so Draw keeps using the viewport size that was
            // current when the spell was created.
            aspect_ratio = ((float)graphics.Viewport.Width / (float)graphics.Viewport.Height);
            animations.Add("Main", new TEA.Animation(true, 60, new Vector2(0,0), new Vector2(64, 64), 3));
            // Rows are read until the first column equals handle. The handle must be in the file:
            // otherwise ReadLine eventually returns null and Split throws.
            StreamReader reader = new StreamReader("Database/Magick.txt");
            string[] info = reader.ReadLine().Split('\t');
            while (info[0] != handle)
            {
                info = reader.ReadLine().Split('\t');
            }
            // Columns are fixed by position: 0 name, 1 description, 2 usage, 3 model path, 4
            // level, 5 animation handle, 6 attack bonus, 7 SP cost, 8 and 9 the menu and battle
            // flags, 10 element, 11 to 14 the element flags, 15 status, 16 status cure, 17 sound.
            name = info[0];
            description = info[1];
            // Numbers are parsed with the invariant culture, so the file reads the same on any
            // system locale.
            usage = int.Parse(info[2], System.Globalization.CultureInfo.InvariantCulture);
            model_path = info[3];
            level_required = int.Parse(info[4], System.Globalization.CultureInfo.InvariantCulture);
            animation_handle = info[5];
            attack_bonus = int.Parse(info[6], System.Globalization.CultureInfo.InvariantCulture);
            sp_consumption = int.Parse(info[7], System.Globalization.CultureInfo.InvariantCulture);
            for_battle = bool.Parse(info[9]);
            for_menu = bool.Parse(info[8]);
            element = info[10];
            fire = bool.Parse(info[11]);
            water = bool.Parse(info[12]);
            wind = bool.Parse(info[13]);
            earth = bool.Parse(info[14]);
            status = info[15];
            status_cure = info[16];
            attack_sound = info[17];
            reader.Close();
            scene_time = 2000;
        }

        //the description
        public string description;

        //0 is offensive, 1 is defensive
        public int usage;

        public string type;

        /// <summary>
        /// Name of a status that Use passes to CureStatus on the target after damage or healing.
        /// </summary>
        public string status_cure;

        //SP Consumption
        public int sp_consumption;

        //how much damage does this magick do?
        public int attack_bonus;

        //Which buttons need to be pressed to unlock the magick?
        public int[] button_combination;

        //How much experience does someone need to have this unlocked?
        public int level_required;

        //For use elsewhere
        public bool for_menu;
        public bool for_battle;

        //What vulnerabilities do the enemies have
        public string element;
        /// <summary>
        /// When Use damages an enemy, only the first true flag counts, checked in the order fire,
        /// water, wind, earth.
        /// </summary>
        public bool fire;
        public bool water;
        public bool wind;
        public bool earth;


        //A select few Magick use FX
        public string attack_sound;

        //Magick Animations
        public int scene_time;
        public Animation animation;
        public Texture2D animation_tex;
        public bool is_in_use = false;

        /// <summary>
        /// side_choice 1 targets players[target_slot] and 0 targets enemies[target_slot]. The
        /// caster is always players[source_slot]. Any other side skips all effects but still plays
        /// the sound and takes the mp. Returns the damage dealt or HP restored, 0 for status-only
        /// spells.
        /// </summary>
        public int Use(int side_choice, int source_slot, int target_slot, ref List<StarCrossII.Player> players, ref List<Enemy> enemies, List<StatusEffect> statusEffects, Sound sound, int charge)
        {
            // Stays 0 when attack_bonus is 0 or usage is neither 0 nor 1.
            int doDamage = 0;
            //check the side we're on
            if (side_choice == 1)
            {
                //if the magick will damage or heal              
                if (this.attack_bonus != 0)
                {
                    //if the magick is an attack
                    if (usage == 0)
                    {
                        // Power is attack bonus plus caster s_attack, ring bonus, bonusSattack and
                        // the truncated portion of s_attack. Defense is built the same way from
                        // the target's s_defense and necklace. Example: 10 + 20 + 5 + 0 + (int)(20
                        // * 0.5) = 45 against 12 + 3 + 0 + 0 = 15 deals 30.
                        doDamage = this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack) - (players[target_slot].s_defense + players[target_slot].necklace.stat_bonus + players[target_slot].bonusSdefense + (int)(players[target_slot].s_defense * players[target_slot].portionSdefense));
                        // Defense higher than power gives 0 damage, never healing.
                        if (doDamage < 0)
                        {
                            doDamage = 0;
                        }
                        players[target_slot].hp -= doDamage;
                    }
                    //if the magick is a cure or status healer
                    if (usage == 1)
                    {
                        // Healing uses the same caster power with no defense subtracted. It is
                        // recomputed below so it can be returned.
                        players[target_slot].hp += attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack) ;
                        doDamage = this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack);
                    }
                    //check for the appropriate status
                    if (players[target_slot].hp > players[target_slot].max_hp)
                    {
                        players[target_slot].hp = players[target_slot].max_hp;
                    }
                    if (players[target_slot].hp <= 0)
                    {
                        players[target_slot].hp = 0;
                        // A KO target receives no new status from this spell, but CureStatus below
                        // still runs.
                        players[target_slot].bad_status = "KO";
                    }
                    else
                    {
                        // charge is passed through to InflictStatus unchanged, along with the
                        // target's resistance.
                        this.InflictStatus(players[target_slot].resistance, this.status, ref players[target_slot].statuses, charge );
                    }
                }
                else
                {
                    // Spells with no HP effect only try to apply their status.
                    this.InflictStatus(players[target_slot].resistance, this.status, ref players[target_slot].statuses, charge );
                }
                this.CureStatus(status_cure, ref players[target_slot].statuses);
            }
            if (side_choice == 0)
            {
                //if the magick will damage or heal
                if (this.attack_bonus != 0)
                {
                    //if the magick is an attack
                    if (usage == 0)
                    {
                        if (this.fire)
                        {
                            // The caster's power is multiplied by the enemy's matching element
                            // factor before the int cast, then defense is taken off. Example:
                            // power 45 with fire 1.5 gives 67. With defense 10 + 0 + (int)(10 *
                            // 0.2) = 12, the damage is 55. Enemies have no necklace term.
                            doDamage = (int)((this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].fire) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        }
                        else if (this.water)
                        {
                            doDamage = (int)((this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].water) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        }
                        else if (this.wind)
                        {
                            doDamage = (int)((this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].wind) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        }
                        else if (this.earth)
                        {
                            doDamage = (int)((this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack)) * enemies[target_slot].earth) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        }
                        else
                        {
                            // With no element flag set, the damage is plain power minus defense,
                            // as against players.
                            doDamage = this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense));
                        }
                        if (doDamage < 0)
                        {
                            doDamage = 0;
                        }
                        enemies[target_slot].hp -= doDamage;
                    }
                    //if the magick is a cure or status healer
                    if (usage == 1)
                    {
                        // Healing an enemy uses the caster player's power, just as healing a
                        // player does.
                        enemies[target_slot].hp += attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack);
                        doDamage = this.attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + (int)(players[source_slot].s_attack * players[source_slot].portionSattack);
                    }
                    //check for the appropriate status
                    if (enemies[target_slot].hp > enemies[target_slot].max_hp)
                    {
                        // max_hp caps the result, as on the player side.
                        enemies[target_slot].hp = enemies[target_slot].max_hp;
                    }
                    if (enemies[target_slot].hp <= 0)
                    {
                        enemies[target_slot].hp = 0;
                        enemies[target_slot].bad_status = "KO";
                    }
                    else
                    {
                        this.InflictStatus(enemies[target_slot].resistance, this.status, ref enemies[target_slot].statuses, charge );
                    }
                }
                else
                {
                    this.InflictStatus(enemies[target_slot].resistance, this.status, ref enemies[target_slot].statuses, charge );
                }
                this.CureStatus(status_cure, ref enemies[target_slot].statuses);
            }

            // Plays the spell's sound on every call, even when the spell had no effect.
            sound.PlaySfx(this.attack_sound);
            // The cost comes from the caster player's mp after the effects are applied. It is not
            // clamped here, so mp can go below zero.
            players[source_slot].mp -= this.sp_consumption;
            return doDamage;
        }

        /// <summary>
        /// Each mesh effect must expose World, View, Projection and Texture parameters by these
        /// names.
        /// </summary>
        public void Draw(Vector3 position, Vector3 lookat_pos, Vector3 camera_pos)
        {
            // The absolute bone transforms put each mesh in model space before the spell's own
            // rotation and position are applied.
            Matrix[] model_transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(model_transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // The order is bone, then rotation about X by rot.X, then translation, so the
                    // model turns around its own origin before it is moved to position.
                    effect.Parameters["World"].SetValue(model_transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateTranslation(position));
                    effect.Parameters["View"].SetValue(Matrix.CreateLookAt(camera_pos, lookat_pos, Vector3.Up));
                    // A 45 degree field of view with near plane 1 and far plane 2000; geometry
                    // outside that range is clipped.
                    effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), aspect_ratio, 1f, 2000f));
                    // current_tex comes from the Sprite base, so whatever frame the sprite
                    // currently holds is the texture drawn.
                    effect.Parameters["Texture"].SetValue(current_tex);
                }
                mesh.Draw();
            }
        }
    }
}
