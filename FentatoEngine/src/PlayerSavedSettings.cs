using System;
using Microsoft.Xna.Framework.Input;

namespace Fentato.Engine
{
    [Serializable]
    public class PlayerSavedSettings
    {
        // WARNING: due to the way we declare the array, its size (16) is fixed and cannot be changed or our save / load will break
        public int[] padding = new int[16]; // for future needs

        public Sensitivity sensitivity;
        public int vibration;
        public int invertY;
        public int invertCameraY;
        public int toggleCompass;
        public int playedMoreThanOnce;

        /// <summary>
        /// Flags are stored as ints, 0 off and 1 on, like the other toggles here.
        /// </summary>
        public int autoCenter;

        // the following value holds bitfield values for the various events that only happen once per game. We keep this as a value rather than
        // individual bools so we don't need to condense smallers variables back together
        public int eventsPlayedBitField; 

        // we use these to convert Sensitivity to actual floats
        private static float[] sensitivityScale = new float[] { 0.5f, 0.75f, 1f, 1.25f, 1.5f };
        /// <summary>
        /// Read-only only as a reference: callers can still overwrite entries, which changes the
        /// scale for every player.
        /// </summary>
        public static float[] SensitivityScale { get { return sensitivityScale; } }

        /// <summary>
        /// Returns four separate instances, one per player slot, so changing one player's settings
        /// never touches another's.
        /// </summary>
        public static PlayerSavedSettings[] AllDefaults()
        {
            PlayerSavedSettings[] def = new PlayerSavedSettings[4];
            for (int i = 0; i < 4; i++)
            {
                def[i] = new PlayerSavedSettings();
                def[i].sensitivity = Sensitivity.Normal;
                def[i].vibration = 1;
                def[i].invertY = 0;
                def[i].invertCameraY = 0;
                def[i].toggleCompass = 1;
                def[i].playedMoreThanOnce = 0;
                def[i].autoCenter = 1;
                def[i].eventsPlayedBitField = 0;

                for (int j = 0; j < 16; j++)
                {
                    def[i].padding[j] = 0;
                }
            }

            return def;
        }

        /// <summary>
        /// Must set the same values as AllDefaults; a change here has to be made in both places.
        /// </summary>
        public static PlayerSavedSettings Defaults()
        {
            PlayerSavedSettings def = new PlayerSavedSettings();
            def.sensitivity = Sensitivity.Normal;
            def.vibration = 1;
            def.invertY = 0;
            def.invertCameraY = 0;
            def.toggleCompass = 1;
            def.playedMoreThanOnce = 0;
            def.autoCenter = 1;
            def.eventsPlayedBitField = 0;

            for (int i = 0; i < 16; i++)
            {
                def.padding[i] = 0;
            }

            return def;
        }
    }
}
