/*
 * Reads championship scores and ranks through the Hub's LeaderboardManager and turns them into
 * sorted PlayerData arrays with display names. Each public query builds a context key from
 * division and stage. It can restrict the read to the player's app friends plus the player, then
 * forwards to one of three private readers. Around-player queries first fetch the user's position
 * and then read a window of ranks around it. Every score read ends in
 * InternalLeaderboardReadDelegate, which parses and sorts the rows and fills names from the cached
 * friend list. For players still unresolved it makes a second asynchronous Facebook user fetch
 * before calling back once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using EB.Sparx;

public class ChampionshipLeaderboards : MonoBehaviour
{
    /// <summary>
    /// Results callback: on every failure path the array is null and error carries the message; on
    /// success the array holds the parsed rows sorted highest score first.
    /// </summary>
    public delegate void OnLeaderboardReadDelegate(PlayerData[] playerData, string error);
    /// <summary>
    /// Receives the position and size reported by the leaderboard manager unchanged, together with
    /// its error string.
    /// </summary>
    public delegate void OnUserPositionReadDelegate(int userPos, int size, string error);

    public class PlayerData
    {
        public Id sparxId = null;
        public string personName = null;
        public string name = null;
        public int recipe = 0;
        public int score = 0;
        public int altScore = 0;
        public int position = 0;
        public string fbId = null;
        public bool isTied = false;
    }

    private static ChampionshipLeaderboards _instance = null;
    /// <summary>
    /// Assigned in Awake, so this stays null until a ChampionshipLeaderboards component has woken,
    /// and a later instance replaces an earlier one.
    /// </summary>
    public static ChampionshipLeaderboards Instance { get { return _instance; } }

    public int CachedRank;
    public List<ChampionshipLeaderboards.PlayerData> CachedLeaderboardResults = new List<ChampionshipLeaderboards.PlayerData>();


    /// <summary>
    /// Readiness depends only on whether the Facebook manager holds an access token.
    /// </summary>
    public bool IsReady()
    {
        return Hub.Instance.FacebookManager.HasAccessToken;
    }

    /// <summary>
    /// Packs division and stage into one key as division * 100 + stage, so division 2 stage 7 gives
    /// "207"; keys stay distinct only while stageIndex is within 0 to 99.
    /// </summary>
    public static string GetContextString(int divisionIndex, int stageIndex)
    {
        return ((divisionIndex * 100) + stageIndex).ToString();
    }

    public void GetFriendScores(int divisionIndex, int stageIndex, int count, int startIndex, OnLeaderboardReadDelegate callback)
    {
        InternalGetScores(divisionIndex, stageIndex, count, startIndex, GetFriends(), callback);
    }

    public void GetTopScores(int divisionIndex, int stageIndex, int count, OnLeaderboardReadDelegate callback)
    {
        // Scales the requested count by the tuning multiplier and reads from rank 0 with no user
        // list, so count 10 with multiplier 3 requests 30 rows.
        InternalGetScores(divisionIndex, stageIndex, count * Tuning.Instance.ChampionshipFacebookGlobalLeaderboardCountMultiplier, 0, null, callback);
    }

    public void GetScoresAbovePlayer(int divisionIndex, int stageIndex, int count, OnLeaderboardReadDelegate callback)
    {
        // Asks for count rows above the player and none below; the window also holds the player's
        // own row, so count + 1 rows are requested.
        InternalGetScoresAroundPlayer(divisionIndex, stageIndex, count, 0, null, callback);
    }

    public void GetScoresBelowPlayer(int divisionIndex, int stageIndex, int count, OnLeaderboardReadDelegate callback)
    {
        InternalGetScoresAroundPlayer(divisionIndex, stageIndex, 0, count, null, callback);
    }

    public void GetScoresAroundPlayer(int divisionIndex, int stageIndex, int top, int bottom, OnLeaderboardReadDelegate callback)
    {
        InternalGetScoresAroundPlayer(divisionIndex, stageIndex, top, bottom, null, callback);
    }

    public void GetFriendScoresAroundPlayer(int divisionIndex, int stageIndex, int top, int bottom, OnLeaderboardReadDelegate callback)
    {
        InternalGetScoresAroundPlayer(divisionIndex, stageIndex, top, bottom, GetFriends(), callback);
    }

    public void GetFriendScoresAbovePlayer(int divisionIndex, int stageIndex, int count, OnLeaderboardReadDelegate callback)
    {
        InternalGetScoresAroundPlayer(divisionIndex, stageIndex, count, 0, GetFriends(), callback);
    }

    public void GetFriendScoresAbovePosition(int divisionIndex, int stageIndex, int count, int startIndex, OnLeaderboardReadDelegate callback)
    {
        // Skips the position lookup and builds the window from the caller-given startIndex
        // instead.
        InternalGetScoresAroundPosition(divisionIndex, stageIndex, count, 0, startIndex, GetFriends(), callback);
    }

    public void GetFriendScoresBelowPlayer(int divisionIndex, int stageIndex, int count, OnLeaderboardReadDelegate callback)
    {
        InternalGetScoresAroundPlayer(divisionIndex, stageIndex, 0, count, GetFriends(), callback);
    }


    public void GetFriendScoresBelowPosition(int divisionIndex, int stageIndex, int count, int startIndex, OnLeaderboardReadDelegate callback)
    {
        InternalGetScoresAroundPosition(divisionIndex, stageIndex, 0, count, startIndex, GetFriends(), callback);
    }

    public void GetUserPosition(int divisionIndex, int stageIndex, OnUserPositionReadDelegate callback)
    {
        InternalGetUserPosition(divisionIndex, stageIndex, null, callback);
    }

    public void GetUserPositionAmongFriends(int divisionIndex, int stageIndex, OnUserPositionReadDelegate callback)
    {
        InternalGetUserPosition(divisionIndex, stageIndex, GetFriends(), callback);
    }

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Collects the ids of every app friend and appends the local user's own id, so friend-filtered
    /// boards and positions include the player.
    /// </summary>
    private Id[] GetFriends()
    {
        List<Id> friends = new List<Id>();

        for (int j = 0; j < Hub.Instance.FacebookManager.AppFriends.Length; j++)
        {
            friends.Add(Hub.Instance.FacebookManager.AppFriends[j].UserId);
        }

        friends.Add(Hub.Instance.FacebookManager.LocalUser.UserId);

        return friends.ToArray();
    }

    private void InternalGetScores(int divisionIndex, int stageIndex, int count, int startIndex, Id[] userIds, OnLeaderboardReadDelegate callback)
    {
        string context = GetContextString(divisionIndex, stageIndex);
        // The leaderboard id 5 is the same in all three manager calls in this class; the result
        // goes straight to the shared parser, which also forwards any error.
        Hub.Instance.LeaderboardManager.GetScores(
            5,
            context,
            count,
            startIndex,
            userIds,
            (int leaderboardId, string error, Dictionary<Id, Hashtable> data) => { InternalLeaderboardReadDelegate(leaderboardId, error, data, callback); });

    }

    /// <summary>
    /// Chains two asynchronous requests: the position lookup runs first, and only a successful
    /// result starts the ranked window read with the same user filter.
    /// </summary>
    private void InternalGetScoresAroundPlayer(int divisionIndex, int stageIndex, int countAbove, int countBelow, Id[] userIds, OnLeaderboardReadDelegate callback)
    {
        InternalGetUserPosition(divisionIndex, stageIndex, userIds, (int userPos, int size, string error) =>
        {
            if (!string.IsNullOrEmpty(error))
            {
                EB.Debug.LogError("failed to read user position for championship score leaderboard");
                callback(null, error);
                return;
            }

            InternalGetScoresAroundPosition(divisionIndex, stageIndex, countAbove, countBelow, userPos, userIds, callback);
        });
    }

    private void InternalGetScoresAroundPosition(int divisionIndex, int stageIndex, int countAbove, int countBelow, int startIndex, Id[] userIds, OnLeaderboardReadDelegate callback)
    {
        // The start clamps at rank 0 while the row count stays countAbove + countBelow + 1.
        // Position 10 with 3 above and 2 below reads 6 rows from rank 7, but position 1 with the
        // same counts reads 6 rows from rank 0.
        int startPlace = Mathf.Max(0, startIndex - countAbove);
        int count = countAbove + countBelow + 1;
        string context = GetContextString(divisionIndex, stageIndex);

        Hub.Instance.LeaderboardManager.GetScores(
            5,
            context,
            count,
            startPlace,
            userIds,
            (int leaderboardId, string error, Dictionary<Id, Hashtable> playerData) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    EB.Debug.LogError("failed to read records above user for championship score leaderboard");
                    callback(null, error);
                    return;
                }

                // The error has already been handled above, so the parser receives null and goes
                // straight to building rows.
                InternalLeaderboardReadDelegate(leaderboardId, null, playerData, callback);
            });
    }

    private void InternalGetUserPosition(int divisionIndex, int stageIndex, Id[] userIds, OnUserPositionReadDelegate callback)
    {
        string context = GetContextString(divisionIndex, stageIndex);
        Hub.Instance.LeaderboardManager.GetUserPosition(
            5,
            context,
            userIds,
            (int leaderboardId, string error, int userPos, int size) =>
            {
                callback(userPos, size, error);
            });
    }

    /// <summary>
    /// Turns the raw per-id hashtables into PlayerData and sorts them. It resolves display names
    /// and Facebook ids first from the cached app friends, then fetches any ids not found there.
    /// When a fetch is needed, the user callback fires only after it completes.
    /// </summary>
    private void InternalLeaderboardReadDelegate(int leaderboardId, string error, Dictionary<Id, Hashtable> data, OnLeaderboardReadDelegate userCallback)
    {

        if (!string.IsNullOrEmpty(error))
        {
            userCallback(null, error);
            return;
        }

        List<PlayerData> playerData = new List<PlayerData>();

        List<long> ids = new List<long>();

        foreach (Id id in data.Keys)
        {
            // An invalid id yields no row and is not queued for the name fetch.
            if (!id.Valid)
                continue;

            ids.Add(id.Value);

            // The optional "info" array carries the alternate score at index 0 and the recipe at
            // index 1; a missing or unparsable entry leaves that value at 0.
            ArrayList list = EB.Dot.Array("info", data[id], new ArrayList());

            int az = 0;
            int recipe = 0;

            if (list.Count >= 1)
            {
                int.TryParse(list[0].ToString(), out az);
            }

            if (list.Count >= 2 && list[1] != null)
            {
                int.TryParse(list[1].ToString(), out recipe);
            }

            PlayerData pd = new PlayerData();
            pd.name = EB.Dot.String("name", data[id], string.Empty);
            pd.recipe = recipe;
            int rscore = EB.Dot.Integer("score", data[id], 0);
            pd.sparxId = id;
            pd.fbId = null;
            pd.score = rscore;
            pd.altScore = az;
            playerData.Add(pd);
        }

        // Compares by score, then altScore, and negates the result for descending order: 500 comes
        // before 300, and of two 500s the one with altScore 20 precedes the one with 10.
        playerData.Sort((p1, p2) =>
        {
            int t = p1.score.CompareTo(p2.score);

            if (t == 0)
            {
                t = p1.altScore.CompareTo(p2.altScore);
            }
            return t * -1;
        });

        foreach (PlayerData pd in playerData)
        {
            FacebookUser fbUser = System.Array.Find<FacebookUser>(Hub.Instance.FacebookManager.AppFriends, delegate(FacebookUser curUser) { return curUser.UserId == pd.sparxId; });


            // The leaderboard name is the fallback display name; a non-empty Facebook first or
            // last name replaces it.
            pd.personName = pd.name;
            if (fbUser != null)
            {
                // Players resolved locally are dropped from the fetch list, so only unknown
                // players are looked up remotely.
                ids.Remove(fbUser.UserId.Value);
                if (!string.IsNullOrEmpty(fbUser.FirstName + fbUser.LastName))
                    pd.personName = fbUser.FirstName + " " + fbUser.LastName;

                pd.fbId = fbUser.FacebookId;
				EB.Debug.Log (string.Format ("LB: {0} received uid:{1}, name: {2}, score:{3}, altScore: {4}, fbId: {5}", leaderboardId, pd.sparxId.ToString (), pd.name, pd.score, pd.altScore, pd.fbId));
            }
        }

        // When every row was resolved from the friend list, the result returns without a second
        // request.
        if (ids.Count == 0)
        {
            userCallback(playerData.ToArray(), error);
            return;
        }

        Hub.Instance.FacebookManager.FetchSparxUsers(
            ids,
            (errStr, fbUsers) =>
            {
                // A fetch error or a null user list discards the parsed scores and reports the
                // whole read as failed.
                if (!string.IsNullOrEmpty(errStr) || fbUsers == null)
                {
                    userCallback(null, errStr);
                    return;
                }

                // Matches fetched users to rows by raw id value; rows with no match keep their
                // leaderboard name and a null fbId.
                foreach (PlayerData pd in playerData)
                {
                    FacebookUser fbUser = fbUsers.Find((curUser) =>
                    {
                        if (curUser.UserId.Value == pd.sparxId.Value)
                        {
                            return true;
                        }

                        return false;
                    });

                    if (fbUser != null)
                    {
                        pd.fbId = fbUser.FacebookId;

                        if (!string.IsNullOrEmpty(fbUser.FirstName + fbUser.LastName))
                            pd.personName = fbUser.FirstName + " " + fbUser.LastName;

						EB.Debug.Log (string.Format ("LB: {0} received uid:{1}, name: {2}, score:{3}, altScore: {4}, fbId: {5}", leaderboardId, pd.sparxId.ToString (), pd.name, pd.score, pd.altScore, pd.fbId));
                    }
                }

                userCallback(playerData.ToArray(), error);
            });
    }
}
