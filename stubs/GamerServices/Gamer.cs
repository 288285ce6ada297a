// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.Gamer and GamerCollection (Xbox LIVE
// sign-in): the base of every gamer. Nobody signs in here, so the signed-in list stays empty.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A read-only list of gamers.
    /// </summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    /// <summary>
    /// A gamer: a profile known by its gamertag.
    /// </summary>
    public abstract class Gamer
    {
        #region Fields

        private static readonly SignedInGamerCollection signedInGamers =
            new SignedInGamerCollection(new List<SignedInGamer>());

        private readonly string gamertag;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the gamers signed in on this machine. No sign-in service runs here, so the list is
        /// always empty.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        /// <summary>
        /// Gets the gamer's gamertag.
        /// </summary>
        public string Gamertag { get { return gamertag; } }

        #endregion

        internal Gamer(string gamertag)
        {
            this.gamertag = gamertag;
        }
    }
}
