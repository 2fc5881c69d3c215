// Stand-in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms), as far as the game calls it:
// the active platform's local user, its sign-in and signed-in state. The only platform here is the Play Games
// stand-in, which is also the default before PlayGamesPlatform.Activate.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_Active;
        public static ISocialPlatform Active
        {
            get { return s_Active ?? GooglePlayGames.PlayGamesPlatform.Instance; }
            set { s_Active = value; }
        }
        public static ILocalUser localUser { get { return Active.localUser; } }
    }
}
