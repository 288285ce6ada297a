/*
 * Plays the menus around the game through the shared GameDriver, pressing keys and pad buttons and
 * stepping frames. It then checks screens, singletons, private fields and saved files. The
 * constructor backs out to the active main menu, so every test starts there in trial mode. Tests
 * that change options or the trial state set them back before they end. Most waits are RunUntil
 * with a frame bound, and each one asserts that the awaited state arrived in time.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// The jobs of the menus around the game, played through the program's own AvaGlide game
    /// with the keyboard and pad.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class FrontEndJobTests
    {
        readonly GameDriver game;

        public FrontEndJobTests(GameDriver game)
        {
            this.game = game;
            game.ReturnToMainMenu();
        }

        string StorageFile(string name)
        {
            // Files of the game's storage device sit in the "AvaGlide2 Storage" folder under the
            // driver's temporary save folder.
            return Path.Combine(game.SaveFolder, "AvaGlide2 Storage", name);
        }

        void OpenHelpAndOptions(string entry)
        {
            game.Select("Help & Options");
            // Waits up to 30 frames for the menu to open before picking its entry.
            Assert.True(game.RunUntil(() => game.Top is HelpAndOptionsMenuScreen, 30));
            game.Select(entry);
        }

        [Fact]
        public void StartShowsTheMainMenuOverTheBackgroundWorld()
        {
            // Splashes, then the title, whose "Press Start" took Enter, then the main menu.
            Assert.False(GameDriver.Field<bool>(game.Game, "splashing"));
            Assert.True(SplashScreenGameComponent.DisplayComplete);
            Assert.Null(GameDriver.Field<SplashScreen>(game.Game, "fentatoSplash"));
            Assert.Null(GameDriver.Field<SplashScreen>(game.Game, "jitterSplash"));
            // IndexOf gives -1 for a type that was never on top. The range check therefore fails
            // if the title never showed, if the main menu never showed (upper bound -2), or if the
            // title came after the main menu.
            int title = game.ScreenHistory.IndexOf("TitleScreen");
            Assert.InRange(title, 0, game.ScreenHistory.IndexOf("MainMenuScreen") - 1);

            // The storage device was chosen: its folder is the save folder, with the settings read.
            Assert.True(StorageManager.Instance.HasValidStorageDevice);
            Assert.True(Directory.Exists(game.SaveFolder));
            Assert.Equal(PlayerIndex.One, GamerManager.Instance.CurrentPlayerController);

            // The main menu is over a flying background world with its orbit camera, and music.
            GameScreen[] screens = game.Screens;
            // Screens lists bottom first, so the background world must be under everything and the
            // main menu on top.
            Assert.IsType<BackgroundScreen>(screens[0]);
            Assert.IsType<MainMenuScreen>(screens[screens.Length - 1]);
            Assert.NotNull(WorldManager.Instance.World);
            Assert.Contains(WorldManager.Instance.World.WorldName, WorldManager.Instance.BackgroundWorldList);
            Assert.IsType<OrbitCamera>(CameraManager.Instance.CurrentCamera);
            // A view that differs after ten frames shows the orbit camera is moving.
            Matrix view = CameraManager.Instance.CurrentCamera.View;
            game.Frames(10);
            Assert.NotEqual(view, CameraManager.Instance.CurrentCamera.View);
            // musicCue holds several cues; it is enough that any one of them is the menu track and
            // playing.
            Cue[] music = GameDriver.Field<Cue[]>(SoundManager.Instance, "musicCue");
            Assert.Contains(music, cue => cue != null && cue.Name == "Music_Menu1" && cue.IsPlaying);

            // The high-score component runs once storage is ready, three seconds into the menu.
            Assert.Contains(game.Game.Components, c => c == HighscoreComponent.Instance);
            // Seconds(3.5) gives 105 frames, a margin over the three-second delay.
            Assert.True(game.RunUntil(() => HighscoreComponent.Instance.Enabled, GameDriver.Seconds(3.5)));
        }

        [Fact]
        public void OptionsAreSavedAndReadAtTheNextStart()
        {
            PlayerSavedSettings player = StorageManager.Instance.PlayerSettings[0];
            // invertY is an int that is 0 or 1 here, so 1 - invertY is the flipped value.
            int invertY = player.invertY;
            Volume music = StorageManager.Instance.Settings.musicVolume;
            // Music must be above OFF so that one step down is still a valid volume.
            Assert.True(music > Volume.OFF);

            OpenHelpAndOptions("Options");
            Assert.True(game.RunUntil(() => game.Top is OptionsMenuScreen, 30));
            OptionsMenuScreen options = (OptionsMenuScreen)game.Top;
            game.MoveTo("Invert Y");
            // Right flips Invert Y and Left lowers Music by one step. The options screen holds
            // these unsaved values until Save Changes.
            game.Press(Keys.Right);
            game.MoveTo("Music");
            game.Press(Keys.Left);
            Assert.Equal(music - 1, GameDriver.Field<Volume>(options, "musicVolume"));
            game.Select("Save Changes");
            Assert.True(game.RunUntil(() => game.Top is HelpAndOptionsMenuScreen, 30));

            // The files hold the new settings...
            XmlSerializer settingsFile = new XmlSerializer(typeof(SavedSettings));
            XmlSerializer playerFile = new XmlSerializer(typeof(PlayerSavedSettings));
            // Reads the saved XML with the same types the settings use, so the asserts see what
            // the next start would load.
            using (FileStream file = File.OpenRead(StorageFile("settings.xml")))
                Assert.Equal(music - 1, ((SavedSettings)settingsFile.Deserialize(file)).musicVolume);
            using (FileStream file = File.OpenRead(StorageFile("player_settings.xml")))
                Assert.Equal(1 - invertY, ((PlayerSavedSettings)playerFile.Deserialize(file)).invertY);

            // ...which the storage manager reads back when a device is chosen, as at a start.
            StorageManager.Instance.Settings.musicVolume = music;
            StorageManager.Instance.PlayerSettings[0].invertY = invertY;
            StorageManager.Instance.PromptForDevice(PlayerIndex.One);
            // Allows up to 60 frames for the device prompt to finish and the reads to land.
            Assert.True(game.RunUntil(() => StorageManager.Instance.Settings.musicVolume == music - 1
                && StorageManager.Instance.PlayerSettings[0].invertY == 1 - invertY, 60));

            // The options screen shows them; set them back.
            game.Select("Options");
            Assert.True(game.RunUntil(() => game.Top is OptionsMenuScreen, 30));
            options = (OptionsMenuScreen)game.Top;
            // The options screen keeps Invert Y as a bool. It is true when the stored int is now
            // 1, that is, when it was 0 before.
            Assert.Equal(invertY == 0, GameDriver.Field<bool>(options, "invertY"));
            Assert.Equal(music - 1, GameDriver.Field<Volume>(options, "musicVolume"));
            game.MoveTo("Invert Y");
            // Left and Right undo the two changes. The asserts below check that the saved values
            // match the originals again, so later tests see the settings they started with.
            game.Press(Keys.Left);
            game.MoveTo("Music");
            game.Press(Keys.Right);
            game.Select("Save Changes");
            Assert.True(game.RunUntil(() => game.Top is HelpAndOptionsMenuScreen, 30));
            Assert.Equal(invertY, StorageManager.Instance.PlayerSettings[0].invertY);
            Assert.Equal(music, StorageManager.Instance.Settings.musicVolume);
        }

        [Fact]
        public void HowToPlayControlsAndCredits()
        {
            // How To Play pages through its 23 pages, wrapping at the ends.
            OpenHelpAndOptions("How To Play");
            Assert.True(game.RunUntil(() => game.Top is HowToPlayMenuScreen, 30));
            GameScreen howToPlay = game.Top;
            // Right moves from page 1 to page 2. The two Lefts then go back to page 1 and wrap to
            // page 23.
            game.Press(Keys.Right);
            Assert.Equal("2/23", GameDriver.Field<string>(howToPlay, "pageOfTotalPages"));
            game.Press(Keys.Left);
            game.Press(Keys.Left);
            Assert.Equal("23/23", GameDriver.Field<string>(howToPlay, "pageOfTotalPages"));
            game.Press(Keys.Escape);
            Assert.True(game.RunUntil(() => game.Top is HelpAndOptionsMenuScreen, 30));

            // Controls shows the pad layout.
            game.Select("Controls");
            Assert.True(game.RunUntil(() => game.Top is ControlsScreen, 30));
            // The controls screen must have loaded its pad image before it draws.
            Assert.NotNull(GameDriver.Field<object>(game.Top, "controllerTexture"));
            game.Frames(5);
            game.Press(Keys.Escape);
            Assert.True(game.RunUntil(() => game.Top is HelpAndOptionsMenuScreen, 30));

            // Credits come from the credits file and scroll up after their start delay; X goes
            // faster.
            game.Select("Credits");
            Assert.True(game.RunUntil(() => game.Top is CreditsScreen, 30));
            GameScreen credits = game.Top;
            Credits file = Credits.LoadCredits(Path.Combine(AppContext.BaseDirectory, "Content", "Text", "AG2_Credits.xml"));
            // credits and creditLabels are static fields of CreditsScreen, so Field is given the
            // type instead of an instance.
            Credits shown = GameDriver.Field<Credits>(typeof(CreditsScreen), "credits");
            Assert.Equal(file.Title, shown.Title);
            // Compares every name across all sections, in order, with the file read afresh.
            Assert.Equal(file.CreditSections.SelectMany(s => s.Names), shown.CreditSections.SelectMany(s => s.Names));

            // The last label stands for the whole scroll; its Y falls as the credits move up.
            Label last = GameDriver.Field<System.Collections.Generic.List<Label>>(typeof(CreditsScreen), "creditLabels").Last();
            float start = last.Position.Y;
            game.Frames(GameDriver.Seconds(file.StartDelay + 1));
            // slow is the distance covered over StartDelay + 1 seconds of frames. The following
            // fast second must cover more than twice that distance.
            float slow = start - last.Position.Y;
            Assert.True(slow > 0, "The credits did not scroll");
            // Space is the key pressed here for the faster scroll.
            game.Press(Keys.Space);
            float before = last.Position.Y;
            game.Frames(GameDriver.Seconds(1));
            Assert.True(before - last.Position.Y > 2 * slow, "X did not speed the credits up");
            game.Press(Keys.Escape);
            Assert.True(game.RunUntil(() => game.Top is HelpAndOptionsMenuScreen, 30));
        }

        [Fact]
        public void TrialLocksAllButNovRingRushInRedRockRavine()
        {
            // GameDriver keeps Guide.SimulateTrialMode on, so each test starts in the trial.
            Assert.True(Guide.IsTrialMode);

            // Main menu: Unlock Full Version, no Multiplayer or Scoreboards.
            GameScreen mainMenu = game.Top;
            var entries = GameDriver.Entries(mainMenu);
            Assert.Contains(entries, e => e.Text == "Unlock Full Version");
            Assert.All(entries.Where(e => e.Text == "Multiplayer" || e.Text == "Scoreboards"), e => Assert.False(e.IsAvailable || e.CanSelect));
            // Down is pressed once per entry. Each time, the selection must land on an available
            // entry, so it passes over the locked ones.
            for (int i = 0; i < entries.Count; i++)
            {
                game.Press(Keys.Down);
                Assert.True(GameDriver.Entries(mainMenu)[GameDriver.SelectedEntry(mainMenu)].IsAvailable);
            }

            // Unlock Full Version completes no purchase.
            game.Select("Unlock Full Version");
            game.Frames(30);
            Assert.True(Guide.IsTrialMode);
            // The trial is still on and the same main menu is on top, so no purchase went through.
            Assert.Same(mainMenu, game.Top);

            // Only the first world, and in it only Nov Ring Rush, can be chosen.
            game.Select("Single Player");
            Assert.True(game.RunUntil(() => game.Top is LevelSelectMenuScreen, 30));
            var worlds = GameDriver.Entries(game.Top);
            Assert.Equal("Red Rock Ravine", WorldManager.Instance.WorldList[0]);
            Assert.True(worlds[0].IsAvailable);
            Assert.All(worlds.Skip(1), e => Assert.False(e.IsAvailable || e.CanSelect));
            game.Press(Keys.Enter);
            Assert.True(game.RunUntil(() => game.Top is EventSelectMenuScreen, 30));
            GameScreen events = game.Top;
            // eventIDs maps each entry's position to an index in ChallengeList. This turns the
            // available entries into challenge names.
            int[] ids = GameDriver.Field<int[]>(events, "eventIDs");
            var eventEntries = GameDriver.Entries(events);
            string[] open = Enumerable.Range(0, eventEntries.Count).Where(i => eventEntries[i].IsAvailable)
                .Select(i => ChallengeManager.Instance.ChallengeList[ids[i]]).ToArray();
            Assert.Equal(new[] { "Nov Ring Rush" }, open);

            // The upsell comes after the trial time, and cannot be dismissed to play on.
            game.RunOutTrialTime();
            // RunOutTrialTime moved the game's start time back by more than
            // UpsellScreen.TIME_TO_SHOW, so five frames are enough for the upsell to show.
            Assert.True(game.RunUntil(() => game.Top is UpsellScreen, 5));
            Assert.False(((UpsellScreen)game.Top).AllowContinue);
        }

        [Fact]
        public void TrialShowsTheUpsellAfterARun()
        {
            // Nov Ring Rush in Red Rock Ravine, flown into the ground until the run is over.
            game.Select("Single Player");
            Assert.True(game.RunUntil(() => game.Top is LevelSelectMenuScreen, 30));
            // Enter twice picks the selected world and then the selected event; the assert below
            // shows this is Nov Ring Rush.
            game.Press(Keys.Enter);
            Assert.True(game.RunUntil(() => game.Top is EventSelectMenuScreen, 30));
            game.Press(Keys.Enter);
            Assert.True(game.RunUntil(() => game.Top is ChallengeInfoMenuScreen, 30));
            game.Select("Start");
            // The first play of the event shows its How To Play first, which Cancel skips.
            Assert.True(game.RunUntil(() => game.Top is InGameHowToPlayMenuScreen || (game.Top is GameplayScreen
                && ChallengeManager.Instance.CurrentChallenge.CurrentState == ChallengeState.InProgress), GameDriver.Seconds(30)));
            if (game.Top is InGameHowToPlayMenuScreen)
                game.Press(Keys.Escape);
            Assert.Equal("Nov Ring Rush", ChallengeManager.Instance.CurrentChallenge.ChallengeName);

            // The left stick stays held up (+Y) until ReleaseAll. The wait ends once the challenge
            // state reaches Failed or any later state.
            game.HoldStick(new Vector2(0, 1));
            Assert.True(game.RunUntil(() => ChallengeManager.Instance.CurrentChallenge.CurrentState >= ChallengeState.Failed, GameDriver.Seconds(120)));

            // X goes back to the menus, with the upsell over them; it lets the player play on.
            Assert.True(game.RunUntil(() =>
            {
                // X is pressed inside the condition, so each check runs two frames of its own
                // before RunUntil's frame. This repeats until the upsell is on top.
                game.PressButton(Buttons.X);
                return game.Top is UpsellScreen;
            }, GameDriver.Seconds(20)));
            Assert.True(((UpsellScreen)game.Top).AllowContinue);
            // Everything is let go first, so A reaches the upsell alone and continues back to the
            // event list.
            game.ReleaseAll();
            game.PressButton(Buttons.A);
            Assert.True(game.RunUntil(() => game.Top is EventSelectMenuScreen, GameDriver.Seconds(10)));
            // Continuing is not a purchase, so the trial stays on.
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void ExitSavesTheScoresAndEndsTheProgram()
        {
            // Exit Game saves the scores, then asks.
            string scores = StorageFile("local_scores.dat");
            // With no scores file yet, DateTime.MinValue makes any newly written file count as
            // newer.
            DateTime before = File.Exists(scores) ? File.GetLastWriteTimeUtc(scores) : DateTime.MinValue;
            game.Select("Exit Game");
            Assert.True(game.RunUntil(() => game.Top is MessageBoxScreen, 30));
            // The scores file must be rewritten after Exit Game, while the question is still
            // showing.
            Assert.True(game.RunUntil(() => File.Exists(scores) && File.GetLastWriteTimeUtc(scores) > before, GameDriver.Seconds(5)));

            // In the trial, yes shows the upsell first, whose Exit ends the program.
            game.Press(Keys.Enter);
            Assert.True(game.RunUntil(() => game.Top is UpsellScreen, 30));
            // The driver records Game.Exit instead of carrying it out. Nothing has requested an
            // exit while the upsell shows.
            Assert.False(game.ExitRequested);
            game.Press(Keys.Escape);
            // Escape on the trial upsell chooses Exit, which now sets ExitRequested.
            Assert.True(game.ExitRequested);

            // Bought, yes ends the program.
            game.ReturnToMainMenu();
            // The trial is turned off for the bought case. The finally turns it back on even if an
            // assert fails, since the other tests expect the trial.
            Guide.SimulateTrialMode = false;
            try
            {
                game.Frames(2);
                game.Select("Exit Game");
                Assert.True(game.RunUntil(() => game.Top is MessageBoxScreen, 30));
                // Escape answers no and returns to the main menu without an exit.
                game.Press(Keys.Escape);
                Assert.True(game.RunUntil(() => game.Top is MainMenuScreen, 30));
                Assert.False(game.ExitRequested);

                game.Select("Exit Game");
                Assert.True(game.RunUntil(() => game.Top is MessageBoxScreen, 30));
                game.Press(Keys.Enter);
                Assert.True(game.ExitRequested);
                // When bought, yes requests the exit directly and no upsell is pushed.
                Assert.Null(game.Find<UpsellScreen>());
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
