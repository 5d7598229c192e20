/*
 * Models a non-player character in the 3D map. The constructor pulls one tab-separated row for a
 * handle from Database/Npc.txt and builds the movement pattern, event strings, radar settings and
 * eight sprite-sheet animations from it. Update, run each frame, steps the character along its own
 * movement string while no scene or choice is active, or along a string given by a scene's MoveNpc
 * phase. It then advances the animation, picks the resting animation, rebuilds the bounding box
 * and snaps the height to the terrain. Draw renders the model and DrawEvent shows a button prompt
 * over it, and both use the same radarType visibility rules.
 */
using System;
using System.IO;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using AdventureRpg;
using ArcLancer;

using StarCrossII;

namespace TEA
{
    /// <summary>
    /// Members used here but not declared here, such as pos, animations, movement_slot,
    /// movement_interval and current_tex, come from the Sprite base.
    /// </summary>
    public class Npc : Sprite
    {
        #region Animation Variables
        /// <summary>
        /// One single-character string per slot, split from database column 1. Update moves on N,
        /// W, E and S, stops on X and skips a null slot.
        /// </summary>
        public string[] movement;
        public int index = 0;
        #endregion

        #region Position Variables
        public Vector2 screen_pos;
        public Vector2 size;
        /// <summary>
        /// Half-extents of the bounding box, which spans pos minus this vector to pos plus it. Set
        /// from the constructor's event_box.
        /// </summary>
        public Vector3 collision;
        #endregion

        #region Movement And Trigger Variables
        /// <summary>
        /// True while a scene's MoveNpc phase drives this character. The first frame it becomes
        /// true resets the slot and interval, and any other scene phase clears it.
        /// </summary>
        public bool is_moving = false;
        /// <summary>
        /// Set together with scene.done_moving when the last step of a scripted path finishes.
        /// </summary>
        public bool done_moving = false;

        public string event_handler;
        /// <summary>
        /// Three event strings from database columns 5 to 7. event_group selects the active one,
        /// and an empty or null entry suppresses the prompt in DrawEvent.
        /// </summary>
        public string[] event_array;
        public int event_group = 0;

        public bool activate_on_intersect = false;
        public bool has_effect = false;
        #endregion

        /// <summary>
        /// From database columns 12 and 13. radarType values 4 to 7 limit visibility to the special
        /// mode and one player name each.
        /// </summary>
        public bool radarVisible;
        public int radarType;

        /// <summary>
        /// Runs in a fixed order: movement first, then the animation frame, then the choice of
        /// animation, then the bounding box and terrain height. This order makes the box and height
        /// use this frame's final position.
        /// </summary>
        public void Update(Player player, GameTime gametime, Scene scene, Choice choice, Map map, GraphicsDevice device)
        {
            if (!scene.on && !choice.on)
            {
                // Free movement runs only while the slot's interval is under 32, no collision is
                // flagged and the slot is not X. On an X slot the interval never grows, so the
                // character stays put on that slot.
                if (movement_interval < 32 && !collide && movement[movement_slot] != "X")
                {
                    // N lowers Z, S raises Z, W lowers X and E raises X. The interval grows by the
                    // speed, or by 1 when the speed is 0, so even a still slot ends. For example,
                    // speed 4 ends a slot after 8 updates and 32 units, and speed 3 after 11
                    // updates and 33 units.
                    if (movement[movement_slot] == "N")
                    {
                        pos.Z -= movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        // The walk animation plays during the step, and the matching face
                        // animation is kept in last_direction for when the character stops. Both
                        // are resolved against the player's camera angle.
                        animation_handle = GetProperAnimation("Walk_North", player.camera_angle);
                        last_direction = GetProperAnimation("Face_North", player.camera_angle);
                    }

                    if (movement[movement_slot] == "W")
                    {
                        pos.X -= movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        animation_handle = GetProperAnimation("Walk_West", player.camera_angle);
                        last_direction = GetProperAnimation("Face_West", player.camera_angle);
                    }

                    if (movement[movement_slot] == "E")
                    {
                        pos.X += movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        animation_handle = GetProperAnimation("Walk_East", player.camera_angle);
                        last_direction = GetProperAnimation("Face_East", player.camera_angle);
                    }

                    if (movement[movement_slot] == "S")
                    {
                        pos.Z += movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        animation_handle = GetProperAnimation("Walk_South", player.camera_angle);
                        last_direction = GetProperAnimation("Face_South", player.camera_angle);
                    }

                    // A null slot moves nothing and hands over to the next slot at once, wrapping
                    // to the first.
                    if (movement[movement_slot] == null)
                    {
                        movement_interval = 0;
                        movement_slot += 1;
                        if (movement_slot > (movement.Length - 1))
                        {
                            movement_slot = 0;
                        }
                    }
                }

                if (movement_interval >= 32)
                //If it is time to move to the next slot in the movement array, change the slot, else continue moving.
                {
                    movement_interval += this.movement_speed;
                    movement_interval = 0;
                    // Wrapping to slot 0 makes the pattern repeat for as long as free movement
                    // runs.
                    movement_slot += 1;
                    if (movement_slot > (movement.Length - 1))
                    {
                        movement_slot = 0;
                    }
                }
            }

            // Applies only when the current scene phase has the MoveNpc header and its first text
            // names this character. The second text is then read one character per step, with the
            // same directions and 32-unit slots as free movement.
            if (scene.on && scene.header[scene.phase] == "MoveNpc" && scene.text_1[scene.phase] == this.name)
            {
                //If it's time to move a player, load the movement portion of the dialogue script into the Npc's movement.
                if (!is_moving)
                {
                    // Restarting at slot 0 on the first scripted frame keeps leftover progress
                    // from free movement out of the script.
                    movement_slot = 0;
                    movement_interval = 0;
                }
                is_moving = true;

                // There is no collision or X check here. A character other than N, W, E or S
                // leaves the interval unchanged, so that step never completes.
                if (movement_interval < 32)
                {
                    if (scene.text_2[scene.phase][movement_slot] == 'N')
                    {
                        pos.Z -= movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        animation_handle = GetProperAnimation("Walk_North", player.camera_angle);
                        last_direction = GetProperAnimation("Face_North", player.camera_angle);
                    }

                    if (scene.text_2[scene.phase][movement_slot] == 'W')
                    {
                        pos.X -= movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        animation_handle = GetProperAnimation("Walk_West", player.camera_angle);
                        last_direction = GetProperAnimation("Face_West", player.camera_angle);
                    }

                    if (scene.text_2[scene.phase][movement_slot] == 'E')
                    {
                        pos.X += movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        animation_handle = GetProperAnimation("Walk_East", player.camera_angle);
                        last_direction = GetProperAnimation("Face_East", player.camera_angle);
                    }

                    if (scene.text_2[scene.phase][movement_slot] == 'S')
                    {
                        pos.Z += movement_speed;

                        if (movement_speed != 0)
                        {
                            movement_interval += movement_speed;
                        }
                        else
                        {
                            movement_interval += 1;
                        }

                        animation_handle = GetProperAnimation("Walk_South", player.camera_angle);
                        last_direction = GetProperAnimation("Face_South", player.camera_angle);
                    }
                }

                if (movement_interval >= 32)
                //If it is time to move to the next slot in the movement array, change the slot, else continue moving.
                {
                    movement_interval += movement_speed;
                    movement_interval = 0;
                    movement_slot += 1;
                    // After the last character the slot wraps to 0 and both done flags are set,
                    // which lets the scene go on. For example, text NNE at speed 8 takes 12
                    // updates.
                    if (movement_slot > (scene.text_2[scene.phase].Length - 1))
                    {
                        movement_slot = 0;
                        scene.done_moving = true;
                        done_moving = true;
                    }
                }
            }

            // Any other scene phase ends scripted control, so the next MoveNpc phase starts its
            // path from the beginning.
            if (scene.on && scene.header[scene.phase] != "MoveNpc")
            {
                is_moving = false;
            }

            // Advances the current animation and copies the texture of its frame into current_tex,
            // which Draw binds to the model.
            animation_frame = animations[animation_handle].Update(gametime);
            if (this.current_tex != animations[animation_handle].textures[animation_frame])
            {
                current_tex = animations[animation_handle].textures[animation_frame];
            }

            // Picks the animation for the next frame from the remembered facing. While scripted it
            // uses last_direction and resets the frame to 0. Inside a scene it mostly uses
            // last_direction as stored, and outside scenes it resolves last_direction again for
            // the current camera angle.
            if (this.is_moving)
            {
                this.animation_handle = GetProperAnimation(this.last_direction, player.camera_angle);
                this.animation_handle = this.last_direction;
                animation_frame = 0;
            }
            else
                if (scene.on && scene.done_moving)
                {
                    animation_handle = this.last_direction;
                }
                else
                    if (scene.on && movement[movement_slot] != "X")
                    {
                        this.animation_handle = this.last_direction;
                    }
                    else
                        if (scene.on && !done_moving && movement[movement_slot] == "X")
                        {
                            this.animation_handle = GetProperAnimation(last_direction, player.camera_angle);
                        }
                        else
                            if (!scene.on)
                            {
                                this.animation_handle = GetProperAnimation(last_direction, player.camera_angle);
                            }
                            else
                            {
                                this.animation_handle = this.last_direction;
                            }

            // Rebuilt every frame from the final position, so DrawEvent's overlap test follows the
            // character.
            box_collision = new BoundingBox(pos - collision, pos + collision);

            // Only positions inside the heightmap get their Y set, to the terrain height plus
            // map.terrainBumpiness. Outside it, Y keeps its last value.
            if (map.height_info.IsOnHeightmap(pos))
            {
                pos.Y = map.terrainBumpiness + map.height_info.GetHeight(new Vector3(pos.X, 0, pos.Z));
            }
        }

        /// <summary>
        /// Bone transforms are copied on each call so every mesh is placed by its bone. The model
        /// is then rotated by the player's rotation and moved to pos, so it turns with the player
        /// rather than with its own rotation.
        /// </summary>
        public void Draw(Camera camera, Player player)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            //Draw the model.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // The cast expects every effect on the model to be a BasicEffect; any other
                    // effect type throws InvalidCastException.
                    BasicEffect eff = (BasicEffect)effect;
                    eff.TextureEnabled = true;
                    eff.World = transforms[mesh.ParentBone.Index] * Matrix.CreateFromQuaternion(player.rotation) * Matrix.CreateTranslation(pos);
                    eff.View = camera.viewMatrix;
                    eff.Projection = camera.projectionMatrix;
                    eff.Texture = current_tex;
                    eff.Alpha = 1.0f;
                }

                // A hidden character is never drawn. With the special mode off, radarType 4 to 7
                // are skipped and every other type is drawn. With it on, types 0 to 3 are drawn,
                // types 4 to 7 only for the single player name each is paired with, and any other
                // type is not drawn.
                if (!is_hidden)
                {
                    if (!player.specialOn && radarType != 4 && radarType != 5 && radarType != 6 && radarType != 7)
                    {
                        mesh.Draw();
                    }

                    if (player.specialOn)
                    {
                        if (player.name == "Royce Kiegan" && radarType == 4)
                        {
                            mesh.Draw();
                        }
                        if (player.name == "Higan Loyen" && radarType == 5)
                        {
                            mesh.Draw();
                        }
                        if (player.name == "Vance Richtford" && radarType == 6)
                        {
                            mesh.Draw();
                        }
                        if (player.name == "Raya Richtford" && radarType == 7)
                        {
                            mesh.Draw();
                        }
                        if (radarType == 0 || radarType == 1 || radarType == 2 || radarType == 3)
                        {
                            mesh.Draw();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the controller's Y button texture as a prompt when the player's event box overlaps
        /// this character's box, the active event string is neither empty nor null, and the
        /// character is not hidden. box_collision comes from Update, and the calls need an open
        /// SpriteBatch Begin/End pair.
        /// </summary>
        public void DrawEvent(SpriteBatch batch, Camera camera, GraphicsDevice device, Player player, Controller controller)
        {
            if (this.box_collision.Intersects(player.box_event) && event_array[event_group] != "" && event_array[event_group] != null && !is_hidden)
            {
                // Projects pos to the screen with an identity world matrix so the prompt follows
                // the character. For example, a projected point of (400, 300) puts the 64 by 64
                // icon at (368, 140), centred across and 160 pixels up.
                Vector3 projected = device.Viewport.Project(pos, camera.projectionMatrix, camera.viewMatrix, Matrix.Identity);
                Vector2 center;
                center.X = projected.X;
                center.Y = projected.Y;

                // Same visibility rules as Draw, so the prompt appears only when the model itself
                // is drawn.
                if (!player.specialOn && radarType != 4 && radarType != 5 && radarType != 6 && radarType != 7)
                {
                    batch.Draw(controller.buttons["Y"], new Rectangle((int)(center.X - 32), (int)(center.Y - 160), 64, 64), Color.White);
                }

                if (player.specialOn)
                {
                    if (player.name == "Royce Kiegan" && radarType == 4)
                    {
                        batch.Draw(controller.buttons["Y"], new Rectangle((int)(center.X - 32), (int)(center.Y - 160), 64, 64), Color.White);
                    }
                    if (player.name == "Higan Loyen" && radarType == 5)
                    {
                        batch.Draw(controller.buttons["Y"], new Rectangle((int)(center.X - 32), (int)(center.Y - 160), 64, 64), Color.White);
                    }
                    if (player.name == "Vance Richtford" && radarType == 6)
                    {
                        batch.Draw(controller.buttons["Y"], new Rectangle((int)(center.X - 32), (int)(center.Y - 160), 64, 64), Color.White);
                    }
                    if (player.name == "Raya Richtford" && radarType == 7)
                    {
                        batch.Draw(controller.buttons["Y"], new Rectangle((int)(center.X - 32), (int)(center.Y - 160), 64, 64), Color.White);
                    }
                    if (radarType == 0 || radarType == 1 || radarType == 2 || radarType == 3)
                    {
                        batch.Draw(controller.buttons["Y"], new Rectangle((int)(center.X - 32), (int)(center.Y - 160), 64, 64), Color.White);
                    }
                }
            }
        }

        /// <summary>
        /// Reads rows until column 0 equals handle. A handle that isn't present reaches the end of
        /// the file, where ReadLine returns null and Split throws. Columns used: 0 name, 1 movement
        /// letters, 2 speed, 3 and 4 size, 5 to 7 events, 8 activate on intersect, 9 walk animation
        /// path, 10 starting facing, 11 model path, 12 radar visibility and 13 radar type. A row
        /// with fewer than 14 columns throws IndexOutOfRangeException.
        /// </summary>
        public Npc(string handle, Vector3 position, Vector3 event_box)
        {
            this.aspect_ratio = Main.aspect_ratio;
            this.pos = position;
            this.collision = event_box;

            //Begin opening and reading the Database, dynamically loading everything needed but processing only what is required.
            StreamReader reader = new StreamReader("Database/Npc.txt");
            string[] row = reader.ReadLine().Split('\t');
            while (row[0] != handle)
            {
                row = reader.ReadLine().Split('\t');
            }

            this.name = row[0];
            this.max_movement_cycle = 7;
            this.movements = row[1];
            // Each character of the movement column becomes one slot, so NNX gives the slots N, N
            // and X.
            this.movement = new string[this.movements.Length];
            for (int i = 0; i < movement.Length; i++)
            {
                this.movement[i] = this.movements.Substring(i, 1);
            }

            this.movement_slot = 0;
            this.movement_speed = int.Parse(row[2], CultureInfo.InvariantCulture);

            this.size = new Vector2(int.Parse(row[3], CultureInfo.InvariantCulture), int.Parse(row[4], CultureInfo.InvariantCulture));
            this.event_array = new string[]
            {
                row[5],
                row[6],
                row[7]
            };

            this.event_group = 0;
            this.activate_on_intersect = bool.Parse(row[8]);
            this.animation_path_walk = row[9];
            // An empty facing column sets both the current and the remembered animation to
            // Face_South. Any other value must name one of the animations added below, or the
            // lookup in Update fails.
            if (row[10] == "" || row[10] == null)
            {
                this.animation_handle = "Face_South";
                this.last_direction = "Face_South";
            }
            else
            {
                this.animation_handle = row[10];
                this.last_direction = row[10];
            }

            // An empty model column falls back to Models/SquareSprite.
            if (row[11] == "" || row[11] == null)
            {
                this.model_path = "Models/SquareSprite";
            }
            else
            {
                this.model_path = row[11];
            }
            reader.Close();

            // Parsing after Close works because row is already held in memory.
            radarVisible = bool.Parse(row[12]);
            radarType = int.Parse(row[13], CultureInfo.InvariantCulture);


            #region Animations Setup
            // Sheet cells are 32 pixels scaled by 2, so each direction takes a 64-pixel row: South
            // at y 0, East at 64, North at 128 and West at 192. Face and Walk entries share a row
            // and differ only in their boolean and last arguments, false with 0 against true with
            // 3.
            int multiplier = 2;
            this.animations.Add("Face_South", new Animation("South", false, 120, new Vector2(0, 0), new Vector2(32 * multiplier, 32 * multiplier), 0));
            this.animations.Add("Face_East", new Animation("East", false, 120, new Vector2(0, 32 * multiplier), new Vector2(32 * multiplier, 32 * multiplier), 0));
            this.animations.Add("Face_North", new Animation("North", false, 120, new Vector2(0, 32 * multiplier * 2), new Vector2(32 * multiplier, 32 * multiplier), 0));
            this.animations.Add("Face_West", new Animation("West", false, 120, new Vector2(0, 32 * multiplier * 3), new Vector2(32 * multiplier, 32 * multiplier), 0));

            this.animations.Add("Walk_South", new Animation("South", true, 120, new Vector2(0, 0), new Vector2(32 * multiplier, 32 * multiplier), 3));
            this.animations.Add("Walk_East", new Animation("East", true, 120, new Vector2(0, 32 * multiplier), new Vector2(32 * multiplier, 32 * multiplier), 3));
            this.animations.Add("Walk_North", new Animation("North", true, 120, new Vector2(0, 32 * multiplier * 2), new Vector2(32 * multiplier, 32 * multiplier), 3));
            this.animations.Add("Walk_West", new Animation("West", true, 120, new Vector2(0, 32 * multiplier * 3), new Vector2(32 * multiplier, 32 * multiplier), 3));
            #endregion

            this.rot.X = -0.2f;
        }

        /// <summary>
        /// Runs when the garbage collector finalizes an instance, at no fixed time and off the game
        /// thread, and prints one line per collected character.
        /// </summary>
        ~Npc()
        {
            Console.WriteLine("Npc Destroyed");
        }
    }
}
