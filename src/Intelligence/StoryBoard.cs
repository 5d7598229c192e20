/*
 * Pages through a picture story read from a tab-separated file: the constructor fills parallel
 * lists of picture paths and captions, Update turns a page on Enter or gamepad A once the 500 ms
 * timer has run out, and Draw shows the page's picture full screen with its caption. textures must
 * hold one texture per path, in the same order, before Draw runs.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;
using TEA;

namespace Intelligence
{
    /// <summary>
    /// A story told in pictures: each line of Data/StoryBoards/[name].txt is a
    /// picture of System/Screens and, after a tab, the words shown under it.
    /// </summary>
    public class StoryBoard
    {
        public List<string> texturePaths = new List<string>();
        public List<string> lines = new List<string>();
        public List<Texture2D> textures = new List<Texture2D>();
        public string oldMusic;
        public int page;
        public int timer;
        public bool isDone;

        public StoryBoard(string filename)
        {
            StreamReader reader = new StreamReader("Data/StoryBoards/" + filename + ".txt");
            while (!reader.EndOfStream)
            {
                string[] line = reader.ReadLine().Split('\t');
                texturePaths.Add(line[0]);
                // A line without a tab gets an empty caption, so lines stays as long as
                // texturePaths and page indexes both.
                lines.Add(line.Length > 1 ? line[1] : "");
            }
            reader.Close();
            timer = 500;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;

            if (timer == 0 && (keyboard.IsKeyDown(Keys.Enter) || pad.IsButtonDown(Buttons.A)))
            {
                sound.PlaySfx("decision");
                page++;
                timer = 500;
                // Past the end, say page 3 of 3 pictures, page drops back to 2 so Draw still has a
                // picture, and isDone is set.
                if (page >= texturePaths.Count)
                {
                    page = texturePaths.Count - 1;
                    isDone = true;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            batch.Draw(textures[page], new Rectangle(0, 0, 800, 600), Color.White);
            font.Draw(batch, font.medium, lines[page], new Vector2(64, 512));
        }
    }
}
