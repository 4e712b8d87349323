// Stand-in for the game-service plug-in (sign-in, leaderboards, achievements); not rebuilt, scores live in memory.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> where T : class, new()
    {
        private static T _instance;
        public static T Instance => _instance ??= new T();
    }
}

namespace SA.IOSNative.GameKit { internal static class NamespaceMarker { } }
namespace uNote.Attributes { internal static class NamespaceMarker { } }

public enum UM_ConnectionState { UNDEFINED, CONNECTING, CONNECTED, DISCONNECTED }
public enum UM_TimeSpan { ALL_TIME, WEEK, TODAY }
public enum UM_CollectionType { PUBLIC, FRIENDS }

public class UM_Error
{
    public UM_Error(string description) { Description = description; }
    public string Description { get; }
}

public class UM_Result
{
    public UM_Result(UM_Error error = null) { Error = error; }
    public UM_Error Error { get; }
    public bool IsSucceeded => Error == null;
    public bool IsFailed => Error != null;
}

public class UM_Score
{
    public UM_Score(long score) { LongScore = score; }
    public long LongScore { get; }
}

public class UM_Leaderboard
{
    private readonly long _best;
    public UM_Leaderboard(long best) { _best = best; }
    public UM_Score GetCurrentPlayerScore(UM_TimeSpan span, UM_CollectionType collection) => new UM_Score(_best);
}

public class UM_LeaderboardResult : UM_Result
{
    public UM_LeaderboardResult(UM_Leaderboard leaderboard, UM_Error error = null) : base(error) { Leaderboard = leaderboard; }
    public UM_Leaderboard Leaderboard { get; }
}

public class UM_GameServiceManager : SA.Common.Pattern.Singleton<UM_GameServiceManager>
{
    private static UM_ConnectionState _state = UM_ConnectionState.UNDEFINED;
    private static readonly Dictionary<string, long> _best = new Dictionary<string, long>();
    private static readonly HashSet<string> _achievements = new HashSet<string>();

    public static event Action OnPlayerConnected;
    public static event Action OnPlayerDisconnected;
    public static event Action<UM_Result> ActionLeaderboardsInfoLoaded;
    public static event Action<UM_Result> ActionAchievementsInfoLoaded;
    public static event Action<UM_LeaderboardResult> ActionScoreSubmitted;

    private static bool Reachable => Application.internetReachability != NetworkReachability.NotReachable;
    private static bool Connected => _state == UM_ConnectionState.CONNECTED && Reachable;
    private static UM_Error NotSignedIn => new UM_Error("not signed in");

    public UM_ConnectionState ConnectionSate =>
        _state == UM_ConnectionState.CONNECTED && !Reachable ? UM_ConnectionState.DISCONNECTED : _state;

    /// <summary>
    /// Sign-in here completes at once and depends only on Application.internetReachability, which
    /// Host's network command sets. The real manager signs in through the platform's game service
    /// and reports the outcome later.
    /// </summary>
    public void Connect()
    {
        if (Reachable)
        {
            _state = UM_ConnectionState.CONNECTED;
            OnPlayerConnected?.Invoke();
        }
        else
        {
            _state = UM_ConnectionState.DISCONNECTED;
            OnPlayerDisconnected?.Invoke();
        }
    }

    public void Disconnect() => _state = UM_ConnectionState.DISCONNECTED;

    public void SubmitScore(string id, long score)
    {
        id ??= string.Empty;
        if (!Connected)
        {
            ActionScoreSubmitted?.Invoke(new UM_LeaderboardResult(new UM_Leaderboard(BestScore(id) ?? 0), NotSignedIn));
            return;
        }
        long best = _best.TryGetValue(id, out long old) && old > score ? old : score;
        _best[id] = best;
        Console.WriteLine($"GameService: submitted {score} to {id}");
        ActionScoreSubmitted?.Invoke(new UM_LeaderboardResult(new UM_Leaderboard(best)));
    }

    public void LoadLeaderboardsInfo() => ActionLeaderboardsInfoLoaded?.Invoke(Connected ? new UM_Result() : new UM_Result(NotSignedIn));

    public void LoadAchievementsInfo() => ActionAchievementsInfoLoaded?.Invoke(Connected ? new UM_Result() : new UM_Result(NotSignedIn));

    public void UnlockAchievement(string name)
    {
        if (!Connected) return;
        _achievements.Add(name);
        Console.WriteLine($"GameService: achievement unlocked {name}");
    }

    /// <summary>
    /// The real manager opens the platform's native leaderboard view; this stub only prints the
    /// best scores it keeps in memory.
    /// </summary>
    public void ShowLeaderBoardsUI()
    {
        if (_best.Count == 0) Console.WriteLine("GameService: no leaderboard scores");
        foreach (var kv in _best) Console.WriteLine($"GameService: leaderboard {kv.Key} best {kv.Value}");
    }

    /// <summary>
    /// This stub likewise prints the names unlocked here instead of opening a native achievements
    /// view.
    /// </summary>
    public void ShowAchievementsUI()
    {
        if (_achievements.Count == 0) Console.WriteLine("GameService: no achievements unlocked");
        foreach (var name in _achievements) Console.WriteLine($"GameService: achievement {name}");
    }

    // host
    internal static void Reset()
    {
        _state = UM_ConnectionState.UNDEFINED;
        _best.Clear();
        _achievements.Clear();
        OnPlayerConnected = null;
        OnPlayerDisconnected = null;
        ActionLeaderboardsInfoLoaded = null;
        ActionAchievementsInfoLoaded = null;
        ActionScoreSubmitted = null;
    }

    // host
    internal static long? BestScore(string id) => id != null && _best.TryGetValue(id, out long v) ? v : (long?)null;

    // host
    internal static IReadOnlyCollection<string> Achievements => _achievements;
}
