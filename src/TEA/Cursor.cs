/*
 * Cursor sprite whose Draw also advances a pulsing alpha, so every Draw call changes how the next
 * one looks. The constructor stores only path strings, so tex needs a value before Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TEA
{
    public class Cursor : Sprite
    {
        public string tex_path;
        public Texture2D tex;

        public String crosshairPath;
        public Texture2D crosshair;

        public String barPath;
        public Texture2D bar;

        public int fade;
        public int fadeDirection;

        public void Draw(SpriteBatch batch, int width, int height, Vector2 pos)
        {
            // The cursor is drawn 32x32, shifted 32 pixels left and 16 up from pos.
            batch.Draw(this.tex, new Rectangle((int)pos.X - 32, (int)pos.Y - 16, 32, 32), new Color(255, 255, 255, fade));

            fade = fade + fadeDirection;
            // Starting at 250 and stepping by 5, fade hits 255 and reverses, then falls to 100 and
            // reverses again.
            if (fade >= 255 || fade <= 100)
                fadeDirection = fadeDirection * -1;

        }

        public Cursor(string path, string beamPath, string crossPath)
        {
            this.tex_path = path;
            this.barPath = beamPath;
            this.crosshairPath = crossPath;

            this.fadeDirection = 5;
            this.fade = 250;
        }

    }
}
