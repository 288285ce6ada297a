/*
 * Holds a Highscore together with a byte array in two public fields; the constructor stores both
 * references as given.
 */
namespace AvaGlide
{
    #region Using Statements
    using Microsoft.Xna.Framework;
    using Fentato.Engine;
    using Microsoft.Xna.Framework.GamerServices;
    using Ionic.Zlib;
    using Microsoft.Xna.Framework.Audio;
    #endregion

    /// <summary>
    ///     A highscore paired with its ghost data.
    /// </summary>
    public class ScoreWithGhost
    {
        public Highscore Score;
        /// <summary>
        /// The array is shared, not copied.
        /// </summary>
        public byte[] Ghost;

        public ScoreWithGhost(Highscore score, byte[] ghost)
        {
            this.Score = score;
            this.Ghost = ghost;
        }
    }
}
