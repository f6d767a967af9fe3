// Stands in for the game's back end: the PCubed calls (handshake, users, sessions, config, time, messages, events, device).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public partial class GameServer
    {
        /// <summary>
        /// A PCubed body is {"msg": {...the call's arguments, "app_version", "nonce",
        /// "session_id"?}, "key", "hash"?}. Returns null for a path that is not a PCubed call.
        /// </summary>
        Dictionary<string, object> AnswerPCubed(string path, Dictionary<string, object> body)
        {
            var msg = GetDict(body, "msg") ?? new Dictionary<string, object>();

            switch (path)
            {
                case "/handshake":
                    // The client sends every later PCubed call to this address.
                    return new Dictionary<string, object> { { "address", Url } };
                case "/time/get":
                    return new Dictionary<string, object> { { "time", Now } };
                case "/user/login/create":
                    return CreateUser(msg);
                case "/user/login/login":
                    return Login(msg);
                case "/app_config/get":
                    return new Dictionary<string, object> { { "resources", ConfigResources() } };
                case "/public/user/state/get":
                    return GetPublicStates(msg);
            }

            switch (path)
            {
                case "/user/alias":
                case "/user/login/friendslist":
                case "/public/user/state/update":
                case "/message/get":
                case "/message/read":
                case "/lte/inbox/get":
                case "/device/register":
                    break;
                default:
                    return null;
            }

            UserRecord user;
            var error = CheckSession(GetString(msg, "session_id"), InvalidSession, out user);
            if (error != null) return error;

            switch (path)
            {
                case "/user/alias":
                    user.Alias = GetString(msg, "alias") ?? user.Alias;
                    return new Dictionary<string, object> { { "alias", user.Alias } };
                case "/user/login/friendslist":
                    // No social logins here, so no friends.
                    return new Dictionary<string, object> { { "friends", new List<object>() } };
                case "/public/user/state/update":
                    user.PublicState = GetString(msg, "state");
                    if (msg.ContainsKey("fac")) user.Faction = (int)GetLong(msg, "fac");
                    return new Dictionary<string, object>();
                case "/message/get":
                    return new Dictionary<string, object> { { "messages", Messages(user) } };
                case "/message/read":
                    string guid = GetString(msg, "guid");
                    if (guid != null) user.ReadMessages.Add(guid);
                    return new Dictionary<string, object>();
                case "/lte/inbox/get":
                    return new Dictionary<string, object> { { "events", RunningEvents() } };
                default: // "/device/register"
                    user.Device = msg.Where(kv => kv.Key == "platform" || kv.Key == "model" || kv.Key == "os" || kv.Key == "device_id")
                                     .ToDictionary(kv => kv.Key, kv => kv.Value);
                    return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// {"login": {"type", "token"?}}: a "guid" user gets a new id and token from the server;
        /// another type is keyed by the token it brings. Answers {"user": ...}; no session yet.
        /// </summary>
        Dictionary<string, object> CreateUser(Dictionary<string, object> msg)
        {
            var login = GetDict(msg, "login") ?? new Dictionary<string, object>();
            string type = GetString(login, "type");
            string token = GetString(login, "token");
            if (string.IsNullOrEmpty(type))
            {
                return Error(CreateAccountFailed, "No login type");
            }
            if (type == "guid")
            {
                token = Guid.NewGuid().ToString("N");
            }
            if (string.IsNullOrEmpty(token) || FindUser(type, token) != null)
            {
                return Error(CreateAccountFailed, "Cannot create a " + type + " user");
            }

            var user = new UserRecord { Id = m_nextUserId++ };
            user.Services.Add(new AuthRecord { Type = type, Id = type == "guid" ? Guid.NewGuid().ToString() : token, Token = token, Primary = true });
            m_users[user.Id] = user;
            return new Dictionary<string, object> { { "user", UserTree(user) } };
        }

        /// <summary>{"login": {"platform", "type", "token"}} gives {"login": {"user", "session_id"}}.</summary>
        Dictionary<string, object> Login(Dictionary<string, object> msg)
        {
            var login = GetDict(msg, "login") ?? new Dictionary<string, object>();
            var user = FindUser(GetString(login, "type"), GetString(login, "token"));
            if (user == null)
            {
                return Error(LoginFailed, "No user with these credentials");
            }
            return new Dictionary<string, object>
            {
                { "login", new Dictionary<string, object> { { "user", UserTree(user) }, { "session_id", CreateSession(user) } } }
            };
        }

        UserRecord FindUser(string type, string token)
        {
            if (type == null || token == null) return null;
            return m_users.Values.FirstOrDefault(u => u.Services.Any(s => s.Type == type && s.Token == token));
        }

        /// <summary>The user as MelriLor.PCubed.User.Load reads it.</summary>
        static Dictionary<string, object> UserTree(UserRecord user)
        {
            var services = new List<object>();
            foreach (var service in user.Services)
            {
                var tree = new Dictionary<string, object> { { "type", service.Type }, { "id", service.Id }, { "token", service.Token } };
                // The client checks only that the key is there.
                if (service.Primary) tree["primary"] = true;
                services.Add(tree);
            }
            return new Dictionary<string, object>
            {
                { "id", user.Id }, { "name", user.Name }, { "alias", user.Alias }, { "hasapp", false }, { "services", services }
            };
        }

        List<object> ConfigResources()
        {
            var resources = new List<object>();
            foreach (var resource in m_configResources)
            {
                resources.Add(new Dictionary<string, object>
                {
                    { "resource_name", resource.Key }, { "version", resource.Value.Key }, { "data", resource.Value.Value }
                });
            }
            return resources;
        }

        /// <summary>{"users": [ids]} gives {"states": [{"id", "state"}]} for the users that sent one.</summary>
        Dictionary<string, object> GetPublicStates(Dictionary<string, object> msg)
        {
            var states = new List<object>();
            foreach (var idObject in GetList(msg, "users") ?? new List<object>())
            {
                UserRecord user;
                if (idObject is long && m_users.TryGetValue((long)idObject, out user) && user.PublicState != null)
                {
                    states.Add(new Dictionary<string, object> { { "id", user.Id }, { "state", user.PublicState } });
                }
            }
            return new Dictionary<string, object> { { "states", states } };
        }

        /// <summary>The user's own and the global messages that have not expired, with their read flag.</summary>
        List<object> Messages(UserRecord user)
        {
            var messages = new List<object>();
            foreach (var message in m_messages)
            {
                if ((message.UserId != 0 && message.UserId != user.Id) || message.Expires <= Now) continue;
                messages.Add(new Dictionary<string, object>
                {
                    { "guid", message.Guid }, { "type", message.Type }, { "msg_id", message.MessageId }, { "expires", message.Expires },
                    { "read", user.ReadMessages.Contains(message.Guid) }, { "data", message.Data }
                });
            }
            return messages;
        }

        /// <summary>The events that have started and not ended, as LimitedTimeEvent reads them.</summary>
        List<object> RunningEvents()
        {
            var events = new List<object>();
            foreach (var ev in m_events)
            {
                if (ev.Start > Now || ev.End <= Now) continue;
                events.Add(new Dictionary<string, object>
                {
                    { "id", ev.Id }, { "hash", ev.Hash }, { "type", UserEventType }, { "start_time", ev.Start }, { "end_time", ev.End },
                    { "data", new Dictionary<string, object>() },
                    { "leaderboards", new List<object> { new Dictionary<string, object> { { "id", ev.Id }, { "name", ev.LeaderboardName } } } },
                    { "rewards", new List<object> { Tier(1, 1, 50, "CH_MEGA"), Tier(2, 10, 20, "CH_GEM"), Tier(11, 1000000, 5, "CH_RAID") } }
                });
            }
            return events;
        }

        /// <summary>LimitedTimeEvent.LTEType.UserEvent, the only type the client plays.</summary>
        const int UserEventType = 258;

        /// <summary>
        /// A reward tier of partition 1 for ranks min..max; its item data is the JSON that
        /// TopEmployeeReward reads, naming the tier's chest.
        /// </summary>
        static Dictionary<string, object> Tier(int minRank, int maxRank, int premiumCurrency, string chest)
        {
            var item = new Dictionary<string, object>
            {
                { "type", 0 }, { "amount", 1 },
                { "data", "{\"SoftCurrency\":0,\"PremiumCurrency\":" + premiumCurrency + ",\"ChestReward\":\"" + chest + "\"}" }
            };
            return new Dictionary<string, object>
            {
                { "lb_min_rank", minRank }, { "lb_max_rank", maxRank }, { "lb_partition", 1 }, { "items", new List<object> { item } }
            };
        }
    }
}
