/*
 * Runs a full-screen 800x600 transition. The constructor picks one of four effects from an integer
 * and seeds its state, Update advances it one step per call, and Draw renders the current step
 * over an optional captured background. Fades tint the whole screen with color at a changing
 * alpha. The dissolve effects split the screen into a 100 by 75 grid of 8-pixel cells, each with a
 * byte counter in fades that falls every step. isDone turns true once screenAlpha reaches its end
 * value, so callers poll it after Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Transition
    {
        public enum TranType { FadeIn, FadeOut, WipeRight, WipeLeft, 
            Dissolve, PicDissolve };
        public Texture2D screen;
        public Texture2D screenTex;
        public Texture2D fadeTex;

        public string screenTexPath;
        public string fadeTexPath;
        // 100 x 75
        public byte[,] fades;
        public Color color;
        public Color currentColor;
        public Color[,] tranColors;
        public int screenAlpha;
        public string sound;
        public int tranSpeed;
        public int maxTran;
        public bool isDone;
        public TranType tranType;

        /// <summary>
        /// tran 0 is fade out, 1 fade in, 2 random dissolve and 3 picture dissolve. Any other value
        /// leaves tranType at its default FadeIn with screenAlpha 0, so the first Update finishes
        /// it.
        /// </summary>
        public Transition(int tran, Color col, int speed, Random rand)
        {
            fades = new byte[100, 75];
            tranSpeed = speed;
            if (tran == 0)
            {
                tranType = TranType.FadeOut;
                screenAlpha = 0;
                color = col;
                // Only the paths are recorded here; screenTex has to hold a texture before Draw
                // runs, since every effect draws it.
                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";
                // maxTran is set only in this branch, and only the fade-out step reads it, as the
                // final alpha.
                maxTran = 255;
            }
            if (tran == 1)
            {
                tranType = TranType.FadeIn;
                screenAlpha = 254;
                color = col;
                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";
            }
            if (tran == 2)
            {
                tranType = TranType.Dissolve;
                screenAlpha = 155;
                color = col;
                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";
                for (int a = 0; a < 100; a++)
                    for (int b = 0; b < 75; b++)
                    {
                        // 254 - rand.Next(100) gives 155 to 254, so each cell gets a random head
                        // start; a cell at 155 is hidden long before one at 254.
                        fades[a, b] = (byte)(254 - rand.Next(100));
                    }
                // The three-argument Color is fully opaque, so dissolve cells are drawn solid.
                currentColor =
                    new Color(color.R,
                        color.G,
                        color.B);
            }
            if (tran == 3)
            {
                tranType = TranType.PicDissolve;
                screenAlpha = 255;
                color = col;
                screenTexPath = "System/Pane";
                fadeTexPath = "System/Whirl";
                for (int a = 0; a < 100; a++)
                    for (int b = 0; b < 75; b++)
                    {
                        // Every cell starts equal; the order in which cells vanish comes from the
                        // per-cell threshold in tranColors that Draw compares against.
                        fades[a, b] = 254;
                    }
                currentColor =
                    new Color(color.R,
                        color.G,
                        color.B);
            }
            isDone = false;
        }

        public void Update()
        {
            //fading out
            if (tranType == TranType.FadeOut)
            {
                // The alpha is captured before the step, so the first frame is fully transparent.
                // For example, speed 51 draws 0, 51, 102, 153 and 204, then clamps to 255 with
                // isDone set.
                currentColor = new Color(
                    (int)color.R,
                    (int)color.G,
                    (int)color.B,
                     (byte)screenAlpha);
                screenAlpha += tranSpeed;
                //if the alpha exceeds the maximum
                if (screenAlpha >= maxTran)
                {
                    screenAlpha = maxTran;
                    isDone = true;
                }
            }
            //fading in
            if (tranType == TranType.FadeIn)
            {
                currentColor = new Color(
                    (int)color.R,
                    (int)color.G,
                    (int)color.B,
                     (byte)screenAlpha);
                // Starts from 254 and counts down; the clamp stops the alpha going negative before
                // the byte cast on a later call.
                screenAlpha -= tranSpeed;
                if (screenAlpha <= 0)
                {
                    screenAlpha = 0;
                    isDone = true;
                }
            }
            //furiously fading random tiles
            if (tranType == TranType.Dissolve ||
                tranType == TranType.PicDissolve) {
                
                for (int a = 0; a < 100; a++)
                    for (int b = 0; b < 75; b++)
                    {
                        // Clamping to 0 avoids byte wraparound: subtracting 5 from a counter at 3
                        // would wrap to 254 and bring the cell back.
                        if (fades[a, b] >= tranSpeed)
                            fades[a, b] -= (byte)tranSpeed;
                        else fades[a, b] = 0;
                    }
                // screenAlpha acts only as a countdown here. Dissolve at speed 5 starts at 155 and
                // finishes after 31 steps, by which point even a 254 cell is at 99 and hidden.
                screenAlpha -= tranSpeed;
                if (screenAlpha <= 0)
                {
                    screenAlpha = 0;
                    isDone = true;
                }
            }
        }

        public void Draw(SpriteBatch batch)
        {
            if (screen != null)
            {
                // The captured screen, when present, is drawn first, full size and untinted, so
                // the effect sits on top of it.
                batch.Draw(screen, new Rectangle(0, 0, 800, 600), Color.White);
            }
            if (tranType == TranType.FadeIn || tranType == TranType.FadeOut)
            {
                batch.Draw(screenTex, new Rectangle(0, 0, 800, 600), currentColor);
            }
            if (tranType == TranType.Dissolve)
            {
                for (int a = 0; a < 100; a++)
                    for (int b = 0; b < 75; b++)
                    {
                        // A cell stays covered while its counter is above 100; a cell starting at
                        // 155 at speed 5 is hidden after 11 steps.
                        if (fades[a, b] > 100)
                            batch.Draw(screenTex, new Rectangle(8 * a, 8 * b, 8, 8), currentColor);
                    }
            }
            if (tranType == TranType.PicDissolve)
            {
                for (int a = 0; a < 100; a++)
                    for (int b = 0; b < 75; b++)
                    {
                        // Each cell's threshold is the red channel of the matching tranColors
                        // entry, so that 100 by 75 array must be filled before Draw. Cells with
                        // higher red uncover earlier as the shared counter falls from 254.
                        if (fades[a, b] > tranColors[a, b].R)
                            batch.Draw(screenTex, new Rectangle(8 * a, 8 * b, 8, 8), currentColor);
                    }
            }
        }


    }
}
