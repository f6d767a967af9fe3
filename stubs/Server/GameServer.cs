// Stands in for the game's back end: the HTTP listener on 127.0.0.1, the routing, its state file, and the calls tests use to set its state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// Answers the PCubed calls (paths at the root) and the app server calls (paths under /dojo)
    /// from its state (in memory, and in its state file when it has one). Signatures and app keys
    /// are not checked; a call that needs a session only needs a known, unexpired one. Errors are
    /// sent with status 200 as {"error": {"code", "message"}}, which is how both clients read them.
    /// </summary>
    public partial class GameServer : IDisposable
    {
        // PCubed error codes (MelriLor.PCubed.Error) and app server ones (AppServer.Error).
        const int UnknownError = 1000;
        const int InvalidSession = 1003;
        const int ExpiredSession = 1004;
        const int LoginFailed = 1006;
        const int CreateAccountFailed = 1007;

        readonly object m_lock = new object();
        readonly Random m_random = new Random();
        HttpListener m_listener;
        long m_timeOffset;

        readonly Dictionary<long, UserRecord> m_users = new Dictionary<long, UserRecord>();
        readonly Dictionary<string, SessionRecord> m_sessions = new Dictionary<string, SessionRecord>();
        readonly List<MessageRecord> m_messages = new List<MessageRecord>();
        readonly List<EventRecord> m_events = new List<EventRecord>();
        /// <summary>Scores by event id, then by user id.</summary>
        readonly Dictionary<long, Dictionary<long, long>> m_scores = new Dictionary<long, Dictionary<long, long>>();
        /// <summary>"eventId:userId" of faction rewards claimed.</summary>
        readonly HashSet<string> m_factionClaims = new HashSet<string>();
        readonly Dictionary<string, KeyValuePair<int, Dictionary<string, object>>> m_configResources = new Dictionary<string, KeyValuePair<int, Dictionary<string, object>>>();
        long m_nextUserId = 1;
        long m_nextMessageId = 1;
        int m_nextEventId = 1;
        readonly string m_statePath;

        /// <summary>
        /// Starts from the state file when one is given and exists (it is written after each call; none:
        /// memory only), with a running leaderboard event (a new one ending a week from now when none
        /// runs) and a remote config holding the store catalogue.
        /// </summary>
        public GameServer(string statePath = null)
        {
            m_statePath = statePath;
            if (statePath != null && File.Exists(statePath))
            {
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, Converters = { new PlainConverter() } };
                Load(JsonConvert.DeserializeObject<SavedState>(File.ReadAllText(statePath), settings));
            }
            if (!m_events.Exists(e => e.Start <= Now && e.End > Now)) AddEvent(Now - 3600, Now + 7 * SecondsPerDay);
            SetConfigResource("ProductCatalogueData", 1, new Dictionary<string, object> { { "catalogue", DefaultCatalogue } });
        }

        void Load(SavedState state)
        {
            foreach (var user in state.Users) m_users[user.Id] = user;
            foreach (var session in state.Sessions) m_sessions[session.Id] = session;
            m_messages.AddRange(state.Messages);
            m_events.AddRange(state.Events);
            foreach (var scores in state.Scores) m_scores[scores.Key] = scores.Value;
            m_factionClaims.UnionWith(state.FactionClaims);
            FactionRewardItem = state.FactionRewardItem;
            m_nextUserId = m_users.Keys.DefaultIfEmpty().Max() + 1;
            m_nextMessageId = m_messages.Select(m => m.MessageId).DefaultIfEmpty().Max() + 1;
            m_nextEventId = m_events.Select(e => e.Id).DefaultIfEmpty().Max() + 1;
        }

        void Save()
        {
            if (m_statePath == null) return;
            var state = new SavedState
            {
                Users = m_users.Values.ToList(), Sessions = m_sessions.Values.ToList(), Messages = m_messages, Events = m_events,
                Scores = m_scores, FactionClaims = m_factionClaims, FactionRewardItem = FactionRewardItem
            };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_statePath)));
            File.WriteAllText(m_statePath, JsonConvert.SerializeObject(state, Formatting.Indented));
        }

        /// <summary>The base URL, e.g. "http://127.0.0.1:5123", without a trailing slash; null until started.</summary>
        public string Url { get; private set; }

        /// <summary>How long a session lasts, in server seconds.</summary>
        public long SessionLifetimeSeconds { get; set; } = SecondsPerDay;

        /// <summary>The chest id given as the faction event reward ("fr.reward.item"); no reward is sent while empty.</summary>
        public string FactionRewardItem { get; set; }

        /// <summary>Server time in epoch seconds: the machine's UTC clock moved by SetTime/AdvanceTime.</summary>
        public long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + m_timeOffset; }
        }

        /// <summary>
        /// Binds http://127.0.0.1:port/ (a free port when port is 0) and starts answering.
        /// Returns Url.
        /// </summary>
        public string Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                int bindPort = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + bindPort + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    // Another process may take a free port between the look-up and the bind.
                    if (port != 0 || attempt >= 5) throw;
                    continue;
                }
                m_listener = listener;
                Url = "http://127.0.0.1:" + bindPort;
                Task.Run(() => Listen(listener));
                return Url;
            }
        }

        public void Stop()
        {
            if (m_listener != null)
            {
                m_listener.Close();
                m_listener = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Sets the server clock to the given epoch seconds; it runs on from there.</summary>
        public void SetTime(long epochSeconds)
        {
            m_timeOffset = epochSeconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public void AdvanceTime(long seconds)
        {
            m_timeOffset += seconds;
        }

        /// <summary>Ends every session; the next call with one gets ExpiredSession.</summary>
        public void ExpireSessions()
        {
            lock (m_lock)
            {
                foreach (var session in m_sessions.Values)
                {
                    session.Expires = Now - 1;
                }
            }
        }

        /// <summary>
        /// Puts a message in an inbox (PCubed /message/get): the user's with that PCubed id, or
        /// every user's when userId is 0. type is the game's InboxMessageType (e.g. 301 GlobalGift,
        /// 300 CustomerSupport); data holds its fields (e.g. "title", "text", "PremiumCurrency").
        /// expires is in epoch seconds, a week from now when 0. Returns the message GUID.
        /// </summary>
        public string AddMessage(long userId, int type, IDictionary<string, object> data, long expires = 0)
        {
            lock (m_lock)
            {
                var message = new MessageRecord
                {
                    Guid = Guid.NewGuid().ToString(),
                    UserId = userId,
                    // A positive msg_id makes the client treat it as the user's own message, 0 as a global one.
                    MessageId = userId != 0 ? m_nextMessageId++ : 0,
                    Type = type,
                    Expires = expires != 0 ? expires : Now + 7 * SecondsPerDay,
                    Data = data != null ? new Dictionary<string, object>(data) : new Dictionary<string, object>()
                };
                m_messages.Add(message);
                return message.Guid;
            }
        }

        /// <summary>
        /// Adds a leaderboard event (PCubed /lte/inbox/get while it runs) with one partition of
        /// reward tiers. Returns its id, which is also its app server event_id.
        /// </summary>
        public int AddEvent(long startTime, long endTime)
        {
            lock (m_lock)
            {
                var ev = new EventRecord { Id = m_nextEventId++, Start = startTime, End = endTime, LeaderboardName = "TopEmployee" };
                ev.Hash = "event_" + ev.Id;
                m_events.Add(ev);
                return ev.Id;
            }
        }

        public void RemoveEvent(int id)
        {
            lock (m_lock)
            {
                m_events.RemoveAll(e => e.Id == id);
            }
        }

        /// <summary>Sets a remote config resource (PCubed /app_config/get): its version and values.</summary>
        public void SetConfigResource(string name, int version, IDictionary<string, object> data)
        {
            lock (m_lock)
            {
                m_configResources[name] = new KeyValuePair<int, Dictionary<string, object>>(version, new Dictionary<string, object>(data));
            }
        }

        /// <summary>The dungeon the user last sent with /dojo/2/user/update (with its "fac"), null until sent.</summary>
        public IDictionary<string, object> SentDungeon(long userId)
        {
            lock (m_lock)
            {
                UserRecord user;
                return m_users.TryGetValue(userId, out user) && user.Dungeon != null ? new Dictionary<string, object>(user.Dungeon) : null;
            }
        }

        /// <summary>The user's score in the event, 0 when none was submitted.</summary>
        public long Score(long eventId, long userId)
        {
            lock (m_lock)
            {
                long score;
                Scores(eventId).TryGetValue(userId, out score);
                return score;
            }
        }

        const long SecondsPerDay = 24 * 60 * 60;

        /// <summary>
        /// The store catalogue served as the "catalogue" value of ProductCatalogueData: the JSON
        /// that ProductCatalogue.Load reads (its version 7), from the data file ProductCatalogue.json
        /// beside this stand-in (built into it): the gem packs, the monthly card, the subscription and
        /// the starter pack offer.
        /// </summary>
        static string DefaultCatalogue
        {
            get
            {
                using (var stream = typeof(GameServer).Assembly.GetManifestResourceStream("Server.ProductCatalogue.json"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// A port that nothing listens on at the moment.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            int status = 200;
            object reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string path = context.Request.Url.AbsolutePath;
                var parsed = body.Length > 0 ? Parse(body) as Dictionary<string, object> : null;
                if (parsed == null) parsed = new Dictionary<string, object>();

                lock (m_lock)
                {
                    if (path.StartsWith("/dojo/", StringComparison.Ordinal))
                    {
                        reply = AnswerAppServer(path.Substring("/dojo".Length), parsed, context.Request.Headers["session-id"]);
                    }
                    else
                    {
                        reply = AnswerPCubed(path, parsed);
                    }
                    Save();
                }
                if (reply == null)
                {
                    status = 404;
                    reply = Error(UnknownError, "No endpoint " + path);
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = Error(UnknownError, e.Message);
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// The reply {"error": {"code", "message"}}; the code is one the client's Error enum names.
        /// </summary>
        static Dictionary<string, object> Error(int code, string message)
        {
            return new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "code", code }, { "message", message } } }
            };
        }

        /// <summary>Null when the session exists and runs; otherwise the error to answer.</summary>
        Dictionary<string, object> CheckSession(string sessionId, int unknownCode, out UserRecord user)
        {
            user = null;
            SessionRecord session;
            if (string.IsNullOrEmpty(sessionId) || !m_sessions.TryGetValue(sessionId, out session) || !m_users.ContainsKey(session.UserId))
            {
                return Error(unknownCode, "Unknown session");
            }
            if (session.Expires <= Now)
            {
                return Error(ExpiredSession, "Session expired");
            }
            user = m_users[session.UserId];
            return null;
        }

        string CreateSession(UserRecord user)
        {
            var session = new SessionRecord { Id = Guid.NewGuid().ToString("N"), UserId = user.Id, Expires = Now + SessionLifetimeSeconds };
            m_sessions[session.Id] = session;
            return session.Id;
        }

        Dictionary<long, long> Scores(long eventId)
        {
            Dictionary<long, long> scores;
            if (!m_scores.TryGetValue(eventId, out scores))
            {
                scores = new Dictionary<long, long>();
                m_scores[eventId] = scores;
            }
            return scores;
        }

        // Reading request values. Whole JSON numbers arrive as long, others as double.

        static object Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return Plain(JToken.ReadFrom(reader));
            }
        }

        /// <summary>The state file's values (a dungeon, a message's data) read as a request's are.</summary>
        class PlainConverter : JsonConverter<Dictionary<string, object>>
        {
            public override bool CanWrite { get { return false; } }

            public override Dictionary<string, object> ReadJson(JsonReader reader, Type objectType, Dictionary<string, object> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return Plain(JToken.ReadFrom(reader)) as Dictionary<string, object>;
            }

            public override void WriteJson(JsonWriter writer, Dictionary<string, object> value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in (JObject)token) dict[property.Key] = Plain(property.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token) list.Add(Plain(item));
                    return list;
                case JTokenType.Integer: return token.Value<long>();
                case JTokenType.Float: return token.Value<double>();
                case JTokenType.Boolean: return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return token.ToString();
            }
        }

        static long GetLong(Dictionary<string, object> args, string key, long defaultValue = 0)
        {
            object value;
            if (args.TryGetValue(key, out value) && (value is long || value is double))
            {
                return Convert.ToInt64(value);
            }
            return defaultValue;
        }

        static bool GetBool(Dictionary<string, object> args, string key)
        {
            object value;
            return args.TryGetValue(key, out value) && value is bool && (bool)value;
        }

        static string GetString(Dictionary<string, object> args, string key)
        {
            object value;
            return args.TryGetValue(key, out value) ? value as string : null;
        }

        static Dictionary<string, object> GetDict(Dictionary<string, object> args, string key)
        {
            object value;
            return args.TryGetValue(key, out value) ? value as Dictionary<string, object> : null;
        }

        static List<object> GetList(Dictionary<string, object> args, string key)
        {
            object value;
            return args.TryGetValue(key, out value) ? value as List<object> : null;
        }
    }
}
