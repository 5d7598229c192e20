/*
 * Holds the textures that dialogue boxes share: wide_tex as the box background and faces as
 * portraits keyed by the header a Scene shows.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using SpaceAdventure;

namespace TEA
{
    public class Window
    {
        public Texture2D wide_tex;
        public Dictionary<string, Texture2D> faces = new Dictionary<string, Texture2D>();

        public Window()
        {
        }
    }
}
