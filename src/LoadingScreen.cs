/*
 * Pairs a texture path, stored by the constructor, with a texture field the constructor leaves
 * unset.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace StarCrossII
{
    public class LoadingScreen
    {
        public Texture2D tex;
        public string texPath;

        public LoadingScreen(string filename)
        {
            texPath = filename;
        }
    }
}
