using System;

using Microsoft.Xna.Framework;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// One MonoGame Game with a graphics device for every test that needs one (run under
    /// xvfb-run). The engine's singletons are process-wide too, so tests that use them join this
    /// collection, which runs its tests one at a time.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public Game Game { get; private set; }

        public GameFixture()
        {
            Game = new Game();
            new GraphicsDeviceManager(Game);
            // One frame creates the device and lets the window take focus, so Game.IsActive
            // is true as in a running game.
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition(Name)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
        public const string Name = "Game";
    }
}
