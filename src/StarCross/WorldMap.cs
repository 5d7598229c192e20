/*
 * Lets the player step through a list of locations on a world map image, then confirm or back out.
 * Update keeps the selected index in pos.Y, clamped to the list's range and guarded by a
 * millisecond cooldown. It sets done when the player confirms or cancels, and worldSelected tells
 * those two outcomes apart. Draw shows the map, the selected location's name in a box, and a
 * crosshair at that location's world_pos. tex must be loaded before Draw, since the constructor
 * only stores texPath.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TEA;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;

namespace StarCross
{
    public class WorldMap
    {
        public string[] places;
        public string texPath;
        public Texture2D tex;
        public List<Location> locations;
        public Vector2 pos;
        public int timer;
        /// <summary>
        /// The constructor does not set worldSelected, and this class only ever sets it to true, so
        /// a caller reusing the map has to clear it.
        /// </summary>
        public bool done, worldSelected;

        public WorldMap(string imagePath, List<Location> insertLocations)
        {
            done = false;
            timer = 300;
            locations = insertLocations;
            texPath = imagePath;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            KeyboardState kstate = Keyboard.GetState();
            GamePadState gstate = GamePad.GetState(pIndex);
            timer -= gametime.ElapsedGameTime.Milliseconds;

            if (timer <= 0)
            {
                timer = 0;
            }

            // Input counts only once the cooldown has run out. That happens 250 ms after a move,
            // 350 ms after confirming or cancelling, and 300 ms after construction.
            if (timer == 0)
            {
                if (kstate.IsKeyDown(Keys.Up) || gstate.DPad.Up == ButtonState.Pressed || gstate.ThumbSticks.Left.Y > 0.5f)
                {
                    pos.Y--;
                    if (pos.Y < 0)
                        pos.Y = 0;
                    timer = 250;
                }
                if (kstate.IsKeyDown(Keys.Down) || gstate.DPad.Down == ButtonState.Pressed || gstate.ThumbSticks.Left.Y < -0.5f)
                {
                    pos.Y++;
                    if (pos.Y > locations.Count - 1)
                        pos.Y = locations.Count - 1;
                    timer = 250;
                }
                // Right steps forward like Down and Left steps back like Up, so both axes walk the
                // same one-dimensional list of locations.
                if (kstate.IsKeyDown(Keys.Right) || gstate.DPad.Right == ButtonState.Pressed || gstate.ThumbSticks.Left.X > 0.5f)
                {
                    pos.Y++;
                    if (pos.Y > locations.Count - 1)
                        pos.Y = locations.Count - 1;
                    timer = 250;
                }
                if (kstate.IsKeyDown(Keys.Left) || gstate.DPad.Left == ButtonState.Pressed || gstate.ThumbSticks.Left.X < -0.5f)
                {
                    pos.Y--;
                    if (pos.Y < 0)
                        pos.Y = 0;
                    timer = 250;
                }
                if (kstate.IsKeyDown(Keys.Enter) || gstate.Buttons.A == ButtonState.Pressed)
                {
                    done = true;
                    worldSelected = true;
                    timer = 350;
                }
                if (kstate.IsKeyDown(Keys.Back) || gstate.Buttons.B == ButtonState.Pressed)
                {
                    // Back sets done without setting worldSelected. If Enter is held in the same
                    // frame, both flags end up set.
                    done = true;
                    timer = 350;
                }
            }
        }

        /// <summary>
        /// Draw the worldmap
        /// </summary>
        /// <param name="batch">the spritebatch</param>
        /// <param name="font">the default font</param>
        /// <param name="window">the default window</param>
        /// <param name="cursor">the default cursor</param>
        public void Draw(SpriteBatch batch, Font font, Window window, Cursor cursor)
        {
            batch.Draw(tex, new Rectangle(0, 0, 800, 600), Color.White);

            batch.Draw(window.wide_tex, new Rectangle(32, 32, 200, 48), new Color(255, 255, 255, 175));
            // Needs at least one location, because locations is indexed at the selected entry.
            font.Draw(batch, font.medium, locations[(int)pos.Y].world_name ?? "", new Vector2(48, 48));

            // The crosshair is drawn 16 pixels left of and above world_pos, at alpha 175.
            batch.Draw(cursor.crosshair, locations[(int)pos.Y].world_pos - new Vector2(16, 16), new Color(255, 255, 255, 175));
        }
    }
}
