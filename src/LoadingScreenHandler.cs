/*
 * Shows one of four tip screens full-screen under a loading caption while a millisecond timer runs
 * down, and isDone reports when it has run out.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;

namespace StarCrossII
{
    /// <summary>
    /// The tip screens that are shown at times while a map loads.
    /// </summary>
    public class LoadingScreenHandler
    {
        public List<LoadingScreen> screens;
        public int currentScreen;
        public int timer;
        public bool isDone;

        public LoadingScreenHandler()
        {
            screens = new List<LoadingScreen>();
            screens.Add(new LoadingScreen("Explore"));
            screens.Add(new LoadingScreen("Battle"));
            screens.Add(new LoadingScreen("Special"));
            screens.Add(new LoadingScreen("Menu"));
            // It starts done with the timer at zero, so nothing is pending until timer is set.
            isDone = true;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                // Clamped at zero so the timer does not go negative, and the screen is marked
                // done.
                timer = 0;
                isDone = true;
            }
        }

        public void Draw(SpriteBatch batch, Controller controller, Font font)
        {
            // The chosen tip is stretched over the whole 800 by 600 screen.
            batch.Draw(screens[currentScreen].tex, new Rectangle(0, 0, 800, 600), Color.White);
            font.Draw(batch, font.large, "Loading...", new Vector2(560, 528));
        }
    }
}
