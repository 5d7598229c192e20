/*
 * Runs the title screen as a two-state menu: Main lists four story options and Load shows five
 * save slots. Update reads the keyboard and gamepad, moves a cursor held in pos.Y, and uses timer
 * as a cooldown so a held key moves one step per interval. Choosing the second Main option
 * switches to Load and fills the files array through LoadSaveFiles, falling back to Main if that
 * throws. Draw reads the same titlestate, pos and files to render the menu text, save slot faces
 * and play times.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using StarCross;

namespace TEA
{
    public class Title
    {
        public enum TitleState
        {
            Main,
            Load
        }
        public Texture2D title_tex;
        public Vector2 pos;
        public TitleState titlestate;
        /// <summary>
        /// Milliseconds left before input is read again. Update counts it down by elapsed game time
        /// and clamps it at 0.
        /// </summary>
        public int timer;
        public Title()
        {
            this.titlestate = TitleState.Main;
        }
        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound, List<StarCrossII.Player> players, List<Npc> npcs, List<Equip> equips, List<Item> items, List<Tech> techs, List<Magick> magicks, Map_Handler map_handler, Player_Handler player_handler, Item_Handler item_handler, Equipment_Handler equipment_handler, Tech_Handler tech_handler, Magick_Handler magick_handler, SaveFile[] files, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            KeyboardState kb = Keyboard.GetState();
            GamePadState gp = GamePad.GetState(pIndex);
            this.timer -= gametime.ElapsedGameTime.Milliseconds;
            if (this.timer <= 0)
                this.timer = 0;
            // Every input check sits under this test, so nothing responds until the cooldown ends.
            // A cursor move sets 150, and a selection or cancel sets 250.
            if (timer == 0)
            {
                if (kb.IsKeyDown(Keys.Up) || gp.DPad.Up == ButtonState.Pressed || gp.ThumbSticks.Left.Y > 0.5f)//Move cursor up
                {
                    sound.PlaySfx("cursor");
                    this.pos.Y--;
                    if (this.pos.Y < 0)
                        this.pos.Y = 0;
                    this.timer = 150;
                }

                if (kb.IsKeyDown(Keys.Down) || gp.DPad.Down == ButtonState.Pressed || gp.ThumbSticks.Left.Y < -0.5f)//Move cursor down
                {
                    sound.PlaySfx("cursor");
                    this.pos.Y++;
                    // Main has four rows (0 to 3) and Load has five (0 to 4), matching what Draw
                    // shows.
                    if (this.titlestate == TitleState.Main && this.pos.Y > 3)
                        this.pos.Y = 3;
                    if (titlestate == TitleState.Load && pos.Y > 4)
                        pos.Y = 4;
                    this.timer = 150;
                }

                if (kb.IsKeyDown(Keys.Enter) || gp.Buttons.A == ButtonState.Pressed)//Makes a selection
                {
                    sound.PlaySfx("decision");
                    // Checked before the Main branch, so a switch into Load further down is not
                    // treated as a file choice in the same frame.
                    if (titlestate == TitleState.Load)//If the player has chosen a file to load
                    {
                        this.pos.Y = 0;
                    }
                    
                    if (titlestate == TitleState.Main)
                    {
                        // In this method only row 1 (Resume Story) has an action; the other rows
                        // just play the sound and reset the timer.
                        switch ((int)pos.Y)
                        {
                            case 1://If the player is loading from a file
                                this.titlestate = TitleState.Load;
                                pos.Y = 0;
                                // A failure while reading save data returns to Main instead of
                                // staying in Load.
                                try
                                {
                                    LoadSaveFiles(files, players, device, deviceManager, ref container);
                                }
                                catch
                                {
                                    titlestate = TitleState.Main;
                                    this.timer = 250;
                                }
                                break;
                        }
                    }
                    // Overrides the 250 set in the catch with the same value, so both paths end
                    // with the same delay.
                    this.timer = 250;
                }

                // Back only acts in Load; in Main it is ignored without a sound.
                if (kb.IsKeyDown(Keys.Back)|| gp.Buttons.B == ButtonState.Pressed)//The player wants to back out of the load selection
                {
                    if (titlestate == TitleState.Load)//reverts the title state to it's original state
                    {
                        sound.PlaySfx("cancel");
                        this.titlestate = TitleState.Main;
                        this.pos.Y = 0;
                        this.timer = 250;
                    }
                }
            }
        }
        public void Draw(SpriteBatch batch, SpaceAdventure.Font font, Cursor cursor, Window window, SaveFile[] files, Texture2D menuTex)
        {
            batch.Draw(this.title_tex, new Vector2(0, 0), Color.White);
            if (titlestate == TitleState.Main)
            {
                font.Draw(batch, font.large, "Begin Story", new Vector2(288, 432));
                font.Draw(batch, font.large, "Resume Story", new Vector2(288, 464));
                font.Draw(batch, font.large, "End Story", new Vector2(288, 496));
                font.Draw(batch, font.large, "Credits", new Vector2(288, 528));
                // Text rows start at y 432 and are 32 apart, so a cursor at 436 + pos.Y * 32 lines
                // up with row pos.Y. For example, 2 gives 500, beside End Story at 496.
                cursor.Draw(batch, 256, 32, new Vector2(281.6f, 436 + pos.Y * 32));
            }
            if (titlestate == TitleState.Load)
            {
                batch.Draw(menuTex, new Vector2(0, 0), Color.White);
                // Indexes files 0 to 4, so the array needs at least five non-null entries.
                for (int d = 0; d <= 4; d++)
                {
                    if (files[d].players != null && files[d].players.Count > 0)
                    {
                        int face = 0;
                        foreach (StarCrossII.Player s in files[d].players)
                        {
                            // Only party members with party_slot below 3 get a face, placed left
                            // to right 64 pixels apart.
                            if (s.party_slot < 3)
                            {
                                batch.Draw(window.faces[s.name], new Rectangle(64 + 64 * face, 64 + (96) * d, 64, 64), Color.White);
                                face++;
                            }
                        }
                        // The divisors are milliseconds per hour, minute and second, so hoursSaved
                        // 7200000 shows 2. The parts are printed without zero padding.
                        font.Draw(batch, font.large, 352, (int)(64 + (96 * d)), (files[d].hoursSaved / 3600000) + ":" + (files[d].minutesSaved / 60000) + ":" + (files[d].secondsSaved / 1000));
                    }
                    else
                    {
                        font.Draw(batch, font.large, "--Empty File--", new Vector2(64, 64 + (96 * d)));
                        font.Draw(batch, font.large, 352, (int)(64 + (96 * d)), "00:00:00");
                    }
                }
                // Slot rows are 96 pixels tall starting at y 64, so the cursor's y is 64 + 96 *
                // pos.Y.
                cursor.Draw(batch, 480, 64, new Vector2(64 - (8), 64 + ((96) * pos.Y)));
            }
        }
        /// <summary>
        /// Replaces every element of files with a new SaveFile built for slot index d, filling the
        /// caller's array in place.
        /// </summary>
        public void LoadSaveFiles(SaveFile[] files, List<StarCrossII.Player> players, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            for (int d = 0; d < files.Length; d++)
            {
                files[d] = new SaveFile(d, players, device, deviceManager, ref container);
            }
        }
    }
}
