/*
 * A float rectangle given by its top-left corner and its size.
 */
using Microsoft.Xna.Framework;

namespace Fentato.Engine
{
    /// <summary>
    /// A rectangle with float position (top left) and size.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(Vector2 position, Vector2 size)
        {
            X = position.X;
            Y = position.Y;
            Width = size.X;
            Height = size.Y;
        }

        public Vector2 Centre
        {
            // For example X = 10 and Width = 4 give a centre X of 12.
            get { return new Vector2(X + Width * 0.5f, Y + Height * 0.5f); }
        }
    }
}
