/*
 * Keeps a cache of public state strings per user, keyed by PCubed ID, and fills it from server
 * replies. SetCurrentUserState posts the current user's new state and writes it into the cache
 * only when the request succeeds. FetchStates and FetchCurrentUserState query the server for a
 * list of IDs and upsert each returned entry. Each call returns an async operation and can also
 * invoke an optional callback once the request's complete callback fires. Start must run first,
 * because it resolves the UserService that the current-user methods rely on.
 */
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{    
    public class PublicUserStateService : OnlineService
    {
        public PublicUserStateService()
        { }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            // Until this lookup has run and the service has a CurrentUser, GetCurrentUserState and
            // FetchCurrentUserState return null.
            m_userService = serviceManager.GetService<UserService>();
        }

        public PublicUserState GetState(long userID)
        {
            PublicUserState state;

            // Reads only the in-memory cache and makes no request, so null means this ID was never
            // set or fetched since the service was created.
            if (m_states.TryGetValue(userID, out state))
            {
                return state;
            }

            return null;
        }

        public PublicUserState GetCurrentUserState()
        {
            if (m_userService != null && m_userService.CurrentUser != null)
            {
                return GetState(m_userService.CurrentUser.PCubedID);
            }

            return null;
        }
        public AsyncPCubedOperation<bool> SetCurrentUserState(string newUserState, Faction faction = Faction.Null, System.Action<bool> onCompleteCallback = null)
        {            
            var req = new Request("/public/user/state/update",m_userService.CurrentUser);

            var op = new AsyncPCubedOperation<bool>(req);

            req.SetArgument("state", newUserState);
            // Faction.Null means "not supplied", so the fac argument is left out rather than sent.
            if (faction != Faction.Null)
            {
                req.SetArgument("fac", (int) faction);
            }

            req.SetCompleteCallback((Request r) =>
            {
                // The PCubed ID is read again here, when the request completes, not when it was
                // sent.
                OnStateSent(r, m_userService.CurrentUser.PCubedID, newUserState, op, onCompleteCallback);
            });

            m_requestManager.SendRequest(req);
            return op;
        }

        public AsyncPCubedOperation< List<PublicUserState> > FetchCurrentUserState(System.Action<bool, List<PublicUserState> > onStateRetrieved = null)
        {
            if (m_userService != null && m_userService.CurrentUser != null)
            {
                return FetchStates(new List<long>() { m_userService.CurrentUser.PCubedID }, onStateRetrieved);
            }

            return null;
        }

        public AsyncPCubedOperation<List<PublicUserState>> FetchStates(List<long> userIDs, System.Action<bool, List<PublicUserState>> onStatesRetrieved = null)
        {            
            // RequiresSession is false, so states can be fetched without a signed-in user or a
            // session id.
            var req = new Request("/public/user/state/get") { RequiresSession = false};
            
            var op = new AsyncPCubedOperation<List<PublicUserState>>(req);

            req.SetArgument("users", userIDs);

            req.SetCompleteCallback((Request r) =>
            {
                OnStatesFetched(r, op, onStatesRetrieved);
            });

            m_requestManager.SendRequest(req);

            return op;
        }

        private void OnStateSent(Request request, long pCubedID, string newUserState, AsyncPCubedOperation<bool> op, System.Action<bool> onCompleteCallback )
        {
            // A failed update leaves any previously cached state for this user unchanged.
            if (request.IsSuccessful)
            {
                UpdateState(pCubedID, newUserState);
            }
            
            // The operation completes before the optional callback runs.
            op.Complete(request.IsSuccessful);

            if (onCompleteCallback != null)
            {
                onCompleteCallback(request.IsSuccessful);
            }
        }

        private void OnStatesFetched(Request request, AsyncPCubedOperation<List<PublicUserState>> op, System.Action<bool, List<PublicUserState>> onStatesRetrieved)
        {
            List<PublicUserState> results = null;

            // results stays null on failure, but becomes an empty list on a success with no
            // "states" array, so callers can tell a failure from an empty reply.
            if (request.IsSuccessful)
            {
                results = new List<PublicUserState>();
                IList<object> usersArray;

                if (Helpers.TryGetTypedValue(request.ResponseData, "states", out usersArray))
                {
                    for (int i = 0; i < usersArray.Count; i++)
                    {
                        var item = usersArray[i] as IDictionary<string, object>;
                        long id;
                        string state;

                        // Entries that are not dictionaries, or that lack id or state, are skipped
                        // without failing the whole fetch.
                        if (item != null && Helpers.TryGetTypedValue(item, "id", out id) && Helpers.TryGetTypedValue(item, "state", out state))
                        {
                            results.Add(UpdateState(id, state));
                        }
                    }
                }
            }

            // Here the callback runs before op.Complete, which is the reverse of the order in
            // OnStateSent.
            if (onStatesRetrieved != null)
            {
                onStatesRetrieved(request.IsSuccessful, results);
            }

            op.Complete(results);
        }

        private PublicUserState UpdateState(long userID, string state)
        {
            PublicUserState userState = null;

            // Upsert: an existing PublicUserState is changed in place, so references that callers
            // already hold see the new values.
            if( !m_states.TryGetValue(userID, out userState))
            {
                userState = new PublicUserState(){ UserID = userID };
                m_states[userID] = userState;
            }

            // Stamps Unity's real time since startup, in seconds, on every set or fetch.
            userState.LastReadTime = UnityEngine.Time.realtimeSinceStartup;
            userState.State = state;

            return userState;
        }

        private UserService m_userService;
        private Dictionary<long, PublicUserState> m_states = new Dictionary<long, PublicUserState>();
    }
}
