// Stands in for the game's back end: the records it keeps (users, sessions, messages, events, scores), in memory and in its state file.
using System.Collections.Generic;

namespace Server
{
    /// <summary>One way a user logs in: a type ("guid" for anonymous users), an id and a token.</summary>
    class AuthRecord
    {
        public string Type;
        public string Id;
        public string Token;
        public bool Primary;
    }

    class UserRecord
    {
        public long Id;
        public string Name = "";
        public string Alias = "";
        public List<AuthRecord> Services = new List<AuthRecord>();

        /// <summary>Public user state text (PCubed /public/user/state/update), null until sent.</summary>
        public string PublicState;
        public int Faction;

        /// <summary>The dungeon sent by /dojo/2/user/update (loc, dloc, lvl, mon, tra, rel, sub, fac), null until sent.</summary>
        public Dictionary<string, object> Dungeon;
        /// <summary>The avatar monster of the user's last raid.</summary>
        public string MonsterId = "";
        /// <summary>Raids against this user since the last /dojo/event/reset_msgs.</summary>
        public long RaidedCount;

        // Server timers, epoch seconds.
        public long EnergyTimestamp;
        public long ChestTimestamp;
        public long DailyTimestamp;
        public long StoreSeed;
        public long StoreTimestamp;

        public string Profile;
        public string LostProfile;
        public Dictionary<string, object> Device;

        /// <summary>GUIDs of the messages this user has read, their own and global ones.</summary>
        public HashSet<string> ReadMessages = new HashSet<string>();
    }

    class SessionRecord
    {
        public string Id;
        public long UserId;
        public long Expires;
    }

    class MessageRecord
    {
        public string Guid;
        /// <summary>0 for a global message (sent to every user).</summary>
        public long UserId;
        public long MessageId;
        public int Type;
        public long Expires;
        public Dictionary<string, object> Data;
    }

    /// <summary>A limited time event (PCubed /lte/inbox/get); its scores are kept by event id in GameServer.</summary>
    class EventRecord
    {
        public int Id;
        public string Hash;
        public long Start;
        public long End;
        public string LeaderboardName;
    }

    /// <summary>
    /// The state file (--state): the records as JSON, read when the stand-in starts and written after
    /// each call it answers. A gift or a faction reward is put in by editing it while it is stopped.
    /// </summary>
    class SavedState
    {
        public List<UserRecord> Users = new List<UserRecord>();
        public List<SessionRecord> Sessions = new List<SessionRecord>();
        public List<MessageRecord> Messages = new List<MessageRecord>();
        public List<EventRecord> Events = new List<EventRecord>();
        /// <summary>Scores by event id, then by user id.</summary>
        public Dictionary<long, Dictionary<long, long>> Scores = new Dictionary<long, Dictionary<long, long>>();
        public HashSet<string> FactionClaims = new HashSet<string>();
        /// <summary>The faction event's reward chest (GameServer.FactionRewardItem).</summary>
        public string FactionRewardItem;
    }
}
