// GameDriver: the program's own AvaGlide game, run in-process for the job tests.
//
// Usage
//   [Collection(GameCollection.Name)]
//   public class MyJobTests
//   {
//       readonly GameDriver game;
//       public MyJobTests(GameDriver game) { this.game = game; game.ReturnToMainMenu(); }
//
//       [Fact]
//       public void Something()
//       {
//           game.Select("Help & Options");                 // move to a menu entry, press Enter
//           Assert.True(game.RunUntil(() => game.Top is HelpAndOptionsMenuScreen, 60));
//           game.Press(Keys.Escape);                        // a key as a player presses it
//           game.PressButton(Buttons.A);                    // a button of the virtual pad (PlayerIndex.One)
//           game.HoldStick(new Vector2(0, 1)); game.Frames(30); game.HoldStick(Vector2.Zero);
//       }
//   }
//
// - One AvaGlide game serves the whole run (MonoGame allows one Game; the engine is singletons).
//   Every test that touches the game or the engine's singletons joins GameCollection, whose tests
//   run one at a time. Start from ReturnToMainMenu() and set back what you change
//   (Guide.SimulateTrialMode = true in a finally after buying the game in a test).
//   ReturnToMainMenu() also puts back the game's StorageManager, HighscoreComponent, GamerManager
//   and AVAGLIDE_SAVE_DIR (engine tests make their own), and renews the main menu if it was made
//   in the other trial state. The trial's time (450 s of real time, then the upsell) is held back;
//   RunOutTrialTime() lets it run out.
// - Frames are stepped by hand through MonoGame's own Update and Draw, each with a fixed 1/30 s
//   GameTime (the game's TargetElapsedTime), as fast as the machine runs them: Frame(), Frames(n),
//   RunUntil(condition, maxFrames) (condition checked before each frame; false when it timed out).
//   Seconds(s) is the frame count of s seconds. Menu frames take a few ms; flight frames about
//   25-30 ms under Xvfb (mostly Draw), so a 20 s run costs some 15 s.
// - The keyboard goes through MonoGame's Keyboard (its internal SetKeys) and the pad through an SDL
//   virtual game controller that MonoGame's GamePad reads (PlayerIndex.One), so the game's
//   InputManager sees both as a player's. Press/PressButton hold for one frame and let go for one.
//   Hold/Release, HoldButton/ReleaseButton, HoldStick/HoldRightStick/HoldTriggers keep a state
//   across frames; ReleaseAll() lets go of everything. More pads: VirtualGamePad.Attach() (the next
//   PlayerIndex). HasPad is false where SDL lacks virtual joysticks (SDL < 2.0.14); then the pad
//   helpers throw.
// - Screens: Top (the top screen that isn't leaving), Screens (bottom first), Find<T>(),
//   Entries(menu)/SelectedEntry(menu) (a MenuScreen's entries), MoveTo(text)/Select(text) (the top
//   menu's entry with that text, reached with Down; Select presses Enter). ScreenHistory lists the
//   top screen's type each time it changed. The first play of an event shows its
//   InGameHowToPlayMenuScreen (Escape skips it) once the GameplayScreen is up.
// - Game.Exit() does not end the shared game: ExitRequested records it (ClearExitRequest() resets).
//   Dispose, after the last test, ends the game as MonoGame does after Exit (UnloadContent saves).
// - Boot() runs the start once (splashes, title, Enter, storage device, main menu); the saves go
//   to SaveFolder, a fresh temporary folder (AVAGLIDE_SAVE_DIR).
// - Private fields: Field<T>(obj, name) / SetField(obj, name, value); for a static field pass the
//   type, e.g. Field<Credits>(typeof(CreditsScreen), "credits").
// - What needs a second Game (the error screen) runs in a child process: this assembly is also a
//   program (see ErrorScreenJobTests.Main).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Runs the program's AvaGlide game for the tests; see the note at the top of this file.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        #region Fields

        public static readonly TimeSpan Step = TimeSpan.FromSeconds(1.0 / 30);

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        readonly Action<GameTime> doUpdate;
        readonly Action<GameTime> doDraw;
        readonly FieldInfo shouldExit;
        readonly FieldInfo suppressDraw;
        readonly FieldInfo trialStart;
        readonly List<Keys> keys = new List<Keys>();
        readonly VirtualGamePad pad;
        Vector2 leftStick, rightStick;
        TimeSpan totalTime;
        bool booted;
        bool trialTimeRunOut;
        StorageManager gameStorage;
        GamerManager gameGamers;

        #endregion

        #region Properties

        public global::AvaGlide.AvaGlide Game { get; private set; }

        /// <summary>
        /// The folder the game's storage device saves into.
        /// </summary>
        public string SaveFolder { get; private set; }

        public int FrameCount { get; private set; }

        /// <summary>
        /// Set when the game called Game.Exit(), which the driver does not carry out.
        /// </summary>
        public bool ExitRequested { get; private set; }

        /// <summary>
        /// The type name of the top screen, each time it changed.
        /// </summary>
        public List<string> ScreenHistory { get; private set; }

        public bool HasPad { get { return pad != null; } }

        public ScreenManager ScreenManager { get { return Field<ScreenManager>(Game, "screenManager"); } }

        /// <summary>
        /// All screens, bottom first.
        /// </summary>
        public GameScreen[] Screens { get { return ScreenManager.GetScreens(); } }

        /// <summary>
        /// The top screen that is not leaving.
        /// </summary>
        public GameScreen Top
        {
            get { return Screens.LastOrDefault(s => !s.IsExiting); }
        }

        #endregion

        #region Initialization

        public GameDriver()
        {
            SaveFolder = Path.Combine(Path.GetTempPath(), "avaglide-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("AVAGLIDE_SAVE_DIR", SaveFolder);
            ScreenHistory = new List<string>();

            // Xvfb offers no multisampled visuals.
            global::AvaGlide.AvaGlide.MultiSampling = false;
            Game = new global::AvaGlide.AvaGlide();

            // One frame of MonoGame's own: creates the device, Initialize, LoadContent, Update, Draw.
            Game.RunOneFrame();
            totalTime = Step;

            Type gameType = typeof(Game);
            doUpdate = (Action<GameTime>)Delegate.CreateDelegate(typeof(Action<GameTime>), Game, gameType.GetMethod("DoUpdate", Any));
            doDraw = (Action<GameTime>)Delegate.CreateDelegate(typeof(Action<GameTime>), Game, gameType.GetMethod("DoDraw", Any));
            shouldExit = gameType.GetField("_shouldExit", Any);
            suppressDraw = gameType.GetField("_suppressDraw", Any);
            trialStart = typeof(global::AvaGlide.AvaGlide).GetField("realTimeStartOfGame", Any);

            // A window that never had focus counts as inactive, and ScreenManager then gives no
            // screen input; the window of a running game has focus.
            object platform = gameType.GetField("Platform", Any).GetValue(Game);
            if (!Game.IsActive)
                platform.GetType().GetProperty("IsActive", Any).SetValue(platform, true);

            // From here on the keyboard is this list.
            typeof(Keyboard).GetMethod("SetKeys", Any).Invoke(null, new object[] { keys });
            pad = VirtualGamePad.Attach();
            gameStorage = StorageManager.Instance;
        }

        /// <summary>
        /// Ends the game as MonoGame does once Game.Exit was called (Exiting, EndRun, UnloadContent,
        /// which saves the scores), then disposes it as Program.Main does.
        /// </summary>
        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
            RestoreSingletons();
            typeof(Game).GetMethod("OnExiting", Any).Invoke(Game, new object[] { Game, new ExitingEventArgs() });
            typeof(Game).GetMethod("EndRun", Any).Invoke(Game, null);
            typeof(Game).GetMethod("UnloadContent", Any).Invoke(Game, null);
            Game.Dispose();
            try
            {
                Directory.Delete(SaveFolder, true);
            }
            catch (IOException)
            {
            }
        }

        #endregion

        #region Frames

        /// <summary>
        /// One Update and one Draw of the game, 1/30 s of game time.
        /// </summary>
        public void Frame()
        {
            if (pad != null)
                pad.Update();

            // The trial's time runs in real time from the game's start; the tests hold it back.
            if (!trialTimeRunOut)
                trialStart.SetValue(Game, DateTime.Now);

            totalTime += Step;
            GameTime gameTime = new GameTime(totalTime, Step);
            doUpdate(gameTime);

            if ((bool)shouldExit.GetValue(Game))
            {
                ExitRequested = true;
                shouldExit.SetValue(Game, false);
            }
            if ((bool)suppressDraw.GetValue(Game))
                suppressDraw.SetValue(Game, false);
            else
                doDraw(gameTime);

            FrameCount++;
            GameScreen top = Top;
            string name = top == null ? "(none)" : top.GetType().Name;
            if (ScreenHistory.Count == 0 || ScreenHistory[ScreenHistory.Count - 1] != name)
                ScreenHistory.Add(name);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        /// <summary>
        /// Runs frames until the condition holds (checked before each frame); false if it did not
        /// within maxFrames.
        /// </summary>
        public bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Frame();
            }
            return condition();
        }

        public static int Seconds(double seconds)
        {
            return (int)Math.Ceiling(seconds * 30);
        }

        public void ClearExitRequest()
        {
            ExitRequested = false;
        }

        /// <summary>
        /// Lets the trial's time (UpsellScreen.TIME_TO_SHOW seconds of real time, otherwise held
        /// back) run out by the next frame; ReturnToMainMenu holds it back again.
        /// </summary>
        public void RunOutTrialTime()
        {
            trialTimeRunOut = true;
            trialStart.SetValue(Game, DateTime.Now.AddSeconds(-UpsellScreen.TIME_TO_SHOW - 1));
        }

        #endregion

        #region Input

        public void Hold(params Keys[] held)
        {
            foreach (Keys key in held)
                if (!keys.Contains(key))
                    keys.Add(key);
        }

        public void Release(params Keys[] released)
        {
            foreach (Keys key in released)
                keys.Remove(key);
        }

        /// <summary>
        /// A key down for one frame, then up for one.
        /// </summary>
        public void Press(Keys key)
        {
            Hold(key);
            Frame();
            Release(key);
            Frame();
        }

        public void HoldButton(Buttons button)
        {
            Pad.SetButton(button, true);
        }

        public void ReleaseButton(Buttons button)
        {
            Pad.SetButton(button, false);
        }

        /// <summary>
        /// A pad button down for one frame, then up for one.
        /// </summary>
        public void PressButton(Buttons button)
        {
            HoldButton(button);
            Frame();
            ReleaseButton(button);
            Frame();
        }

        /// <summary>
        /// Holds the left stick (-1..1, +Y up) until changed.
        /// </summary>
        public void HoldStick(Vector2 left)
        {
            leftStick = left;
            Pad.SetSticks(leftStick, rightStick);
        }

        public void HoldRightStick(Vector2 right)
        {
            rightStick = right;
            Pad.SetSticks(leftStick, rightStick);
        }

        public void HoldTriggers(float left, float right)
        {
            Pad.SetTriggers(left, right);
        }

        /// <summary>
        /// Lets go of every key, button, stick and trigger.
        /// </summary>
        public void ReleaseAll()
        {
            keys.Clear();
            leftStick = rightStick = Vector2.Zero;
            if (pad != null)
                pad.Release();
        }

        VirtualGamePad Pad
        {
            get
            {
                if (pad == null)
                    throw new InvalidOperationException("This SDL has no virtual game controllers (SDL 2.0.14 or later needed).");
                return pad;
            }
        }

        #endregion

        #region Screens

        public T Find<T>() where T : GameScreen
        {
            return Screens.OfType<T>().LastOrDefault(s => !s.IsExiting);
        }

        internal static IList<MenuEntry> Entries(GameScreen menu)
        {
            return (IList<MenuEntry>)typeof(MenuScreen).GetProperty("MenuEntries", Any).GetValue(menu);
        }

        public static int SelectedEntry(GameScreen menu)
        {
            return (int)typeof(MenuScreen).GetProperty("SelectedEntry", Any).GetValue(menu);
        }

        /// <summary>
        /// Moves the top menu's selection to the entry with this text (Down, as a player) and
        /// presses Enter.
        /// </summary>
        public void Select(string text)
        {
            MoveTo(text);
            Press(Keys.Enter);
        }

        /// <summary>
        /// Moves the top menu's selection to the entry with this text with the Down key.
        /// </summary>
        public void MoveTo(string text)
        {
            GameScreen menu = Top;
            IList<MenuEntry> entries = Entries(menu);
            int index = entries.ToList().FindIndex(e => e.Text == text);
            if (index < 0)
                throw new ArgumentException(string.Format("{0} has no entry \"{1}\"; it has: {2}", menu.GetType().Name, text,
                    string.Join(", ", entries.Select(e => e.Text))));

            for (int i = 0; i <= entries.Count && SelectedEntry(menu) != index; i++)
                Press(Keys.Down);
            Assert.True(SelectedEntry(menu) == index, "The selection cannot reach \"" + text + "\" (not available?)");
        }

        /// <summary>
        /// From the game's start: splashes, title, Enter, storage device, main menu. Once.
        /// </summary>
        public void Boot()
        {
            RestoreSingletons();
            if (booted)
                return;
            booted = true;

            Assert.True(RunUntil(() => Top is TitleScreen && !Field<bool>(Game, "splashing"), Seconds(30)),
                "The title did not show: " + string.Join(" > ", ScreenHistory));
            Press(Keys.Enter);
            Assert.True(RunUntil(() => Top is MainMenuScreen, Seconds(10)),
                "The main menu did not show: " + string.Join(" > ", ScreenHistory));
            gameGamers = GamerManager.Instance;
        }

        /// <summary>
        /// Puts back the game's own StorageManager, HighscoreComponent and GamerManager (and the
        /// save folder), which engine tests in this collection replace with their own.
        /// </summary>
        public void RestoreSingletons()
        {
            Environment.SetEnvironmentVariable("AVAGLIDE_SAVE_DIR", SaveFolder);
            SetField(typeof(StorageManager), "instance", gameStorage);
            GhostHighscoreComponent highscores = Field<GhostHighscoreComponent>(Game, "highscoreComponent");
            if (highscores != null)
                SetField(typeof(HighscoreComponent), "instance", highscores);
            if (gameGamers != null)
                SetField(typeof(GamerManager), "instance", gameGamers);
        }

        /// <summary>
        /// Backs out of wherever the game is (menus, message boxes, the upsell, a run through its
        /// pause menu) to the active main menu, as a player would.
        /// </summary>
        public void ReturnToMainMenu()
        {
            Boot();
            ReleaseAll();
            ClearExitRequest();
            trialTimeRunOut = false;

            for (int i = 0; i < 40; i++)
            {
                GameScreen top = Top;
                if (top is MainMenuScreen && top.ScreenState == ScreenState.Active)
                {
                    // A main menu made while the game was bought lacks the trial's entries.
                    if ((Field<MenuEntry>(top, "purchaseMenuEntry") != null) == Guide.IsTrialMode)
                        return;
                    ScreenManager.RemoveScreen(top);
                    ScreenManager.AddScreen(new MainMenuScreen(), null);
                    continue;
                }

                if (top is UpsellScreen)
                {
                    // Continue is pad A; an upsell without Continue only offers Exit, which would
                    // end the program, so it is closed by hand.
                    if (((UpsellScreen)top).AllowContinue && pad != null)
                        PressButton(Buttons.A);
                    else
                        top.ExitScreen();
                }
                else if (top is GameplayScreen || top is GameplaySplitScreen)
                    Press(Keys.Escape);
                else if (top is PauseMenuScreen)
                {
                    Select("Quit Game");
                    RunUntil(() => Top is MessageBoxScreen, 30);
                    Press(Keys.Enter);
                }
                else if (top is MenuScreen || top is MessageBoxScreen)
                    Press(Keys.Escape);

                RunUntil(() => Top != top || Top.ScreenState == ScreenState.Active, Seconds(5));
                Frames(2);
            }
            Assert.Fail("Could not get back to the main menu: " + string.Join(" > ", ScreenHistory.Skip(ScreenHistory.Count - 10)));
        }

        #endregion

        #region Reflection

        public static T Field<T>(object obj, string name)
        {
            return (T)FindField(obj, name).GetValue(obj is Type ? null : obj);
        }

        public static void SetField(object obj, string name, object value)
        {
            FindField(obj, name).SetValue(obj is Type ? null : obj, value);
        }

        static FieldInfo FindField(object obj, string name)
        {
            for (Type type = obj as Type ?? obj.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException((obj as Type ?? obj.GetType()).Name, name);
        }

        #endregion
    }

    /// <summary>
    /// Tests that use the game or the engine's singletons; they run one at a time, with one
    /// GameDriver for all (run under xvfb-run).
    /// </summary>
    [CollectionDefinition(Name)]
    public class GameCollection : ICollectionFixture<GameDriver>
    {
        public const string Name = "Game";
    }
}
