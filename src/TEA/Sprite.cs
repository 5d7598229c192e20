using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StarCross;
using StarCrossII;

namespace TEA
{
    /// <summary>
    /// What every character, skill and thing of the game is made of:
    /// where it is and how it is drawn, and what it fights with.
    /// </summary>
    public class Sprite
    {
        protected static Random random = new Random();

        #region Drawing
        public string name;
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 battle_pos;
        public Model model;
        public Model battle_model;
        public string model_path;
        public Texture2D sprite_sheet;
        public Texture2D current_tex;
        public string animation_path_walk;
        public Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        public string animation_handle;
        public string last_direction;
        public int animation_frame;
        public int animation_row;
        public float aspect_ratio;
        public BoundingBox box_collision;
        public bool collide;
        public bool is_hidden;
        #endregion

        #region Movement
        public string movements;
        public int movement_interval;
        public int movement_slot;
        public int movement_speed;
        public int max_movement_cycle;
        public int timer;
        #endregion

        #region Battle
        public int hp, max_hp;
        public int mp, max_mp;
        public int sp, max_sp;
        public int ap, max_ap;
        public int base_attack, base_defense;
        public int s_attack, s_defense;
        public int resistance;
        public int party_slot;
        public int attack_timer;
        public int damage_header;
        public string status;
        public string bad_status;
        public List<StatusEffect> statuses = new List<StatusEffect>();

        // Lent by the status effects in use
        public int bonusHp, bonusMp, bonusAttack, bonusDefense, bonusSattack, bonusSdefense, bonusMove;
        public float portionHp, portionMp, portionAttack, portionDefense, portionSattack, portionSdefense, portionMove;

        // Lent by the support abilities equipped
        public List<SupportAbility> supportAbilities = new List<SupportAbility>();
        public float supportHp, supportMp, supportSp, supportAp;
        public float supportAttack, supportDefense, supportSattack, supportSdefense, supportMove, supportResistance;
        public float supportXp, supportGp, supportDrop, supportItemPower;
        public float supportFireRes, supportWaterRes, supportWindRes, supportEarthRes;
        public string autoStatus;
        public string statusImmune;
        #endregion

        static readonly string[] directions = { "North", "East", "South", "West" };

        /// <summary>
        /// The animation to show for a sprite that faces or walks one way on the map,
        /// seen from a camera turned by angle (radians): a quarter turn of the camera
        /// to the right shows it turned a quarter to the left.
        /// </summary>
        public string GetProperAnimation(string handle, float angle)
        {
            int split = handle.IndexOf('_');
            if (split < 0)
                return handle;
            int facing = Array.IndexOf(directions, handle.Substring(split + 1));
            if (facing < 0)
                return handle;
            int quarter = (int)Math.Round(angle / MathHelper.PiOver2);
            int shown = ((facing - quarter) % 4 + 4) % 4;
            return handle.Substring(0, split + 1) + directions[shown];
        }

        /// <summary>
        /// Damage spread by up to a tenth either way.
        /// </summary>
        public int RandomizeDamage(int damage)
        {
            int spread = Math.Abs(damage) / 10;
            return damage + random.Next(-spread, spread + 1);
        }

        /// <summary>
        /// Puts the named status on, for its full number of turns, when a roll
        /// under the chance (0 to 100) beats the target's resistance.
        /// </summary>
        public void InflictStatus(int resistance, string status, ref List<StatusEffect> statuses, int chance)
        {
            if (status == null || status == "")
                return;
            foreach (StatusEffect effect in statuses)
            {
                if (effect.name == status && random.Next(100) < chance - resistance)
                {
                    effect.isInUse = true;
                    effect.numTurns = effect.maxTurns;
                }
            }
        }

        /// <summary>
        /// Takes the named status off.
        /// </summary>
        public void CureStatus(string status, ref List<StatusEffect> statuses)
        {
            foreach (StatusEffect effect in statuses)
            {
                if (effect.name == status)
                {
                    effect.isInUse = false;
                    effect.numTurns = 0;
                }
            }
        }

        /// <summary>
        /// The part of an elemental blow that reaches the player, less what the
        /// player's support abilities resist of that element.
        /// </summary>
        public float getResistance(bool fire, bool water, bool wind, bool earth, Player player)
        {
            float part = 1.0f;
            if (fire)
                part -= player.supportFireRes;
            if (water)
                part -= player.supportWaterRes;
            if (wind)
                part -= player.supportWindRes;
            if (earth)
                part -= player.supportEarthRes;
            return part;
        }

        /// <summary>
        /// Whether the player's support abilities keep the status off.
        /// </summary>
        public bool isImmune(string status, Player player)
        {
            return status != null && status != "" && player.statusImmune == status;
        }
    }
}
