/*
 * Loads a battle technique from the tab-separated Database/Tech.txt and applies it in combat. Use
 * computes damage or healing from the source player's stats, scaled by a charge percentage. It
 * writes the result into the hp of a target on either the player list or the enemy list, then
 * inflicts and cures statuses. ConsumeCost is a separate call: it plays the sound, accrues
 * experience with level-ups that raise attack_bonus, and deducts mp or sp from the user. Draw
 * renders the tech's model in the battle view.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ArcLancer;
using Microsoft.Xna.Framework.Content;
using System.Globalization;
using System.IO;
using StarCrossII;

namespace TEA
{
    /// <summary>
    /// Relies on inherited Sprite members such as model, status, animations, rot and current_tex.
    /// </summary>
    public class Tech: Sprite
    {
        public string name;
        public string player;
        public string description;
        /// <summary>
        /// Selects the branch in Use: 0 subtracts hp and 1 adds hp. Other values change no hp, but
        /// when attack_bonus is nonzero they still run the cap, KO and status steps.
        /// </summary>
        public int usage;
		/// <summary>
		/// ConsumeCost deducts this cost from mp, or from sp when isUltimate is set.
		/// </summary>
		public int sp_consumption;
		/// <summary>
		/// Zero marks a support tech, and Use then skips all hp changes and only inflicts and cures
		/// statuses. Each level-up adds power_increase to this value.
		/// </summary>
		public int attack_bonus;
        public int[] button_combination;
        public int scene_time;
        public int maxSceneTime;
		public bool for_menu;
		public bool for_battle;

        // For leveling
        public int current_xp;
        /// <summary>
        /// Threshold compared against the cumulative current_xp; it doubles on each level-up.
        /// </summary>
        public int needed_xp;
        public int xp_per_use;
        public int level;
        public int power_increase;

        //For button combinations
        public int buttonComboType;  //0 - none; 1 - single button series; 2 - choice (select a button)
        public string[] buttonCombos;

		// For elements
		public string element;
		/// <summary>
		/// In Use against enemies, the first true flag in the order fire, water, wind, earth picks
		/// which enemy multiplier scales the attack. Physical attacks on players pass all four
		/// flags to getResistance instead.
		/// </summary>
		public bool fire;
		public bool water;
		public bool wind;
		public bool earth;
		
		// For biology
		public bool flying;
		/// <summary>
		/// When no element flag is set, a non-magick attack on an enemy that shares any biology
		/// flag with the tech, flying included, has its attack total multiplied by 1.5.
		/// </summary>
		public bool aquatic;
		public bool beast;
		public bool reptilian;
		public bool insect;
		public bool plant;
		public bool humanoid;
		
		// For category
		public bool isMagick;
        /// <summary>
        /// Switches ConsumeCost to spend sp instead of mp.
        /// </summary>
        public bool isUltimate;
		public bool areaEffect;
		public bool selfEffect;
        /// <summary>
        /// Passed to CureStatus on the target after every Use on either side.
        /// </summary>
        public string status_cure;
        public Animation animation;
        public Texture2D animation_tex;
        public string attack_sound;

        // For variery in techs
        public bool is_in_use;

        /// <summary>
        /// Fills the fields from one row of 35 tab-separated columns, indexed 0 to 34. level and
        /// current_xp are not set here, so they keep the default 0.
        /// </summary>
        public Tech(string name, GraphicsDevice graphics)
		{
			aspect_ratio = (float)graphics.Viewport.Width/graphics.Viewport.Height;
            animations.Add("Main",new Animation(true, 60, new Vector2(0,0), new Vector2(64,64), 3));
			StreamReader reader = new StreamReader("Database/Tech.txt");
			string [] splitLine = reader.ReadLine().Split('\t');
			// The named row must exist, because at end of file ReadLine returns null and Split
			// throws.
			while (splitLine[0] != name)
			{
				splitLine = reader.ReadLine().Split('\t');
			}
			this.name = splitLine[0];
			this.model_path = splitLine[1];
			// Integers parse with the invariant culture. Booleans go through bool.Parse, which
			// accepts only True or False in any letter case, so a malformed column throws.
			this.usage = int.Parse(splitLine[2], CultureInfo.InvariantCulture);
			this.player = splitLine[3];
			this.description = splitLine[4];
			this.attack_bonus = int.Parse(splitLine[5], CultureInfo.InvariantCulture);
			this.sp_consumption = int.Parse(splitLine[6], CultureInfo.InvariantCulture); 
			this.for_battle = bool.Parse(splitLine[7]);
			this.for_menu = bool.Parse(splitLine[8]);
			this.animation_handle = splitLine[9];
            this.needed_xp = int.Parse(splitLine[10], CultureInfo.InvariantCulture);
            this.xp_per_use = int.Parse(splitLine[11], CultureInfo.InvariantCulture);
            this.power_increase = int.Parse(splitLine[12], CultureInfo.InvariantCulture);
			this.element = splitLine[13];
			this.fire = bool.Parse(splitLine[14]);
			this.water = bool.Parse(splitLine[15]);
			this.wind = bool.Parse(splitLine[16]);
			this.earth = bool.Parse(splitLine[17]);
			this.flying = bool.Parse(splitLine[18]);
			this.aquatic = bool.Parse(splitLine[19]);
			this.beast = bool.Parse(splitLine[20]);
			this.reptilian = bool.Parse(splitLine[21]);
			this.insect = bool.Parse(splitLine[22]);
			this.plant = bool.Parse(splitLine[23]);
			this.humanoid = bool.Parse(splitLine[24]);
			this.isMagick = bool.Parse(splitLine[25]);
            this.isUltimate = bool.Parse(splitLine[26]);
            this.areaEffect = bool.Parse(splitLine[27]);
			this.selfEffect = bool.Parse(splitLine[28]);
			// status is an inherited field that Use passes to isImmune and InflictStatus.
			this.status = splitLine[29];
			this.status_cure =splitLine[30];
			this.attack_sound = splitLine[31];

			this.buttonComboType = int.Parse(splitLine[32], CultureInfo.InvariantCulture);
			// Column 33 holds the combos joined by '#'; for example, "A#B" gives two entries.
			this.buttonCombos = splitLine[33].Split('#');

			this.scene_time = int.Parse(splitLine[34], CultureInfo.InvariantCulture);
            // Keeps the loaded duration so it stays available if scene_time is later changed.
            this.maxSceneTime = scene_time;
			reader.Close();
		}
		
		/// <summary>
		/// Applies the tech from players[source_slot] to the target slot on the side chosen by
		/// side_choice: 1 for the player list and 0 for the enemy list. Any other value changes
		/// nothing and returns 0. The source is always read from players. Only hp, bad_status and
		/// statuses of the target are written.
		/// </summary>
		public int Use(int side_choice, int source_slot, int target_slot, ref List<Player> players, ref List<Enemy> enemies, int charge)
		{
			// charge is a percentage, so 100 keeps the full value and 50 halves it. Dividing by
			// 100.0 keeps the fraction.
			float charge_scale = (float)(charge/100.0);
            int damage = 0;
			// The physical path uses base_attack and weapon against base_defense and armor. The
			// magick block below has the same structure with the special stats.
			if (isMagick == false)
			{
				// Player side
				if (side_choice == 1)
				{				
					// Excluding support techs because they don't add to applied_attack
					if (attack_bonus != 0)
					{
						// If this is offensive
						if (usage == 0)
						{
                            // Attack total minus defense total, times charge. For example,
                            // attack_bonus 10, base_attack 20, weapon 5, bonusAttack 0 and a 0.5
                            // portion plus support share add (int)(20*0.5)=10 for 45. Defense base
                            // 10, armor 5 and a 0.2 share give 17. At charge 100 the result is 28.
                            damage = (int)(charge_scale * (attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + 
                                (int)(players[source_slot].base_attack* (players[source_slot].portionAttack + players[source_slot].supportAttack)) -
                                (players[target_slot].base_defense + players[target_slot].armor.stat_bonus + players[target_slot].bonusDefense +
                                (int)(players[target_slot].base_defense * (players[target_slot].portionDefense + players[target_slot].supportDefense)))));
                            // Scaled by getResistance, then randomized. Negative results are
                            // floored at 0 afterwards so an attack never raises hp.
                            damage = (int)(damage*getResistance(fire, water, wind, earth, players[target_slot]));
                            damage = RandomizeDamage(damage);
                            if (damage < 0)
							{
                                damage = 0;
							}
                            players[target_slot].hp -= damage;
						}
						
						// If this is healing
						if (usage == 1)
						{
                            // Healing uses the source's attack total with no defense term, and it
                            // is not floored at 0 before being added.
                            damage = (int)(charge_scale * (attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack
                           + (int)(players[source_slot].base_attack * (players[source_slot].portionAttack + players[source_slot].supportAttack))));
                            damage = (int)(damage*getResistance(fire, water, wind, earth, players[target_slot]));
                            damage = RandomizeDamage(damage);
                            players[target_slot].hp += damage;
						}
						
						// The player cap is max_hp plus its supportHp share; for example, max_hp
						// 100 with supportHp 0.25 caps at 125. The comparison uses the float
						// product, while the assignment truncates it.
						if (players[target_slot].hp > players[target_slot].max_hp + players[target_slot].max_hp * players[target_slot].supportHp)
						{
							players[target_slot].hp = players[target_slot].max_hp + (int)(players[target_slot].max_hp * players[target_slot].supportHp);
						}
						// Reaching 0 marks the target KO and skips status infliction. Otherwise a
						// status is only attempted when isImmune reports the target is not immune.
						if (players[target_slot].hp <= 0)
						{
							players[target_slot].hp = 0;
							players[target_slot].bad_status = "KO";
						}
						else if (isImmune(status, players[target_slot]) == false)
                        {
                            // Effective resistance is resistance plus its supportResistance share,
                            // truncated; for example, 40 with 0.5 gives 60.
                            InflictStatus(players[target_slot].resistance + (int)(players[target_slot].resistance * players[target_slot].supportResistance), status, ref players[target_slot].statuses, charge);
						}
					}
					else if (isImmune(status, players[target_slot]) == false)
					{ 
						// Support techs with attack_bonus 0 skip all hp work and go straight to
						// the status attempt.
						InflictStatus(players[target_slot].resistance + (int)(players[target_slot].resistance * players[target_slot].supportResistance), status, ref players[target_slot].statuses, charge);
					}
					// The cure runs after infliction on every player-side use, even on a KO
					// target.
					CureStatus(status_cure, ref players[target_slot].statuses);
				}
				
				// Enemy side
				if (side_choice == 0)
				{				
					// Excluding support techs because they don't add to applied_attack
					if (attack_bonus != 0)
					{
						// If this is offensive
						if (usage == 0)
						{
							// The element multiplier scales only the attack total, before defense
							// is subtracted. For example, attack total 50, enemy fire 2.0 and
							// defense 30 give 100 - 30 = 70 at full charge.
							if (fire == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + 
									(int)(players[source_slot].base_attack* (players[source_slot].portionAttack + players[source_slot].supportAttack))) * enemies[target_slot].fire) - 
									(enemies[target_slot].base_defense + enemies[target_slot].bonusDefense + (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense))));
							}
							else if (water == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack +
									(int)(players[source_slot].base_attack * (players[source_slot].portionAttack + players[source_slot].supportAttack))) * enemies[target_slot].water) - 
									(enemies[target_slot].base_defense + enemies[target_slot].bonusDefense + (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense))));
							}
							else if (wind == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + 
									(int)(players[source_slot].base_attack* (players[source_slot].portionAttack + players[source_slot].supportAttack))) * enemies[target_slot].wind) - 
									(enemies[target_slot].base_defense + enemies[target_slot].bonusDefense + (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense))));
							}
							else if (earth == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + 
									(int)(players[source_slot].base_attack * (players[source_slot].portionAttack + players[source_slot].supportAttack))) * enemies[target_slot].earth) - 
									(enemies[target_slot].base_defense + enemies[target_slot].bonusDefense + (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense))));
							}
							else if ((flying == true && enemies[target_slot].flying == true) ||(aquatic == true && enemies[target_slot].aquatic == true) || (beast == true && enemies[target_slot].beast == true) ||
								(reptilian == true && enemies[target_slot].reptilian == true) || (insect == true && enemies[target_slot].insect == true) || (plant == true && enemies[target_slot].plant == true) ||
								(humanoid == true && enemies[target_slot].humanoid == true))
							{
								// This branch runs only when no element flag is set and a biology
								// flag matches the enemy.
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + 
									(int)(players[source_slot].base_attack * (players[source_slot].portionAttack + players[source_slot].supportAttack))) * 1.5f) - (enemies[target_slot].base_defense +
									enemies[target_slot].bonusDefense + (int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense))));
							}
							else
							{
								// Neutral case: the enemy's defense total has no equipment or
								// support share.
								damage = (int)(charge_scale * (attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack + 
									(int)(players[source_slot].base_attack * (players[source_slot].portionAttack + players[source_slot].supportAttack)) - (enemies[target_slot].base_defense + enemies[target_slot].bonusDefense +
									(int)(enemies[target_slot].base_defense * enemies[target_slot].portionDefense))));
							}
							// The enemy side has no getResistance call, because the element
							// multiplier above takes its place.
							damage = RandomizeDamage(damage);
                            if (damage < 0)
							{
                                damage = 0;
							}
							enemies[target_slot].hp -= damage;
						}
						// If this is healing. The spell won't have an elemental component so no need to factor that in.
						if (usage == 1)
						{
							// Enemy healing also ignores defense and is not floored at 0 before
							// being added.
							damage = (int)(charge_scale * (attack_bonus + players[source_slot].base_attack + players[source_slot].weapon.stat_bonus + players[source_slot].bonusAttack +
								(int)(players[source_slot].base_attack * (players[source_slot].portionAttack + players[source_slot].supportAttack))));
                            damage = RandomizeDamage(damage);
							enemies[target_slot].hp += damage;
						}
						// Enemy hp caps at plain max_hp, with no support share.
						if (enemies[target_slot].hp > enemies[target_slot].max_hp)
						{
							enemies[target_slot].hp = enemies[target_slot].max_hp;
						}
						if (enemies[target_slot].hp <= 0)
						{
							enemies[target_slot].hp = 0;
							enemies[target_slot].bad_status = "KO";
						}
						else
						{ 
							// Enemies get no isImmune check and use resistance without any support
							// share.
							InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses, charge);
						}
					}
					else
					{ 
						InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses, charge);
					}
					CureStatus(status_cure, ref enemies[target_slot].statuses);
				}
			}
			// The magick path uses s_attack, ring and bonusSattack on the source, and s_defense,
			// necklace and bonusSdefense on the target.
			if (isMagick == true)
			{
				// Player side
				if (side_choice == 1)
				{				
					// Excluding support techs because they don't add to applied_attack
					if (attack_bonus != 0)
					{
						// If this is offensive
						if (usage == 0)
						{
                            // Unlike the physical player-side path, there is no getResistance
                            // factor here. The target's defense share uses portionSdefense alone.
                            damage = (int)(charge_scale * (attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + 
                                (int)(players[source_slot].s_attack*(players[source_slot].portionSattack + players[source_slot].supportSattack)) -
                                (players[target_slot].s_defense + players[target_slot].necklace.stat_bonus + players[target_slot].bonusSdefense +
                                (int)(players[target_slot].s_defense * players[target_slot].portionSdefense))));
                            damage = RandomizeDamage(damage);
                            if (damage < 0)
							{
                                damage = 0;
							}
                            players[target_slot].hp -= damage;
						}
						
						// If this is healing
						if (usage == 1)
						{
                            damage = (int)(charge_scale * (attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack
                           + (int)(players[source_slot].s_attack * (players[source_slot].portionSattack + players[source_slot].supportSattack))));
                            damage = RandomizeDamage(damage);
                            players[target_slot].hp += damage;
						}
						if (players[target_slot].hp > players[target_slot].max_hp + players[target_slot].max_hp * players[target_slot].supportHp)
						{
							players[target_slot].hp = players[target_slot].max_hp + (int)(players[target_slot].max_hp * players[target_slot].supportHp);
						}
						if (players[target_slot].hp <= 0)
						{
							players[target_slot].hp = 0;
							players[target_slot].bad_status = "KO";
						}
						else if (isImmune(status, players[target_slot]) == false)
						{
                            // Same status rule as the physical path: a KO target gets no status,
                            // and immune targets are skipped.
                            InflictStatus(players[target_slot].resistance + (int)(players[target_slot].resistance * players[target_slot].supportResistance), status, ref players[target_slot].statuses, charge);
						}
					}
					else if (isImmune(status, players[target_slot]) == false)
					{
						InflictStatus(players[target_slot].resistance + (int)(players[target_slot].resistance * players[target_slot].supportResistance), status, ref players[target_slot].statuses, charge);
					}
					CureStatus(status_cure, ref players[target_slot].statuses);
				}
				
				// Enemy side
				if (side_choice == 0)
				{				
					// Excluding support techs because they don't add to applied_attack
					if (attack_bonus != 0)
					{
						// If this is offensive
						if (usage == 0)
						{
							if (fire == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + 
									(int)(players[source_slot].s_attack * (players[source_slot].portionSattack + players[source_slot].supportSattack))) * enemies[target_slot].fire) - 
									(enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense))));
							}
							else if (water == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + 
									(int)(players[source_slot].s_attack * (players[source_slot].portionSattack + players[source_slot].supportSattack))) * enemies[target_slot].water) - 
									(enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense))));
							}
							else if (wind == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + 
									(int)(players[source_slot].s_attack * (players[source_slot].portionSattack + players[source_slot].supportSattack))) * enemies[target_slot].wind) - 
									(enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense))));
							}
							else if (earth == true)
							{
								damage = (int)(charge_scale * ((int)((attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + 
									(int)(players[source_slot].s_attack * (players[source_slot].portionSattack + players[source_slot].supportSattack))) * enemies[target_slot].earth) - 
									(enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense + (int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense))));
							}
							// Typically, magick can't exploit biology.
							else 
							{
								// With no element flag set, this neutral formula applies.
								damage = (int)(charge_scale * (attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack + 
									(int)(players[source_slot].s_attack * (players[source_slot].portionSattack + players[source_slot].supportSattack)) - (enemies[target_slot].s_defense + enemies[target_slot].bonusSdefense +
									(int)(enemies[target_slot].s_defense * enemies[target_slot].portionSdefense))));
							}
							damage = RandomizeDamage(damage);
                            if (damage < 0)
							{
                                damage = 0;
							}
							enemies[target_slot].hp -= damage;
						}
						// If this is healing
						if (usage == 1)
						{
							damage = (int)(charge_scale * (attack_bonus + players[source_slot].s_attack + players[source_slot].ring.stat_bonus + players[source_slot].bonusSattack +
								(int)(players[source_slot].s_attack * (players[source_slot].portionSattack + players[source_slot].supportSattack))));
                            damage = RandomizeDamage(damage);
							enemies[target_slot].hp += damage;
						}
						// Same enemy cap and KO handling as the physical path.
						if (enemies[target_slot].hp > enemies[target_slot].max_hp)
						{
							enemies[target_slot].hp = enemies[target_slot].max_hp;
						}
						if (enemies[target_slot].hp <= 0)
						{
							enemies[target_slot].hp = 0;
							enemies[target_slot].bad_status = "KO";
						}
						else
						{ 
							InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses, charge);
						}
					}
					else
					{ 
						InflictStatus(enemies[target_slot].resistance, status, ref enemies[target_slot].statuses, charge);
					}
					CureStatus(status_cure, ref enemies[target_slot].statuses);
				}
			}
			
			// Returns the last computed amount, after randomizing and, for attacks, after flooring
			// at 0. It can differ from the hp actually changed when hp was capped or floored.
			// Support techs return 0.
			return damage;
		}

        /// <summary>
        /// Use spends nothing itself, so this method is called alongside it. It plays the sound,
        /// grants experience, then spends the cost. No balance check is made here before deducting.
        /// </summary>
        public void ConsumeCost(List<Player> players, int source_slot, Sound sound)
        {
            sound.PlaySfx(attack_sound);

            // current_xp is never reset, so thresholds are cumulative. For example, with needed_xp
            // 100 and xp_per_use 10, the first level-up comes on the 10th use and the next, at
            // 200, on the 20th. At most one level is gained per call, and none once level reaches
            // 5.
            current_xp += xp_per_use;
            if (level < 5 && current_xp >= needed_xp)
            {
                level += 1;
                needed_xp *= 2;
                attack_bonus += power_increase;
            }

            // Both pools are charged the same sp_consumption amount: mp for normal techs and sp
            // for ultimates.
            if (isUltimate == false)
            {
                players[source_slot].mp -= sp_consumption;
            }
            if (isUltimate == true)
            {
                players[source_slot].sp -= sp_consumption;
            }
        }

        /// <summary>
        /// Renders each mesh with its absolute bone transform, then a rotation about X by rot.X,
        /// then translation to position. It uses the camera's battle view and projection matrices.
        /// Every mesh effect must be a BasicEffect, because the foreach casts each effect to that
        /// type.
        /// </summary>
        public void Draw(Camera camera, Vector3 position, Vector3 lookat_pos, Vector3 camera_pos)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationX(rot.X) * Matrix.CreateTranslation(position);
                    effect.View = camera.battleViewMatrix;
                    effect.Projection = camera.projectionMatrix;
                    // current_tex replaces the model's own texture on every effect.
                    effect.Texture = current_tex;
                }
                mesh.Draw();
            }
        }
    }
}
