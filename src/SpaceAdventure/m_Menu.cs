/*
 * Runs the space simulator's two-level menu: layer 0 is the main option list, and layer 1 is the
 * list of missions, hangar ships, store ships or mails picked from it. Update waits out the click
 * delay, then moves the current layer's cursor or passes Enter to Choose, which acts on the
 * SpaceShip's lists and save system. Draw shows both layers, the credits and the play time kept by
 * UpdateTimer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace SpaceAdventure
{
    /// <summary>
    /// The space simulator's menu: Up and Down choose, Enter takes, Back returns.
    /// </summary>
    public class m_Menu
    {
        public enum CurrentState { isInMainMenu, isInMissions, isInHangar, isInStore, isInMail }
        public static readonly string[] options = { "Missions", "Hangar", "Store", "Mail", "Difficulty", "Exit" };

        public CurrentState currentState;
        /// <summary>
        /// These are cursor rows, indexed by layer: pos[0].Y for the main list and pos[1].Y for the
        /// sublist. Only Y is used.
        /// </summary>
        public Vector2[] pos = new Vector2[2];
        public int layer;
        public int timer;
        /// <summary>
        /// The number of milliseconds to wait after each accepted input, so a held key or button
        /// acts once per 250 ms.
        /// </summary>
        public int clickDelay = 250;
        public int hours_played;
        public int minutes_played;
        public int seconds_played;

        public void UpdateTimer(GameTime gametime)
        {
            // All three counters hold milliseconds. This one drops to zero once past a minute, so
            // dividing by 1000 in Draw gives the seconds within the minute.
            seconds_played += gametime.ElapsedGameTime.Milliseconds;
            if (seconds_played > 60000)
                seconds_played = 0;

            minutes_played += gametime.ElapsedGameTime.Milliseconds;
            // This one likewise wraps after an hour, so dividing by 60000 gives the minutes within
            // the hour.
            if (minutes_played > 3600000)
                minutes_played = 0;

            // This counter never wraps.
            hours_played += gametime.ElapsedGameTime.Milliseconds;
        }

        public void Update(GameTime gametime, SpaceShip ship, Sound sound)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(ship.pIndex);

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer > 0)
                return;
            timer = 0;

            // Input is checked in the order Up, Down, Enter, Back, so only one action is taken per
            // accepted frame.
            if (keyboard.IsKeyDown(Keys.Up) || pad.IsButtonDown(Buttons.DPadUp))
            {
                Move(-1, ship, sound);
            }
            else if (keyboard.IsKeyDown(Keys.Down) || pad.IsButtonDown(Buttons.DPadDown))
            {
                Move(1, ship, sound);
            }
            else if (keyboard.IsKeyDown(Keys.Enter) || pad.IsButtonDown(Buttons.A))
            {
                sound.PlaySfx("decision");
                Choose(ship);
                timer = clickDelay;
            }
            else if (keyboard.IsKeyDown(Keys.Back) || pad.IsButtonDown(Buttons.B))
            {
                sound.PlaySfx("cancel");
                // Back on the main list also marks the simulator done; in either case the menu
                // returns to the main list.
                if (layer == 0)
                {
                    ship.isDone = true;
                }
                layer = 0;
                currentState = CurrentState.isInMainMenu;
                timer = clickDelay;
            }
        }

        // How many lines the list in front of the player has
        int Count(SpaceShip ship)
        {
            if (currentState == CurrentState.isInMissions)
                return ship.missions.Count;
            if (currentState == CurrentState.isInHangar)
                return ship.m_Ships.Count;
            if (currentState == CurrentState.isInStore)
                return ship.storeShips.Count;
            if (currentState == CurrentState.isInMail)
                return ship.mails.Count;
            return options.Length;
        }

        void Move(int step, SpaceShip ship, Sound sound)
        {
            sound.PlaySfx("cursor");
            // Clamp keeps the cursor between the first and last line; for example, Down on the
            // sixth main option stays at row 5.
            pos[layer].Y = MathHelper.Clamp(pos[layer].Y + step, 0, Count(ship) - 1);
            timer = clickDelay;
        }

        /// <summary>
        /// What Enter does on the line chosen.
        /// </summary>
        public void Choose(SpaceShip ship)
        {
            int line = (int)pos[layer].Y;
            if (layer == 1)
            {
                if (currentState == CurrentState.isInMissions)
                    ship.Fly(line);
                if (currentState == CurrentState.isInHangar)
                    ship.system.selectedShip = ship.m_Ships[line].name;
                if (currentState == CurrentState.isInStore)
                {
                    m_Ship sold = ship.storeShips[line];
                    // A store ship is bought only if no hangar ship has its name and the credits
                    // cover its price; a fresh m_Ship of that name then joins the hangar.
                    if (!ship.m_Ships.Exists(s => s.name == sold.name) && ship.system.credits >= sold.price)
                    {
                        ship.system.credits -= sold.price;
                        ship.m_Ships.Add(new m_Ship(sold.name));
                    }
                }
                return;
            }

            if (options[line] == "Exit")
            {
                ship.isDone = true;
                return;
            }
            if (options[line] == "Difficulty")
            {
                // Cycles rookie, pilot, lancer and back again. The multiplier becomes 1.0, 1.5 or
                // 2.0, and SpaceShip divides mission speed by it, so harder levels take longer.
                SpaceShip.currentDifficulty = (SpaceShip.Difficulty)(((int)SpaceShip.currentDifficulty + 1) % 3);
                SpaceShip.difficulty = 1.0f + 0.5f * (int)SpaceShip.currentDifficulty;
                return;
            }
            // Option rows 0 to 3 map to isInMissions through isInMail; for example, Hangar at row
            // 1 gives state 2. The sublist cursor starts at its top.
            currentState = (CurrentState)(line + 1);
            layer = 1;
            pos[1].Y = 0;
        }

        public void Draw(SpriteBatch batch, Font font, SpaceShip ship)
        {
            font.Draw(batch, font.large, "Space Simulator", new Vector2(64, 32));
            for (int i = 0; i < options.Length; i++)
            {
                string text = options[i] == "Difficulty" ? "Difficulty: " + SpaceShip.currentDifficulty : options[i];
                font.Draw(batch, font.medium, (layer == 0 && pos[0].Y == i ? "> " : "  ") + text, new Vector2(64, 96 + 32 * i));
            }

            int line = 0;
            if (currentState == CurrentState.isInMissions)
                foreach (m_Mission mission in ship.missions)
                    DrawLine(batch, font, line++, mission.name + (mission.isVr ? " (cleared)" : ""));
            if (currentState == CurrentState.isInHangar)
                foreach (m_Ship s in ship.m_Ships)
                    DrawLine(batch, font, line++, s.name + (s.name == ship.system.selectedShip ? " (selected)" : ""));
            if (currentState == CurrentState.isInStore)
                foreach (m_Ship s in ship.storeShips)
                    DrawLine(batch, font, line++, s.name + (ship.m_Ships.Exists(h => h.name == s.name) ? " (owned)" : " (" + s.price + " credits)"));
            if (currentState == CurrentState.isInMail)
            {
                foreach (m_Mail mail in ship.mails)
                    DrawLine(batch, font, line++, mail.subject);
                // The body of the mail under the sublist cursor is shown below the list.
                font.Draw(batch, font.small, ship.mails[(int)pos[1].Y].text, new Vector2(320, 416));
            }

            font.Draw(batch, font.small, "Credits: " + ship.system.credits, new Vector2(320, 544));
            font.Draw(batch, font.small, "Time: " + (hours_played / 3600000) + ":" + (minutes_played / 60000) + ":" + (seconds_played / 1000), new Vector2(64, 544));
        }

        void DrawLine(SpriteBatch batch, Font font, int line, string text)
        {
            font.Draw(batch, font.medium, (pos[1].Y == line ? "> " : "  ") + text, new Vector2(320, 96 + 32 * line));
        }
    }
}
