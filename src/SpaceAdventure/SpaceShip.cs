using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace SpaceAdventure
{
    /// <summary>
    /// The space simulator of Century Station: a menu over the missions, the
    /// hangar, the ship store, the mails and the difficulty, and the missions
    /// themselves, each flown until its distance is covered.
    /// </summary>
    public class SpaceShip
    {
        /// <summary>
        /// isInGame shows the menu; isInMission advances distance until the mission length is
        /// reached.
        /// </summary>
        public enum CurrentState { isInGame, isInMission }
        public enum Difficulty { rookie, pilot, lancer }

        /// <summary>
        /// Name of the storage container used by System's save and load.
        /// </summary>
        public static string storagePath = "StarCrossII";
        /// <summary>
        /// Written to and read back from the save file.
        /// </summary>
        public static Rectangle screenSize = new Rectangle(0, 0, 800, 600);
        /// <summary>
        /// Divides mission progress, so higher values mean slower missions; m_Menu.Choose sets 1.0,
        /// 1.5 or 2.0.
        /// </summary>
        public static float difficulty = 1.0f;
        public static Difficulty currentDifficulty = Difficulty.rookie;

        public CurrentState currentState;
        public bool isDone;
        public PlayerIndex pIndex;
        public Sound sound;
        public m_Menu menu;
        public List<m_Mission> missions = new List<m_Mission>();
        public List<m_Ship> m_Ships = new List<m_Ship>();
        public List<m_Ship> storeShips = new List<m_Ship>();
        public List<m_Mail> mails = new List<m_Mail>();
        // The save system that keeps the simulator's credits and chosen ship
        public System system;

        // The mission being flown, the ship flying it and how far it has come
        public int mission;
        public int ship;
        public float distance;

        Font font;
        Texture2D background;

        public SpaceShip(ContentManager content)
        {
            sound = new Sound();
            menu = new m_Menu();
        }

        /// <summary>
        /// Reads the missions, the mails and the ships from the Database: a ship
        /// without a price starts in the hangar, the others are sold in the store.
        /// </summary>
        public void Initialize()
        {
            foreach (string name in Names("Mission"))
                missions.Add(new m_Mission(name));
            foreach (string name in Names("Ship"))
            {
                m_Ship s = new m_Ship(name);
                (s.price == 0 ? m_Ships : storeShips).Add(s);
            }
            foreach (string name in Names("Mail"))
                mails.Add(new m_Mail(name));
        }

        // The first column of a Database file's rows, below its header
        static IEnumerable<string> Names(string file)
        {
            // Skip(1) drops the header row, and each remaining row gives its text before the first
            // tab; a blank row gives an empty name.
            return File.ReadAllLines("Database/" + file + ".txt").Skip(1).Select(line => line.Split('\t')[0]);
        }

        public void LoadContent(ContentManager content)
        {
            font = new Font(new Color(200, 200, 255));
            font.small = content.Load<SpriteFont>("Fonts/small");
            font.medium = content.Load<SpriteFont>("Fonts/medium");
            font.large = content.Load<SpriteFont>("Fonts/large");
            background = content.Load<Texture2D>("MiniGame/Space");
        }

        public void Update(GameTime gameTime, ContentManager content, Sound sound)
        {
            // Runs in both states, so play time also counts during missions.
            menu.UpdateTimer(gameTime);

            if (currentState == CurrentState.isInGame)
            {
                menu.Update(gameTime, this, sound);
            }
            else
            {
                // Progress per update is speed * ms / 1000 / difficulty; for example, speed 40
                // over 16 ms at difficulty 1.5 adds 40 * 16 / 1000 / 1.5 ≈ 0.43.
                distance += m_Ships[ship].speed * gameTime.ElapsedGameTime.Milliseconds / 1000f / difficulty;
                // On arrival the mission is marked cleared, its reward is paid, and the menu
                // returns.
                if (distance >= missions[mission].length)
                {
                    sound.PlaySfx("decision");
                    missions[mission].isVr = true;
                    system.credits += missions[mission].reward;
                    currentState = CurrentState.isInGame;
                    // Makes the menu ignore input for clickDelay ms, so a key still held does not
                    // also act as a menu press.
                    menu.timer = menu.clickDelay;
                }
                else if (Keyboard.GetState().IsKeyDown(Keys.Back) || GamePad.GetState(pIndex).IsButtonDown(Buttons.B))
                {
                    sound.PlaySfx("cancel");
                    currentState = CurrentState.isInGame;
                    menu.timer = menu.clickDelay;
                }
            }
        }

        /// <summary>
        /// Sets off on a mission in the ship chosen in the hangar.
        /// </summary>
        public void Fly(int mission)
        {
            this.mission = mission;
            // selectedShip must name a ship in m_Ships; otherwise FindIndex gives -1 and
            // m_Ships[ship] fails in Update and Draw.
            ship = m_Ships.FindIndex(s => s.name == system.selectedShip);
            distance = 0;
            currentState = CurrentState.isInMission;
        }

        public void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Immediate mode sends each draw in call order, which keeps every text shadow under
            // its text.
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // Always stretched to 800x600, independent of screenSize.
            batch.Draw(background, new Rectangle(0, 0, 800, 600), Color.White);
            if (currentState == CurrentState.isInGame)
            {
                menu.Draw(batch, font, this);
            }
            else
            {
                font.Draw(batch, font.large, missions[mission].name, new Vector2(64, 64));
                font.Draw(batch, font.medium, m_Ships[ship].name + ": " + (int)distance + " / " + missions[mission].length, new Vector2(64, 128));
                font.Draw(batch, font.small, "Back: abort the mission", new Vector2(64, 544));
            }
            batch.End();
        }
    }
}
