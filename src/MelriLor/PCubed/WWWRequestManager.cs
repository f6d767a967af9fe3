/*
 * Sends Request objects as HTTP POSTs with JSON bodies through Unity's WWW and turns the replies
 * into request completions. SendRequest wraps the request data with the app version, a random
 * nonce, the session id, the app key and an optional hash, then tracks the request together with
 * its WWW in an active list. UpdateRequests must be called repeatedly. It removes each entry that
 * has finished, errored or passed RequestTimeout, completing the request and then passing it to
 * the error handler. Headers live in a static dictionary, so an Accept-Language value set on one
 * instance applies to all of them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Core = MelriLor.Core;
using CoreSerialise = MelriLor.Core.JSON;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.PCubed
{
    public class WWWRequestManager : IRequestManager
    {       
        public WWWRequestManager(ConnectionConfig config,
                                 HashAlgorithm hashingAlgo,
                                 IRequestErrorHandler errorHandler,
                                 NetworkLogLevel logLevel)
        {
            LogLevel = logLevel;

            m_connectionConfig = config;
            m_hasher = hashingAlgo;
            m_errorHandler = errorHandler;

            // Stored once as a delegate, so every UpdateRequests call reuses the same predicate
            // instance.
            m_completionCheckAndProcessPredicate = ProcessPossiblyCompletedResponse;
        }

        public NetworkLogLevel LogLevel
        { get; set; }

        public bool IsReady
        {
            get { return true; }
        }

        /// <summary>
        /// Compared with req.RunTime. Left unset it is 0, so any unfinished request with a RunTime
        /// above 0 times out at the next UpdateRequests.
        /// </summary>
        public float RequestTimeout
        { get; set; }

        public void SendRequest(Request r) 
        {
            var jsonMsg = CoreSerialise.Serialise(BuildRequestDataDict(r), false, true);
            var url = m_connectionConfig.ServerURL + r.URL;          
            // The static header dictionary is shared by every request and every instance.
            var www = new WWW(url, Encoding.UTF8.GetBytes(jsonMsg),WWWRequestManager.s_headers);
            m_activeRequests.Add( new KeyValuePair<Request,WWW>(r, www) );
            r.Begin();

            if (LogLevel > NetworkLogLevel.Off)
            {
                Core.Log.Info("WWWRequestManager Sending Request: " + url);

                if (LogLevel == NetworkLogLevel.Full)
                {
                    Core.Log.Debug("JSON Request: " + jsonMsg);
                }
            }
        }

        public void UpdateRequests()
        {
            // RemoveAll runs the predicate on each entry. The predicate completes finished
            // requests as a side effect and returns true so that they are removed.
            m_activeRequests.RemoveAll(m_completionCheckAndProcessPredicate);
        }

        public void SetLanguageAcceptHeader(string content)
        {
            // A null or empty value removes the header, and any other value sets or overwrites it
            // for all later requests.
            if(string.IsNullOrEmpty(content))
            {
                if( WWWRequestManager.s_headers.ContainsKey(c_acceptLanguageHeaderKey) )
                {
                    WWWRequestManager.s_headers.Remove(c_acceptLanguageHeaderKey);
                }
            }
            else
            {
                WWWRequestManager.s_headers[c_acceptLanguageHeaderKey] = content;
            }
        }

        private string GetAppVersion()
        {
            var versionStr = Parameters.AppVersion;

            if (versionStr == Parameters.UnknownParamString)
            {
                // Falls back to "1.0" when the app version parameter is unknown.
                return "1.0";
            }

            return versionStr;
        }

        private Dictionary<string, object> BuildRequestDataDict(Request r )
        {
            // The request's data is copied, so the fields added below do not change the request's
            // own dictionary.
            Dictionary<string, object> messageContents = new Dictionary<string, object>(r.RequestData);

            messageContents["app_version"] = GetAppVersion();

            // 32 random bytes become 64 lowercase hex characters.
            messageContents["nonce"] = CreateRandomNonce(32);
            // A missing user is only logged here; the request is still built and sent.
            if (r.User == null && r.RequiresSession)
            {
                if (LogLevel > NetworkLogLevel.Off)
                {
                    Core.Log.Error("A request has been created with no user, but requires session is set to True. This request will likely fail");
                }
            }
            if (r.User != null)
            {
                messageContents["session_id"] = r.User.SessionID;
            }                

            Dictionary<string,object> data = new Dictionary<string, object>();

            // The envelope is {"msg": ..., "key": AppKey, "hash": ...}. The hash covers msg only,
            // not the key.
            data["msg"] = messageContents;
            data["key"] = m_connectionConfig.AppKey;

            if (r.VerifyMessage)
            {
                data["hash"] = CreateHash(messageContents);
            }

            return data;           
        }

        private string CreateHash(Dictionary<string, object> message)
        {
            // msg is serialised here with the same flags SendRequest uses for the whole body, and
            // the hash is taken over that string.
            var stringMsg = CoreSerialise.Serialise(message, false, true);
            var msgBytes = UTF8Encoding.UTF8.GetBytes(stringMsg);
            var hashed = m_hasher.ComputeHash(msgBytes);
            string hashString = string.Empty;

            for (int i = 0; i < hashed.Length; i++ )
            {
                // Each byte becomes two hex digits; for example, 0x0A gives "0A", which the final
                // ToLower turns into "0a".
                hashString += string.Format("{0:X2}",hashed[i]);
            }

            return hashString.ToLower();
        }

        private string CreateRandomNonce(int length)
        {
            byte[] randomBits = new Byte[length];
            m_random.GetBytes(randomBits);

            string nonce = string.Empty;

            for (int i = 0; i < length; i++)
            {
                nonce += String.Format("{0:X2}", randomBits[i]);
            }

            return nonce.ToLower();
        }

        private bool ProcessPossiblyCompletedResponse(KeyValuePair<Request, WWW> kvp)
        {
            var req = kvp.Key;
            var www = kvp.Value;
            // A non-empty error counts as done even while isDone is still false.
            var hasError = !System.String.IsNullOrEmpty(www.error);
            var isDone = www.isDone || hasError;
            var isTimedOut = req.RunTime > RequestTimeout;

            if (isDone || isTimedOut)
            {
                IDictionary<string,object> responseDict = null;
                RequestStatus status = null;

                // The timeout status applies only to unfinished requests. A reply that has already
                // arrived is processed normally even if RunTime exceeds the timeout.
                if ( !isDone && isTimedOut )
                {
                    status = new RequestStatus(Error.PCubedTimeOut,"Timed out PCubed side");
                }
                else if (!hasError)
                {
                    // A body that cannot be parsed, or is not a JSON object, becomes an empty
                    // dictionary, so the request completes as a success with no data.
                    try
                    {
                        responseDict = CoreSerialise.Deserialise(www.text) as IDictionary<string,object>;
                    }
                    catch
                    {
                        responseDict = new Dictionary<string, object>();
                    }

                    if (responseDict == null)
                    {
                        responseDict = new Dictionary<string, object>();
                    }

                    // An "error" key in the body sets the status from that value. If the value is
                    // not a dictionary, null is passed.
                    if (responseDict.ContainsKey("error"))
                    {
                        status = new RequestStatus(responseDict["error"] as IDictionary<string, object>);
                    }
                    else
                    {
                        status = new RequestStatus(Error.None, string.Empty);
                    }                    
                }
                else
                {
                    status = new RequestStatus(www.error);
                }

                string httpStatus;

                // The STATUS header is read only for completed responses with no transport error,
                // and it can overwrite the status set above.
                if( isDone && !hasError && www.responseHeaders.TryGetValue(WWWRequestManager.c_statusHeaderKey, out httpStatus ) )
                {
                    status.SetStatusFromHeader(httpStatus);
                }

                if (LogLevel > NetworkLogLevel.Off)
                {
                    Core.Log.Info("WWWRequestManager Response Received: " + www.url + ", Time: " + req.RunTime);

                    if (isDone && hasError)
                    {
                        Core.Log.Info("Error: " + www.error);
                    }
                                                              
                    if (isDone && LogLevel == NetworkLogLevel.Full && !hasError)
                    {
                        Core.Log.Info("JSON Response: " + www.text);
                    }
                }

                // The third argument is true whenever logging is switched on.
                req.Complete(status,responseDict,LogLevel > NetworkLogLevel.Off);

                if (m_errorHandler != null)
                {
                    m_errorHandler.HandleErrors(req);
                }

                // Only timed-out WWW objects are disposed here.
                if (!isDone && isTimedOut)
                {
                    www.Dispose();
                }

                // Returning true removes the entry from m_activeRequests.
                return true;
            }

            return false;
        }

        private ConnectionConfig m_connectionConfig;
        private HashAlgorithm m_hasher;
        private IRequestErrorHandler m_errorHandler;
        private System.Predicate<KeyValuePair<Request, WWW>> m_completionCheckAndProcessPredicate;

        private static Dictionary<string, string> s_headers = new Dictionary<string,string>{ { "content-type", "application/json" } };
        
        private const string c_statusHeaderKey = "STATUS";
        private const string c_acceptLanguageHeaderKey = "Accept-Language";
        
        private RandomNumberGenerator m_random = RandomNumberGenerator.Create();
        private List<KeyValuePair<Request, WWW>> m_activeRequests = new List<KeyValuePair<Request,WWW>>();
    }
}
