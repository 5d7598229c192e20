/*
 * Holds name-to-input tables that map the four face-button names to gamepad buttons and to
 * keyboard keys, plus a table of button textures keyed by name that starts empty.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;



namespace StarCrossII
{
    public class Controller
    {
        public Dictionary<string, Texture2D>  buttons;
        public Dictionary<string, Buttons>    config;
        public Dictionary<string, Keys>       windowsConfig;

        public Controller() {
            
            buttons = new Dictionary<string, Texture2D>();
            
            config = new Dictionary<string, Buttons>();
            // Dictionary.Add throws on a repeated key, so rebinding a name later must use the
            // indexer rather than Add.
            config.Add("A", Buttons.A);
            config.Add("B", Buttons.B);
            config.Add("X", Buttons.X);
            config.Add("Y", Buttons.Y);

            windowsConfig = new Dictionary<string, Keys>();
            windowsConfig.Add("A", Keys.A);
            windowsConfig.Add("B", Keys.B);
            windowsConfig.Add("X", Keys.X);
            windowsConfig.Add("Y", Keys.Y);
        
        }
    }
}
