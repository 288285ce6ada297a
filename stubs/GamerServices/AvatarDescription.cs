// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.AvatarDescription and AvatarBodyType
// (Xbox avatar renderer): describes which avatar to draw. Gamer profiles carry no avatar here, so
// a gamer's description comes back invalid and callers fall back to a random one.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The body type of an avatar.
    /// </summary>
    public enum AvatarBodyType
    {
        Female,
        Male,
    }

    /// <summary>
    /// Describes one avatar: whether it can be drawn and its body type.
    /// </summary>
    public class AvatarDescription
    {
        #region Fields

        private static readonly Random random = new Random();

        private readonly bool isValid;
        private readonly AvatarBodyType bodyType;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the description holds an avatar that can be drawn.
        /// </summary>
        public bool IsValid { get { return isValid; } }

        /// <summary>
        /// Gets the body type of the avatar.
        /// </summary>
        public AvatarBodyType BodyType { get { return bodyType; } }

        #endregion

        #region Initialization

        private AvatarDescription(bool isValid, AvatarBodyType bodyType)
        {
            this.isValid = isValid;
            this.bodyType = bodyType;
        }

        /// <summary>
        /// Creates a valid description of a randomly chosen avatar.
        /// </summary>
        public static AvatarDescription CreateRandom()
        {
            AvatarBodyType bodyType;
            lock (random)
            {
                bodyType = random.Next(2) == 0 ? AvatarBodyType.Female : AvatarBodyType.Male;
            }
            return new AvatarDescription(true, bodyType);
        }

        #endregion

        #region Asynchronous Retrieval

        /// <summary>
        /// Begins reading the avatar of a gamer's profile. The read completes at once and the
        /// callback is called before this method returns.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            if (gamer == null)
                throw new ArgumentNullException("gamer");

            // No profile here stores an avatar, so the description read back is invalid.
            return CompletedAsyncResult.Complete(new AvatarDescription(false, AvatarBodyType.Male), callback, state);
        }

        /// <summary>
        /// Ends a read begun by BeginGetFromGamer and returns the gamer's avatar description.
        /// </summary>
        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)CompletedAsyncResult.GetResult(result);
        }

        #endregion
    }
}
