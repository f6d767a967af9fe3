using System;
using System.Collections.Generic;

namespace AppServer
{
	public class PCubedLoginRequest
    {
		public MelriLor.PCubed.Error Error;

		/// <summary>
		/// Shared by all requests, so only one login runs at a time. Later callers wait until the
		/// current one finishes.
		/// </summary>
		private static bool s_busy = false;

		public enum PCubedIDSource
		{
			Any = 0,
			KVS = 1,
			PlayerPrefs = 2
		}

		public System.Collections.IEnumerator Run(MelriLor.PCubed.PCubedManager pcubed, float timeout = 10f)
		{
			MelriLor.PCubed.User user = null;

			// Wait until ready.
			float timeRemaining = timeout;
			// Gives up after the timeout in unscaled time, so a paused time scale does not stall
			// the wait. On timeout s_busy is never set.
			while (!pcubed.IsReady)
			{
				if (timeRemaining < 0f)
				{
					DKCLog.Warning("Login failed: pcubed took to long to become ready.");
					yield break;
				}

				yield return null;
				timeRemaining -= UnityEngine.Time.unscaledDeltaTime;
			}

			if (s_busy)
			{
				// After the wait, s_busy is set without a new check, so two waiters released in
				// the same frame could both continue.
				yield return new UnityEngine.WaitWhile(()=>{ return s_busy;});
			}
			s_busy = true;

			MelriLor.PCubed.Services.UserService userService = pcubed.GetService<MelriLor.PCubed.Services.UserService>();

			if (userService.CurrentUser != null && userService.IsCurrentUserAuthenticated)
			{
				// We already have a user just use that, no problem.
				user = userService.CurrentUser;
			}

			else
			{
				// We do not have a current user, figure out the best course of action.
				user = PCubedLoginRequest.LoadPCubedUserFromDisk();

				if (user == null)
				{
					// This means we don't even have an anonymous PCubed user so we need to obtain one.
					var anonRequest = userService.CreateAnonymousUser(null);
					yield return anonRequest.Wait();

					if (anonRequest.Data.User != null)
						user = anonRequest.Data.User;
				}

				// No stored or anonymous user means the flag is released and the request ends with
				// no login.
				if (user == null)
				{
					s_busy = false;
					yield break;
				}

				this.Error = MelriLor.PCubed.Error.None;

				// We should actually have a user previously loaded from disk or obtained from anon request, either way we will have a user
				// defined since we cant move past that state without one.
				var loginRequest = userService.Login(null, user.PrimaryAuthService.Type, user.PrimaryAuthService.Token);
				yield return loginRequest.Wait();

				// This is a clean login, we don't need to do anything.
				if (loginRequest.IsSuccessful && loginRequest.Data.User != null)
				{
					user = loginRequest.Data.User;
				}

				// If we failed because of an invalid token we need to reauthenticate this token and then log back in.
				else if (loginRequest.Data.RequestStatus.PCubedError == MelriLor.PCubed.Error.InvalidFacebookToken || loginRequest.Data.RequestStatus.PCubedError == MelriLor.PCubed.Error.InvalidGoogleToken)
				{
					// After an invalid Facebook or Google token, a silent re-authentication is
					// tried once, followed by one more login with the fresh token.
					MelriLor.PCubed.AppIntegration.AuthServiceHandler handler = MelriLor.PCubed.AppIntegration.AuthServiceManager.Instance.GetAuthService(user.PrimaryAuthService.Type);
					if (handler)
					{
						bool handlerSuccess = false;
						bool handlerAuthenticated = false;
						string handlerToken = string.Empty;

						handler.AuthenticateUser(presentUi:false, onAuth:(success, token) =>
						{
							handlerSuccess = success && !string.IsNullOrEmpty(token);
							handlerToken = token;
							handlerAuthenticated = true;
						});

						// Handler is self managing so we just need to wait for them to tell us what happened.
						yield return new UnityEngine.WaitUntil(()=>{ return handlerAuthenticated; });

						if (handlerSuccess)
						{
							loginRequest = userService.Login(null, handler.AuthServiceName, handlerToken);
							yield return loginRequest.Wait();

							if (loginRequest.Data.User != null)
								user = loginRequest.Data.User;
						}
					}
				}

				// This means we have failed to login with the same user multiple times and should not just create a new user.
				// We don't support merging IDs so there is not much we _can_ do here.
				else if (loginRequest.Data.RequestStatus.PCubedError == MelriLor.PCubed.Error.LoginFailed || loginRequest.Data.RequestStatus.PCubedError == MelriLor.PCubed.Error.UserBanned)
				{
				}

				// Error keeps the first login's status, even when the retry succeeds.
				this.Error = loginRequest.Data.RequestStatus.PCubedError;
			}

			if (user != null)
			{
				DKCLog.Log($"<color=#ff0000>PCubedLoginRequest: </color>Logged in with user {user.PCubedID}");

				// If we got a user from either login error or logging in then we should save.
				PCubedLoginRequest.SavePCubedUserToDisk(user);
				
				Fabric.Crashlytics.Crashlytics.SetUserIdentifier(user.PCubedID.ToString());
			}

			s_busy = false;
		}


		public static void SavePCubedUserToDisk(MelriLor.PCubed.User user)
		{
			// Sometimes we have a PCubed UserID before we have logged in, because we have only created a new account but don't have the auth token yet.
			// In this case we want to perpetuate our ID so that later we can login with the same ID again.
			long pcubedId = user.PCubedID != 0 ? user.PCubedID : PCubedLoginRequest.LoadPCubedId();

			// Done to avoid annoying compiler errors.
			var entries = new System.Collections.Generic.Dictionary<string, MelriLor.Core.Storage.Value>();
			entries["type"] = user.PrimaryAuthService.Type;
			entries["token"] = user.PrimaryAuthService.Token;
			entries["id"] = user.PrimaryAuthService.ID;
			entries["pcubedid"] = pcubedId;

			// Keep the playerprefs version up to date for consistency sake.
			UnityEngine.PlayerPrefs.SetString("pcubedid", pcubedId.ToString());

			// The guid credentials are stored under separate keys so they survive when the primary
			// service is a different one.
			MelriLor.PCubed.UserAuthService guidAuthService = user.AllAuthServices.Find((MelriLor.PCubed.UserAuthService auth) => { return auth.Type == "guid"; });
			if (guidAuthService != null)
			{
				entries["guid:type"] = guidAuthService.Type;
				entries["guid:token"] = guidAuthService.Token;
				entries["guid:id"] = guidAuthService.ID;
			}

			MelriLor.Core.Storage.KeyValueStorage.SetDictionary<MelriLor.Core.Storage.Value>("PCubedUser", entries);
			// Flushed immediately so the login persists even if the app exits right after.
			MelriLor.Core.Storage.KeyValueStorage.Flush();


			App.SetPCubedIdTracker();

		}

		public static MelriLor.PCubed.User LoadPCubedUserFromDisk()
		{
			MelriLor.Core.Storage.DictionaryValue userData;
			MelriLor.PCubed.User user = null;

			if (MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue<MelriLor.Core.Storage.DictionaryValue>("PCubedUser", out userData))
			{
				// Only type, id and token are restored. The stored pcubedid is read separately
				// through LoadPCubedId.
				user = new MelriLor.PCubed.User((string)userData["type"], (string)userData["id"], (string)userData["token"]);
			}

			return user;
		}

		/// <summary>
		/// Returns 0 when neither store has an ID. The key-value store is checked before
		/// PlayerPrefs. The source argument is not read here.
		/// </summary>
		public static long LoadPCubedId(PCubedIDSource source = PCubedIDSource.Any)
		{
			MelriLor.Core.Storage.DictionaryValue userData;
			
			long id = 0;
			if (MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue<MelriLor.Core.Storage.DictionaryValue>("PCubedUser", out userData))
			{
				userData.TryGetValue<long>("pcubedid", out id);
			}

			if (id == 0)
			{
				// Try playerprefs version.
				long.TryParse(UnityEngine.PlayerPrefs.GetString("pcubedid"), out id);
			}

			return id;
		}
	}
}
