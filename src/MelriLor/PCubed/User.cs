using System.Collections.Generic;

namespace MelriLor.PCubed
{

    /// <summary>
    /// Class that wraps the return login data by a user.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Load replaces this list as a whole, never editing it in place.
        /// </summary>
        List<UserAuthService> m_authServices = new List<UserAuthService>();

        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        public User()
        {
            PCubedID = 0;
            Alias = string.Empty;
            Name = string.Empty;
            SessionID = string.Empty;
            PrimaryAuthService = null;
            HasApp = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="User" /> class.
        /// </summary>
        /// <param name="authService">The authentication service.</param>
        /// <param name="authId">The authentication ID.</param>
        /// <param name="authToken">The authentication token.</param>
        public User(string authService, string authId, string authToken) : this()
        {
            m_authServices.Add(new UserAuthService() { ID = authId, Type = authService, Token = authToken });
            // With this constructor the single given service becomes primary, so it is in
            // AllAuthServices as well.
            PrimaryAuthService = m_authServices[0];
        }

        /// <summary>
        /// Determines the user logged into P3
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is authenticated; otherwise, <c>false</c>.
        /// </value>
        public bool IsAuthenticated
        {
            // A user is online only once a non-empty session ID has been assigned after login.
            get { return !string.IsNullOrEmpty(SessionID); }
        }

        /// <summary>
        /// Determines if this is presently an anonymous player.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is anonymous; otherwise, <c>false</c>.
        /// </value>
        public bool IsAnonymous
        {
            // A user without a primary service is never treated as anonymous.
            get { return PrimaryAuthService != null ? PrimaryAuthService.Type == "guid" : false; }
        }

        /// <summary>
        /// Gets the pcubed Id.
        /// </summary>
        /// <value>
        /// The pcubed identifier.
        /// </value>
        public long PCubedID { get; private set; }

		/// <summary>
		/// Gets or sets the players alias.
		/// </summary>
		/// <value>
		/// The alias.
		/// </value>
        public string Alias { get; set; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the session ID.
        /// </summary>
        /// <value>
        /// The session ID.
        /// </value>
        public string SessionID { get; set; }

        /// <summary>
        /// Gets a value indicating whether this user has an app.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has an app; otherwise, <c>false</c>.
        /// </value>
        public bool HasApp { get; private set; }

        /// <summary>
        /// Users primary authentication service.
        /// </summary>
        public UserAuthService PrimaryAuthService { get; private set; }

        /// <summary>
        /// List of all the users authenticated services. PrimaryAuthService is in this list.
        /// </summary>
        public List<UserAuthService> AllAuthServices { get { return m_authServices; } }

        /// <summary>
        /// Loads the user from a data tree returned by the server.
        /// </summary>
        /// <param name="dataTree">The user data tree.</param>
        /// <returns><c>true</c> if the user was loaded and has a primary auth service; otherwise, <c>false</c>.</returns>
        public bool Load(IDictionary<string, object> dataTree)
        {
            long id;
            string alias;
            string name;
            // The id, name and alias fields are required; a missing one fails the load before any
            // field is changed.
            if (!Helpers.TryGetTypedValue(dataTree, "id", out id) ||
                !Helpers.TryGetTypedValue(dataTree, "name", out name) ||
                !Helpers.TryGetTypedValue(dataTree, "alias", out alias))
            {
                return false;
            }

            bool hasApp;
            // hasapp is optional and defaults to false.
            Helpers.TryGetTypedValue(dataTree, "hasapp", false, out hasApp);

            IList<object> services = null;
            List<UserAuthService> authServices = new List<UserAuthService>();
            UserAuthService primaryAuthService = null;
            // No fields are assigned until every service has loaded, so a bad service entry leaves
            // this user unchanged.
            if (Helpers.TryGetTypedValue(dataTree, "services", out services))
            {
                for (int i = 0; i < services.Count; ++i)
                {
                    IDictionary<string, object> serviceTree = services[i] as IDictionary<string, object>;
                    if (serviceTree != null)
                    {
                        UserAuthService authService = new UserAuthService();
                        if (!authService.LoadFromDictionary(serviceTree))
                        {
                            return false;
                        }
                        // Only the presence of the "primary" key is checked, not its value; with
                        // several marked, the last one wins.
                        if (serviceTree.ContainsKey("primary"))
                        {
                            primaryAuthService = authService;
                        }
                        authServices.Add(authService);
                    }
                }
            }

            Name = name;
            Alias = alias;
            PCubedID = id;
            HasApp = hasApp;
            m_authServices = authServices;
            PrimaryAuthService = primaryAuthService;
            // Fields are updated even when no primary service is found, yet the load still reports
            // failure.
            return primaryAuthService != null;
        }

        /// <summary>
        /// Determines whether [has authentication service] [the specified service type name].
        /// </summary>
        /// <param name="serviceTypeName">Name of the service type.</param>
        /// <returns>
        ///   <c>true</c> if [has authentication service] [the specified service type name]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasAuthService(string serviceTypeName)
        {
            return m_authServices.Exists((authService) => { return authService.Type == serviceTypeName; });
        }
    }
}
