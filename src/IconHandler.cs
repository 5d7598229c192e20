/*
 * Drives a pulsing icon scale that grows and shrinks between about 1.0 and 1.25, moving 0.01 per
 * Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using StarCross;

namespace StarCrossII
{
    public class IconHandler
    {
        public float scale;
        public int timer;
        public int direction;
        public IconHandler() {
            timer = 0;
            direction = 1;
            scale = 1.0f;        
        }

        public void Update() {
            scale += .01f * direction;
            // The check runs after the step, so the scale passes a bound by up to one step before
            // turning back.
            if (scale > 1.25f || scale < 1.0f) {

                direction *= -1;
            }        
        }
    }
}
