/*
 * Models one drifting fog patch: Update slides it left while its alpha climbs to 255 and falls
 * back to 0, and Draw renders it with that alpha. isDone is set once it has faded out or drifted
 * past x = -1600.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TEA;
using StarCrossII;

namespace AdventureRpg
{
    public class Fog
    {
        public Vector2 speed;
        public Vector2 pos;
        public bool isDone = false;
        public int fade;
        public int fadeDirection;
        public int lifetime;

        public Fog(Vector2 mapSize)
        {
            speed = new Vector2(-1.1f, 0);
            // The -800 and -600 offsets let a patch start up to one 800x600 area left of and above
            // the map origin.
            pos = new Vector2(Main.rand.Next((int)mapSize.X + 800) - 800, Main.rand.Next((int)mapSize.Y + 600) - 600);
            fade = 1;
            fadeDirection = 1;
        }

        public void Update(GameTime gametime)
        {

            pos += speed;

            fade += fadeDirection;
            // At one step per Update, alpha peaks after 254 updates and reaches 0 about 255 later,
            // unless the x limit ends it first.
            if (fade >= 255)
            {
                fadeDirection *= -1;
                fade = 255;
            }
            if (fade <= 0)
            {
                isDone = true;
                fade = 0;
            }

            if (pos.X < -1600)
                isDone = true;
        }

        public void Draw(SpriteBatch batch, Texture2D tex)
        {
            batch.Draw(tex, new Vector2(320 + (int)pos.X, 240 + (int)pos.Y), new Rectangle(0, 0, tex.Width, tex.Height), new Color(255, 255, 255, fade));
        }

    }
}
