// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi): the platform, its client
// configuration and sign-in. The sign-in service is not rebuilt: signing in authenticates a local player at once,
// unless a test has set the stand-in-only switch PlayGamesPlatform.RefuseSignIn. InitializeInstance starts a fresh
// platform, signed out.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork }

    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();
        bool m_EnableSavedGames;
        public bool SavedGamesEnabled { get { return m_EnableSavedGames; } }

        public class Builder
        {
            bool m_EnableSavedGames;
            public Builder EnableSavedGames() { m_EnableSavedGames = true; return this; }
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration { m_EnableSavedGames = m_EnableSavedGames }; }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        /// <summary>Stand-in only: while true, every sign-in is refused.</summary>
        public static bool RefuseSignIn;

        static PlayGamesPlatform s_Instance;
        readonly PlayGamesClientConfiguration m_Configuration;
        readonly LocalPlayer m_LocalUser = new LocalPlayer();
        readonly ISavedGameClient m_SavedGame;

        PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            m_Configuration = configuration;
            m_SavedGame = new SavedGameClient(IsAuthenticated);
        }

        public static PlayGamesPlatform Instance
        {
            get { return s_Instance ?? (s_Instance = new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration)); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            s_Instance = new PlayGamesPlatform(configuration);
        }

        /// <summary>Makes this platform the one behind UnityEngine.Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return m_LocalUser; } }
        public bool IsAuthenticated() { return m_LocalUser.authenticated; }

        /// <summary>Null unless the configuration enabled saved games.</summary>
        public ISavedGameClient SavedGame { get { return m_Configuration.SavedGamesEnabled ? m_SavedGame : null; } }

        class LocalPlayer : ILocalUser
        {
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback)
            {
                if (!authenticated) authenticated = !RefuseSignIn;
                Debug.Log("[PlayGames] sign-in " + (authenticated ? "succeeded" : "refused"));
                callback(authenticated);
            }
        }
    }
}
