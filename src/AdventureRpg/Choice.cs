/*
 * Shows a box of up to three text lines with a cursor and lets the player pick one with the
 * keyboard or a gamepad. The constructor appends the lines and the box position to lists inherited
 * from Scene, and Draw reads the entries at index phase. Update moves currentChoice under a
 * cooldown timer. On confirm it copies currentChoice into choiceMade and sets end, which Update
 * itself never clears.
 */
using Microsoft.Xna.Framework;
using TEA;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SpaceAdventure;

namespace AdventureRpg
{
    public class Choice : Scene
    {
        /// <summary>
        /// maxChoices is the highest valid index, numChoices minus one, so three choices allow
        /// currentChoice to range from 0 to 2.
        /// </summary>
        public int maxChoices, choiceMade, currentChoice;

        public Choice(Vector2 position, string head, string c1, string c2, string c3, int numChoices)
        {
            handle = head;
            text_1.Add(c1);
            text_2.Add(c2);
            text_3.Add(c3);
            timer = 300;
            maxChoices = numChoices - 1;
            currentChoice = 0;
            // Draw reads text and position at index phase, which is set to 0 below, so these
            // appended entries are the ones it expects to show.
            pos.Add(position);
            on = true;
            end = false;
            phase = 0;
        }

        /// <summary>
        /// Builds an inactive box: on is false and no text or position is added.
        /// </summary>
        public Choice()
        {
            on = false;
            end = false;
            timer = 300;
        }

        /// <summary>
        /// Update the choice box
        /// </summary>
        /// <param name="gametime">time that has lapsed since start</param>
        /// <param name="pIndex">player index for gamepad use</param>
        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            // timer counts milliseconds down and is clamped at 0. Input is read only once it
            // reaches 0, so one held key does not move several rows in consecutive frames.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
                timer = 0;
            KeyboardState kstate = Keyboard.GetState();
            GamePadState gstate = GamePad.GetState(pIndex);
            if (timer == 0)
            {
                if (kstate.IsKeyDown(Keys.Up) || gstate.ThumbSticks.Left.Y > 0.5f)
                {
                    currentChoice--;
                    if (currentChoice < 0)
                        currentChoice = 0;

                    timer = 150;
                }
                if (kstate.IsKeyDown(Keys.Down) || gstate.ThumbSticks.Left.Y < -0.5f)
                {
                    currentChoice++;
                    if (currentChoice > maxChoices)
                        currentChoice = maxChoices;

                    timer = 150;
                }
                if (kstate.IsKeyDown(Keys.Enter) || gstate.IsButtonDown(Buttons.A))
                {
                    //select
                    choiceMade = currentChoice;
                    end = true;

                    // Confirming resets the cooldown to 300 ms, which is longer than the 150 ms
                    // set after a move.
                    timer = 300;
                }
            }
        }

        /// <summary>
        /// Draw the choice box
        /// </summary>
        /// <param name="batch">the spritebatch</param>
        /// <param name="window">the default window</param>
        /// <param name="font">the default font</param>
        /// <param name="cursor">the default cursor</param>
        public void Draw(SpriteBatch batch, Window window, Font font, Cursor cursor)
        {
            batch.Draw(window.wide_tex, new Rectangle(50, (int)pos[phase].Y, 700, 160), new Color(255, 255, 255, 255));
            font.Draw(batch, font.large, text_1[phase] ?? "", new Vector2(160, pos[phase].Y - 8 + 48));
            font.Draw(batch, font.large, text_2[phase] ?? "", new Vector2(160, pos[phase].Y - 8 + 80));
            font.Draw(batch, font.large, text_3[phase] ?? "", new Vector2(160, pos[phase].Y - 8 + 112));
            
            // The cursor row lines up with the text rows: for currentChoice 1 it sits at pos.Y +
            // 72, the same offset as text_2 (pos.Y - 8 + 80).
            cursor.Draw(batch, 32, 32, new Vector2(128, (int)pos[phase].Y + 40 + 32 * currentChoice));
        }
    }
}
