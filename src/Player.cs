/*
 * Models one party member. It loads the member's stats, equipment, sounds and asset paths from a
 * tab-separated database line. Each frame, Update drives field movement, camera steering, jumping,
 * NPC event triggering and random-encounter rolls. UpdateSceneMove and UpdateCamera take over
 * while a scene phase scripts the player's walk or the camera, and they set scene.done_moving when
 * their step finishes. All of these share position, velocity, fallSpeed, rotation and the
 * animation handles, while Attack, LevelUp, LearnTech and UpdateStats cover battle damage, growth
 * and the summing of status and support bonuses.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace StarCrossII
{
    /// <summary>
    /// Derives from TEA.Sprite. This class reads and writes that base type's fields, such as hp,
    /// timer, pos, animations and the bonus, portion and support totals, without declaring them
    /// here.
    /// </summary>
    public class Player : TEA.Sprite
    {
        public string[] equipment_name = new string[4];
        /// <summary>
        /// Accumulated facing. Update multiplies in each frame's steering delta and uses the result
        /// to turn WASD input into world directions. Draw uses it to orient the model.
        /// </summary>
        public Quaternion rotation;
        /// <summary>
        /// Per-frame rotation delta in radians, zeroed at the top of Update. Only its Y component
        /// is changed there, by plus or minus 0.025 per frame of steering.
        /// </summary>
        public Vector3 cameraRot;
        public int cameraHeight;
        public int cameraClose;
        /// <summary>
        /// Vertical speed added to pos.Y each frame. A jump sets it to 3, map.gravity reduces it
        /// and it is floored at -4. It returns to exactly 0 only on landing, so the fallSpeed == 0
        /// tests in Update mean the player touched ground on the previous frame.
        /// </summary>
        public float fallSpeed;
        public List<string> magickStrings = new List<string>();
        public List<string> techStrings = new List<string>();
        public int level;
        public int current_experience;
        /// <summary>
        /// Copy of the first needed_experience read from the database; LevelUp scales each
        /// threshold increase from this value.
        /// </summary>
        public int base_experience;
        /// <summary>
        /// Experience threshold; LevelUp raises it by base_experience * (new level - 1) * 1.25 on
        /// each level gained.
        /// </summary>
        public int needed_experience;
        public int defend;
        public string[] savedStatuses;
        public TEA.Equip weapon;
        public TEA.Equip armor;
        public TEA.Equip ring;
        public TEA.Equip necklace;
        public int wall;
        public float move_speed;
        /// <summary>
        /// Velocity added per frame for each held direction key, before the damping at the end of
        /// Update.
        /// </summary>
        public float accel;
        /// <summary>
        /// World-space velocity carried across frames. Keys add to it, pos adds it every frame, and
        /// it decays by 2% per frame plus a further cut when over the speed limit.
        /// </summary>
        public Vector3 velocity;
        /// <summary>
        /// Source of the encounter_bingo rolls made while walking on maps with enemies.
        /// </summary>
        public Random random_encounter = new Random();
        public int move_delay;
        public int battle_timer = 200;
        public string attack_sound;
        public string[] battleBeginSounds;
        public string[] offenseSounds;
        public string[] defenseSounds;
        /// <summary>
        /// Set to true by LevelUp; this class never clears it.
        /// </summary>
        public bool level_up;
        public string figure_shot_path;
        public Texture2D figure_shot;
        public string skillName;
        public int step = 200;
        public Rectangle action;
        /// <summary>
        /// Larger box, 40 wide and 20 tall, used to find NPCs in reach. It is rebuilt near the end
        /// of Update, so the NPC check within a frame uses the box from the previous frame.
        /// </summary>
        public BoundingBox box_event;
        /// <summary>
        /// Roll from 0 to 99 stored by Update; this class only writes it.
        /// </summary>
        public int encounter_bingo;
        /// <summary>
        /// Steering angle in radians. It is handed to GetProperAnimation during scripted walks and
        /// overwritten by RotateCamera phases.
        /// </summary>
        public float camera_angle;
        /// <summary>
        /// Toggled by RightControl or gamepad B. While it is on, sp drains and it changes which NPC
        /// events start and whether encounter rolls happen for one character.
        /// </summary>
        public bool specialOn;
        /// <summary>
        /// Milliseconds until the next sp tick while specialOn; restarted at 3000 after each tick.
        /// </summary>
        public int specialTimer;

        /// <summary>
        /// Builds the animation table, then reads Database/Player.txt line by line until the first
        /// tab-separated field equals handle. That line must exist: once the file runs out,
        /// ReadLine returns null and the Split call throws.
        /// </summary>
        public Player(string handle, List<Player> players)
            : base()
        {
            rotation = Quaternion.Identity;
            pos = Vector3.Zero;
            // Each sheet cell is 32 pixels times this scale, which is 128, so every Vector2 below
            // is a multiple of 128.
            int scale = 4;
            this.aspect_ratio = Main.aspect_ratio;

            // The four Face entries share the first column, one row per direction: South at 0,
            // East at 128, North at 256 and West at 384. The Walk entries reuse these rows with
            // the boolean set to true and a last argument of 3. The Jump entries start one cell,
            // 128, to the right.
            this.animations.Add("Face_South", new TEA.Animation(
                "South",
                false,
                120,
                new Vector2(0, 0),
                new Vector2(32 * scale, 32 * scale),
                0));

            this.animations.Add("Face_East", new TEA.Animation(
                "East",
                false,
                120,
                new Vector2(0, 32 * scale),
                new Vector2(32 * scale, 32 * scale),
                0));

            this.animations.Add("Face_North", new TEA.Animation(
                "North",
                false,
                120,
                new Vector2(0, 32 * scale * 2),
                new Vector2(32 * scale, 32 * scale),
                0));

            this.animations.Add("Face_West", new TEA.Animation(
                "West",
                false,
                120,
                new Vector2(0, 32 * scale * 3),
                new Vector2(32 * scale, 32 * scale),
                0));

            this.animations.Add("Walk_South", new TEA.Animation(
                "South",
                true,
                120,
                new Vector2(0, 0),
                new Vector2(32 * scale, 32 * scale),
                3));

            this.animations.Add("Walk_East", new TEA.Animation(
                "East",
                true,
                120,
                new Vector2(0, 32 * scale),
                new Vector2(32 * scale, 32 * scale),
                3));

            this.animations.Add("Walk_North", new TEA.Animation(
                "North",
                true,
                120,
                new Vector2(0, 32 * scale * 2),
                new Vector2(32 * scale, 32 * scale),
                3));

            this.animations.Add("Walk_West", new TEA.Animation(
                "West",
                true,
                120,
                new Vector2(0, 32 * scale * 3),
                new Vector2(32 * scale, 32 * scale),
                3));

            this.animations.Add("Jump_South", new TEA.Animation(
                "South",
                false,
                120,
                new Vector2(32*scale, 0),
                new Vector2(32 * scale, 32 * scale),
                0));

            this.animations.Add("Jump_East", new TEA.Animation(
                "East",
                false,
                120,
                new Vector2(32 * scale, 32 * scale),
                new Vector2(32 * scale, 32 * scale),
                0));

            this.animations.Add("Jump_North", new TEA.Animation(
                "North",
                false,
                120,
                new Vector2(32 * scale, 32 * scale * 2),
                new Vector2(32 * scale, 32 * scale),
                0));

            this.animations.Add("Jump_West", new TEA.Animation(
                "West",
                false,
                120,
                new Vector2(32 * scale, 32 * scale * 3),
                new Vector2(32 * scale, 32 * scale),
                0));

            // Battle entries are two cells wide, 256 by 128, and start from row 4 down. Helped
            // uses the same values as Ready except its key and name string. Hit and KO sit at x =
            // 512 in rows 0 and 1.
            this.animations.Add("Ready", new TEA.Animation(
                "Ready",
                true,
                240,
                new Vector2(0, 32 * scale * 4),
                new Vector2(32 * scale * 2, 32 * scale),
                1));

            this.animations.Add("Fight", new TEA.Animation(
                "Fight",
                false,
                60,
                new Vector2(0, 32 * scale * 5),
                new Vector2(32 * scale * 2, 32 * scale),
                1));

            this.animations.Add("Magick", new TEA.Animation(
                "Magick",
                true,
                100,
                new Vector2(0, 32 * scale * 6),
                new Vector2(32 * scale * 2, 32 * scale),
                1));

            this.animations.Add("Tech", new TEA.Animation(
                "Tech",
                true,
                100,
                new Vector2(0, 32 * scale * 7),
                new Vector2(32 * scale * 2, 32 * scale),
                1));

            this.animations.Add("Hit", new TEA.Animation(
                "Hit",
                true,
                60,
                new Vector2(32 * scale * 4, 0),
                new Vector2(32 * scale * 2, 32 * scale),
                1));

            this.animations.Add("Helped", new TEA.Animation(
                "Helped",
                true,
                240,
                new Vector2(0, 32 * scale * 4),
                new Vector2(32 * scale * 2, 32 * scale),
                1));

            this.animations.Add("KO", new TEA.Animation(
                "KO",
                false,
                30,
                new Vector2(32 * scale * 4, 32 * scale),
                new Vector2(32 * scale * 2, 32 * scale),
                1));

            // Defaults; the database values read below overwrite both move_speed and
            // movement_speed.
            this.move_speed = 2;
            // Records how many players were in the list when this one was built.
            this.party_slot = players.Count;
            this.movement_speed = 2;
            // Both handles start facing south, so the first Update finds a valid animation key.
            this.animation_handle = "Face_South";
            this.last_direction = "Face_South";
            this.defend = 1;

            System.IO.StreamReader reader = new System.IO.StreamReader("Database/Player.txt");

            // Columns: 0 name; 1 to 4 hp, max hp, mp, max mp; 5 to 9 attack, defense, s_attack,
            // s_defense, resistance; 10 speed; 11 to 13 level and experience; 14 walk animation
            // path; 16 and 17 figure and model paths; 18 to 21 strings passed to TEA.Equip; 22
            // skill name; 23 attack_sound; 24 to 26 '#'-separated sound lists. Column 15 is not
            // read here.
            string[] word = reader.ReadLine().Split('\t');

            while (word[0] != handle)
                word = reader.ReadLine().Split('\t');


            this.name = word[0];
            // Every number is parsed with the invariant culture, so decimals in the file must use
            // a dot whatever the machine's locale.
            this.hp = int.Parse(word[1], System.Globalization.CultureInfo.InvariantCulture);
            this.max_hp = int.Parse(word[2], System.Globalization.CultureInfo.InvariantCulture);
            this.mp = int.Parse(word[3], System.Globalization.CultureInfo.InvariantCulture);
            this.max_mp = int.Parse(word[4], System.Globalization.CultureInfo.InvariantCulture);
            // sp does not come from the file: every player starts at 25 out of 100.
            this.max_sp = 100;
            this.sp = 25;
            this.base_attack = int.Parse(word[5], System.Globalization.CultureInfo.InvariantCulture);
            this.base_defense = int.Parse(word[6], System.Globalization.CultureInfo.InvariantCulture);
            this.s_attack = int.Parse(word[7], System.Globalization.CultureInfo.InvariantCulture);
            this.s_defense = int.Parse(word[8], System.Globalization.CultureInfo.InvariantCulture);
            this.resistance = int.Parse(word[9], System.Globalization.CultureInfo.InvariantCulture);
            this.move_speed = float.Parse(word[10], System.Globalization.CultureInfo.InvariantCulture);
            // The same column feeds both speeds. move_speed keeps the fraction while the cast
            // truncates movement_speed, so 2.5 gives 2.5 and 2.
            this.movement_speed = (int)float.Parse(word[10], System.Globalization.CultureInfo.InvariantCulture);
            this.level = int.Parse(word[11], System.Globalization.CultureInfo.InvariantCulture);
            this.current_experience = int.Parse(word[12], System.Globalization.CultureInfo.InvariantCulture);
            this.needed_experience = int.Parse(word[13], System.Globalization.CultureInfo.InvariantCulture);
            this.base_experience = this.needed_experience;
            this.animation_path_walk = word[14];
            this.figure_shot_path = word[16];
            this.model_path = word[17];
            this.weapon = new TEA.Equip(word[18]);
            this.armor = new TEA.Equip(word[19]);
            this.ring = new TEA.Equip(word[20]);
            this.necklace = new TEA.Equip(word[21]);
            this.skillName = word[22];
            this.attack_sound = word[23];
            // Split('#') yields one entry per sound name; a field with no '#' gives a one-element
            // array.
            this.battleBeginSounds = word[24].Split('#');
            this.offenseSounds = word[25].Split('#');
            this.defenseSounds = word[26].Split('#');

            this.rot.X = -0.2f;
            
            reader.Close();

            // accel is the velocity step per held key, and specialTimer is the first 3000 ms sp
            // tick.
            this.accel = 0.25f;
            this.specialTimer = 3000;
            // AP is half the level, rounded down by integer division: level 7 gives 3.
            this.max_ap = this.level / 2;
            this.ap = this.max_ap;
        }

        

        /// <summary>
        /// Runs one field frame in this order: input, timers, movement, steering, jump, special
        /// toggle, NPC events, gravity and terrain, map bounds, animation, structure collision,
        /// then speed damping. scene is passed by ref so that an NPC event can replace the caller's
        /// scene.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, TEA.Map map, ref TEA.Scene scene)
        {
            KeyboardState kb_state = Keyboard.GetState();
            GamePadState gamepad_state = GamePad.GetState(pIndex);

            // timer is a shared cooldown in milliseconds, clamped at 0. Encounter rolls, the
            // special toggle and NPC events all wait for it to reach 0.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
                timer = 0;

            if (specialOn)
            {
                // While specialOn, each 3000 ms tick spends one sp. At a tick with sp already at
                // 0, the mode turns off. From the starting 25 sp that is 25 ticks plus one, about
                // 78 seconds.
                specialTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (specialTimer <= 0)
                    specialTimer = 0;
                if (specialTimer == 0)
                {
                    if (this.sp > 0)
                        this.sp--;
                    else
                        specialOn = false;
                    specialTimer = 3000;
                }
            }

            // Zeroing first means cameraRot holds only this frame's steering, so rotation changes
            // only while a steering key is held.
            cameraRot = Vector3.Zero;

            // A zero fallSpeed means the player has landed, so a Jump_ facing left over from the
            // jump reverts to the matching Face_ handle.
            if (this.fallSpeed == 0)
                last_direction = last_direction.Replace("Jump", "Face");

            // Each direction adds accel along the rotated Z or X axis, so movement follows the
            // camera. W subtracts the rotated +Z, which makes forward the rotated -Z. Walk
            // animations change only on the ground, so a key pressed mid-air keeps the jump pose.
            // Opposite keys cancel in velocity, and the later check sets the animation.
            if (kb_state.IsKeyDown(Keys.W) ||
                gamepad_state.ThumbSticks.Left.Y > 0.5f)
            {
                if (fallSpeed == 0)
                {
                    animation_handle = "Walk_North";
                    last_direction = "Face_North";
                }
                velocity -= Vector3.Transform(new Vector3(0, 0, 1) * accel, Matrix.CreateFromQuaternion(rotation));
            }

            if (kb_state.IsKeyDown(Keys.S) ||
                gamepad_state.ThumbSticks.Left.Y < -0.5f)
            {
                if (fallSpeed == 0)
                {
                    animation_handle = "Walk_South";
                    last_direction = "Face_South";
                }
                velocity += Vector3.Transform(new Vector3(0, 0, 1) * accel, Matrix.CreateFromQuaternion(rotation));
            }

            if (kb_state.IsKeyDown(Keys.A) ||
                gamepad_state.ThumbSticks.Left.X < -0.5f)
            {
                if (fallSpeed == 0)
                {
                    animation_handle = "Walk_West";
                    last_direction = "Face_West";
                }
                velocity -= Vector3.Transform(new Vector3(1, 0, 0) * accel, Matrix.CreateFromQuaternion(rotation));
            }

            if (kb_state.IsKeyDown(Keys.D) ||
                gamepad_state.ThumbSticks.Left.X > 0.5f)
            {
                if (fallSpeed == 0)
                {
                    animation_handle = "Walk_East";
                    last_direction = "Face_East";
                }
                velocity += Vector3.Transform(new Vector3(1, 0, 0) * accel, Matrix.CreateFromQuaternion(rotation));
            }

            // Velocity is applied before gravity, terrain, bounds and structures, which then
            // correct pos within the same frame.
            pos += velocity;

            // While any direction is held, timer is decremented a second time this frame, so
            // walking counts down at twice the idle rate.
            if (kb_state.IsKeyDown(Keys.W) ||
                gamepad_state.ThumbSticks.Left.Y > 0.5f ||
                kb_state.IsKeyDown(Keys.S) ||
                gamepad_state.ThumbSticks.Left.Y < -0.5f ||
                kb_state.IsKeyDown(Keys.A) ||
                gamepad_state.ThumbSticks.Left.X < -0.5f ||
                kb_state.IsKeyDown(Keys.D) ||
                gamepad_state.ThumbSticks.Left.X > 0.5f)
            {
                timer -= gametime.ElapsedGameTime.Milliseconds;

                if (timer <= 0)
                    timer = 0;

                // On enemy maps, each time the countdown reaches 0, a roll from 0 to 99 goes into
                // encounter_bingo and the countdown restarts at 200 ms. The roll is skipped while
                // specialOn for one particular character name.
                if (map.contains_enemies)
                    if (timer == 0)
                    {
                        if (!specialOn || name != "Filga Loyen")
                            encounter_bingo = random_encounter.Next(100);
                        timer = 200;
                    }
            }

            // rotation steering
            if (kb_state.IsKeyDown(Keys.Right) ||
                gamepad_state.ThumbSticks.Right.X > 0.5f ||
                gamepad_state.IsButtonDown(Buttons.RightShoulder))
            {
                // Steps 0.025 radians per frame. The axis used below is (0,-1,0), so a positive
                // value turns opposite to a positive angle about +Y.
                cameraRot.Y += 0.025f;

                camera_angle += 0.025f;
                // Keeps camera_angle under 6.28 when turning this way; for example, 6.29 becomes
                // 0.01.
                if (camera_angle > 6.28f)
                    camera_angle -= 6.28f;

            }

            if (kb_state.IsKeyDown(Keys.Left) ||
                gamepad_state.ThumbSticks.Right.X < -0.5f ||
                gamepad_state.IsButtonDown(Buttons.LeftShoulder))
            {
                cameraRot.Y -= 0.025f;

                camera_angle -= 0.025f;
            }
            

            // jumping
            if (kb_state.IsKeyDown(Keys.Space) ||
                gamepad_state.IsButtonDown(Buttons.A))
            {

                // A jump starts only from the ground, with upward speed 3. Replacing both Walk and
                // Face with Jump turns either a walking or a standing handle into the matching
                // Jump_ handle. Storing it in last_direction holds that pose until landing.
                if (fallSpeed == 0)
                {
                    fallSpeed = 3;

                    animation_handle = animation_handle.Replace("Walk", "Jump");
                    animation_handle = animation_handle.Replace("Face", "Jump");

                    this.last_direction = animation_handle;
                }
            }

             // One press toggles the special mode. The first branch sets timer to 300, so the
             // second test fails in the same frame. The 300 ms cooldown then keeps a held button
             // from flipping the mode straight back.
             if (kb_state.IsKeyDown(Keys.RightControl) ||
                gamepad_state.IsButtonDown(Buttons.B))
             {

                 if (timer == 0 && !specialOn)
                 {
                     specialOn = true;
                     timer = 300;
                 }
                 if (timer == 0 && specialOn)
                 {
                     specialOn = false;
                     timer = 300;
                 }
             }

            // NPC events are checked only when no scene is running and both cooldowns are 0. An
            // NPC qualifies if it is visible, its collision box touches box_event, and Enter,
            // gamepad Y or its activate_on_intersect flag is true. The guard is tested once before
            // the loop, so if several NPCs qualify in one frame, each builds a scene and the last
            // one in map.npcs remains.
            if (timer == 0 && !scene.on && scene.timer == 0)
                foreach (TEA.Npc npc in map.npcs)
                    if (npc.is_hidden == false)
                        if (box_event.Intersects(npc.box_collision))
                            if (kb_state.IsKeyDown(Keys.Enter) ||
                                gamepad_state.Buttons.Y == ButtonState.Pressed ||
                                npc.activate_on_intersect)
                            {
                                // A null or empty entry at the NPC's current event_group starts
                                // nothing.
                                if (npc.event_array[npc.event_group] != "" && npc.event_array[npc.event_group] != null)
                                {
                                    // With special mode off, radar types 4, 6 and 7 are skipped.
                                    // With it on, types 0 to 3 always start, and each of types 4
                                    // to 7 starts only for the one character name paired with it
                                    // below. The guard above requires scene.timer == 0, so the 300
                                    // set here holds off further events while it is non-zero.
                                    if (specialOn == false)
                                        if (npc.radarType != 4 &&
                                            npc.radarType != 6 &&
                                            npc.radarType != 7)
                                        {
                                            scene = new TEA.Scene(npc.event_array[npc.event_group]);
                                            scene.timer = 300;
                                        }
                                    if (specialOn)
                                    {
                                        if (name == "Royce Kiegan" &&
                                            npc.radarType == 4)
                                        {
                                            scene = new TEA.Scene(npc.event_array[npc.event_group]);
                                            scene.timer = 300;
                                        }
                                        if (name == "Higan Loyen" &&
                                            npc.radarType == 5)
                                        {
                                            scene = new TEA.Scene(npc.event_array[npc.event_group]);
                                            scene.timer = 300;
                                        }
                                        if (name == "Vance Richtford" &&
                                            npc.radarType == 6)
                                        {
                                            scene = new TEA.Scene(npc.event_array[npc.event_group]);
                                            scene.timer = 300;
                                        }
                                        if (name == "Raya Richtford" &&
                                            npc.radarType == 7)
                                        {
                                            scene = new TEA.Scene(npc.event_array[npc.event_group]);
                                            scene.timer = 300;
                                        }

                                        if (npc.radarType == 0 ||npc.radarType == 1 ||npc.radarType == 2 ||npc.radarType == 3 )
                                        {
                                            scene = new TEA.Scene(npc.event_array[npc.event_group]);
                                            scene.timer = 300;
                                        }

                                    }

                                }
                            }

            // Combines this frame's deltas into one quaternion. Because Update zeroes cameraRot
            // and changes only Y, this reduces to a turn about (0,-1,0).
            Quaternion additionalRot =
                Quaternion.CreateFromAxisAngle(
                        new Vector3(0, 0, -1),
                        cameraRot.Z) *
                Quaternion.CreateFromAxisAngle(
                        new Vector3(1, 0, 0),
                        cameraRot.X) *
                Quaternion.CreateFromAxisAngle(
                        new Vector3(0, -1, 0),
                        cameraRot.Y);

            // Accumulated every frame, so holding a steering key keeps turning the player and the
            // movement axes together.
            rotation *= additionalRot;

            // apply gravity
            fallSpeed -= map.gravity;
            // Terminal speed: gravity never drops the player more than 4 units per frame.
            if (fallSpeed <= -4)
                fallSpeed = -4;
            pos.Y += fallSpeed;

            // Only positions over the heightmap are tested. A player below terrain height plus
            // terrainBumpiness snaps up onto it and lands, which is what later makes fallSpeed ==
            // 0.
            if (map.height_info.IsOnHeightmap(pos) &&
                pos.Y < map.terrainBumpiness + map.height_info.GetHeight(new Vector3(pos.X, 0, pos.Z)))
            {
                pos.Y = map.terrainBumpiness + map.height_info.GetHeight(new Vector3(pos.X, 0, pos.Z));
                fallSpeed = 0;
            }

            #region boundary control
            // Keeps a 16-unit margin on X and Z, so on a map 1024 wide X stays between 16 and
            // 1008. Y is not clamped.
            if (pos.X < 16) pos.X = 16;
            if (pos.Z < 16) pos.Z = 16;

            if (pos.X > map.size.X - 16) pos.X = map.size.X - 16;
            if (pos.Z > map.size.Z - 16) pos.Z = map.size.Z - 16;
            #endregion

            // The frame comes from the handle chosen by this frame's input, and the texture is
            // swapped only when it differs.
            animation_frame = animations[animation_handle].Update(gametime);

            if (current_tex != animations[animation_handle].textures[animation_frame])
                current_tex = animations[animation_handle].textures[animation_frame];

            // Falling back to last_direction makes the next frame default to the standing or jump
            // pose. A direction key has to set a Walk handle again each frame for walking to
            // animate.
            animation_handle = this.last_direction;

            // collision boxes
            box_collision = new BoundingBox(pos - new Vector3(8, 0, 8), pos + new Vector3(8, 16, 8)); 
            // The collision box spans 16 by 16 by 16 from the feet up, and the event box 40 by 20
            // by 40. Both are built from the position after terrain and bounds have been applied.
            box_event = new BoundingBox(pos - new Vector3(20, 0, 20), pos + new Vector3(20, 20, 20));

            // For each structure touched, the player stands on it if the feet are higher than 10
            // units below its top. Otherwise the player is pushed out along Z when overlapping in
            // X, and along X when overlapping in Z. box_collision is not rebuilt after a push, so
            // later structures test the box from before it.
            foreach (TEA.Structure structure in map.structures)
                if (structure.box.Intersects(box_collision))
                {
                    if (pos.Y > structure.box.Max.Y - 10)
                    {
                        pos.Y = structure.box.Max.Y;
                        fallSpeed = 0;
                    }
                    else
                    {
                        if (box_collision.Max.X > structure.box.Min.X &&
                            box_collision.Min.X < structure.box.Max.X)
                        {
                            // The push is the size of this frame's velocity component, away from
                            // the structure. For example, pos.Z 95 against a box starting at Z
                            // 100, with velocity.Z 1.5, moves to 93.5. Nothing is pushed on an
                            // axis where pos lies within the structure's range.
                            if (pos.Z < structure.box.Min.Z)
                                pos.Z -= Math.Abs(velocity.Z);
                            if (pos.Z > structure.box.Max.Z)
                                pos.Z += Math.Abs(velocity.Z);
                        }
                        if (box_collision.Max.Z > structure.box.Min.Z &&
                            box_collision.Min.Z < structure.box.Max.Z)
                        {
                            if (pos.X < structure.box.Min.X)
                                pos.X -= Math.Abs(velocity.X);
                            if (pos.X > structure.box.Max.X)
                                pos.X += Math.Abs(velocity.X);
                        }
                    }
                }

            // Damping removes 2% of velocity every frame. If speed still exceeds movement_speed,
            // plus 3 for one character name while specialOn, it is cut a further 10%. For example,
            // speed 2.5 with a limit of 2 becomes 2.45, then 2.205.
            velocity *= .98f;
            float speed = Vector3.Distance(velocity, Vector3.Zero);
            if (specialOn && this.name == "Kayla Vault")
            {
                if (speed > movement_speed + 3)
                {
                    velocity *= 0.9f;
                    return;
                }
            }
            else    
                if (speed > movement_speed)
                {
                    velocity *= 0.9f;
                    return;
                }
        }

        /// <summary>
        /// Walks the player along a scripted path while the current scene phase is MovePlayer.
        /// text_2[phase] is read as a string of N, W, E and S letters. Each letter moves 32 units
        /// along the world axes, not the camera's, in steps of movement_speed. movement_slot and
        /// movement_interval carry progress between calls, and the animation advances on every
        /// call, scripted or not.
        /// </summary>
        public void UpdateSceneMove(
            GameTime gametime,
            ref TEA.Scene scene)
        {
            if (scene.on && scene.header[scene.phase] == "MovePlayer")
            {
                velocity = Vector3.Zero; // the scene walks the player, who stands when it ends
                // With movement_speed 2, one letter takes 16 calls, so "NNE" takes 48. With 3,
                // eleven steps cover 33 units, since the check below is >= 32. A letter other than
                // N, W, E or S adds nothing to movement_interval, so that slot is not passed.
                if (this.movement_interval < 32)
                {
                    if (scene.text_2[scene.phase][movement_slot] == 'N')
                    {
                        pos.Z -= movement_speed;
                        movement_interval += movement_speed;
                        // GetProperAnimation gets the world direction's handle together with
                        // camera_angle, and its results become both the walking and the standing
                        // handle.
                        animation_handle = this.GetProperAnimation("Walk_North", this.camera_angle);
                        last_direction = this.GetProperAnimation("Face_North", this.camera_angle);
                    }
                    if (scene.text_2[scene.phase][movement_slot] == 'W')
                    {
                        pos.X -= movement_speed;
                        movement_interval += movement_speed;
                        animation_handle = this.GetProperAnimation("Walk_West", this.camera_angle);
                        last_direction = this.GetProperAnimation("Face_West", this.camera_angle);
                    }
                    if (scene.text_2[scene.phase][movement_slot] == 'E')
                    {
                        pos.X += movement_speed;
                        movement_interval += movement_speed;
                        animation_handle = this.GetProperAnimation("Walk_East", this.camera_angle);
                        last_direction = this.GetProperAnimation("Face_East", this.camera_angle);
                    }
                    if (scene.text_2[scene.phase][movement_slot] == 'S')
                    {
                        pos.Z += movement_speed;
                        movement_interval += movement_speed;
                        animation_handle = this.GetProperAnimation("Walk_South", this.camera_angle);
                        last_direction = this.GetProperAnimation("Face_South", this.camera_angle);
                    }
                }
                // A finished letter resets the interval and moves to the next slot. After the last
                // letter, the slot wraps to 0 and done_moving tells the scene the walk is over.
                if (this.movement_interval >= 32)
                {
                    movement_interval += movement_speed;

                    movement_interval = 0;
                    movement_slot++;
                    if (movement_slot > scene.text_2[scene.phase].Length - 1)
                    {
                        movement_slot = 0;
                        scene.done_moving = true;
                    }
                }
            }

            // As in Update, the frame is taken from animation_handle, and the handle then falls
            // back to last_direction.
            animation_frame = animations[animation_handle].Update(gametime);

            if (current_tex != animations[animation_handle].textures[animation_frame])
                current_tex = animations[animation_handle].textures[animation_frame];

            animation_handle = this.last_direction;
        }

        /// <summary>
        /// Handles two scripted camera phases. RotateCamera eases rotation toward a fixed angle
        /// about (0,-1,0), and MoveCamera eases camera.pos toward an offset from the player. Each
        /// sets scene.done_moving once close enough; until then the caller must keep calling it.
        /// </summary>
        public void UpdateCamera(
            TEA.Scene scene,
            ArcLancer.Camera camera)
        {
            if (scene.on && scene.header[scene.phase] == "RotateCamera")
            {
                // text_1 must hold integer text for int.Parse under the current culture, so "2"
                // works and "1.5" throws. The value is used as an angle in radians and also stored
                // in camera_angle.
                float angle = int.Parse(scene.text_1[scene.phase]);

                this.camera_angle = angle;

                // A lerp factor of 0.05 covers 5% of the remaining way per call, so the turn slows
                // as it nears the target.
                rotation = Quaternion.Lerp(
                    rotation,
                    Quaternion.CreateFromAxisAngle(
                        new Vector3(0, 0, -1),
                        cameraRot.Z) *
                    Quaternion.CreateFromAxisAngle(
                        new Vector3(1, 0, 0),
                        cameraRot.X) *
                    Quaternion.CreateFromAxisAngle(
                        new Vector3(0, -1, 0),
                        angle),
                        0.05f);

                camera.Update(this);

                // Finishes when the absolute dot product with the target exceeds 0.999. Taking the
                // absolute value accepts both q and -q, which are the same orientation. The target
                // here uses only the Y angle, which matches the one above while cameraRot.X and Z
                // are zero.
                if (Math.Abs(Quaternion.Dot(rotation, Quaternion.CreateFromAxisAngle(new Vector3(0, -1, 0), angle))) > 0.999f)
                    scene.done_moving = true;
            }

            if (scene.on && scene.header[scene.phase] == "MoveCamera")
            {
                // The three text fields give the X, Y and Z offset from the player, parsed as
                // floats under the current culture.
                Vector3 target = this.pos + new Vector3(
                    float.Parse(scene.text_1[scene.phase]),
                    float.Parse(scene.text_2[scene.phase]),
                    float.Parse(scene.text_3[scene.phase]));

                // Each call closes 5% of the gap, so a 100-unit gap takes 59 calls to fall under
                // 5, since 0.95^59 is about 0.049.
                camera.pos = Vector3.Lerp(camera.pos, target + camera.staticPos, 0.05f);

                // camera.pos minus staticPos is the tracked point; the finish test below compares
                // it with target.
                camera.UpdateForScene(camera.pos - camera.staticPos, camera.pos, this);

                if (Vector3.Distance(camera.pos - camera.staticPos, target) < 5)
                    scene.done_moving = true;
            }
        }

        /// <summary>
        /// Draws the model with each mesh placed by its bone transform, then by rotation and pos,
        /// and textured with the current animation frame. Every effect is cast to BasicEffect, so a
        /// model using another effect type throws InvalidCastException.
        /// </summary>
        public void Draw(ArcLancer.Camera camera)
        {
            // Absolute bone transforms combine each bone with its parents, so nested meshes are
            // placed correctly.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect meshEffect = (BasicEffect)effect;
                    meshEffect.TextureEnabled = true;
                    meshEffect.World = transforms[mesh.ParentBone.Index] *
                        Matrix.CreateFromQuaternion(rotation) *
                            Matrix.CreateTranslation(pos);
                    meshEffect.View = camera.viewMatrix;
                    meshEffect.Projection = camera.projectionMatrix;
                    meshEffect.Texture = current_tex;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Teleports the player. The collision box collapses to a single point until the next
        /// Update rebuilds it from pos.
        /// </summary>
        public void Set(Vector3 vector)
        {
            this.pos = vector;
            this.box_collision = new BoundingBox(this.pos, this.pos);
        }

        /// <summary>
        /// Resolves a basic attack by players[source] and returns the damage dealt. x selects the
        /// target list: 1 targets players[(int)y] and includes that player's armor, 0 targets
        /// enemies[(int)y], and any other value deals nothing and returns 0.
        /// </summary>
        public int Attack(int source, float x, float y, ref List<TEA.Enemy> enemies, ref List<Player> players)
        {
            int dam = 0;

            if (x == 1)
            {
                // The attack side is base + weapon bonus + status bonus + base times the summed
                // status and support portions, truncated. The defense side is built the same way
                // without support. For example, 20 + 5 + 0 + (int)(20 * 0.1) = 27 against 10 + 3 +
                // 0 + 0 = 13 gives 14 before RandomizeDamage.
                dam = 
                    (players[source].base_attack + players[source].weapon.stat_bonus + players[source].bonusAttack
                    + (int)(players[source].base_attack * (players[source].portionAttack + players[source].supportAttack))) -
                    (players[(int)y].base_defense + players[(int)y].armor.stat_bonus + players[(int)y].bonusDefense
                    + (int)(players[(int)y].base_defense * players[(int)y].portionDefense));

                dam = RandomizeDamage(dam);

                // Negative results, whether from randomizing or from defense exceeding attack,
                // become 0, so an attack never heals.
                if (dam < 0)
                    dam = 0;

                players[(int)y].hp -= dam;

                // HP is floored at 0, and the KO status string is set.
                if (players[(int)y].hp <= 0)
                {
                    players[(int)y].hp = 0;
                    players[(int)y].bad_status = "KO";
                }
            }
            if (x == 0)
            {
                // Enemies have no armor term here; only base_defense, bonusDefense and
                // portionDefense reduce the damage.
                dam = 
                    (players[source].base_attack + players[source].weapon.stat_bonus + players[source].bonusAttack
                    + (int)(players[source].base_attack * (players[source].portionAttack + players[source].supportAttack))) -
                    (enemies[(int)y].base_defense
                    + enemies[(int)y].bonusDefense
                    + (int)(enemies[(int)y].base_defense * enemies[(int)y].portionDefense));
                
                dam = RandomizeDamage(dam);

                if (dam < 0)
                    dam = 0;

                enemies[(int)y].hp -= dam;

                if (enemies[(int)y].hp <= 0)
                {
                    enemies[(int)y].hp = 0;
                    enemies[(int)y].bad_status = "KO";
                }
            }

            return dam;
        }

        #region Leveling and Learning
        /// <summary>
        /// Raises the level by one up to 99, recomputes AP, grows stats at a tiered rate, refills
        /// HP and MP to their support-boosted maximum and raises the experience threshold. Whether
        /// or not the level rose, it then runs the full tech schedule for the player's name.
        /// LearnTech adds only techs whose level has been reached and that are not already in
        /// techs, so repeated calls add nothing new.
        /// </summary>
        public void LevelUp(List<TEA.Magick> magicks, List<TEA.Tech> techs, GraphicsDevice device)
        {
            if (this.level < 99)
            {
                this.level++;

                // AP is recomputed from scratch, then each equipped support's cost is subtracted.
                // For example, level 8 gives 4, and two supports costing 1 each leave 2.
                this.max_ap = this.level / 2;
                this.ap = this.max_ap;
                foreach (SupportAbility support in this.supportAbilities)
                    if (support.isEquipped)
                        this.ap -= support.cost;

                // Growth tiers depend on the new level: 2 to 10 gain 10%, 11 to 25 gain 5% and 26
                // to 99 gain 2.5%, each truncated to int. At level 10, max_hp 100 becomes 110; at
                // level 30, 1.025 * 100 truncates to 102.
                if (this.level <= 10)
                {
                    this.max_hp = (int)((float)this.max_hp * 1.1f);
                    // HP refills to max_hp plus its supportHp share; for example, 110 with
                    // supportHp 0.1 gives 121.
                    this.hp = (int)((float)this.max_hp + (float)this.max_hp * this.supportHp);
                    this.max_mp = (int)((float)this.max_mp * 1.1f);
                    this.mp = (int)((float)this.max_mp + (float)this.max_mp * this.supportMp);
                    this.base_attack = (int)((float)this.base_attack * 1.1f);
                    this.base_defense = (int)((float)this.base_defense * 1.1f);
                    this.s_attack = (int)((float)this.s_attack * 1.1f);
                    this.s_defense = (int)((float)this.s_defense * 1.1f);
                    this.level_up = true;
                }

                else if (this.level <= 25)
                {
                    this.max_hp = (int)((float)this.max_hp * 1.05f);
                    this.hp = (int)((float)this.max_hp + (float)this.max_hp * this.supportHp);
                    this.max_mp = (int)((float)this.max_mp * 1.05f);
                    this.mp = (int)((float)this.max_mp + (float)this.max_mp * this.supportMp);
                    this.base_attack = (int)((float)this.base_attack * 1.05f);
                    this.base_defense = (int)((float)this.base_defense * 1.05f);
                    this.s_attack = (int)((float)this.s_attack * 1.05f);
                    this.s_defense = (int)((float)this.s_defense * 1.05f);
                    this.level_up = true;
                }

                else if (this.level <= 99)
                {
                    this.max_hp = (int)((float)this.max_hp * 1.025f);
                    this.hp = (int)((float)this.max_hp + (float)this.max_hp * this.supportHp);
                    this.max_mp = (int)((float)this.max_mp * 1.025f);
                    this.mp = (int)((float)this.max_mp + (float)this.max_mp * this.supportMp);
                    this.base_attack = (int)((float)this.base_attack * 1.025f);
                    this.base_defense = (int)((float)this.base_defense * 1.025f);
                    this.s_attack = (int)((float)this.s_attack * 1.025f);
                    this.s_defense = (int)((float)this.s_defense * 1.025f);
                    this.level_up = true;
                }
                // The threshold grows with the new level. With base 100, reaching level 3 adds
                // (int)(100 * 2 * 1.25) = 250.
                this.needed_experience += (int)((float)this.base_experience * (this.level - 1) * 1.25f);
            }

            // Each character name has its own schedule, where each call gives the minimum level
            // and the tech name. Entries are listed out of level order; because LearnTech compares
            // names against the list, the order in which they are listed does not matter.
            if (this.name == "Royce Kiegan")
            {
                this.LearnTech(3, "Rising Heat", techs, device);

                this.LearnTech(5, "Flame Blade", techs, device);

                this.LearnTech(7, "Drip Blade", techs, device);

                this.LearnTech(9, "Gust Blade", techs, device);

                this.LearnTech(11, "Burst Regen", techs, device);

                this.LearnTech(13, "Rock Blade", techs, device);

                this.LearnTech(15, "Ram Blade", techs, device);

                this.LearnTech(17, "Char Blade", techs, device);

                this.LearnTech(19, "Splash Blade", techs, device);

                this.LearnTech(21, "Whip Blade", techs, device);

                this.LearnTech(23, "Burst Regen", techs, device);

                this.LearnTech(25, "Crush Blade", techs, device);

                this.LearnTech(27, "Wreck Blade", techs, device);

                this.LearnTech(29, "Burning Blade", techs, device);

                this.LearnTech(31, "Wave Blade", techs, device);

                this.LearnTech(33, "Burst Speed", techs, device);

                this.LearnTech(35, "Wave Blade", techs, device);

                this.LearnTech(37, "Rip Blade", techs, device);

                this.LearnTech(39, "Quake Blade", techs, device);


                this.LearnTech(5, "Grav Slash", techs, device);

                this.LearnTech(10, "Burst Slash", techs, device);

                this.LearnTech(15, "Techno War Cry", techs, device);

                this.LearnTech(20, "Mass Regen", techs, device);

                this.LearnTech(25, "Crescent Slash", techs, device);

                this.LearnTech(30, "Quick Silver", techs, device);

                this.LearnTech(35, "Black Hole", techs, device);
            }
            if (this.name == "Kayla Vault")
            {
                this.LearnTech(3, "Spark Flash", techs, device);

                this.LearnTech(5, "Sling Blade", techs, device);

                this.LearnTech(9, "Paralyze Null", techs, device);

                this.LearnTech(11, "Shield Flash", techs, device);

                this.LearnTech(13, "Restoring Drop", techs, device);

                this.LearnTech(15, "Poison Null", techs, device);

                this.LearnTech(17, "Swipe Blade", techs, device);

                this.LearnTech(19, "Veil Flash", techs, device);

                this.LearnTech(23, "Slow Null", techs, device);

                this.LearnTech(27, "Quick Flash", techs, device);

                this.LearnTech(31, "Slicing Blade", techs, device);

                this.LearnTech(33, "Purity Drop", techs, device);

                this.LearnTech(5, "Healing Rain", techs, device);

                this.LearnTech(10, "Shielding Light", techs, device);

                this.LearnTech(15, "Veiling Light", techs, device);

                this.LearnTech(20, "Sling Slash", techs, device);

                this.LearnTech(25, "Slicing Slash", techs, device);

                this.LearnTech(30, "Quick Light", techs, device);

                this.LearnTech(35, "Purity Rain", techs, device);
            }

            if (this.name == "Higan Loyen")
            {
                this.LearnTech(3, "Bow Blitz", techs, device);

                this.LearnTech(5, "Beak Blitz", techs, device);

                this.LearnTech(7, "Sushi Blitz", techs, device);

                this.LearnTech(9, "Beast Blitz", techs, device);

                this.LearnTech(11, "Lizard Blitz", techs, device);

                this.LearnTech(13, "Thorax Blitz", techs, device);

                this.LearnTech(15, "Bark Blitz", techs, device);

                this.LearnTech(17, "War Blitz", techs, device);

                this.LearnTech(19, "Bow Breaker", techs, device);

                this.LearnTech(21, "Beak Breaker", techs, device);

                this.LearnTech(23, "Sushi Breaker", techs, device);

                this.LearnTech(25, "Beast Breaker", techs, device);

                this.LearnTech(27, "Lizard Breaker", techs, device);

                this.LearnTech(29, "Thorax Breaker", techs, device);

                this.LearnTech(31, "Bark Breaker", techs, device);

                this.LearnTech(33, "War Breaker", techs, device);

                this.LearnTech(35, "Bow Ravager", techs, device);

                this.LearnTech(37, "Beak Ravager", techs, device);

                this.LearnTech(39, "Sushi Ravager", techs, device);

                this.LearnTech(41, "Beast Ravager", techs, device);

                this.LearnTech(43, "Lizard Ravager", techs, device);

                this.LearnTech(45, "Thorax Ravager", techs, device);

                this.LearnTech(47, "Bark Ravager", techs, device);

                this.LearnTech(49, "War Ravager", techs, device);


                this.LearnTech(5, "Split Blitz", techs, device);

                this.LearnTech(10, "Fall of Terra", techs, device);

                this.LearnTech(15, "Fall of Aquios", techs, device);

                this.LearnTech(20, "Split Ravager", techs, device);

                this.LearnTech(25, "Mass Extinction", techs, device);

                this.LearnTech(30, "Fall of Avia", techs, device);

                this.LearnTech(35, "Fall of Humanity", techs, device);

                this.LearnTech(40, "Annihilation", techs, device);
            }
   
            if (this.name == "Vance Richtford")
            {
                this.LearnTech(3, "Point Thrust", techs, device);

                this.LearnTech(6, "Poison Thrust", techs, device);

                this.LearnTech(9, "Fearful Gaze", techs, device);

                this.LearnTech(11, "Paralyze Mist", techs, device);

                this.LearnTech(14, "Square Thrust", techs, device);

                this.LearnTech(17, "Para Thrust", techs, device);

                this.LearnTech(20, "Stone Cold Fear", techs, device);

                this.LearnTech(23, "Poison Mist", techs, device);

                this.LearnTech(26, "Penta Thrust", techs, device);
 
                this.LearnTech(28, "Strength Sap", techs, device);

                this.LearnTech(31, "Mana Sap", techs, device);


                this.LearnTech(5, "Blood Vigor", techs, device);

                this.LearnTech(10, "Blood Omen", techs, device);

                this.LearnTech(15, "Poison Rain", techs, device);

                this.LearnTech(20, "Thunder Clap", techs, device);

                this.LearnTech(25, "Lightning", techs, device);
            }
            if (this.name == "Raya Richtford")
            {
                this.LearnTech(3, "Swift Smack", techs, device);

                this.LearnTech(5, "Fire Blast", techs, device);

                this.LearnTech(7, "Water Gun", techs, device);

                this.LearnTech(9, "Wind Shear", techs, device);

                this.LearnTech(11, "Earth Shake", techs, device);

                this.LearnTech(13, "Power Smack", techs, device);

                this.LearnTech(15, "Fire Storm", techs, device);

                this.LearnTech(17, "Water Fall", techs, device);

                this.LearnTech(19, "Wind Scythe", techs, device);

                this.LearnTech(21, "Earth Spire", techs, device);

                this.LearnTech(23, "Heavy Smack", techs, device);

                this.LearnTech(25, "Nova", techs, device);

                this.LearnTech(27, "Geyser", techs, device);

                this.LearnTech(29, "Cyclone", techs, device);

                this.LearnTech(31, "Quake", techs, device);


                this.LearnTech(5, "Double Smack", techs, device);

                this.LearnTech(10, "Triple Smack", techs, device);

                this.LearnTech(15, "Super Nova", techs, device);

                this.LearnTech(20, "Tsunami", techs, device);

                this.LearnTech(25, "Tornado", techs, device);

                this.LearnTech(30, "Fissure", techs, device);
            }

            if (this.name == "Filga Loyen")
            {
                this.LearnTech(3, "Whip Lash", techs, device);

                this.LearnTech(5, "Quick Heal", techs, device);

                this.LearnTech(7, "Anti Paralyze", techs, device);

                this.LearnTech(9, "Anti Slow", techs, device);

                this.LearnTech(12, "Whip Crack", techs, device);

                this.LearnTech(14, "Core Heal", techs, device);

                this.LearnTech(16, "Anti Freeze", techs, device);

                this.LearnTech(18, "Anti Poison", techs, device);

                this.LearnTech(21, "Serpent Lash", techs, device);

                this.LearnTech(23, "Vital Heal", techs, device);

                this.LearnTech(25, "Anti Drain", techs, device);

                this.LearnTech(27, "Anti Weaken", techs, device);

                this.LearnTech(29, "Anti Berserk", techs, device);

                this.LearnTech(5, "Recovery Glyph", techs, device);

                this.LearnTech(7, "Spirit Glyph", techs, device);

                this.LearnTech(10, "Nega Paralyze", techs, device);

                this.LearnTech(12, "Nega Slow", techs, device);

                this.LearnTech(15, "Nega Freeze", techs, device);

                this.LearnTech(19, "Vital Glyph", techs, device);

                this.LearnTech(21, "Limit Release", techs, device);

                this.LearnTech(23, "Sacrifice", techs, device);

                this.LearnTech(26, "Nega Poison", techs, device);

                this.LearnTech(28, "Nega Drain", techs, device);

                this.LearnTech(30, "Nega Weaken", techs, device);

                this.LearnTech(33, "Nega Berserk", techs, device);

                this.LearnTech(37, "Conversion", techs, device);

                this.LearnTech(39, "Stamina Gain", techs, device);
            }
        }

        /// <summary>
        /// Appends a newly built TEA.Tech to the shared techs list once level has reached lvl and
        /// no tech with exactly that name is present.
        /// </summary>
        public void LearnTech(int lvl, string techName, List<TEA.Tech> techs, GraphicsDevice device)
        {
            if (this.level >= lvl && !techs.Exists(t1 => t1.name == techName))
                techs.Add(new TEA.Tech(techName, device));
        }

        /// <summary>
        /// Same rule for the player's own supportAbilities list: nothing is added below lvl or when
        /// a support of that name already exists.
        /// </summary>
        public void LearnSupport(int lvl, string supportName)
        {
            if (this.level >= lvl && !this.supportAbilities.Exists(t1 => t1.name == supportName))
                this.supportAbilities.Add(new SupportAbility(supportName));
        }
        #endregion

        /// <summary>
        /// Rebuilds every bonus, portion and support total from scratch. It zeroes them all, sums
        /// the status effects in use, sums the equipped support abilities, then clamps hp and mp to
        /// the support-boosted maximum. Call it after statuses or equipped supports change, because
        /// Attack and LevelUp read these totals.
        /// </summary>
        public void UpdateStats()
        {
            bonusHp = 0;
            bonusMp = 0;
            bonusAttack = 0;
            bonusDefense = 0;
            bonusSattack = 0;
            bonusSdefense = 0;
            bonusMove = 0;

            portionHp = 0.0f;
            portionMp = 0.0f;
            portionAttack = 0.0f;
            portionDefense = 0.0f;
            portionSattack = 0.0f;
            portionSdefense = 0.0f;
            portionMove = 0.0f;

            supportHp = 0.0f;
            supportMp = 0.0f;
            supportAttack = 0.0f;
            supportDefense = 0.0f;
            supportSattack = 0.0f;
            supportSdefense = 0.0f;
            supportMove = 0.0f;
            supportResistance = 0.0f;
            supportXp = 0.0f;
            supportGp = 0.0f;
            supportDrop = 0.0f;
            supportFireRes = 0.0f;
            supportWaterRes = 0.0f;
            supportWindRes = 0.0f;
            supportEarthRes = 0.0f;
            autoStatus = "";
            statusImmune = "";
            supportItemPower = 0.0f;

            // Bonus values act as flat points and portion values as fractions of the base stat;
            // several active statuses stack by simple addition.
            foreach (StarCross.StatusEffect status in statuses)
            {
                if (status.isInUse)
                {
                    bonusHp += status.bonusHp;
                    bonusMp += status.bonusMp;
                    bonusAttack += status.bonusAttack;
                    bonusDefense += status.bonusDefense;
                    bonusSattack += status.bonusSattack;
                    bonusSdefense += status.bonusSdefense;
                    bonusMove += status.bonusMove;

                    portionHp += status.portionHp;
                    portionMp += status.portionMp;
                    portionAttack += status.portionAttack;
                    portionDefense += status.portionDefense;
                    portionSattack += status.portionSattack;
                    portionSdefense += status.portionSdefense;
                    portionMove += status.portionMove;
                }
            }

            foreach (SupportAbility support in supportAbilities)
            {
                if (support.isEquipped)
                {
                    supportHp += support.supportHp;
                    supportMp += support.supportMp;
                    supportAttack += support.supportAttack;
                    supportDefense += support.supportDefense;
                    supportSattack += support.supportSattack;
                    supportSdefense += support.supportSdefense;
                    supportMove += support.supportMove;
                    supportResistance += support.supportResistance;
                    supportXp += support.supportXp;
                    supportGp += support.supportGp;
                    supportDrop += support.supportDrop;
                    supportFireRes += support.supportFireRes;
                    supportWaterRes += support.supportWaterRes;
                    supportWindRes += support.supportWindRes;
                    supportEarthRes += support.supportEarthRes;
                    // autoStatus and statusImmune are assigned, not summed. With several equipped
                    // supports, the last one in the list decides them, even if its strings are
                    // empty.
                    autoStatus = support.autoStatus;
                    statusImmune = support.statusImmune;
                    supportItemPower += support.supportItemPower;
                }
            }

            // Caps hp at max_hp times (1 + supportHp): max_hp 200 with supportHp 0.1 caps hp at
            // 220. Values below the cap are left alone, and mp follows the same rule.
            if (hp > max_hp + (max_hp * supportHp))
                hp = max_hp + (int)(max_hp * supportHp);
            if (mp > max_mp + (max_mp * supportMp))
                mp = max_mp + (int)(max_mp * supportMp);
        }

    }
}
