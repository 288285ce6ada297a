using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Job 18: an unhandled error shows the error screen. Program.Main shows it in a second Game
    /// once the failed one is disposed, and one process holds one Game at a time, so the program
    /// runs in a child process: this test assembly started as a program (ChildMain).
    /// </summary>
    public class ErrorScreenJobTests
    {
        const string ErrorScreenScene = "error-screen";
        const string Fault = "A fault in a game component (AvaGlide.Tests)";

        [Fact]
        public void AnUnhandledErrorShowsTheErrorScreen()
        {
            ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
            start.ArgumentList.Add(typeof(ErrorScreenJobTests).Assembly.Location);
            start.ArgumentList.Add(ErrorScreenScene);
            start.WorkingDirectory = AppContext.BaseDirectory;
            // No storage device is chosen before the title, so nothing is saved.
            start.Environment["AVAGLIDE_SAVE_DIR"] = Path.Combine(Path.GetTempPath(), "avaglide-tests-" + Guid.NewGuid().ToString("N"));
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;

            using (Process child = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> error = child.StandardError.ReadToEndAsync();
                System.Threading.Tasks.Task<string> shown = child.StandardOutput.ReadToEndAsync();
                if (!child.WaitForExit(60000))
                {
                    child.Kill(true);
                    Assert.Fail("The program did not end");
                }

                string output = shown.Result;
                Assert.True(child.ExitCode == 0, output + error.Result);
                Assert.Contains("An error has occurred. Press Back or Escape to exit.", output);
                Assert.Contains("System.InvalidOperationException: " + Fault, output);
                Assert.Contains("FaultyComponent.Update", output);
                Assert.Contains("ended by Escape", output);
            }
        }

        /// <summary>
        /// A part of the game that fails at its first update.
        /// </summary>
        class FaultyComponent : GameComponent
        {
            public FaultyComponent(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                throw new InvalidOperationException(Fault);
            }
        }

        /// <summary>
        /// The child: runs Program.Main as the program does. Once the game runs, a component that
        /// throws joins it (on the game's thread); once the error screen shows, its text is printed
        /// and Escape is pressed, which ends it.
        /// </summary>
        internal static int RunErrorScreen()
        {
            const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo current = typeof(Game).GetProperty("Instance", Any);
            MethodInfo onGameThread = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("OnUIThread", Any, new[] { typeof(Action) });
            MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", Any);

            Thread player = new Thread(() =>
            {
                bool faulted = false;
                ExceptionGame errorScreen;
                while ((errorScreen = current.GetValue(null) as ExceptionGame) == null || GameDriver.Field<string>(errorScreen, "text") == null)
                {
                    global::AvaGlide.AvaGlide game = current.GetValue(null) as global::AvaGlide.AvaGlide;
                    if (!faulted && game != null && GameDriver.Field<object>(game, "highscoreComponent") != null)
                    {
                        onGameThread.Invoke(null, new object[] { (Action)(() => game.Components.Add(new FaultyComponent(game))) });
                        faulted = true;
                    }
                    Thread.Sleep(20);
                }
                Thread.Sleep(500);
                Console.WriteLine(GameDriver.Field<string>(errorScreen, "text"));
                onGameThread.Invoke(null, new object[] { (Action)(() => setKeys.Invoke(null, new object[] { new List<Keys> { Keys.Escape } })) });
            });
            player.IsBackground = true;
            player.Start();

            typeof(global::AvaGlide.Program).GetMethod("Main", Any).Invoke(null, null);
            Console.WriteLine("The error screen ended by Escape.");
            return 0;
        }

        /// <summary>
        /// The entry point of this assembly run as a program: dotnet AvaGlide.Tests.dll scene.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == ErrorScreenScene)
                return RunErrorScreen();
            return 2;
        }
    }
}
