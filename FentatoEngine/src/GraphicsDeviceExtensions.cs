/*
 * Sets a GraphicsDevice's viewport to a half or a quarter of the back buffer, chosen by a
 * ViewportLocation. The viewport starts as the whole back buffer, and each case narrows it by
 * halving the width, the height or both, then moves X or Y to the far half.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Fentato.Engine
{
    public static class GraphicsDeviceExtensions
    {
        /// <summary>
        /// Sets the device's viewport to the part of the back buffer a location names, as
        /// BaseCamera.ViewLocation lays them out.
        /// </summary>
        public static void SetViewport(this GraphicsDevice device, ViewportLocation location)
        {
            // Sizes come from the back buffer, not the current viewport, so a viewport narrowed by
            // an earlier call doesn't shrink the next one.
            int width = device.PresentationParameters.BackBufferWidth;
            int height = device.PresentationParameters.BackBufferHeight;
            // Viewport is a struct, so these edits change a copy that only takes effect when it is
            // assigned back at the end.
            Viewport viewport = device.Viewport;

            viewport.X = 0;
            viewport.Y = 0;
            viewport.Width = width;
            viewport.Height = height;

            // A location with no case keeps the whole back buffer set above.
            switch (location)
            {
                case ViewportLocation.TopHalf:
                    viewport.Height = height / 2;
                    break;
                case ViewportLocation.BottomHalf:
                    // Integer halving drops an odd pixel: with a 721-line buffer the bottom half
                    // starts at 360 and is 360 high, so the last line is left uncovered.
                    viewport.Y = height / 2;
                    viewport.Height = height / 2;
                    break;
                case ViewportLocation.LeftHalf:
                    viewport.Width = width / 2;
                    break;
                case ViewportLocation.RightHalf:
                    viewport.X = width / 2;
                    viewport.Width = width / 2;
                    break;
                case ViewportLocation.TopLeftQuarter:
                    viewport.Width = width / 2;
                    viewport.Height = height / 2;
                    break;
                case ViewportLocation.TopRightQuarter:
                    viewport.X = width / 2;
                    viewport.Width = width / 2;
                    viewport.Height = height / 2;
                    break;
                case ViewportLocation.BottomLeftQuarter:
                    viewport.Y = height / 2;
                    viewport.Width = width / 2;
                    viewport.Height = height / 2;
                    break;
                case ViewportLocation.BottomRightQuarter:
                    viewport.X = width / 2;
                    viewport.Y = height / 2;
                    viewport.Width = width / 2;
                    viewport.Height = height / 2;
                    break;
            }

            device.Viewport = viewport;
        }
    }
}
