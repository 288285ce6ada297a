/*
 * Serializable display and audio settings. Defaults builds an 800x600 windowed setup with normal
 * effects and music volume.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fentato.Engine
{
    [Serializable]
    public class SavedSettings
    {
        public int fullscreen;
        public int windowWidth;
        public int windowHeight;
        public Volume sfxVolume;
        public Volume musicVolume;
        /// <summary>
        /// Sixteen reserved ints, all zero by default.
        /// </summary>
        public int[] padding = new int[16]; // for future needs

        public static SavedSettings Defaults()
        {
            SavedSettings def = new SavedSettings();
            def.fullscreen = 0;
            def.windowHeight = 600;
            def.windowWidth = 800;
            def.sfxVolume = Volume.Normal;
            def.musicVolume = Volume.Normal;

            // The bound 16 must match the padding array's length, or this loop throws.
            for (int i = 0; i < 16; i++)
            {
                def.padding[i] = 0;
            }

            return def;
        }
    }
}
