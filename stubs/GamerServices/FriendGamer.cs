// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.FriendGamer and FriendCollection
// (Xbox LIVE friends list): a friend known by gamertag. No friends list is served here.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A gamer on a signed-in gamer's friends list.
    /// </summary>
    public sealed class FriendGamer : Gamer
    {
        internal FriendGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    /// <summary>
    /// A signed-in gamer's friends.
    /// </summary>
    public sealed class FriendCollection : GamerCollection<FriendGamer>
    {
        internal FriendCollection(IList<FriendGamer> friends)
            : base(friends)
        {
        }
    }
}
