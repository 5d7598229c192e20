/*
 * Plays a scripted sequence of dialogue phases, typing each line out character by character and
 * moving on when Enter or A is pressed. The scene file holds the instant flag, an index into
 * event_handles, and then repeated entries of two integers, a header and three text lines. pos,
 * header and text_1 to text_3 are parallel lists that share the index phase. Update types the text
 * and advances phases; Draw renders the current phase's box. The scene ends, setting on false and
 * end true, after the last phase, when instant is 1, or when the watched event handle equals 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using StarCrossII;
using SpaceAdventure;

namespace TEA
{
    public class Scene
    {
        public bool on;
        public bool end;

        /// <summary>
        /// 1 ends the scene on its first Update; 0 plays the phases.
        /// </summary>
        public int instant;
        /// <summary>
        /// Index into the event_handles array passed to Update; the scene ends as soon as that
        /// entry is 1.
        /// </summary>
        public int event_handle_switch;

        public string handle;

        public List<Vector2> pos = new List<Vector2>(); // For overlay
        public List<string> header = new List<string>();
        public List<string> text_1 = new List<string>();
        public List<string> text_2 = new List<string>();
        public List<string> text_3 = new List<string>();

        /// <summary>
        /// Checked during move phases: when true the scene advances one phase and clears it.
        /// </summary>
        public bool done_moving;

        /// <summary>
        /// Number of characters of each text line shown so far in the current phase.
        /// </summary>
        public int progress_1;
        public int progress_2;
        public int progress_3;

        public int phase;
        /// <summary>
        /// Input cooldown in ms, reset to 300 after each press or phase change so that one held
        /// press does not skip several steps.
        /// </summary>
        public int timer;
        /// <summary>
        /// Delay between typed characters, reloaded with 50 ms.
        /// </summary>
        public int displayTimer;

        public Scene()
        {
        }

        public Scene(string filename)
        {
            if (filename != null)
            {
                handle = filename;

                if (File.Exists("Data/Scenes/" + filename + ".txt"))
                {
                    StreamReader reader = File.OpenText("Data/Scenes/" + filename + ".txt");

                    instant = Int32.Parse(reader.ReadLine());
                    event_handle_switch = Int32.Parse(reader.ReadLine());

                    while (!reader.EndOfStream)
                    {
                        // Each entry starts with two integer lines, parsed with the invariant
                        // culture; a malformed line makes Int32.Parse throw.
                        int x = Int32.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        int y = Int32.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);

                        pos.Add(new Vector2(50, 400));

                        header.Add(reader.ReadLine());
                        text_1.Add(reader.ReadLine());
                        text_2.Add(reader.ReadLine());
                        text_3.Add(reader.ReadLine());

                        // ReadLine returns null at the end of the file, so a last entry without a
                        // third text line gets an empty string.
                        if (text_3[text_3.Count - 1] == null)
                        {
                            text_3[text_3.Count - 1] = "";
                        }
                    }

                    reader.Close();
                }
                else
                {
                    // With no scene file there is one empty phase and instant is 1, so the scene
                    // ends on its first Update.
                    instant = 1;
                    event_handle_switch = 0;

                    int x = 64; // Message box
                    int y = 400;

                    pos.Add(new Vector2(x, y));
                    header.Add("");
                    text_1.Add("");
                    text_2.Add("");
                    text_3.Add("");
                }

                on = true;
                end = false;
                timer = 300;
            }
            else
            {
                // A null filename also gives one empty instant phase, placed at (32,32).
                pos.Add(new Vector2(32, 32));
                header.Add("");
                text_1.Add("");
                text_2.Add("");
                text_3.Add("");

                instant = 1;

                on = true;
                end = false;
                timer = 300;
            }
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, int[] event_handles, Sound sound)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
            {
                timer = 0;
            }

            displayTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (displayTimer < 0)
            {
                displayTimer = 0;
            }

            var keyboard = Keyboard.GetState();
            var pad = GamePad.GetState(pIndex);

            if (on)
            {
                if (instant == 0)
                {
                    // Headers that name a move action are not dialogue: they wait for done_moving
                    // instead of typing text or reading input.
                    if (header[phase] != "MoveNpc" && header[phase] != "MovePlayer" && header[phase] != "MoveCamera" && header[phase] != "RotateCamera")
                    {
                        if (displayTimer == 0)
                        {
                            // Types one character every 50 ms, filling text_1, then text_2, then
                            // text_3, with a click for each character.
                            if (progress_1 < text_1[phase].Length)
                            {
                                progress_1++;
                                sound.PlaySfx("click");
                            }
                            else if (progress_2 < text_2[phase].Length)
                            {
                                progress_2++;
                                sound.PlaySfx("click");
                            }
                            else if (progress_3 < text_3[phase].Length)
                            {
                                progress_3++;
                                sound.PlaySfx("click");
                            }

                            displayTimer = 50;
                        }

                        // && binds tighter than ||, so the timer == 0 test applies to both the key
                        // and the button.
                        if (timer == 0 && keyboard.IsKeyDown(Keys.Enter) || timer == 0 && pad.Buttons.A == ButtonState.Pressed)
                        {
                            // A line counts as finished at Length - 1, and an empty line gives -1,
                            // so it always counts as finished. For "Hello" at progress 2, a first
                            // press jumps to 4 ("Hell"), typing reaches 5, and the next press
                            // advances.
                            if (progress_1 >= text_1[phase].Length - 1 &&
                                progress_2 >= text_2[phase].Length - 1 &&
                                progress_3 >= text_3[phase].Length - 1)
                            {
                                timer = 300;
                                phase++;
                                // After the last phase, phase returns to 0 and the scene switches
                                // off.
                                if (phase == header.Count)
                                {
                                    phase = 0;
                                    on = false;
                                    end = true;
                                }

                                progress_1 = 0;
                                progress_2 = 0;
                                progress_3 = 0;
                            }
                            else
                            {
                                timer = 300;
                                progress_1 = text_1[phase].Length - 1;
                                progress_2 = text_2[phase].Length - 1;
                                progress_3 = text_3[phase].Length - 1;
                            }
                        }
                    }
                    else
                    {
                        if (done_moving == true)
                        {
                            timer = 300;
                            phase++;
                            if (phase == header.Count)
                            {
                                phase = 0;
                                on = false;
                                end = true;
                            }

                            done_moving = false;
                        }
                    }
                }

                // Tested on every update while the scene is on, so event_handle_switch must be a
                // valid index into event_handles.
                if (instant == 1 || event_handles[event_handle_switch] == 1)
                {
                    phase = 0;

                    on = false;
                    end = true;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font, Window window, Controller controller)
        {
            // Empty, null and move headers draw nothing for this phase.
            if (header[phase] != "" && header[phase] != null && header[phase] != "MoveNpc" && 
                header[phase] != "MovePlayer" && header[phase] != "MoveCamera" && header[phase] != "RotateCamera")
            {
                // A portrait is drawn only when the header matches a key in window.faces; it is
                // 128 pixels square, with its top at 123 pixels above the box.
                if (window.faces.ContainsKey(header[phase]))
                {
                    batch.Draw(window.faces[header[phase]], new Rectangle((int)pos[phase].X + 16, (int)pos[phase].Y + 5 - 128, 128, 128), Color.White);
                }

                batch.Draw(window.wide_tex, new Rectangle((int)pos[phase].X, (int)pos[phase].Y, 700, 160), new Color(255, 255, 255, 255));

                font.Draw(batch, font.large, header[phase], new Vector2(pos[phase].X + 64, pos[phase].Y - 8 + 48)); // Name-tabs
                if (text_1[phase].Length > 0)
                {
                    // Substring needs progress_1 to be at most the line length, which Update keeps
                    // by stopping the typing at Length.
                    font.Draw(batch, font.large, text_1[phase].Substring(0, progress_1), new Vector2(pos[phase].X + 96, pos[phase].Y - 8 + 80)); // Lines
                }
                if (text_2[phase].Length > 0)
                {
                    font.Draw(batch, font.large, text_2[phase].Substring(0, progress_2), new Vector2(pos[phase].X + 96, pos[phase].Y - 8 + 112)); // Lines
                }
                if (text_3[phase].Length > 0)
                {
                    font.Draw(batch, font.large, text_3[phase].Substring(0, progress_3), new Vector2(pos[phase].X + 96, pos[phase].Y - 8 + 144)); // Lines
                }

                // The A prompt uses the same finished test that Update uses to allow advancing.
                if (progress_1 >= text_1[phase].Length - 1 &&
                    progress_2 >= text_2[phase].Length - 1 &&
                    progress_3 >= text_3[phase].Length - 1)
                {
                    batch.Draw(controller.buttons["A"], new Rectangle((int)pos[phase].X + 700 - 100, (int)(pos[phase].Y + 91), 32, 32), Color.White);
                }
            }
        }
    }
}
