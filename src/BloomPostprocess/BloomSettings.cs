/*
 * Defines an immutable set of bloom post-process parameters and a static table of named presets
 * built from it.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BloomPostprocess
{
    /// <summary>
    /// Plain value holder: every field is readonly and set once by the constructor, so a preset
    /// cannot change after creation.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;
        public readonly float BloomThreshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        /// <summary>
        /// Copies each argument into its field without checking ranges, so negative or zero values
        /// are kept as given.
        /// </summary>
        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity,
            float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// The array field itself is not readonly, so code can replace the table or any entry in
        /// it; a preset's index is its position here, with None at 0.
        /// </summary>
        public static BloomSettings[] PresetSettings = 
        {
            //                       Name          Thresh  Blur Bloom  Base  BlmSat BseSat
            new BloomSettings("None",       0, 0,   0,      1,    0,     1),
            new BloomSettings("Soften",     0.4f, 1,   0.75f, 0.8f, 1.2f, 0.7f),
            new BloomSettings("Treasure",   0.4f, 8,   0.75f, 0.8f, 2f, 0f),
            new BloomSettings("Mana",       0.1f, 8,   1.1f, 0.8f, 1.5f, 0.7f),
            new BloomSettings("Swift",      0, 2,   0.8f, 0.5f, 1f, 1f),
            new BloomSettings("Ghost",      0.3f, 16,   1.25f, 0.8f, 0, 0f),
            new BloomSettings("Traps",      0.4f, 8,   1.5f, 0.65f,0f, 1f),
            new BloomSettings("Safe",       0.2f, 16,   1.5f, 0.8f, 0f, 1f),
        };
    }
}
