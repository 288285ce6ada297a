/*
 * Starts the game and, when no debugger is attached, catches whatever it throws. A graphics-device
 * failure while multisampling is on turns multisampling off and reruns Main. Any other exception
 * is handed to ExceptionGame, which runs in place of the game.
 */
using System;
using Fentato.Engine;
using Microsoft.Xna.Framework.Graphics;

namespace AvaGlide
{
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        #region Entry Point

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {

             // Nothing is caught here, so exceptions propagate to the attached debugger.
             if (System.Diagnostics.Debugger.IsAttached)
            {
                using (AvaGlide game = new AvaGlide())
                {
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (AvaGlide game = new AvaGlide())
                    {
                        game.Run();
                    }
                }
                catch (Exception e)
                {
                    // A display with no multisampled device gets the game again without multisampling.
                    if (e is NoSuitableGraphicsDeviceException && AvaGlide.MultiSampling)
                    {
                        AvaGlide.MultiSampling = false;
                        // The using block has already disposed the first game. MultiSampling is
                        // now false, so a second device failure skips this branch, and Main
                        // recurses at most once.
                        Main();
                        return;
                    }

                    using (ExceptionGame game = new ExceptionGame(e))
                    {
                        game.Run();
                    }
                }
            }
        }

        #endregion
    }
}
