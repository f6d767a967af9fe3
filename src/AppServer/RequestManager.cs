/*
 * Sends signed JSON requests to the app server through Unity's WWW class and tracks them until
 * they finish or time out. SendRequest adds a version and a random nonce, builds a JSON body for
 * POST or a query string for GET, and signs it with HMAC into the dojo-rh header. UpdateRequests,
 * polled each frame by BaseAppServerManager, drops every pair whose predicate reports it done.
 * That predicate turns the response into a RequestStatus, notifies the response handler, completes
 * the request and runs the error handler. The static s_headers dictionary is shared by every
 * instance and carries the session and language headers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using PCubed = MelriLor.PCubed;

namespace AppServer
{
	public class RequestManager
	{
		private const string STATUS_HEADER_KEY = "STATUS";
		private const string ACCEPT_LANGUAGE_HEADER_KEY = "Accept-Language";
		
		private ConnectionConfig		m_connectionConfig;
		private IRequestErrorHandler	m_errorHandler;
		private IResponseHandler		m_responseHandler;
		private HashAlgorithm			m_postHasher;
		private HashAlgorithm			m_getHasher;
		
		private RandomNumberGenerator 							m_random = RandomNumberGenerator.Create();
		/// <summary>
		/// Each pair stays in this list from SendRequest until ProcessPossiblyCompletedResponse
		/// returns true for it.
		/// </summary>
		private List<KeyValuePair<Request, WWW>>				m_activeRequests = new List<KeyValuePair<Request, WWW>>();
		/// <summary>
		/// The delegate is cached in the constructor so that the per-frame RemoveAll call reuses
		/// it.
		/// </summary>
		private Predicate<KeyValuePair<Request, WWW>> 			m_completionCheckAndProcessPredicate;
		/// <summary>
		/// Because this dictionary is static, a session-id or Accept-Language value written here
		/// persists into later requests from any instance.
		/// </summary>
		private static Dictionary<string, string> s_headers = new Dictionary<string, string>
		{
			{"content-type", "application/json"}
		};
		
		public RequestManager(ConnectionConfig config, HashAlgorithm postHashingAlgo, HashAlgorithm getHashingAlgo, IRequestErrorHandler errorHandler, NetworkLogLevel logLevel, float requestTimeout, IResponseHandler responseHandler)
		{
			LogLevel = logLevel;
			
			m_connectionConfig = config;
			m_errorHandler = errorHandler;
			m_responseHandler = responseHandler;			
			m_completionCheckAndProcessPredicate = new Predicate<KeyValuePair<Request, WWW>>(ProcessPossiblyCompletedResponse);
			
			RequestTimeout = requestTimeout;
			m_postHasher = postHashingAlgo;
			m_getHasher = getHashingAlgo;
		}
		
		public NetworkLogLevel LogLevel {get; set;}
		
		public bool IsReady
		{
			get { return true; }
		}

		public float RequestTimeout {get; set;}

		/// <summary>
		/// Sends the request.
		/// </summary>
		/// <param name='r'>
		/// The request.
		/// </param>
		public void SendRequest(Request r)
		{
			// The version is sent only when it parses as a float; for example, "1.5" sends 1.5,
			// while "1.2.3" fails to parse and adds no version argument.
			float version = 0f;
			if(float.TryParse(Application.version, out version))
			{
				r.SetArgument("version", version);
			}
			
			// This must run before s_headers is copied, so that the session id set here is both
			// sent and included in the hash input.
			SetSessionHeaders(r);
			
			Dictionary<string, string> headers = new Dictionary<string, string>(s_headers);
			if(r.RequestType == Request.Type.POST)
			{
				// A POST carries its 64-character hex nonce as a header. A GET puts the nonce into
				// the query arguments instead, which makes it part of the signed URI.
				headers["dojo-n"] = CreateRandomNonce(32);
			}
			else
			{
				r.SetArgument("dojo-n", CreateRandomNonce(32));
			}
			
			Dictionary<string, object> body = BuildRequestDataDict(r);
			string bodyJson = string.Empty;
			// The endpoint is ServerURL, then "/dojo", then the request's own URL, joined without
			// adding any separators.
			string endpoint = m_connectionConfig.ServerURL + "/dojo" + r.URL;
			WWW www = null;
			string uri = string.Empty;
			switch (r.RequestType)
			{
				case Request.Type.POST:
					// The hash covers exactly the serialised string that is sent, so the body
					// bytes and the signed text match.
					bodyJson = MelriLor.Core.JSON.Serialise(body, false, true);
					headers["dojo-rh"] = CreateRequestHash(bodyJson, headers, r.RequestType);
					www = new WWW(endpoint, Encoding.UTF8.GetBytes(bodyJson), headers);
					break;
				case Request.Type.GET:
					// A GET signs the full URI including the query string, and BuildQueryString
					// does not escape the values.
					uri = string.Format(endpoint + "?{0}", BuildQueryString(body));
					headers["dojo-rh"] = CreateRequestHash(uri, headers, r.RequestType);
					www = new WWW(uri, null, headers);
					break;
			}
			
			m_activeRequests.Add(new KeyValuePair<Request, WWW>(r, www));
			r.Begin();
			
			
			if (LogLevel >= NetworkLogLevel.Informational && !string.IsNullOrEmpty(bodyJson))
			{
				MelriLor.Core.Log.Info("<color=#83b2d9>>> [Server] Request</color>: {0}, \"{1}\", JSON body: \n{2}", r.RequestType.ToString(), endpoint, bodyJson);
			}
			else if (LogLevel > NetworkLogLevel.Off)
			{
				MelriLor.Core.Log.Info("<color=#83b2d9>>> [Server] Request</color>: {0}, \"{1}\"", r.RequestType.ToString(), uri);
			}
		}
		
		/// <summary>
		/// Updates the outstanding requests, checking if any of them have completed and processing them if so
		/// </summary>
		public void UpdateRequests()
		{
			// RemoveAll calls the predicate once per pair, and all completion work happens inside
			// that predicate as a side effect.
			m_activeRequests.RemoveAll(m_completionCheckAndProcessPredicate);
		}
		
		private void SetSessionHeaders(Request r)
		{
			if(r.RequiresSession)
			{
				if(r.User == null)
				{
					MelriLor.Core.Log.Error("<color=#83b2d9>[Server]</color> A request has been created with no user, but requires session is set to True. This request will likely fail");
					return;
				}
				
				if(string.IsNullOrEmpty(r.User.SessionID))
				{
					// A user with no session id clears the shared header. A request that does not
					// require a session leaves whatever session-id header is already there.
					if (s_headers.ContainsKey("session-id"))
					{
						s_headers.Remove("session-id");
					}
				}
				else
				{
					s_headers["session-id"] = r.User.SessionID;
				}
			}
		}

		public void SetLanguageAcceptHeader(string content)
		{
			if (string.IsNullOrEmpty(content))
			{
				if (s_headers.ContainsKey(ACCEPT_LANGUAGE_HEADER_KEY))
				{
					s_headers.Remove(ACCEPT_LANGUAGE_HEADER_KEY);
				}
			}
			else
			{
				s_headers[ACCEPT_LANGUAGE_HEADER_KEY] = content;
			}
		}
		
		private string BuildQueryString(Dictionary<string, object> dict)
		{
			List<string> components = new List<string>();
			
			foreach(KeyValuePair<string, object> insert in dict)
			{
				// Each value is written with its ToString, in dictionary enumeration order; for
				// example, {a:1, b:"x"} becomes "a=1&b=x".
				components.Add(insert.Key + "=" + insert.Value);
			}
			
			return string.Join("&", components.ToArray());
		}
		
		private Dictionary<string, object> BuildRequestDataDict(Request r)
		{
			// This is a shallow copy of the request's data, which already holds the version and
			// GET nonce arguments set earlier.
			Dictionary<string, object> requestData = new Dictionary<string, object>(r.RequestData);
			return requestData;
		}
		
		/// <summary>
		/// Reading this WWW property may throw, so any exception is logged and null is returned
		/// instead.
		/// </summary>
		private static string SafeGetError(WWW www)
		{
			string error = null;
			try
			{
				error = www.error;
			}
			catch (Exception exc)
			{
				DKCLog.Exception(exc);
			}
			return error;
		}

		private static string SafeGetText(WWW www)
		{
			string text = null;
			try
			{
				text = www.text;
			}
			catch (Exception exc)
			{
				DKCLog.Exception(exc);
			}
			return text;
		}

		private bool ProcessPossiblyCompletedResponse(KeyValuePair<Request, WWW> kvp)
		{
			Request request = kvp.Key;
			WWW www = kvp.Value;
			// A request counts as finished when the WWW is done or reports an error. It counts as
			// timed out once its run time exceeds RequestTimeout.
			string error = SafeGetError(www);
			string text = string.Empty;
			bool foundError = !string.IsNullOrEmpty(error);
			bool wwwFinished = www.isDone || foundError;
			bool requestTimedOut = request.RunTime > RequestTimeout;
			
			if (wwwFinished || requestTimedOut)
			{	
				IDictionary<string, object> returnData = null; 
				RequestStatus status = null;
				
				// A timeout is reported only while the WWW has neither finished nor errored, so a
				// request that finishes late is processed normally.
				if (!wwwFinished && requestTimedOut)
				{
					status = new RequestStatus(Error.TimeOut, "SERVER_TIME_OUT");
				}
				else if (!foundError)
				{
					// On success the text is parsed as JSON. A null result or an exception gives
					// UnknownError, an "error" key gives a status built from that sub-dictionary,
					// and anything else gives None.
					text = SafeGetText(www);
					try {
						returnData = MelriLor.Core.JSON.Deserialise(text) as IDictionary<string, object>;
					} catch(Exception e) {
						returnData = null;
						Fabric.Crashlytics.Crashlytics.RecordCustomException("RequestManagerException", string.Format("{0}, {1}", e.Message, request.URL), e.StackTrace);
						Fabric.Crashlytics.Crashlytics.Log("RequestManagerException: " + text );
					}

					if (returnData == null)
					{
						status = new RequestStatus(Error.UnknownError, "Failed deserialise WWW.error");
					}
					else if (returnData.ContainsKey("error"))
					{
						status = new RequestStatus(returnData["error"] as IDictionary<string, object>);
					}
					else
					{
						status = new RequestStatus(Error.None, string.Empty);
					}
				}
				else
				{
					// On failure the response text is inspected. HTML pages become a code and
					// message dictionary, JSON with an "error" key uses that key, and everything
					// else falls back to the WWW error string.
					text = SafeGetText(www);
					if (!string.IsNullOrEmpty(text))
					{
						if(www.text.Contains("<!DOCTYPE HTML"))
						{
							foundError = true;
					
							//If HTML is returned - make RequestStatus with HTTP code.

							Dictionary<string, object> HTTP = new Dictionary<string, object>();
							int httpCode;
							// The HTTP code comes from the first three characters of the WWW
							// error, or is -1 when they do not parse. For example, "404 Not Found"
							// gives code 404 and a message starting "HTTP Not Found, " followed by
							// the page title.
							if (error.Length < 3 || !int.TryParse(error.Substring(0,3), out httpCode)) httpCode = -1;
							HTTP.Add("code", httpCode);
							
							if(text.Contains("<title>"))
							{
								int start = text.IndexOf("<title>", 0) + "<title>".Length;
								int end = text.IndexOf("</title>", 0);
																	
								HTTP.Add("message", "HTTP " + error.Substring(4) + ", " + text.Substring(start, end-start) + ". (May be caused by an unhandled server exception)" );
							}
							else
							{
								HTTP.Add("message", "HTTP " + error.Substring(4) );
							}
							
							status = new RequestStatus(HTTP);
						}
						else if (text.Contains("<html>"))
						{
							// For a plain <html> page the code is always -1, and a message is
							// added only when a <title> is present.
							foundError = true;
							
							//If HTML is returned - make RequestStatus with HTTP code.
							
							Dictionary<string, object> HTTP = new Dictionary<string, object>();
							HTTP.Add("code", -1);
							
							if(text.Contains("<title>"))
							{
								int start = text.IndexOf("<title>", 0) + "<title>".Length;
								int end = text.IndexOf("</title>", 0);
								HTTP.Add("message", "HTTP " + text.Substring(start, end-start) );
							}
							
							status = new RequestStatus(HTTP);
						}
						else
						{
							returnData = MelriLor.Core.JSON.Deserialise(text) as IDictionary<string, object>;
							if (returnData == null)
							{
								status = new RequestStatus(error);
							}
							else if (returnData.ContainsKey("error"))
							{
								status = new RequestStatus(returnData["error"] as IDictionary<string, object>);
							}
							else
							{
								status = new RequestStatus(error);
							}
						}
					}
					else
					{
						status = new RequestStatus(error);
					}
				}

				string serverResponseCodeText;
				// The STATUS header refines the status only on a clean finish. For example,
				// "HTTP/1.1 404 Not Found" sets HttpStatusCode to 404 and raises an Error of None
				// to UnknownError.
				if(wwwFinished && !foundError && www.responseHeaders.TryGetValue(STATUS_HEADER_KEY, out serverResponseCodeText))
				{
					status.SetStatusFromHeader(serverResponseCodeText);
				}
				
				
				if (LogLevel > NetworkLogLevel.Off)
				{
					MelriLor.Core.Log.Info("<color=#83b2d9><< [Server] Response</color>: \"{0} {1}\" Status: {2} - Time: {3}", request.RequestType.ToString(), www.url, status.HttpStatusCode, request.RunTime);
					if (wwwFinished && foundError)
					{
						MelriLor.Core.Log.Error(string.Format("<color=#83b2d9><< [Server] Request</color>: {0} Error: {1}", request.URL, status));
					}
					if (wwwFinished && LogLevel == NetworkLogLevel.Full && !foundError)
					{
						MelriLor.Core.Log.Info(string.Format("<color=#83b2d9><< [Server] Request</color>: {0} JSON Response: \n{1}", request.URL, text));
					}
				}
				
				m_responseHandler.OnResponseReceived(request);
				
				request.Complete(status, returnData);
				// The error handlers run after Complete, so they see the final status.
				if (m_errorHandler != null)
				{
					m_errorHandler.HandleErrors(request);
				}
				
				// Only a request that timed out before finishing has its WWW disposed here.
				if (!wwwFinished && requestTimedOut)
				{
					www.Dispose();
				}
				
				// Returning true makes RemoveAll drop the pair from m_activeRequests.
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The bytes come from a cryptographic random generator, and each byte becomes two hex
		/// digits, so a length of 32 gives 64 lowercase characters.
		/// </summary>
		private string CreateRandomNonce (int length)
		{
			byte[] random = new byte[length];
			m_random.GetBytes(random);
			
			string nonce = string.Empty;
			for (int i = 0; i < length; i++)
			{
				nonce += string.Format("{0:X2}", random[i]);
			}
			
			return nonce.ToLower();
		}
		
		
		private string CreateRequestHash(string body, Dictionary<string, string> headers, Request.Type requestType)
		{
			string nonce;
			// A missing nonce or session id contributes an empty string, so a GET hash covers only
			// the URI plus the session id.
			if(!headers.TryGetValue("dojo-n", out nonce))
			{
				nonce = string.Empty;
			}
			
			string sessionId;
			if(!headers.TryGetValue("session-id", out sessionId))
			{
				sessionId = string.Empty;
			}
			
			// Input is body or URI, then session id, then the POST nonce header; a GET carries its
			// nonce in the URI instead.
			string hashBytes = body + sessionId + nonce;
			
			byte[] hashInput = Encoding.UTF8.GetBytes(hashBytes);
			HashAlgorithm hasher = requestType == Request.Type.POST ? m_getHasher : m_postHasher;
			byte[] hashOutput = hasher.ComputeHash(hashInput);
			
			string newRequestHash = string.Empty;
			// HMAC-SHA1 produces 20 bytes, which become 40 lowercase hex characters.
			for (int j = 0; j < hashOutput.Length; j++)
			{
				newRequestHash += string.Format("{0:X2}", hashOutput[j]);
			}
			
			return newRequestHash.ToLower();
		}
	}
}
