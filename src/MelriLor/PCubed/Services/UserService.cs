using System.Collections.Generic;


namespace MelriLor.PCubed.Services
{
	
	/// <summary>
	/// Service responsible for user login, creation, updating of user data.
	/// </summary>
	public class UserService : OnlineService
	{
		/// <summary>
		/// Result of a single user operation.
		/// </summary>
		public class UserOpCompleted
		{
			public bool Success;
			public User User;
			public RequestStatus RequestStatus;
		}

		public class UserListOpCompleted
		{
			public bool Success;
			public IList<User> Users;
			public RequestStatus RequestStatus;
		}

		/// <summary>
		/// Callback used when logging in or creating a user.
		/// </summary>
		public delegate void UserServiceCallback(bool success, User user, RequestStatus error);

		/// <summary>
		/// Callback handle used to update the friends list.
		/// </summary>
		public delegate void UserServiceListCallback(bool success, IList<User> user, RequestStatus error);

		/// <summary>
		/// Null when logged out; replaced by SetCurrentUser after a successful login, upgrade or
		/// attach.
		/// </summary>
		User m_currentUser;
		List<User> m_currentUserFriends = new List<User>();

		public event System.Action<User> LoginChanged;
		public event System.Action<User> UserModified;
		public event System.Action<List<User>> FriendsUpdated;

		/// <summary>
		/// Gets the logged in user.
		/// </summary>
		/// <value>
		/// The current User or null if no user is logged in.
		/// </value>
		public User CurrentUser
		{
			get { return m_currentUser; }
		}

		/// <summary>
		/// Gets the friends of the current user.
		/// </summary>
		/// <value>
		/// The current user friends of null if none have been set or a current user isn't logged in.
		/// </value>
		public IList<User> CurrentUserFriends
		{
			// This list is cleared on logout, not set to null, so it is empty rather than null.
			get { return m_currentUserFriends; }
		}

		/// <summary>
		/// Starts the service 
		/// </summary>
		/// <param name="requestManager">The RequestManager this service should use.</param>
		/// <param name="serviceManager">The ServiceManager calling this.</param>
		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
		}

		/// <summary>
		/// Determines if the CurrentUser has logged back into P3 (online) or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is authenticated; otherwise, <c>false</c>.
		/// </value>
		public bool IsCurrentUserAuthenticated
		{
			get { return m_currentUser != null && m_currentUser.IsAuthenticated; }
		}

		/// <summary>
		/// Changes the current users alias to something new.
		/// </summary>
		/// <param name="alias">The alias.</param>
		/// <param name="callback">Callback that will be called once the change request is complete.</param>
		/// <returns></returns>
		public AsyncPCubedOperation<UserOpCompleted> ChangeCurrentUserAlias(string alias, UserServiceCallback callback = null)
		{
			// Sent with the current user, so the alias change applies to whoever is logged in when
			// the request is sent.
			Request request = new Request("/user/alias", CurrentUser);

			AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
			User user = CurrentUser;
			request.SetCompleteCallback((r) =>
			{
				if (r == null || user == CurrentUser)
				{
					OnModifyUserComplete(r, op, callback);
					return;
				}
				// The user changed while the request was pending; the result is not applied to the new user.
				op.Complete(new UserOpCompleted() { Success = false, User = user, RequestStatus = r.Status });
				if (callback != null)
				{
					callback(false, user, r.Status);
				}
			});
			request.SetArgument("alias", alias);

			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Updates the current users friends list based on the their primary auth service.
		/// </summary>
		/// <param name="callback">Callback that will be called once the update request is complete.</param>
		/// <returns></returns>
		public AsyncPCubedOperation<UserListOpCompleted> UpdateCurrentFriends(UserServiceListCallback callback = null)
		{
			// Called automatically by SetCurrentUser each time the user changes, with no callback.
			Request request = new Request("/user/login/friendslist", CurrentUser);

			AsyncPCubedOperation<UserListOpCompleted> op = new AsyncPCubedOperation<UserListOpCompleted>(request);
			request.SetCompleteCallback((r) => { OnUpdateFriends(r, op, callback); });
			
			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Creates an anonymous user.
		/// </summary>
		/// <param name="callback">Callback that will be called once the create request is complete.</param>
		/// <returns></returns>
		public AsyncPCubedOperation<UserOpCompleted> CreateAnonymousUser(UserServiceCallback callback)
		{
			Request request = new Request("/user/login/create");
			AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
			// Creating a user needs no session because none exists yet.
			request.RequiresSession = false;
			request.SetCompleteCallback((r) => { OnCreateComplete(r, op, callback); });
			// The "guid" type is what User.IsAnonymous checks for.
			request.SetArgument("login",
				new Dictionary<string, object>() 
				{ 
					{ "type", "guid" },
				} 
			);
			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Creates an authenticated user.
		/// </summary>
		/// <param name="callback">Callback that will be called once the create request is complete.</param>
		/// <param name="authType">Type of authentication in use.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <returns></returns>
		public AsyncPCubedOperation<UserOpCompleted> CreateAuthenticatedUser(UserServiceCallback callback, string authType, string authToken)
		{
			Request request = new Request("/user/login/create");
			AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
            request.RequiresSession = false;
			request.SetCompleteCallback((r) => { OnCreateComplete(r, op, callback); });
			request.SetArgument("login",
				new Dictionary<string, object>() 
				{ 
					{ "type", authType },
					{ "token", authToken },
				} 
			);
			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Upgrades the current user.
		/// </summary>
		/// <param name="callback">Callback that will be called once the upgrade request is complete.</param>
		/// <param name="authType">Type of authentication in use.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <returns></returns>
		public AsyncPCubedOperation<UserOpCompleted> UpgradeUser(UserServiceCallback callback, string authType, string authToken)
		{
			Request request = new Request("/user/login/upgrade", m_currentUser);
			AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
			request.SetCompleteCallback((r) => { OnUpgradeComplete(r, op, callback); });
			request.SetArgument("login",
				new Dictionary<string, object>() 
				{ 
					{ "type", authType },
					{ "token", authToken },
				} 
			);
			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Attach an additional auth service to the currently logged in user.
		/// </summary>
		/// <param name="callback">Callback that will be called once the request is complete.</param>
		/// <param name="authType">Type of auth being bound.</param>
		/// <param name="authToken">Auth token.</param>
		/// <returns></returns>
		public AsyncPCubedOperation<UserOpCompleted> AttachService(UserServiceCallback callback, string authType, string authToken)
		{
			Request request = new Request("/user/login/attach", m_currentUser);
			AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
			request.SetCompleteCallback((r) => { OnAttachComplete(r, op, callback); });
			request.SetArgument("login",
				new Dictionary<string, object>() 
				{ 
					{ "type", authType },
					{ "token", authToken },
				}
			);
			m_requestManager.SendRequest(request);
			return op;
		}



		/// <summary>
		/// Logs the specified user into P3.
		/// </summary>
		/// <param name="callback">Callback that will be called once the request is complete.</param>
		/// <param name="authType">Type of authentication in use.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <returns></returns>
		public AsyncPCubedOperation<UserOpCompleted> Login(UserServiceCallback callback, string authType, string authToken)
		{
			// With no current user the login request is sent without user context; otherwise the
			// existing user is attached.
			Request request = m_currentUser == null ? 
				new Request("/user/login/login") : 
				new Request("/user/login/login", m_currentUser);

			AsyncPCubedOperation<UserOpCompleted> op = new AsyncPCubedOperation<UserOpCompleted>(request);
			request.SetCompleteCallback((r) => { OnLoginComplete(r, op, callback); });
			// Login must not require a session, since establishing one is its purpose.
			request.RequiresSession = false;

			request.SetArgument("login",
				new Dictionary<string, object>()
				{
					{ "platform", "android" },
					{ "type", authType },
					{ "token", authToken },
				}
				);

			m_requestManager.SendRequest(request);
			return op;
		}

		/// <summary>
		/// Logs out the currently logged in user, if any.
		/// </summary>
		public void Logout()
		{
			// Friends are cleared together with the user so stale friends never outlive a logout.
			m_currentUser = null;
			m_currentUserFriends.Clear();
			if (LoginChanged != null)
			{
				LoginChanged(null);
			}
		}

		/// <summary>
		/// Changing user clears friends first, then fetches the new list asynchronously; until that
		/// returns, CurrentUserFriends is empty.
		/// </summary>
		void SetCurrentUser(User user)
		{
			m_currentUser = user;
			m_currentUserFriends.Clear();
			UpdateCurrentFriends(null);
		}

		void OnCreateComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
		{
			// On failure the callback still receives an empty User rather than null, unlike login
			// and upgrade.
			User user = new User();
			IDictionary<string, object> userDict;
			// Creating does not set the current user or session; a separate Login is needed.
			if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "user", out userDict))
			{
				user.Load(userDict);
			}

			op.Complete(new UserOpCompleted() { Success = request.IsSuccessful, User = user, RequestStatus = request.Status });
			if (callback != null)
			{
				callback(request.IsSuccessful, user, request.Status);
			}
		}

		void OnLoginComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
		{
			IDictionary<string, object> loginTree;
			IDictionary<string, object> userTree;
			string sessionId;
			// A login succeeds only if the response has a login tree holding both user and
			// session_id and the user loads with a primary service.
			if (request != null && request.IsSuccessful && 
				Helpers.TryGetTypedValue(request.ResponseData, "login", out loginTree) && 
				Helpers.TryGetTypedValue(loginTree, "user", out userTree) &&
				Helpers.TryGetTypedValue(loginTree, "session_id", out sessionId))
			{
				User user = new User();
				if (user.Load(userTree))
				{
					user.SessionID = sessionId;
					// The current user is set before callbacks and LoginChanged run, so handlers
					// see the new user.
					SetCurrentUser(user);
					op.Complete(new UserOpCompleted() { Success = true, User = user, RequestStatus = request.Status });
					if (callback != null)
					{
						callback(true, user, request.Status);
					}
					if (LoginChanged != null)
					{
						LoginChanged(user);
					}
					return;
				}
			}

			// The request is dereferenced here even on the null-request path.
			op.Complete(new UserOpCompleted() { Success = false, User = null, RequestStatus = request.Status });
			if (callback != null)
			{
				callback(false, null, request.Status);
			}
		}

		/// <summary>
		/// Same rules as login, but raises UserModified instead of LoginChanged.
		/// </summary>
		void OnUpgradeComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
		{
			IDictionary<string, object> loginTree;
			IDictionary<string, object> userTree;
			string sessionId;
			if (request != null && request.IsSuccessful &&
				Helpers.TryGetTypedValue(request.ResponseData, "login", out loginTree) && 
				Helpers.TryGetTypedValue(loginTree, "user", out userTree) &&
				Helpers.TryGetTypedValue(loginTree, "session_id", out sessionId))
			{
				User user = new User();
				if (user.Load(userTree))
				{
					user.SessionID = sessionId;
					SetCurrentUser(user);
					op.Complete(new UserOpCompleted() { Success = true, User = user, RequestStatus = request.Status });
					if (callback != null)
					{
						callback(true, user, request.Status);
					}
					if (UserModified != null)
					{
						UserModified(user);
					}
					return;
				}
			}

			op.Complete(new UserOpCompleted() { Success = false, User = null, RequestStatus = request.Status });
			if (callback != null)
			{
				callback(false, null, request.Status);
			}
		}

		/// <summary>
		/// Expects the result under "bind" rather than "login".
		/// </summary>
		void OnAttachComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
		{
			IDictionary<string, object> loginTree;
			IDictionary<string, object> userTree;
			string sessionId;
			if (request != null && request.IsSuccessful &&
				Helpers.TryGetTypedValue(request.ResponseData, "bind", out loginTree) &&
				Helpers.TryGetTypedValue(loginTree, "user", out userTree) &&
				Helpers.TryGetTypedValue(loginTree, "session_id", out sessionId))
			{
				User user = new User();
				if (user.Load(userTree))
				{
					user.SessionID = sessionId;
					SetCurrentUser(user);
					op.Complete(new UserOpCompleted() { Success = true, User = user, RequestStatus = request.Status });
					if (callback != null)
					{
						callback(true, user, request.Status);
					}
					if (UserModified != null)
					{
						UserModified(user);
					}
					return;
				}
			}

			op.Complete(new UserOpCompleted() { Success = false, User = null, RequestStatus = request.Status });
			if (callback != null)
			{
				callback(false, null, request.Status);
			}
		}

		void OnUpdateFriends(Request request, AsyncPCubedOperation<UserListOpCompleted> op, UserServiceListCallback callback)
		{
			bool success = false;
			IList<object> response;
			List<User> users = new List<User>();
			if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "friends", out response))
			{
				success = true;
				// One friend entry that fails to load aborts the whole update; non-dictionary
				// entries are skipped.
				for (int i = 0; i < response.Count && success; ++i)
				{
					IDictionary<string, object> userTree = response[i] as IDictionary<string, object>;
					if (userTree != null)
					{
						User user = new User();
						success = user.Load(userTree);
						if (success)
						{
							users.Add(user);
						}
					}
				}
			}

			// On failure the previous friends list is kept, while the partial list still goes to
			// the callback.
			if (success)
			{
				m_currentUserFriends = users;
			}
			op.Complete(new UserListOpCompleted() { Success = success, Users = users, RequestStatus = request.Status });
			if (callback != null)
			{
				callback(success, users, request.Status);
			}
			// FriendsUpdated is raised only on success and after the callback.
			if (success && FriendsUpdated != null)
			{
				FriendsUpdated(m_currentUserFriends);
			}
		}

		void OnModifyUserComplete(Request request, AsyncPCubedOperation<UserOpCompleted> op, UserServiceCallback callback)
		{
			if (request == null)
			{
				return;
			}

			bool success = false;
			string response;
			if (request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "alias", out response))
			{
				success = true;
				// Applies the alias the server returned, which may differ from the one requested.
				CurrentUser.Alias = response;
			}
			op.Complete(new UserOpCompleted() { Success = success, User = CurrentUser, RequestStatus = request.Status });
			if (callback != null)
			{
				callback(success, CurrentUser, request.Status);
			}
			if (success && UserModified != null)
			{
				UserModified(CurrentUser);
			}
		}
	}
}
