using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using SpaceAdventure;

namespace AdventureRpg
{
    public class Credits
    {
        public string name;
        public Texture2D tex;
        public string texPath;
        public List<string> lines;
        public float pos;
        public bool isDone;

        public int timer;

        public string oldMusic;

        public Credits()
        {
            lines = new List<string>();
        }

        public Credits(string filename, string path)
        {
            name = filename;
            texPath = path;
            timer = 1000;

            lines = new List<string>();
            StreamReader reader = new StreamReader(@"Data/Credits/" + filename + ".txt");

            while (!reader.EndOfStream)
            {
                lines.Add(reader.ReadLine());
            }

            reader.Close();
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);

            // Counts down from the 1000 ms set in the constructor and is clamped at 0, so the
            // equality test below can allow skipping once the time is up.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }

            if (timer == 0)
            {
                if (keyboard.IsKeyDown(Keys.Back) || pad.IsButtonDown(Buttons.B))
                {
                    isDone = true;
                }
            }

            pos -= 0.5f;

            // With 10 lines the limit is -(320 + 600) = -920, which puts the last line, drawn at
            // 600 + 288 + pos, at y = -32, above the top edge.
            if (pos < -1 * ((32 * lines.Count) + 600))
            {
                isDone = true;
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            batch.Draw(tex, new Rectangle(0, 0, 800, 600), Color.White);
            for (int i = 0; i < lines.Count; i++)
            {
                font.Draw(batch, font.large, lines[i], new Vector2(64, 600 + 32*i + pos), Color.White);
            }
        }
    }
}
