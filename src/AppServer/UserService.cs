/*
 * Wraps the app server's user endpoints as coroutines. Each one builds a POST Request, wraps it in
 * an async operation, sends it through m_requestManager and yields until the operation finishes.
 * Login and UpdateUserState both store the parsed user in m_user and set m_isLoggedIn from whether
 * that user is non-null, so these properties reflect whichever of the two calls finished last.
 * Login also keeps the chest status parsed from the same response, then hands the raw request to
 * the store manager. The two profile submissions send a string and expose no reply data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AppServer
{
    public sealed class UserService : OnlineService
    {
        private bool m_isLoggedIn = false;
        private OnlineServiceUser m_user = null;
        /// <summary>
        /// Set only by Login; UpdateUserState leaves it as it was.
        /// </summary>
        private EventService.OpenChestResult m_attackChestStatusOnLogin;

        public bool IsLoggedIn
        {
            get { return m_isLoggedIn; }
        }

        public OnlineServiceUser User
        {
            get { return m_user; }
        }

        public EventService.OpenChestResult AttackChestStatusOnLogin
        {
            get { return m_attackChestStatusOnLogin; }
        }

        /// <summary>
        /// When the request fails, both fields keep their defaults, so User is null, and Login
        /// reads that as not logged in.
        /// </summary>
        public struct LoginResult
        {
            public OnlineServiceUser User;
            public EventService.OpenChestResult AttackChestStatus;
        }

        /// <summary>
        /// Parse callback for Login. A failed request gives an empty LoginResult instead of parsed
        /// values.
        /// </summary>
        private static LoginResult ParseLoginResult(Request request)
        {
            LoginResult result = new LoginResult();

            if (request.IsSuccessful)
            {
                result.User = ParseUserStateResult(request);
                result.AttackChestStatus = EventService.ParseOpenChestResult(request);
            }

            return result;
        }

        /// <summary>
        /// Reads the "user" entry of the response data and passes it to OnlineServiceUser.Parse, or
        /// returns null on failure. If that entry is not a dictionary, the as-cast hands null to
        /// Parse.
        /// </summary>
        private static OnlineServiceUser ParseUserStateResult(Request request)
        {
            OnlineServiceUser result = null;

            if (request.IsSuccessful)
            {
                IDictionary<string, object> data = request.ResponseData["user"] as IDictionary<string, object>;
                result = OnlineServiceUser.Parse(data);
            }

            return result;
        }

        /// <summary>
        /// Relies on the inherited m_userService and m_requestManager being set, and must be run as
        /// a coroutine.
        /// </summary>
        public IEnumerator Login()
        {
            Request request = new Request("/2/user/login", m_userService.CurrentUser, Request.Type.POST);
            // The alias argument is only added when a current user exists, though the request is
            // built with that same user either way.
            if (m_userService.CurrentUser != null)
            {
                request.SetArgument("alias", m_userService.CurrentUser.Alias);
            }
            request.SetArgument("ts", DKCTime.UtcNowTimestamp);

            AsyncOperation<LoginResult> operation = new AsyncOperation<LoginResult>(m_requestManager, request, ParseLoginResult);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();

            // A failed login yields a null User, which clears m_user and sets m_isLoggedIn to
            // false rather than keeping an earlier session.
            m_user = operation.Data.User;
            m_isLoggedIn = operation.Data.User != null;
            m_attackChestStatusOnLogin = operation.Data.AttackChestStatus;

            DKCLog.Debug("Logged in to DKC server, got user: {0}", m_user);

            // Runs after every wait, successful or not, so the store manager also receives failed
            // login requests.
            FomoStoreManager fomoStore = ManagerCollection.Get<FomoStoreManager>();
            fomoStore.ProcessStoreResponse(request);
        }

        /// <summary>
        /// Uploads a snapshot of local game state gathered from several managers: room levels, the
        /// PvP defense location, player level, defenders, traps, relics, two power values, alias
        /// and subscription flag. With the default Faction.Null, the "fac" argument is left out.
        /// </summary>
        public IEnumerator UpdateUserState(Faction faction = Faction.Null)
        {
            Request request = new Request("/2/user/update", m_userService.CurrentUser, Request.Type.POST);

            request.SetArgument("ts", DKCTime.UtcNowTimestamp);
            int[][] roomLevels;
            // SaveUserState fills roomLevels through its out parameter, and that jagged array is
            // sent as-is under "loc".
            ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().SaveUserState(out roomLevels);
            request.SetArgument("loc", roomLevels);

            var defenseLocationIndex = EnvironmentManager.PvPDefenseLocationIndex;
            request.SetArgument("dloc", defenseLocationIndex);

            var level = ManagerCollection.Get<PlayerLevel>().DetermineLevel();
            request.SetArgument("lvl", level);

            var defManager = ManagerCollection.Get<DefenseSetupManager>() as DefenseSetupManager;
            var defenseSetup = defManager.GetDefenseSetup(DefenseSetupType.OwnPvPDefense);
            List<Monster> assignedDefenders;
            defenseSetup.SaveCharactersForUserState(out assignedDefenders);
            request.SetArgument("mon", assignedDefenders);
            List<Trap> assignedTraps;
            defenseSetup.SaveTrapsForUserState(out assignedTraps);
            request.SetArgument("tra", assignedTraps);

            List<Relic> ownedRelics;
            ManagerCollection.Get<ArtifactManager>().SaveUserState(out ownedRelics);
            request.SetArgument("rel", ownedRelics);

            //Create simple calculations of current character when save DungeonSquad & DefenseSetup
            int defensePower = (int)PowerLevel.CalculateForSetup(DefenseSetupType.OwnPvPDefense, Character.Side.Defense);
            request.SetArgument("def_pow", defensePower);

            // The int cast drops the fraction, so 1234.9 is sent as 1234; the same applies to
            // def_pow.
            int dungeonPower = (int)PowerLevel.CalculateForDungeon();
            request.SetArgument("dun_pow", dungeonPower);

            // Unlike Login, this reads CurrentUser.Alias without a null check, so a current user
            // must exist.
            string alias = m_userService.CurrentUser.Alias;
            request.SetArgument("alias", alias);

            if (faction != Faction.Null)
            {
                request.SetArgument("fac", (int)faction);
            }

            InvestorManager investorManager = ManagerCollection.Get<InvestorManager>();
            // we only consider the user to be a sub if the subscription is already active
            // so this should not consider banked time, and work only with the active sub
            bool isSubscriber = investorManager.IsInvestor;

            request.SetArgument("sub", isSubscriber);

            AsyncOperation<OnlineServiceUser> operation = new AsyncOperation<OnlineServiceUser>(m_requestManager, request, ParseUserStateResult);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();

            // Same rule as Login: a failed update nulls m_user and marks the user logged out.
            m_user = operation.Data;
            m_isLoggedIn = operation.Data != null;

            DKCLog.Debug("Updated dungeon state, got user: {0}", m_user);
        }

        /// <summary>
        /// Posts the profile string to the profile-loss endpoint and waits. The outcome stays
        /// inside the BasicAsyncOperation and is not returned to the caller.
        /// </summary>
        public IEnumerator SubmitProfileDataAfterProfileLoss(string data)
        {
            Request request = new Request("/user/profile_loss", m_userService.CurrentUser, Request.Type.POST);
            request.SetArgument("profile", data);
            BasicAsyncOperation operation = new BasicAsyncOperation(m_requestManager, request);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();
        }

        /// <summary>
        /// Same flow as the profile-loss submission, aimed at the regular profile endpoint.
        /// </summary>
        public IEnumerator SubmitProfileData(string data)
        {
            Request request = new Request("/user/profile", m_userService.CurrentUser, Request.Type.POST);
            request.SetArgument("profile", data);
            BasicAsyncOperation operation = new BasicAsyncOperation(m_requestManager, request);
            m_requestManager.SendRequest(request);

            yield return operation.Wait();
        }

    }
}
