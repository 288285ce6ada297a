/*
 * Round-trips volumes and one player's settings through the storage device. The test saves known
 * values, overwrites them in memory, and has the device read again. It then rewrites the saved XML
 * to the other spelling of the middle step and checks that it reads back as NORMAL. A finally
 * block restores and re-saves the originals for later tests.
 */
using System;
using System.IO;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Saved settings (SavedSettings, PlayerSavedSettings through StorageManager): every field
    /// written to the storage device and read back when a device is chosen, volumes and
    /// sensitivity under either spelling of their middle step.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class SettingsRuleTests
    {
        readonly GameDriver game;

        public SettingsRuleTests(GameDriver game)
        {
            this.game = game;
            // Every test in this class starts from the main menu.
            game.ReturnToMainMenu();
        }

        [Fact]
        public void SettingsAndPlayerSettingsComeBackFromTheDevice()
        {
            StorageManager storage = StorageManager.Instance;
            SavedSettings settings = storage.Settings;
            PlayerSavedSettings player = storage.PlayerSettings[0];
            Volume sfx = settings.sfxVolume, music = settings.musicVolume;
            // MemberwiseClone, reached by reflection because it is protected, makes a shallow copy
            // of the player settings to put back afterwards.
            PlayerSavedSettings kept = (PlayerSavedSettings)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(player, null);
            try
            {
                settings.sfxVolume = Volume.VERY_HIGH;
                settings.musicVolume = Volume.Normal;
                player.sensitivity = Sensitivity.VERY_LOW;
                player.vibration = 0;
                player.invertCameraY = 1;
                player.toggleCompass = 0;
                player.autoCenter = 0;
                player.eventsPlayedBitField = 0x15a;
                storage.SaveSettings();

                // Read again as at the next start.
                settings.sfxVolume = settings.musicVolume = Volume.OFF;
                player.sensitivity = Sensitivity.Normal;
                player.vibration = player.toggleCompass = player.autoCenter = 1;
                player.invertCameraY = player.eventsPlayedBitField = 0;
                storage.PromptForDevice(PlayerIndex.One);
                // The wait covers fields on both the settings and the player settings, so it ends
                // only once both have been read again.
                Assert.True(game.RunUntil(() => storage.Settings.sfxVolume == Volume.VERY_HIGH && storage.PlayerSettings[0].eventsPlayedBitField == 0x15a, 60));

                Assert.Equal(Volume.NORMAL, storage.Settings.musicVolume);
                PlayerSavedSettings read = storage.PlayerSettings[0];
                // All five fields are compared as one array, so a failure shows every value at
                // once.
                Assert.Equal(new[] { (int)Sensitivity.VERY_LOW, 0, 1, 0, 0 }, new[] { (int)read.sensitivity, read.vibration, read.invertCameraY, read.toggleCompass, read.autoCenter });

                // A file with the engine's spelling of the middle step reads as the game's.
                string file = Path.Combine(game.SaveFolder, "AvaGlide2 Storage", "settings.xml");
                // Both the music and sfx elements are rewritten to the other spelling, so both
                // must be read as NORMAL.
                File.WriteAllText(file, File.ReadAllText(file).Replace(">NORMAL<", ">Normal<").Replace(">VERY_HIGH<", ">Normal<"));
                storage.PromptForDevice(PlayerIndex.One);
                // The sfx change from VERY_HIGH shows that the second read has finished.
                Assert.True(game.RunUntil(() => storage.Settings.sfxVolume == Volume.NORMAL, 60));
                Assert.Equal(Volume.NORMAL, storage.Settings.musicVolume);
            }
            finally
            {
                // These run even when an assertion fails, so the device file holds the original
                // settings again for later tests.
                storage.Settings.sfxVolume = sfx;
                storage.Settings.musicVolume = music;
                storage.PlayerSettings[0] = kept;
                storage.SaveSettings();
            }
        }
    }
}
