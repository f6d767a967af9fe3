using System;
using UnityEngine;

namespace AppServer
{
    /// <summary>
    /// Request a typed return value.  
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class AsyncOperation<T> : BasicAsyncOperation
    {
        /// <summary>
        /// The data received from the server.
        /// </summary>
        private T m_data;

        /// <summary>
        /// The function to be called to parse the raw server result into a typed value.
        /// </summary>
        private Func<Request, T> m_parseResult;

        /// <summary>
        /// A custom created operation to store the data of the request when it comes back. 
        /// </summary>
        /// <param name="requestManager"></param>
        /// <param name="pCubedRequest"></param>
        /// <param name="parseResult"></param>
        public AsyncOperation(RequestManager requestManager, Request pCubedRequest,
                              Func<Request, T> parseResult)
            : base(requestManager, pCubedRequest)
        {
            // Data stays default until a parsed result arrives.
            m_data = default(T);
            m_parseResult = parseResult;
        }

        public T Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// Invokes the given parse function, using the object returned by the server as the argument.
        /// If no parsing function argument was provided to the constructor (null), the asyncOperation
        /// will terminate.
        /// </summary>
        /// <param name="request"></param>
        protected override void OnRequestCompleted(Request request)
        {
            // Without a parser the operation completes with no data and Data stays default.
            if (m_parseResult != null)
            {
                // A null response is not parsed; the operation still completes, holding
                // default(T).
                if (request.ResponseData != null)
                {
                    Complete(m_parseResult(request));
                }
                else
                {
                    DKCLog.Warning("[AsyncOperation] Received empty response: skipping parsing.");
                    Complete(default (T));
                }
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// Stores the data before completing so completion listeners can read it.
        /// </summary>
        public void Complete(T data)
        {
            m_data = data;
            Complete();
        }
    }
}
