// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.SignedInGamer, SignedInGamerCollection,
// GamerPrivileges and the sign-in event arguments (Xbox LIVE sign-in): a profile signed in on a
// controller. Nobody signs in here, so no SignedInGamer is ever made and the events never fire.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// What a gamer's profile is allowed to do. A profile that isn't on LIVE may do neither.
    /// </summary>
    public sealed class GamerPrivileges
    {
        private readonly bool onLive;

        internal GamerPrivileges(bool onLive)
        {
            this.onLive = onLive;
        }

        /// <summary>
        /// Gets whether the gamer may take part in online sessions.
        /// </summary>
        public bool AllowOnlineSessions { get { return onLive; } }

        /// <summary>
        /// Gets whether the gamer may buy content on the marketplace.
        /// </summary>
        public bool AllowPurchaseContent { get { return onLive; } }
    }

    /// <summary>
    /// The gamers signed in on this machine.
    /// </summary>
    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }
    }

    /// <summary>
    /// Arguments of the SignedInGamer.SignedIn event.
    /// </summary>
    public class SignedInEventArgs : EventArgs
    {
        private readonly SignedInGamer gamer;

        /// <summary>
        /// Creates the arguments for the gamer who signed in.
        /// </summary>
        public SignedInEventArgs(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        /// <summary>
        /// Gets the gamer who signed in.
        /// </summary>
        public SignedInGamer Gamer { get { return gamer; } }
    }

    /// <summary>
    /// Arguments of the SignedInGamer.SignedOut event.
    /// </summary>
    public class SignedOutEventArgs : EventArgs
    {
        private readonly SignedInGamer gamer;

        /// <summary>
        /// Creates the arguments for the gamer who signed out.
        /// </summary>
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        /// <summary>
        /// Gets the gamer who signed out.
        /// </summary>
        public SignedInGamer Gamer { get { return gamer; } }
    }

    /// <summary>
    /// A gamer signed in on one of this machine's controllers.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        #region Fields

        private readonly PlayerIndex playerIndex;
        private readonly bool isGuest;
        private readonly bool isSignedInToLive;
        private readonly GamerPrivileges privileges;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a gamer signs in.
        /// </summary>
        public static event EventHandler<SignedInEventArgs> SignedIn;

        /// <summary>
        /// Raised when a gamer signs out.
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the controller the gamer signed in on.
        /// </summary>
        public PlayerIndex PlayerIndex { get { return playerIndex; } }

        /// <summary>
        /// Gets whether the gamer is a guest of another profile.
        /// </summary>
        public bool IsGuest { get { return isGuest; } }

        /// <summary>
        /// Gets whether the gamer is signed in to Xbox LIVE.
        /// </summary>
        public bool IsSignedInToLive { get { return isSignedInToLive; } }

        /// <summary>
        /// Gets what the gamer is allowed to do.
        /// </summary>
        public GamerPrivileges Privileges { get { return privileges; } }

        #endregion

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex, bool isGuest, bool isSignedInToLive)
            : base(gamertag)
        {
            this.playerIndex = playerIndex;
            this.isGuest = isGuest;
            this.isSignedInToLive = isSignedInToLive;
            this.privileges = new GamerPrivileges(isSignedInToLive);
        }

        /// <summary>
        /// Gets the gamer's friends list. It is kept on LIVE, so a gamer off LIVE has no friends
        /// list and the collection is empty.
        /// </summary>
        public FriendCollection GetFriends()
        {
            return new FriendCollection(new List<FriendGamer>());
        }
    }
}
