/*
 * Calls the game server's event, chest, daily login, energy, store and faction endpoints. Each
 * action builds a POST Request for the current user, attaches its arguments and wraps it in an
 * AppServer.AsyncOperation with one of the static parsers below. It then sends the request through
 * the request manager and returns the operation immediately. On completion the operation runs the
 * parser only when the response carries data; otherwise its Data stays at the type's default. The
 * parsers turn the loosely typed response dictionaries into lists, dictionaries or the small
 * result structs declared at the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fabric.Crashlytics;

public class EventService : AppServer.OnlineService
{
    #region Related structs
    /// <summary>
    /// Matchmaking result: the matched opponents, plus values copied from the parsed EventData and
    /// stored in the Debug_ fields.
    /// </summary>
    public struct GetOpponentsResult
    {
        public List<LeaderboardEntry> Matches;
        public List<List<EventData.ConsideredMatch>> Debug_Considered;
        public List<long> Debug_LastMatched;
        public long Debug_ConsideredStep;
        public Vector2 Debug_ConsideredRange;
        public long Debug_PlayerLevel;
        public long Debug_PlayerRank;
        public long Debug_PlayerTier;

        /// <summary>
        /// Prints the first three matches on separate lines when at least three exist, and
        /// otherwise only the first. Matches is indexed directly, so it must hold at least one
        /// entry.
        /// </summary>
        public override string ToString()
        {
            if (Matches.Count >= 3)
            {
                return string.Format("{0}\n{1}\n{2}", Matches[0], Matches[1], Matches[2]);
            }

            return string.Format("{0}", Matches[0]);
        }
    }

    public struct UpdateScoreResult
    {
        /// <summary>
        /// The user's leaderboard entry after the raid.
        /// </summary>
        public LeaderboardEntry UserScore;

        /// <summary>
        /// The stars returned by the server for the raid.
        /// </summary>
        public int Stars;
    }

    /// <summary>
    /// Filled from the response's "daily" entry: "nc" sets IsNewCalendar and "ts" sets
    /// UnlockTimestamp. Each stays false or 0 when its key is absent.
    /// </summary>
    public struct DailyLoginResult
    {
        public bool IsNewCalendar;
        public long UnlockTimestamp;
    }

    public struct OpenChestResult
    {
        /// <summary>
        /// When true the player is able to open a chest.
        /// When false the player has to wait before he can open it.
        /// </summary>
        public bool AllowedToOpen;

        /// <summary>
        /// Determines when the chest is unlocked. If allowedToOpen is true this
        /// value shouldn't be used.
        /// </summary>
        public long UnlockTimestamp;
    }

    /// <summary>
    /// Filled from the "energy" entry: "r" sets Reset and "ts" sets Timestamp. Each stays false or
    /// 0 when its key is absent.
    /// </summary>
    public struct ResetEnergyResult
    {
        public bool Reset;
        public long Timestamp;
    }

    /// <summary>
    /// Filled from the response's "ts" and "seed" values under "offers", once a "store" entry is
    /// also present.
    /// </summary>
    public struct ResetFomoSeedResult
    {
        public long Timestamp;
        public long Seed;
    }
    #endregion Related structs

    #region Actions

    #region Event Actions
    /// <summary>
    /// Sends one event ID as "event_id". ParseEventResult turns the response into a list of
    /// EventData.
    /// </summary>
    public AppServer.AsyncOperation<List<EventData>> RefreshEvents(long eventId)
    {
        AppServer.AsyncOperation<List<EventData>> asyncOp = null;
        AppServer.Request request = new AppServer.Request("/event", m_userService.CurrentUser, AppServer.Request.Type.POST);

        /// Required
        request.SetArgument("event_id", eventId);

        // Callers read the parsed list from the operation's Data once it completes. The list is
        // empty if the request did not succeed.
        asyncOp = new AppServer.AsyncOperation<List<EventData>>(m_requestManager, request, ParseEventResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    /// <summary>
    /// Uses the same endpoint as the single-ID overload, but sends the whole list under
    /// "event_ids". It returns one EventData per element of the response's "event_data" list.
    /// </summary>
    public AppServer.AsyncOperation<List<EventData>> RefreshEvents(IList<long> eventIds)
    {
        AppServer.AsyncOperation<List<EventData>> asyncOp = null;
        AppServer.Request request = new AppServer.Request("/event", m_userService.CurrentUser, AppServer.Request.Type.POST);

        /// Required
        request.SetArgument("event_ids", eventIds);

        asyncOp = new AppServer.AsyncOperation<List<EventData>>(m_requestManager, request, ParseEventResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }
    #endregion Event Actions

    #region Opponents

    /// <summary>
    /// Returns AsyncOperation where the datum holds the matched opponents on success.
    /// </summary>
    /// <param name="eventId">Event identifier.</param>
    /// <param name="cooldownSeconds">Cooldown seconds.</param>
    /// <param name="userFactionId">The user's faction id.</param>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<GetOpponentsResult> GetOpponents(long eventId, int cooldownSeconds, int userFactionId, int opponentFactionId, bool againstSelf = false, bool underdogBonus = false, bool uppercatBonus = false)
    {
        AppServer.Request request = new AppServer.Request("/4/event/matchmake", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("event_id", eventId);
        request.SetArgument("cooldown", cooldownSeconds);
        // Optional arguments are left out rather than sent as defaults: against_self only when
        // true, and each faction ID only when non-zero. Both bonus flags are always sent.
        if (againstSelf)
        {
            request.SetArgument("against_self", againstSelf);
        }
        if (userFactionId != 0)
        {
            request.SetArgument("user_faction_id", userFactionId);
        }
        if (opponentFactionId != 0)
        {
            request.SetArgument("match_faction_id", opponentFactionId);
        }
        request.SetArgument("underdog_bonus", underdogBonus);
        // The uppercatBonus parameter is sent under the "attack_top_bonus" key.
        request.SetArgument("attack_top_bonus", uppercatBonus);

        AppServer.AsyncOperation<GetOpponentsResult> asyncOp = new AppServer.AsyncOperation<GetOpponentsResult>(m_requestManager, request, ParseGetOpponentsResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    /// <summary>
    /// Sets the user's energy for the event and cooldown duration server side
    /// </summary>
    /// <param name="eventId">Event identifier.</param>
    /// <param name="cooldownSeconds">Cooldown seconds.</param>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<GetOpponentsResult> SetEnergy(long eventId, int cooldownSeconds)
    {
        AppServer.Request request = new AppServer.Request("/event/set_energy", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("event_id", eventId);
        request.SetArgument("cooldown", cooldownSeconds);

        // The response is read with ParseGetOpponentsResult, so a successful reply must carry an
        // "event_data" dictionary, just as for matchmaking.
        AppServer.AsyncOperation<GetOpponentsResult> asyncOp = new AppServer.AsyncOperation<GetOpponentsResult>(m_requestManager, request, ParseGetOpponentsResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    /// <summary>
    /// Sends raid data to the server so the defender's leaderboard score can be updated and checked for new items
    /// </summary>
    /// <param name="eventId">Event identifier.</param>
    ///  <param name="defenderPlayerID">Identifier for the defender player, needed to grant items to them.</param>
    /// <param name="score">The total score the raid is worth.</param>
    /// <param name="attackersKilled">The total number of attackers in this raid killed</param>
    /// <param name="powerLevel">Attack power the player had going into this raid.</param>
    /// <param name="defenderPower">The target Attack power the player needed to meet going into this raid.</param>
    /// <param name="defendersKilled"> Total number of defending units killed.</param>
    /// <param name="attackersTotal">Total number of attackers at the start of the raid.</param>
    /// <param name="defendersTotal">Total number of defenders at the start of the raid.</param>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<UpdateScoreResult> UpdateScore(long eventId, long defenderPlayerID, int score,  int attackerLevel, int powerLevel, int defenderPower, int attackersKilled, int defendersKilled, int attackersTotal, int defendersTotal, int raidLocation, string avatarCharacterID, bool isNufBattle)
    {
        AppServer.Request request = new AppServer.Request("/4/event/update_score", m_userService.CurrentUser, AppServer.Request.Type.POST);
        // Every raid figure is sent, none of them conditionally. avatarCharacterID goes under
        // "monster_id" and powerLevel under "power".
        request.SetArgument("event_id", eventId);
        request.SetArgument("defender_id", defenderPlayerID);
        request.SetArgument("score", score);
        request.SetArgument("attacker_level", attackerLevel);
        request.SetArgument("power", powerLevel);
        request.SetArgument("defender_power", defenderPower);
        request.SetArgument("attackers_killed", attackersKilled);
        request.SetArgument("defenders_killed", defendersKilled);
        request.SetArgument("monster_id", avatarCharacterID);
        request.SetArgument("attackers_total", attackersTotal);
        request.SetArgument("defenders_total", defendersTotal);
        request.SetArgument("raid_location", raidLocation);
        request.SetArgument("nuf_battle", isNufBattle);

        AppServer.AsyncOperation<UpdateScoreResult> asyncOp = new AppServer.AsyncOperation<UpdateScoreResult>(m_requestManager, request, ParseUpdateScoreResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    public AppServer.BasicAsyncOperation ResetRaidedMessages()
    {
        AppServer.Request request = new AppServer.Request("/event/reset_msgs", m_userService.CurrentUser, AppServer.Request.Type.POST);

        // No arguments and no parser: the BasicAsyncOperation only reports completion and carries
        // no typed data.
        AppServer.BasicAsyncOperation asyncOp = new AppServer.BasicAsyncOperation(m_requestManager, request);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    #endregion Opponents

    #region Chest
    public AppServer.AsyncOperation<OpenChestResult> OpenChest(long eventId, int cooldownSeconds)
    {
        // Sends cooldownSeconds as "cooldown". ParseOpenChestResult reads the reply's "chest"
        // entry into AllowedToOpen and UnlockTimestamp.
        AppServer.Request request = new AppServer.Request("/2/chest/open", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("event_id", eventId);
        request.SetArgument("cooldown", cooldownSeconds);

        AppServer.AsyncOperation<OpenChestResult> asyncOp = new AppServer.AsyncOperation<OpenChestResult>(m_requestManager, request, ParseOpenChestResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }
    #endregion Chest

    #region X days login

    public AppServer.AsyncOperation<DailyLoginResult> GetDailyLoginData()
    {
        AppServer.Request request = new AppServer.Request("/daily/get", m_userService.CurrentUser, AppServer.Request.Type.POST);

        // Sends no arguments. The daily login state is read from the reply's "daily" entry by
        // ParseDailyLoginResult.
        AppServer.AsyncOperation<DailyLoginResult> asyncOp = new AppServer.AsyncOperation<DailyLoginResult>(m_requestManager, request, ParseDailyLoginResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    #endregion X days login

    #region ResetEnergy

    /// <summary>
    /// Asks the server for the energy cooldown timestamp, and what state the health is expected
    /// to be in presently.
    /// </summary>
    /// <returns></returns>
    public AppServer.AsyncOperation<ResetEnergyResult> ResetEnergy()
    {
        AppServer.Request request = new AppServer.Request("/event/reset_energy", m_userService.CurrentUser, AppServer.Request.Type.POST);

        // Parsed by ParseEnergyResetResult, which SetEnergyTimer also uses, so both calls return
        // the same shape.
        AppServer.AsyncOperation<ResetEnergyResult> asyncOp = new AppServer.AsyncOperation<ResetEnergyResult>(m_requestManager, request, ParseEnergyResetResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    #endregion ResetEnergy

    #region ResetFomoSeed

    /// <summary>
    /// Resets the FOMO seed
    /// </summary>
    /// <returns></returns>
    public AppServer.AsyncOperation<ResetFomoSeedResult> ResetFomoSeed()
    {
        AppServer.Request request = new AppServer.Request("/store/seed", m_userService.CurrentUser, AppServer.Request.Type.POST);

        // Sends the reset flag. The new timestamp and seed are read back by
        // ParseResetFomoSeedResult.
        request.SetArgument("reset_seed", true);

        AppServer.AsyncOperation<ResetFomoSeedResult> asyncOp = new AppServer.AsyncOperation<ResetFomoSeedResult>(m_requestManager, request, ParseResetFomoSeedResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    #endregion ResetFomoSeed

    #region Scores

    /// <summary>
    /// Requests the faction scores for the given event.
    /// </summary>
    /// <param name="eventId">Event identifier.</param>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<Dictionary<string, object>> GetEventFactionScores(long eventId)
    {
        AppServer.Request request = new AppServer.Request("/event/faction_scores", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("event_id", eventId);

        // All faction calls use ParseEventResultDict, so callers get a copy of the raw response
        // dictionary and must read its keys themselves.
        AppServer.AsyncOperation<Dictionary<string, object>> asyncOp = new AppServer.AsyncOperation<Dictionary<string, object>>(m_requestManager, request, ParseEventResultDict);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    /// <summary>
    /// Requests a faction recommendation for the user.
    /// </summary>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<Dictionary<string, object>> GetFactionRecommendation()
    {
        AppServer.Request request = new AppServer.Request("/faction/recommend", m_userService.CurrentUser, AppServer.Request.Type.POST);

        AppServer.AsyncOperation<Dictionary<string, object>> asyncOp = new AppServer.AsyncOperation<Dictionary<string, object>>(m_requestManager, request, ParseEventResultDict);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    /// <summary>
    /// Requests the faction result of the given event.
    /// </summary>
    /// <param name="eventId">Event identifier.</param>
    /// <param name="factionId">Faction identifier, sent only when not zero.</param>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<Dictionary<string, object>> GetFactionEventResult(long eventId, int factionId)
    {
        AppServer.Request request = new AppServer.Request("/event/faction/result", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("event_id", eventId);
        if (factionId != 0)
        {
            request.SetArgument("faction_id", factionId);
        }

        AppServer.AsyncOperation<Dictionary<string, object>> asyncOp = new AppServer.AsyncOperation<Dictionary<string, object>>(m_requestManager, request, ParseEventResultDict);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    /// <summary>
    /// Claims the faction reward of the given event.
    /// </summary>
    /// <param name="eventId">Event identifier.</param>
    /// <param name="factionId">Faction identifier, sent only when not zero.</param>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<Dictionary<string, object>> ClaimFactionEventReward(long eventId, int factionId)
    {
        AppServer.Request request = new AppServer.Request("/event/faction/reward/claim", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("event_id", eventId);
        if (factionId != 0)
        {
            request.SetArgument("faction_id", factionId);
        }

        AppServer.AsyncOperation<Dictionary<string, object>> asyncOp = new AppServer.AsyncOperation<Dictionary<string, object>>(m_requestManager, request, ParseEventResultDict);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    /// <summary>
    /// Requests the previous underdog faction.
    /// </summary>
    /// <returns>The async operation.</returns>
    public AppServer.AsyncOperation<Dictionary<string, object>> GetPreviousUnderdog()
    {
        AppServer.Request request = new AppServer.Request("/event/faction/underdog", m_userService.CurrentUser, AppServer.Request.Type.POST);

        AppServer.AsyncOperation<Dictionary<string, object>> asyncOp = new AppServer.AsyncOperation<Dictionary<string, object>>(m_requestManager, request, ParseEventResultDict);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    #endregion

    #region Admin

    public AppServer.AsyncOperation<ResetEnergyResult> SetEnergyTimer(int cooldownSeconds)
    {
        AppServer.Request request = new AppServer.Request("/admin/event/set_energy_timer", m_userService.CurrentUser, AppServer.Request.Type.POST);
        // Admin calls send the current user's PCubedID as an explicit "pcubed_id" argument, in
        // addition to the user the request is built for.
        request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
        request.SetArgument("cooldown", cooldownSeconds);

        AppServer.AsyncOperation<ResetEnergyResult> asyncOp = new AppServer.AsyncOperation<ResetEnergyResult>(m_requestManager, request, ParseEnergyResetResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    public AppServer.AsyncOperation<OpenChestResult> SetChestTimer(long eventId, int cooldownSeconds)
    {
        AppServer.Request request = new AppServer.Request("/admin/chest/set_timer", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
        request.SetArgument("event_id", eventId);
        request.SetArgument("cooldown", cooldownSeconds);

        // Reuses the player-side chest parser, so the result has the same shape as OpenChest.
        AppServer.AsyncOperation<OpenChestResult> asyncOp = new AppServer.AsyncOperation<OpenChestResult>(m_requestManager, request, ParseOpenChestResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }

    public AppServer.AsyncOperation<DailyLoginResult> SetDailyLoginTimer(int cooldownSeconds)
    {
        AppServer.Request request = new AppServer.Request("/admin/daily/set_timer", m_userService.CurrentUser, AppServer.Request.Type.POST);
        request.SetArgument("pcubed_id", m_userService.CurrentUser.PCubedID);
        request.SetArgument("cooldown", cooldownSeconds);

        // Reuses ParseDailyLoginResult, so the result has the same shape as GetDailyLoginData.
        AppServer.AsyncOperation<DailyLoginResult> asyncOp = new AppServer.AsyncOperation<DailyLoginResult>(m_requestManager, request, ParseDailyLoginResult);
        m_requestManager.SendRequest(request);

        return asyncOp;
    }
    #endregion Admin

    #endregion Actions

    #region Parsers
    /// <summary>
    /// On success, returns a new dictionary copied from ResponseData, so callers can modify it
    /// without touching the request. On failure it returns an empty dictionary, never null.
    /// </summary>
    static Dictionary<string, object> ParseEventResultDict(AppServer.Request request)
    {
        Dictionary<string, object> returnData = new Dictionary<string, object>();

        if (request.IsSuccessful)
        {
            returnData = new Dictionary<string, object>(request.ResponseData);
        }

        return returnData;
    }

    static List<EventData> ParseEventResult(AppServer.Request request)
    {
        // The capacity of 10 only presizes the list, which grows as needed. An unsuccessful
        // request yields an empty list.
        List<EventData> eventess = new List<EventData>(10);

        if (request.IsSuccessful)
        {
            /// Add each event to the list
            List<object> eventList = request.ResponseData["event_data"] as List<object>;
            // The "event_data" value must be a list. Each element is cast to a dictionary and
            // passed to EventData.Parse, and the results keep the server's order.
            for (int i = 0; i < eventList.Count; i++)
            {
                IDictionary<string, object> eventDict = eventList[i] as IDictionary<string, object>;
                EventData eventData = EventData.Parse(eventDict);
                eventess.Add(eventData);
            }
        }

        return eventess;
    }

    static GetOpponentsResult ParseGetOpponentsResult(AppServer.Request request)
    {
        // On a failed request the struct is returned with every field at its default, so Matches
        // is null.
        GetOpponentsResult returnData = new GetOpponentsResult();

        /// Only fill the massive struct if we bothered to request data.
        if (request.IsSuccessful)
        {
            // The indexer is used here rather than TryGetValue, so a successful response without
            // "event_data" throws KeyNotFoundException.
            IDictionary<string, object> eventDict = request.ResponseData["event_data"] as IDictionary<string, object>;
            EventData gevent = EventData.Parse(eventDict);
            returnData.Matches = gevent.m;
            returnData.Debug_Considered = gevent.cm;
            returnData.Debug_ConsideredStep = gevent.cms;
            returnData.Debug_ConsideredRange = gevent.cmr;
            returnData.Debug_LastMatched = gevent.lm;
            // The three player values are optional. Each is unboxed with a direct cast, which
            // requires a boxed long: a boxed int such as 5 would throw InvalidCastException.
            if (gevent.mp != null)
            {
                object levelObj;
                if (gevent.mp.TryGetValue("level", out levelObj))
                {
                    returnData.Debug_PlayerLevel = (long)levelObj;
                }
                object rankObj;
                if (gevent.mp.TryGetValue("rank", out rankObj))
                {
                    returnData.Debug_PlayerRank = (long)rankObj;
                }
                object tierObj;
                if (gevent.mp.TryGetValue("tier", out tierObj))
                {
                    returnData.Debug_PlayerTier = (long)tierObj;
                }
            }
        }

        return returnData;
    }

    static UpdateScoreResult ParseUpdateScoreResult(AppServer.Request request)
    {
        UpdateScoreResult returnData = new UpdateScoreResult();

        /// Only fill the massive struct if we bothered to request data.
        if (request.IsSuccessful)
        {
            IDictionary<string, object> eventDict = request.ResponseData["event_data"] as IDictionary<string, object>;
            EventData eventData = EventData.Parse(eventDict);
            returnData.UserScore = eventData.us;

            object state;
            // "st" is optional and is read from the top level of the response, not from
            // event_data. Convert.ToInt32 accepts a boxed long 3 or the string "3" and gives 3
            // stars in either case. When the key is absent, Stars stays 0.
            if (request.ResponseData.TryGetValue("st", out state))
            {
                returnData.Stars = System.Convert.ToInt32(state);
            }

        }

        return returnData;
    }

    public static OpenChestResult ParseOpenChestResult(AppServer.Request request)
    {
        OpenChestResult returnData = new OpenChestResult();

        object dictObj;
        // Needs both a successful request and a "chest" entry. Without them, AllowedToOpen stays
        // false and UnlockTimestamp stays 0.
        if (request.IsSuccessful && request.ResponseData.TryGetValue("chest", out dictObj))
        {
            // This is a direct cast: an entry of another type throws InvalidCastException, while a
            // null entry passes and is handled by the check below.
            IDictionary<string, object> chestDict = (IDictionary<string, object>)dictObj;
            if (chestDict != null)
            {
                object value;
                /// server has the unlock timestamp; store in case we need it.
                if (chestDict.TryGetValue("ts", out value))
                {
                    try
                    {
                        // Convert.ToInt64 accepts numbers and numeric strings, so "123" gives 123.
                        // A non-numeric string raises FormatException, which is recorded to
                        // Crashlytics with the offending value and then rethrown to the parser's
                        // caller.
                        returnData.UnlockTimestamp = System.Convert.ToInt64(value);
                    }
                    catch (System.FormatException ex)
                    {
                        Crashlytics.RecordCustomException("AttackChestTimer", "Invalid value: " + value, ex.StackTrace);
                        throw;
                    }
                }

                if (chestDict.TryGetValue("o", out value))
                {
                    // Convert.ToBoolean gives true for a non-zero boxed number, so 1 gives true
                    // and 0 gives false. It also parses the strings "true" and "false".
                    returnData.AllowedToOpen = System.Convert.ToBoolean(value);
                }
            }
        }

        return returnData;
    }

    public static DailyLoginResult ParseDailyLoginResult(AppServer.Request request)
    {
        DailyLoginResult returnData = new DailyLoginResult();

        object dictObj;
        // Same layout as ParseOpenChestResult, but read from the "daily" entry, with "nc" filling
        // IsNewCalendar.
        if (request.IsSuccessful && request.ResponseData.TryGetValue("daily", out dictObj))
        {
            IDictionary<string, object> loginDict = (IDictionary<string, object>)dictObj;
            if (loginDict != null)
            {
                object value;
                /// server has the unlock timestamp; store in case we need it.
                if (loginDict.TryGetValue("ts", out value))
                {
                    try
                    {
                        // A FormatException is recorded under its own Crashlytics key and then
                        // rethrown, as in the chest parser.
                        returnData.UnlockTimestamp = System.Convert.ToInt64(value);
                    }
                    catch (System.FormatException ex)
                    {
                        Crashlytics.RecordCustomException("GailyLoginGetRequest", "Invalid value: " + value, ex.StackTrace);
                        throw;
                    }
                }

                if (loginDict.TryGetValue("nc", out value))
                {
                    returnData.IsNewCalendar = System.Convert.ToBoolean(value);
                }
            }
        }

        return returnData;
    }

    public static ResetEnergyResult ParseEnergyResetResult(AppServer.Request request)
    {
        ResetEnergyResult returnData = new ResetEnergyResult();

        object dictObj;
        // There is no try block here, so a malformed "ts" or "r" value propagates as an exception
        // without a Crashlytics record.
        if (request.IsSuccessful && request.ResponseData.TryGetValue("energy", out dictObj))
        {
            IDictionary<string, object> dict = (IDictionary<string, object>)dictObj;
            if (dict != null)
            {
                object value;

                if (dict.TryGetValue("ts", out value))
                {
                    returnData.Timestamp = System.Convert.ToInt64(value);
                }

                if (dict.TryGetValue("r", out value))
                {
                    returnData.Reset = System.Convert.ToBoolean(value);
                }
            }

        }

        return returnData;
    }

    public static ResetFomoSeedResult ParseResetFomoSeedResult(AppServer.Request request)
    {
        ResetFomoSeedResult returnData = new ResetFomoSeedResult();

        object dictObj;
        if (request.IsSuccessful && request.ResponseData.TryGetValue("store", out dictObj))
        {
            IDictionary<string, object> dict = (IDictionary<string, object>)dictObj;
            // Three conditions must hold: a successful request, a "store" entry that is a non-null
            // dictionary, and an "offers" entry. "offers" is looked up on the top-level response,
            // not inside "store", and reuses dictObj.
            if (dict != null && request.ResponseData.TryGetValue("offers", out dictObj))
            {
                dict = (IDictionary<string, object>)dictObj;
                if (dict != null)
                {
                    object value;

                    // Either value may be missing, and the struct then keeps 0 for it.
                    if (dict.TryGetValue("ts", out value))
                    {
                        returnData.Timestamp = System.Convert.ToInt64(value);
                    }

                    if (dict.TryGetValue("seed", out value))
                    {
                        returnData.Seed = System.Convert.ToInt64(value);
                    }
                }
            }

        }

        return returnData;
    }
    #endregion Parsers
}
