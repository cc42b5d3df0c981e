// Stand-in for Unity's Social API on its local platform: one local user and a single local leaderboard, whatever id a report or a load names, kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
        bool isFriend { get; }
        Texture2D image { get; }
    }

    /// <summary>
    /// Unity's ILocalUser also has Authenticate and a friends list; here sign-in goes through
    /// Social.Authenticate, which always succeeds.
    /// </summary>
    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }

    /// <summary>
    /// Unity's IScore also carries a rank, a date and a leaderboard id; here a score is only a user
    /// and a value.
    /// </summary>
    public interface IScore
    {
        string userID { get; }
        long value { get; }
    }

    /// <summary>
    /// Unlike Unity's ILeaderboard, this declares no user, range or time filters, so a load gives
    /// the whole board.
    /// </summary>
    public interface ILeaderboard
    {
        string id { get; set; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }

    sealed class LocalUser : ILocalUser
    {
        public string id { get { return "0"; } }
        public string userName { get { return "Local User"; } }
        public bool isFriend { get { return false; } }
        public Texture2D image { get; internal set; } = new Texture2D(1, 1);
        public bool authenticated { get; internal set; }
    }

    sealed class Score : IScore
    {
        public string userID { get; internal set; }
        public long value { get; internal set; }
    }

    sealed class Leaderboard : ILeaderboard
    {
        public string id { get; set; }
        public IScore[] scores { get; private set; } = new IScore[0];

        public void LoadScores(Action<bool> callback)
        {
            scores = Social.Board().ToArray();
            callback(true);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static LocalUser user = new LocalUser();
        static List<IScore> board;

        static Social()
        {
            Engine.resets.Add(() => { user = new LocalUser(); board = null; });
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "leaderboards.json"); } }

        public static ILocalUser localUser { get { return user; } }

        public static ILeaderboard CreateLeaderboard() { return new Leaderboard(); }

        /// <summary>The local platform knows the local user alone.</summary>
        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback(userIDs.Where(id => id == user.id).Select(id => (IUserProfile)user).ToArray());
        }

        internal static void Authenticate() { user.authenticated = true; }

        /// <summary>The board's scores, best first; the board is read from its file at first use.</summary>
        internal static List<IScore> Board()
        {
            if (board == null)
                board = !File.Exists(FilePath) ? new List<IScore>()
                    : JsonSerializer.Deserialize<Dictionary<string, long>>(File.ReadAllText(FilePath))
                        .Select(s => (IScore)new Score { userID = s.Key, value = s.Value }).OrderByDescending(s => s.value).ToList();
            return board;
        }

        /// <summary>Keeps the local user's best score on the one board; refused while nobody is signed in.</summary>
        internal static bool ReportScore(long score)
        {
            if (!user.authenticated) return false;
            List<IScore> list = Board();
            IScore old = list.FirstOrDefault(s => s.userID == user.id);
            if (old != null && old.value >= score) return true;
            list.Remove(old);
            list.Add(new Score { userID = user.id, value = score });
            list.Sort((a, b) => b.value.CompareTo(a.value));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(list.ToDictionary(s => s.userID, s => s.value)));
            return true;
        }
    }
}
