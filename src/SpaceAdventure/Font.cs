/*
 * Draws text with a drop shadow. Every method first draws the string in black offset 2 pixels
 * right and down, then draws it again at the given position, inside a SpriteBatch the caller has
 * already begun. The four SpriteFont fields hold sizes for callers to pass back in, and color
 * holds the default text color. The overloads differ in how the text color is chosen: the color
 * field, a caller color, or a fixed gray.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceAdventure
{
    public class Font
    {
        //fonts
        public SpriteFont small;
        public SpriteFont medium;
        public SpriteFont large;
        public SpriteFont xLarge;
        public Color color;

        /// <summary>
        /// The parameterless constructor leaves color at its default, transparent black, so text
        /// drawn in the field color shows nothing until color is set.
        /// </summary>
        public Font() { }

        public Font(Color newColor) {
            this.color = newColor;
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, 
            Vector2 pos) {
            
            // The shadow is drawn first so the text lands on top; alpha 150 of 255 lets the
            // background show through.
            batch.DrawString(font, input, pos + new Vector2(2, 2), new 
                Color(0,0,0,150));
            batch.DrawString(font, input, pos, color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input,
           Vector2 pos, Color textColor) {

            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos,color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input,
          Vector2 pos, Color textColor, bool useColor) {

            // The shadow takes textColor's alpha, so fading the text also fades its shadow; at
            // alpha 0 both disappear.
            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, (int)textColor.A));
            // Draws in the passed color rather than the color field.
            batch.DrawString(font, input, pos, textColor);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input,
             Vector2 pos, Color textColor, int cutoff) {

            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, int x, int y,
            string input, Color textColor) {

            batch.DrawString(font, input, new Vector2(x,y) + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            // Position is given as separate x and y integers; otherwise this works like the
            // Vector2 forms.
            batch.DrawString(font, input, new Vector2(x, y), color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, int x, int y,
          string input) {

            batch.DrawString(font, input, new Vector2(x, y) + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            batch.DrawString(font, input, new Vector2(x, y), color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input,
            Vector2 pos, int cutoff) {
   
            batch.DrawString(font,input ,pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, color);
        }
        public void DrawGray(SpriteBatch batch, SpriteFont font, string input,
            Vector2 pos, int cutoff) {

            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            // Fixed mid gray (150,150,150), whatever the color field holds.
            batch.DrawString(font, input, pos, new Color(150,150,150));
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input,
           Vector2 pos) {

            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, new Color(150,150,150));
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input,
            Vector2 pos, Color textColor, int cutoff) {

            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, new Color(150,150,150));
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input,
            Vector2 pos, Color textColor) {

            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            batch.DrawString(font, input, pos, new Color(150,150,150));
        }

        public void DrawColor(SpriteBatch batch, SpriteFont font, string input,
        Vector2 pos, Color textColor) {

            batch.DrawString(font, input, pos + new Vector2(2, 2), new
                Color(0, 0, 0, 150));
            // Like the gray form, but the text uses the caller's color while the shadow keeps
            // alpha 150.
            batch.DrawString(font, input, pos, textColor);
        }
    }
}
