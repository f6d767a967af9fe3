/*
 * Holds another user's public state string together with the time it was read, so callers can
 * judge how old it is.
 */
namespace MelriLor.PCubed.Services
{
    public class PublicUserState
    {
        public long UserID;
        public string State;
        public float LastReadTime;
        
        public float TimeSinceLastRead
        {
            // Subtracts from Unity's real-time clock, so LastReadTime must be a
            // realtimeSinceStartup reading for the result to mean seconds elapsed.
            get { return UnityEngine.Time.realtimeSinceStartup - LastReadTime; }
        }

        public override string ToString()
        {
            return string.Format("[PublicUserState: UserID={0}, State={1}, TimeSinceLastRead={2}]", UserID, State, TimeSinceLastRead);
        }
    }
}
