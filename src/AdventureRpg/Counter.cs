/*
 * Floating text with a set life: Update moves it by its velocity and ages it in milliseconds, and
 * both draw methods colour it through Fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceAdventure;

namespace AdventureRpg
{
    /// <summary>
    /// Text that rises and fades: the numbers of a battle and the
    /// "Unlocked!" of an achievement.
    /// </summary>
    public class Counter
    {
        public string text;
        public Vector2 pos;
        public Vector2 velocity;
        public Color color;
        public Texture2D tex;
        public int lifetime;
        public int maxLifeTime;

        public Counter(string text, Vector2 pos, Color color)
            : this(text, pos, color, Vector2.Zero, 3000)
        {
        }

        public Counter(string text, Vector2 pos, Color color, Vector2 velocity, int life)
        {
            this.text = text;
            this.pos = pos;
            this.color = color;
            this.velocity = velocity;
            this.maxLifeTime = life;
        }

        public void Update(GameTime gametime)
        {
            lifetime += gametime.ElapsedGameTime.Milliseconds;
            // Velocity is added once per call, that is per frame, and is not scaled by the elapsed
            // time.
            pos += velocity;
        }

        public void DrawMed(SpriteBatch batch, Font font)
        {
            font.Draw(batch, font.medium, text, pos, Fade(), true);
        }

        public void DrawLarge(SpriteBatch batch, Font font)
        {
            // An optional icon, 64 pixels square, drawn 72 pixels left of the text and 8 pixels
            // above it.
            if (tex != null)
                batch.Draw(tex, new Rectangle((int)pos.X - 72, (int)pos.Y - 8, 64, 64), Fade());
            font.Draw(batch, font.large, text, pos, Fade(), true);
        }

        // The colour, fading out over the last third of its life.
        Color Fade()
        {
            int left = maxLifeTime - lifetime;
            if (left * 3 >= maxLifeTime)
                return color;
            // Example: with maxLifeTime 3000 and lifetime 2500, left is 500, so alpha is
            // 255*500*3/3000 = 127; once lifetime passes the end, left clamps to 0 and alpha is 0.
            return new Color((int)color.R, (int)color.G, (int)color.B, 255 * System.Math.Max(left, 0) * 3 / maxLifeTime);
        }
    }
}
