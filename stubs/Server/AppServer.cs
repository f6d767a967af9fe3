// Stands in for the game's back end: the app server calls under /dojo (login, dungeon, events, raids, energy, chests, daily, store, factions, admin timers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public partial class GameServer
    {
        /// <summary>
        /// An app server body is the call's arguments as a flat JSON object; the PCubed session
        /// comes in the "session-id" header. Every call needs it. Returns null for an unknown path.
        /// </summary>
        Dictionary<string, object> AnswerAppServer(string path, Dictionary<string, object> args, string sessionId)
        {
            switch (path)
            {
                case "/2/user/login":
                case "/2/user/update":
                case "/user/profile":
                case "/user/profile_loss":
                case "/event":
                case "/4/event/matchmake":
                case "/event/set_energy":
                case "/4/event/update_score":
                case "/event/reset_msgs":
                case "/2/chest/open":
                case "/daily/get":
                case "/event/reset_energy":
                case "/store/seed":
                case "/event/faction_scores":
                case "/faction/recommend":
                case "/event/faction/result":
                case "/event/faction/reward/claim":
                case "/event/faction/underdog":
                case "/admin/event/set_energy_timer":
                case "/admin/chest/set_timer":
                case "/admin/daily/set_timer":
                    break;
                default:
                    return null;
            }

            UserRecord user;
            // The app server knows no InvalidSession: an unknown session is answered as expired,
            // which makes the client log in again.
            var error = CheckSession(sessionId, ExpiredSession, out user);
            if (error != null) return error;

            long eventId = GetLong(args, "event_id");
            int cooldown = (int)GetLong(args, "cooldown");

            switch (path)
            {
                case "/2/user/login":
                    if (GetString(args, "alias") != null) user.Alias = GetString(args, "alias");
                    return new Dictionary<string, object> { { "user", AppUser(user) }, { "chest", Chest(user) }, { "store", Store(user, false) } };
                case "/2/user/update":
                    UpdateDungeon(user, args);
                    return new Dictionary<string, object> { { "user", AppUser(user) } };
                case "/user/profile":
                    user.Profile = GetString(args, "profile");
                    return new Dictionary<string, object>();
                case "/user/profile_loss":
                    user.LostProfile = GetString(args, "profile");
                    return new Dictionary<string, object>();

                case "/event":
                    var ids = args.ContainsKey("event_ids") ? (GetList(args, "event_ids") ?? new List<object>()).OfType<long>().ToList() : new List<long> { eventId };
                    return new Dictionary<string, object> { { "event_data", ids.Select(id => (object)EventTree(id, user)).ToList() } };
                case "/4/event/matchmake":
                    if (GetLong(args, "user_faction_id") != 0) user.Faction = (int)GetLong(args, "user_faction_id");
                    StartEnergyTimer(user, cooldown);
                    var matches = Matches(user, eventId, GetBool(args, "against_self"), (int)GetLong(args, "match_faction_id"));
                    return new Dictionary<string, object>
                    {
                        { "event_data", new Dictionary<string, object> { { "id", eventId }, { "m", matches } } }, { "energy", Energy(user, false) }
                    };
                case "/event/set_energy":
                    StartEnergyTimer(user, cooldown);
                    return new Dictionary<string, object>
                    {
                        { "event_data", new Dictionary<string, object> { { "id", eventId } } }, { "energy", Energy(user, false) }
                    };
                case "/4/event/update_score":
                    return UpdateScore(user, eventId, args);
                case "/event/reset_msgs":
                    user.RaidedCount = 0;
                    return new Dictionary<string, object>();
                case "/event/reset_energy":
                    bool reset = user.EnergyTimestamp > Now;
                    user.EnergyTimestamp = 0;
                    return new Dictionary<string, object> { { "energy", Energy(user, reset) } };

                case "/2/chest/open":
                    bool allowed = Now >= user.ChestTimestamp;
                    if (allowed) user.ChestTimestamp = Now + cooldown;
                    return new Dictionary<string, object>
                    {
                        { "chest", new Dictionary<string, object> { { "o", allowed }, { "ts", user.ChestTimestamp } } }
                    };
                case "/daily/get":
                    // A calendar has seven daily rewards, so a new one may start a week after the last.
                    bool newCalendar = Now >= user.DailyTimestamp;
                    if (newCalendar) user.DailyTimestamp = Now + 7 * SecondsPerDay;
                    return new Dictionary<string, object> { { "daily", Daily(user, newCalendar) } };
                case "/store/seed":
                    return new Dictionary<string, object> { { "store", Store(user, GetBool(args, "reset_seed")) } };

                case "/event/faction_scores":
                    return new Dictionary<string, object> { { "fs", FactionScores(eventId) } };
                case "/faction/recommend":
                    return Recommendation();
                case "/event/faction/result":
                    return FactionResult(user, eventId);
                case "/event/faction/reward/claim":
                    m_factionClaims.Add(eventId + ":" + user.Id);
                    return FactionResult(user, eventId);
                case "/event/faction/underdog":
                    return PreviousUnderdog();
            }

            // The admin timer calls act on the user named by "pcubed_id".
            UserRecord target;
            if (!m_users.TryGetValue(GetLong(args, "pcubed_id", user.Id), out target))
            {
                return Error(UnknownError, "No user " + GetLong(args, "pcubed_id"));
            }
            switch (path)
            {
                case "/admin/event/set_energy_timer":
                    target.EnergyTimestamp = Now + cooldown;
                    return new Dictionary<string, object> { { "energy", Energy(target, false) } };
                case "/admin/chest/set_timer":
                    target.ChestTimestamp = Now + cooldown;
                    return new Dictionary<string, object>
                    {
                        { "chest", new Dictionary<string, object> { { "o", Now >= target.ChestTimestamp }, { "ts", target.ChestTimestamp } } }
                    };
                default: // "/admin/daily/set_timer"
                    target.DailyTimestamp = Now + cooldown;
                    return new Dictionary<string, object> { { "daily", Daily(target, false) } };
            }
        }

        /// <summary>As AppServer.OnlineServiceUser.Parse reads it.</summary>
        static Dictionary<string, object> AppUser(UserRecord user)
        {
            return new Dictionary<string, object> { { "id", user.Id }, { "cheat", false } };
        }

        /// <summary>Keeps the dungeon as sent; it is handed to raiders as the "u" of the user's leaderboard entries.</summary>
        static void UpdateDungeon(UserRecord user, Dictionary<string, object> args)
        {
            if (GetString(args, "alias") != null) user.Alias = GetString(args, "alias");
            if (args.ContainsKey("fac")) user.Faction = (int)GetLong(args, "fac");

            var dungeon = new Dictionary<string, object>();
            foreach (var key in new[] { "loc", "dloc", "lvl", "mon", "tra", "rel", "sub" })
            {
                object value;
                if (args.TryGetValue(key, out value)) dungeon[key] = value;
            }
            dungeon["fac"] = user.Faction;
            user.Dungeon = dungeon;
        }

        Dictionary<string, object> Chest(UserRecord user)
        {
            return new Dictionary<string, object> { { "o", Now >= user.ChestTimestamp }, { "ts", user.ChestTimestamp } };
        }

        static Dictionary<string, object> Daily(UserRecord user, bool newCalendar)
        {
            return new Dictionary<string, object> { { "ts", user.DailyTimestamp }, { "nc", newCalendar } };
        }

        static Dictionary<string, object> Energy(UserRecord user, bool reset)
        {
            return new Dictionary<string, object> { { "ts", user.EnergyTimestamp }, { "r", reset } };
        }

        /// <summary>The energy timer starts with the first raid after it ran out, and runs for cooldown seconds.</summary>
        void StartEnergyTimer(UserRecord user, int cooldown)
        {
            if (user.EnergyTimestamp <= Now)
            {
                user.EnergyTimestamp = Now + cooldown;
            }
        }

        /// <summary>
        /// {"offers": {"seed", "ts"}} as FomoStoreManager reads it: a seed for the store's offers
        /// until the next midnight (server time, UTC), then a new one; resetSeed rolls one now.
        /// </summary>
        Dictionary<string, object> Store(UserRecord user, bool resetSeed)
        {
            if (resetSeed || user.StoreTimestamp <= Now)
            {
                user.StoreSeed = m_random.Next(1, int.MaxValue);
                user.StoreTimestamp = (Now / SecondsPerDay + 1) * SecondsPerDay;
            }
            return new Dictionary<string, object>
            {
                { "offers", new Dictionary<string, object> { { "seed", user.StoreSeed }, { "ts", user.StoreTimestamp } } }
            };
        }

        /// <summary>One EventData tree: the top 50 ("lb"), the user's own entry ("us") and the faction scores ("fs").</summary>
        Dictionary<string, object> EventTree(long eventId, UserRecord user)
        {
            var ranking = Ranking(eventId);
            return new Dictionary<string, object>
            {
                { "id", eventId },
                { "lb", ranking.Take(50).Select(id => (object)Entry(m_users[id], eventId, ranking)).ToList() },
                { "us", Entry(user, eventId, ranking) },
                { "fs", FactionScores(eventId) }
            };
        }

        /// <summary>The ids of the users with a score in the event, best first.</summary>
        List<long> Ranking(long eventId)
        {
            return Scores(eventId).Where(kv => m_users.ContainsKey(kv.Key))
                                  .OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key)
                                  .Select(kv => kv.Key).ToList();
        }

        /// <summary>
        /// A player's leaderboard row as LeaderboardEntry.Parse reads it; rank -1 (no placing, as the
        /// game holds an entry without one) when the user has no score in the event. "u" is the dungeon
        /// the user last sent, if any.
        /// </summary>
        Dictionary<string, object> Entry(UserRecord user, long eventId, List<long> ranking)
        {
            long score;
            Scores(eventId).TryGetValue(user.Id, out score);
            var entry = new Dictionary<string, object>
            {
                { "id", user.Id }, { "alias", user.Alias }, { "score", score }, { "rank", ranking.Contains(user.Id) ? ranking.IndexOf(user.Id) + 1 : -1 },
                { "partition", 1 }, { "faction", user.Faction }, { "bot_type", "None" }, { "monster_id", user.MonsterId },
                { "raided_count", user.RaidedCount }
            };
            if (user.Dungeon != null) entry["u"] = user.Dungeon;
            return entry;
        }

        /// <summary>
        /// Up to three opponents: other players who sent a dungeon (of matchFaction when not 0),
        /// picked at random, then bots (no "u", so the client builds their dungeon).
        /// </summary>
        List<object> Matches(UserRecord user, long eventId, bool againstSelf, int matchFaction)
        {
            var ranking = Ranking(eventId);
            var candidates = m_users.Values.Where(u => u.Dungeon != null && (u != user || againstSelf) && (matchFaction == 0 || u.Faction == matchFaction))
                                           .OrderBy(u => m_random.Next()).Take(3).ToList();
            var matches = candidates.Select(u => (object)Entry(u, eventId, ranking)).ToList();
            while (matches.Count < 3)
            {
                matches.Add(new Dictionary<string, object>
                {
                    { "id", 0L }, { "alias", "Bot" }, { "score", 0L }, { "rank", 0 }, { "partition", 1 }, { "faction", matchFaction },
                    { "bot_type", "Medium" }, { "monster_id", "" }, { "raided_count", 0 }
                });
            }
            return matches;
        }

        /// <summary>
        /// Adds the raid's score to the attacker's event score, and tells a defender who is a
        /// player with a Raided inbox message (type 100) whose "score" is the rooms the attacker
        /// did not reach. Answers the attacker's entry and the raid's stars ("st", the score).
        /// </summary>
        Dictionary<string, object> UpdateScore(UserRecord user, long eventId, Dictionary<string, object> args)
        {
            long score = GetLong(args, "score");
            var scores = Scores(eventId);
            long current;
            scores.TryGetValue(user.Id, out current);
            scores[user.Id] = current + score;
            user.MonsterId = GetString(args, "monster_id") ?? "";

            UserRecord defender;
            if (m_users.TryGetValue(GetLong(args, "defender_id"), out defender) && defender != user)
            {
                defender.RaidedCount++;
                int location = (int)GetLong(args, "raid_location");
                long rooms = 0;
                var loc = defender.Dungeon != null ? GetList(defender.Dungeon, "loc") : null;
                if (loc != null && location >= 0 && location < loc.Count && loc[location] is List<object>)
                {
                    rooms = ((List<object>)loc[location]).Count;
                }
                AddMessage(defender.Id, RaidedMessageType, new Dictionary<string, object>
                {
                    { "score", Math.Max(0, rooms - score) }, { "alias", user.Alias }, { "attacker_id", user.Id },
                    { "attacker_level", GetLong(args, "attacker_level") }, { "attacker_power", GetLong(args, "power") },
                    { "defender_power", GetLong(args, "defender_power") }, { "attackers_killed", GetLong(args, "attackers_killed") },
                    { "defenders_killed", GetLong(args, "defenders_killed") }, { "attackers_total", GetLong(args, "attackers_total") },
                    { "defenders_total", GetLong(args, "defenders_total") }, { "raid_location", (long)location },
                    { "monster_id", user.MonsterId }
                });
            }

            return new Dictionary<string, object>
            {
                { "event_data", new Dictionary<string, object> { { "id", eventId }, { "us", Entry(user, eventId, Ranking(eventId)) } } },
                { "st", score }
            };
        }

        /// <summary>InboxMessageType.Raided.</summary>
        const int RaidedMessageType = 100;

        /// <summary>The factions Tiger, Crane and Monkey (the game's Faction 1..3).</summary>
        static readonly int[] s_factions = { 1, 2, 3 };

        /// <summary>{"1": score, "2": score, "3": score}: the event scores of each faction's players.</summary>
        Dictionary<string, object> FactionScores(long eventId)
        {
            var scores = Scores(eventId);
            var result = new Dictionary<string, object>();
            foreach (int faction in s_factions)
            {
                result[faction.ToString()] = scores.Where(kv => m_users.ContainsKey(kv.Key) && m_users[kv.Key].Faction == faction).Sum(kv => kv.Value);
            }
            return result;
        }

        /// <summary>Promotes the faction with the fewest players and reduces the one with the most; nothing while they are even.</summary>
        Dictionary<string, object> Recommendation()
        {
            var counts = s_factions.ToDictionary(f => f, f => m_users.Values.Count(u => u.Faction == f));
            var result = new Dictionary<string, object>();
            if (counts.Values.Distinct().Count() > 1)
            {
                result["promote_faction"] = counts.OrderBy(kv => kv.Value).First().Key;
                result["reduce_faction"] = counts.OrderByDescending(kv => kv.Value).First().Key;
            }
            return result;
        }

        /// <summary>{"fr": {"claimed", "reward": {"item"}}, "fs"}; the reward is sent only when FactionRewardItem is set.</summary>
        Dictionary<string, object> FactionResult(UserRecord user, long eventId)
        {
            var result = new Dictionary<string, object> { { "claimed", m_factionClaims.Contains(eventId + ":" + user.Id) } };
            if (!string.IsNullOrEmpty(FactionRewardItem))
            {
                result["reward"] = new Dictionary<string, object> { { "item", FactionRewardItem } };
            }
            return new Dictionary<string, object> { { "fr", result }, { "fs", FactionScores(eventId) } };
        }

        /// <summary>{"underdog": faction} with the lowest score in the last event that ended; {} before any has.</summary>
        Dictionary<string, object> PreviousUnderdog()
        {
            var previous = m_events.Where(e => e.End <= Now).OrderByDescending(e => e.End).FirstOrDefault();
            if (previous == null)
            {
                return new Dictionary<string, object>();
            }
            var scores = FactionScores(previous.Id);
            return new Dictionary<string, object> { { "underdog", s_factions.OrderBy(f => (long)scores[f.ToString()]).First() } };
        }
    }
}
