/*
 * Tracks the frame index of a sprite animation from elapsed game time. Update and Animate each
 * count timer down by the elapsed milliseconds. When it reaches zero they advance one frame and
 * reload timer from timer_delay. Frames run from 0 to maxframes inclusive; after the last one the
 * index wraps to 0 if repeat is set and otherwise stays at maxframes. Animate also copies the
 * current frame out of a sprite sheet into its own texture and returns that texture. Reset rewinds
 * only the frame and leaves timer as it is.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceAdventure;
using StarCrossII;

namespace TEA
{
    public class Animation
    {
        public int frame;
        public int maxframes;
        /// <summary>
        /// Starts at 0, so the first Update or Animate call advances to frame 1 at once.
        /// </summary>
        public int timer;
        public Rectangle source;
        public Texture2D tex;

        public string tex_path;
        public string texture_source;

        public int sizex;
        public int sizey;
        public int startx;
        public int starty;

        public Vector2 start;
        public Vector2 size;

        public Color[] sprite_data;

        protected bool repeat;

        protected int timer_delay;
        protected int max_animations;

        public List<Texture2D> textures = new List<Texture2D>();

        //vert long
        public Animation(string source, bool rep, int delay, int frames, int startx)
        {
            frame = 0;
            texture_source = source;
            maxframes = frames;
            this.startx = startx;
            repeat = rep;
            timer_delay = delay;
        }

        public Animation(string tex_source, bool rep, int delay, Vector2 start_pos, Vector2 frame_size, int frames)
        {
            texture_source = tex_source;
            frame = 0;
            maxframes = frames;
            start = start_pos;
            size = frame_size;
            repeat = rep;
            timer_delay = delay;
        }

        public Animation(bool rep, int delay, Vector2 start_pos, Vector2 frame_size, int frames)
        {
            frame = 0;
            maxframes = frames;
            start = start_pos;
            size = frame_size;
            repeat = rep;
            timer_delay = delay;
        }

        ~Animation()
        {
        }

        //Doesn't really apply to TEA, is for using spritesheets for animations.
        public Texture2D Animate(GameTime gametime, Texture2D player_tex, GraphicsDevice device)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;

            if (timer <= 0)
            {
                frame++;
                // With maxframes 3 and repeat set, the frames go 0, 1, 2, 3, 0; without repeat
                // they stop at 3.
                if (frame > maxframes)
                {
                    if (repeat == true)
                    {
                        frame = 0;
                    }
                    else
                    {
                        frame = maxframes;
                    }
                }

                timer = timer_delay;
            }
            // Frames sit side by side in one row: with start (0,64), size (32,32) and frame 2, the
            // rectangle is (64,64,32,32).
            source = new Rectangle((int)start.X + frame * (int)size.X, (int)start.Y, (int)size.X, (int)size.Y);

            // tex is created once at the frame size and reused afterwards, so size must stay the
            // same, or sprite_data will no longer match tex.
            if (tex == null)
                tex = new Texture2D(device, (int)size.X, (int)size.Y, true, SurfaceFormat.Color);
            sprite_data = new Color[(int)(size.X * size.Y)];
            // Clears texture slot 0 so that tex is not bound to the device while SetData writes to
            // it.
            device.Textures[0] = null;
            player_tex.GetData(0, source, sprite_data, 0, sprite_data.Length);
            tex.SetData(sprite_data, 0, sprite_data.Length);
            return tex;
        }

        public int Update(GameTime gametime)
        {
            timer -= gametime.ElapsedGameTime.Milliseconds;

            if (timer <= 0)
            {
                frame++;
                if (frame > maxframes)
                {
                    if (repeat == true)
                    {
                        frame = 0;
                    }
                    else
                    {
                        frame = maxframes;
                    }
                }

                timer = timer_delay;
            }

            return frame;
        }

        public void Reset()
        {
            frame = 0;
        }
    }
}
