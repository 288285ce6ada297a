/*
 * Edits one player's control options and the shared music and sound volumes, keeping the pending
 * values in fields until Save Changes writes them into StorageManager and saves. LoadContent and
 * cancelling both reload the fields from storage, so leaving without saving discards edits. Volume
 * changes are also pushed to SoundManager at once as a preview, and a reload restores the stored
 * volumes. Saving may stop to ask for a storage device, or, for a guest player, show a message
 * that the settings last only for this session. Draw writes the current values in two columns
 * beside the entries drawn by the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using Fentato.Engine;

namespace AvaGlide
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various ways.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        #region Fields

        MenuEntry sensitivityMenuEntry;
        MenuEntry invertYMenuEntry;
        MenuEntry invertCameraYMenuEntry;
        MenuEntry toggleCompassMenuEntry;
        MenuEntry autoCenterMenuEntry;
        MenuEntry musicMenuEntry;
        MenuEntry soundMenuEntry;

        /// <summary>
        /// These defaults apply only until LoadContent overwrites them from storage.
        /// </summary>
        Sensitivity sensitivity = Sensitivity.NORMAL;
        bool invertY;
        bool invertCameraY;
        bool toggleCompass;
        bool autoCenter = true;

        Volume musicVolume = Volume.NORMAL;
        Volume soundVolume = Volume.NORMAL;

        #endregion

        #region Initialization

        public OptionsMenuScreen() : base("Options")
        {
            // Draw also reads menuEntrySpacing to place the value text, so the values stay aligned
            // with the entries only if both use this spacing.
            twoColumns = true;
            menuEntrySpacing = 60;

            sensitivityMenuEntry = new MenuEntry("Sensitivity", "Sensitivity of the flight controls.", true, false, true);
            invertYMenuEntry = new MenuEntry("Invert Y", "Turn on for 'push-up-to-go-up' controls.", true, false, true);
            invertCameraYMenuEntry = new MenuEntry("Invert Camera Y", "Turn on for 'push-up-to-go-up' camera controls.", true, false, true);
            toggleCompassMenuEntry = new MenuEntry("Toggle Compass", "Turn on to toggle compass with left trigger.", true, false, true);
            autoCenterMenuEntry = new MenuEntry("Auto-Center", "Disable for a more challenging, realistic experience!", true, false, true);
            musicMenuEntry = new MenuEntry("Music", "Adjust the music volume.", true, false, true);
            soundMenuEntry = new MenuEntry("Sound FX", "Adjust the volume of sound effects.", true, false, true);

            // Unlike the option entries, this one uses Selected rather than
            // ChangeLeft/ChangeRight, and it is the only entry that commits changes.
            MenuEntry acceptMenuEntry = new MenuEntry("Save Changes", "Accept these settings.", true, true, false);

            sensitivityMenuEntry.ChangeLeft += SensitivityMenuEntryPrevious;
            sensitivityMenuEntry.ChangeRight += SensitivityMenuEntryNext;

            // On/off options flip on either direction, so left and right have the same effect.
            invertYMenuEntry.ChangeLeft += InvertYMenuEntryToggle;
            invertYMenuEntry.ChangeRight += InvertYMenuEntryToggle;

            invertCameraYMenuEntry.ChangeLeft += InvertCameraYMenuEntryToggle;
            invertCameraYMenuEntry.ChangeRight += InvertCameraYMenuEntryToggle;

            toggleCompassMenuEntry.ChangeLeft += ToggleCompassMenuEntryToggle;
            toggleCompassMenuEntry.ChangeRight += ToggleCompassMenuEntryToggle;

            autoCenterMenuEntry.ChangeLeft += AutoCentreMenuEntryToggle;
            autoCenterMenuEntry.ChangeRight += AutoCentreMenuEntryToggle;

            musicMenuEntry.ChangeLeft += MusicVolumeMenuEntryPrevious;
            musicMenuEntry.ChangeRight += MusicVolumeMenuEntryNext;

            soundMenuEntry.ChangeLeft += SoundVolumeMenuEntryPrevious;
            soundMenuEntry.ChangeRight += SoundVolumeMenuEntryNext;

            acceptMenuEntry.Selected += AcceptMenuEntrySelected;

            // Draw writes values in this same order: the first four in the left column, then music
            // and sound in the right. Reordering entries here means changing Draw to match.
            MenuEntries.Add(invertYMenuEntry);
            MenuEntries.Add(invertCameraYMenuEntry);
            MenuEntries.Add(toggleCompassMenuEntry);
            MenuEntries.Add(autoCenterMenuEntry);
            MenuEntries.Add(musicMenuEntry);
            MenuEntries.Add(soundMenuEntry);
            MenuEntries.Add(acceptMenuEntry);

            SelectStartingEntry();
        }

        public override void LoadContent()
        {
            // The fields are filled from storage before the base class loads its content.
            SetOptionsFromStorage();

            base.LoadContent();
        }


        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        private void SetOptionsFromStorage()
        {
            // ControllingPlayer is nullable; when it is null, GetValueOrDefault yields
            // PlayerIndex.One, so the first player slot's settings are read. Stored flags are
            // integers, and any value above zero counts as on.
            sensitivity = StorageManager.Instance.PlayerSettings[(int)ControllingPlayer.GetValueOrDefault()].sensitivity;
            invertY = ( StorageManager.Instance.PlayerSettings[(int)ControllingPlayer.GetValueOrDefault()].invertY > 0 );
            invertCameraY = ( StorageManager.Instance.PlayerSettings[(int)ControllingPlayer.GetValueOrDefault()].invertCameraY > 0 );
            toggleCompass = (StorageManager.Instance.PlayerSettings[(int)ControllingPlayer.GetValueOrDefault()].toggleCompass > 0);
            autoCenter = (StorageManager.Instance.PlayerSettings[(int)ControllingPlayer.GetValueOrDefault()].autoCenter > 0);

            // Volumes come from the shared settings rather than from any one player's slot.
            musicVolume = StorageManager.Instance.Settings.musicVolume;
            soundVolume = StorageManager.Instance.Settings.sfxVolume;

            //unlike other settings, volume must be updated immediately
            SoundManager.Instance.SetSoundVolume(soundVolume);
            SoundManager.Instance.SetMusicVolume(musicVolume);
        }
        #endregion

        #region Handle Input

        private void SensitivityMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            // The enum steps down one underlying value and is clamped at VERY_LOW, so repeated
            // presses stay at the lowest level instead of going below it.
            sensitivity--;
            if (sensitivity < Sensitivity.VERY_LOW )
                sensitivity = Sensitivity.VERY_LOW;
        }


        private void SensitivityMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            // Clamped at VERY_HIGH in the same way.
            sensitivity++;
            if (sensitivity > Sensitivity.VERY_HIGH )
                sensitivity = Sensitivity.VERY_HIGH;           
        }


        private void InvertYMenuEntryToggle(object sender, PlayerIndexEventArgs e)
        {
            invertY = !invertY;
        }


        private void InvertCameraYMenuEntryToggle(object sender, PlayerIndexEventArgs e)
        {
            invertCameraY = !invertCameraY;
        }


        private void ToggleCompassMenuEntryToggle(object sender, PlayerIndexEventArgs e)
        {
            toggleCompass = !toggleCompass;
        }


        private void AutoCentreMenuEntryToggle(object sender, PlayerIndexEventArgs e)
        {
            autoCenter = !autoCenter;
        }


        private void MusicVolumeMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            // Clamped at OFF. The new volume is heard straight away but is stored only when Save
            // Changes is selected.
            musicVolume--;
            if (musicVolume < Volume.OFF )
                musicVolume = Volume.OFF ;
            SoundManager.Instance.SetMusicVolume(musicVolume);            
        }


        private void MusicVolumeMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            // Clamped at VERY_HIGH, then applied for preview.
            musicVolume++;
            if (musicVolume > Volume.VERY_HIGH )
                musicVolume = Volume.VERY_HIGH;
            SoundManager.Instance.SetMusicVolume(musicVolume);
            
        }


        private void SoundVolumeMenuEntryPrevious(object sender, PlayerIndexEventArgs e)
        {
            // Same clamping and preview as music, applied to sound effects.
            soundVolume--;
            if (soundVolume < Volume.OFF)
                soundVolume = Volume.OFF;
            SoundManager.Instance.SetSoundVolume(soundVolume);
        }


        private void SoundVolumeMenuEntryNext(object sender, PlayerIndexEventArgs e)
        {
            soundVolume++;
            if (soundVolume > Volume.VERY_HIGH)
                soundVolume = Volume.VERY_HIGH;
            SoundManager.Instance.SetSoundVolume(soundVolume);
        }

        private void AcceptMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            //change the volume settings immediately
            StorageManager.Instance.Settings.musicVolume = musicVolume;
            StorageManager.Instance.Settings.sfxVolume = soundVolume;

            //change individual player settings
            StorageManager.Instance.PlayerSettings[(int)e.PlayerIndex].sensitivity = sensitivity;
            // The bools are stored as 1 or 0, which matches the "> 0" test used when reading them
            // back. They are written to the slot of the player who selected Save, e.PlayerIndex.
            StorageManager.Instance.PlayerSettings[(int)e.PlayerIndex].invertY = invertY ? 1 : 0;
            StorageManager.Instance.PlayerSettings[(int)e.PlayerIndex].invertCameraY = invertCameraY ? 1 : 0;
            StorageManager.Instance.PlayerSettings[(int)e.PlayerIndex].toggleCompass = toggleCompass ? 1 : 0;
            StorageManager.Instance.PlayerSettings[(int)e.PlayerIndex].autoCenter = autoCenter ? 1 : 0;

            //first save the shared settings
            if (!StorageManager.Instance.HasValidStorageDevice && 
                !StorageManager.Instance.DeviceRejected)
            {
                // This returns without saving or exiting, although the new values are already in
                // StorageManager's in-memory settings.
                StorageManager.Instance.PromptForDevice(e.PlayerIndex);
                return;
            }

            // Reached once a device is present or the player has declined one; the shared settings
            // are written first.
            StorageManager.Instance.SaveSettings();

            //check to see if we are already signed in as a gamer
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[i];
                // Only the signed-in gamer on the pad that pressed Save matters, and only when
                // that player has neither a storage device nor a declined prompt.
                if (gamer.PlayerIndex == e.PlayerIndex &&
                    !StorageManager.Instance.HasValidPlayerStorageDevice(e.PlayerIndex) &&
                    !StorageManager.Instance.PlayerDeviceRejected(e.PlayerIndex))
                {
                    // A guest gets an OK-only notice and the options screen closes; the player
                    // settings stay in memory and are not saved.
                    if (gamer.IsGuest)
                    {
                        string message = "You are signed-in on a Guest account." + System.Environment.NewLine +
                            "These settings will be applied for this session only.";
                        MessageBoxScreen guestScreen = new MessageBoxScreen(message, false);
                        ScreenManager.AddScreen(guestScreen, e.PlayerIndex);
                        ExitScreen();
                        return;
                    }

                    // Asks this player for a device and returns without saving the player settings
                    // or exiting.
                    StorageManager.Instance.PromptForPlayerDevice(e.PlayerIndex);
                    return;
                }
            }

            // Reached when no matching gamer needed a prompt: they are not signed in, already have
            // a device, or declined one.
            StorageManager.Instance.SavePlayerSettings(e.PlayerIndex);
            ExitScreen();
        }


        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Reloading throws away unsaved edits and sets SoundManager back to the stored
            // volumes, undoing any volume preview.
            SetOptionsFromStorage();

            // Return to the main menu.
            base.OnCancel(playerIndex);                                               
        }


        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            // Make sure our entries are in the right place before we draw them
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.FontSegoeSmall;
            Color color = Color.White * (TransitionAlpha / 255f);

            string value = "";

            spriteBatch.Begin();

            // The left column starts at 10% of the viewport width. It starts at Y 285 on viewports
            // taller than 600 pixels and at 225 otherwise; on 1280x720 that gives (128, 285).
            Vector2 valuePosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width * 0.1f, ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 285f : 225f);

            // Draw inverty
            value = invertY ? "On" : "Off";
            spriteBatch.DrawString(font, value, valuePosition, color);
            // Rows are 8 pixels further apart on tall viewports, so with the spacing of 60 set in
            // the constructor, rows are 68 pixels apart.
            int spacing = menuEntrySpacing;
            if (ScreenManager.GraphicsDevice.Viewport.Height > 600)
                spacing += 8;
            valuePosition.Y += spacing;

            // Draw invertCamY
            value = invertCameraY ? "On" : "Off";
            spriteBatch.DrawString(font, value, valuePosition, color);
            valuePosition.Y += spacing;

            // Draw toggle compass
            value = toggleCompass ? "On" : "Off";
            spriteBatch.DrawString(font, value, valuePosition, color);
            valuePosition.Y += spacing;

            // Draw auto-center
            value = autoCenter ? "On" : "Off";
            spriteBatch.DrawString(font, value, valuePosition, color);
            valuePosition.Y += spacing;

            // Draw music volume
            valuePosition.X = ScreenManager.GraphicsDevice.Viewport.Width * 0.4f + ScreenManager.GraphicsDevice.Viewport.Width * 0.1f;
            valuePosition.Y = ScreenManager.GraphicsDevice.Viewport.Height > 600 ? 285f : 225f;
            // Only VERY_HIGH and VERY_LOW get spaced labels; other levels show their enum name as
            // it is.
            value = musicVolume == Volume.VERY_HIGH ? "Very High" : musicVolume == Volume.VERY_LOW ? "Very Low" : musicVolume.ToString();
            spriteBatch.DrawString(font, value, valuePosition, color);
            valuePosition.Y += spacing;

            //Draw sound volume
            value = soundVolume == Volume.VERY_HIGH ? "Very High" : soundVolume == Volume.VERY_LOW ? "Very Low" : soundVolume.ToString();
            // Sound effects sit one row below music, matching the order of the entries.
            spriteBatch.DrawString(font, value, valuePosition, color);

            spriteBatch.End();
        }


        #endregion
    }
}
