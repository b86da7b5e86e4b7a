// Stand-in for Google Play Games (GooglePlayGames), the sign-in and leaderboard service: sign-in
// always succeeds, and leaderboards are kept in memory (best score per id) and printed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public sealed class PlayGamesPlatform : ISocialPlatform
    {
        static readonly PlayGamesPlatform instance = new PlayGamesPlatform();
        readonly Dictionary<string, long> best = new Dictionary<string, long>();
        readonly LocalUser user = new LocalUser();

        PlayGamesPlatform()
        {
        }

        // Makes this service Social.Active.
        public static PlayGamesPlatform Activate()
        {
            Social.Active = instance;
            return instance;
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!best.TryGetValue(board, out long old) || score > old) best[board] = score;
            Debug.Log("[Play Games] score " + score + " reported to " + board + " (best " + best[board] + ")");
            callback?.Invoke(true);
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("[Play Games] leaderboards:" + (best.Count == 0 ? " none yet" : ""));
            foreach (var entry in best) Debug.Log("[Play Games]   " + entry.Key + ": " + entry.Value);
        }

        sealed class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("[Play Games] signed in");
                callback?.Invoke(true);
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    // Present so that the namespace exists; nothing here uses it.
    public enum CommonStatusCodes
    {
        Success
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    // Present so that the namespace exists; nothing here uses it.
    public enum SavedGameRequestStatus
    {
        Success
    }
}
