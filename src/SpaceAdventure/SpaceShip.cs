using System.Collections.Generic;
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
        public enum CurrentState { isInGame, isInMission }
        public enum Difficulty { rookie, pilot, lancer }

        public static string storagePath = "StarCrossII";
        public static Rectangle screenSize = new Rectangle(0, 0, 800, 600);
        public static float difficulty = 1.0f;
        public static Difficulty currentDifficulty = Difficulty.rookie;

        public CurrentState currentState;
        public bool isDone;
        public PlayerIndex pIndex;
        public Sound sound;
        public m_Menu menu;
        public List<m_Mission> missions = new List<m_Mission>();
        public List<m_Ship> m_Ships = new List<m_Ship>();
        public List<m_Ship> storem_Ships = new List<m_Ship>();
        public List<m_Mail> mails = new List<m_Mail>();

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

        public void Initialize()
        {
            missions.Add(new m_Mission("Training Flight"));
            m_Ships.Add(new m_Ship("Zip Stream"));
            storem_Ships.Add(new m_Ship("Star Lancer"));
            mails.Add(new m_Mail("Welcome"));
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
            menu.UpdateTimer(gameTime);

            if (currentState == CurrentState.isInGame)
            {
                menu.Update(gameTime, this, sound);
            }
            else
            {
                distance += m_Ships[ship].speed * gameTime.ElapsedGameTime.Milliseconds / 1000f / difficulty;
                if (distance >= missions[mission].length)
                {
                    sound.PlaySfx("decision");
                    missions[mission].isVr = true;
                    currentState = CurrentState.isInGame;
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
        /// Sets off on a mission in a ship of the hangar.
        /// </summary>
        public void Fly(int mission, int ship)
        {
            this.mission = mission;
            this.ship = ship;
            distance = 0;
            currentState = CurrentState.isInMission;
        }

        public void Draw(GameTime gameTime, SpriteBatch batch)
        {
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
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
