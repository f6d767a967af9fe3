/*
 * Wraps a server Request as an IEnumerator that a coroutine can yield on. It keeps yielding frames
 * until the request's completion callback fires, and it can optionally retry through a failure
 * popup. The constructor registers OnRequestCompleted on the request and creates the Wait
 * iterator, and MoveNext and Current forward to that iterator. IsComplete is the shared flag: the
 * callback sets it, while Resend and the retry path clear it before the same request is sent again
 * through the RequestManager.
 */
using System.Collections;

using UnityEngine;

namespace AppServer
{
    public class BasicAsyncOperation : IEnumerator
    {
        /// <summary>
        /// Once this many retries have been sent, each further failure holds the popup for
        /// ATTEMPT_DELAY unscaled seconds and then calls Init on it before the user can retry.
        /// </summary>
        private const int MAX_ATTEMPTS = 2;
        private const float ATTEMPT_DELAY = 10f;

        private IEnumerator m_runner;
        private Request m_request;
        private RequestManager m_requestManager;

        private int m_attemptCount;

        public BasicAsyncOperation(RequestManager requestManager, Request pCubedRequest)
        {
            this.m_request = pCubedRequest;
            this.m_requestManager = requestManager;

            IsComplete = false;

            // Wait is a lazy iterator, so nothing runs until the first MoveNext; yielding this
            // object therefore runs the Wait loop.
            m_runner = Wait();
            m_request.SetCompleteCallback(OnRequestCompleted);
        }

        public bool IsSuccessful
        {
            // A missing request counts as successful once Complete has been called; otherwise both
            // the request and IsComplete must report success.
            get { return (Request == null || Request.IsSuccessful) && IsComplete; }
        }

        public Request Request
        {
            get { return m_request; }
        }

        public RequestStatus Status
        {
            get { return m_request.Status; }
        }

        public object Current
        {
            get { return m_runner.Current; }
        }

        public bool IsComplete { get; private set; }

        protected virtual void OnRequestCompleted(Request request)
        {
            Complete();
        }

        public void Complete()
        {
            IsComplete = true;
        }

        /// <summary>
        /// Sends the same request again; the operation is incomplete until that answer arrives.
        /// </summary>
        public void Resend()
        {
            IsComplete = false;
            // Unlike the retry path in RetryableWait, this send does not add to m_attemptCount.
            m_requestManager.SendRequest(m_request);
        }

        public IEnumerator Wait()
        {
            while (!IsComplete)
            {
                yield return 0;
            }
        }

        /// <summary>
        /// Loops until the request succeeds, the user declines a retry, or no request manager is
        /// set; with useDarkenator the darkenator and spinner stay up while waiting and are hidden
        /// on failure and on exit.
        /// </summary>
        public IEnumerator RetryableWait(bool useDarkenator = false)
        {
            RequestFailedPopup popup = RequestFailedPopup.Instance;

            bool retry = true;
            while (retry)
            {
                if (!popup.IsVisible())
                {
                    while (!IsComplete)
                    {
                        if (useDarkenator)
                        {
                            ManagerCollection.Get<FullScreenDarkenator>().ShowDarkenator(DarkenatorFlag.GenericServerRequest);
                            ManagerCollection.Get<FullScreenDarkenator>().ShowSpinner(DarkenatorFlag.GenericServerRequest);
                        }

                        yield return 0;
                    }
                }
                else
                {
                    // A popup that is already visible is waited on instead of starting a fresh
                    // wait; if it closes without a retry confirmation, the loop exits without
                    // resending.
                    while (popup.IsVisible() && !IsComplete)
                    {
                        yield return 0;
                    }

                    if (!popup.IsVisible() && !popup.RetryConfirmed)
                    {
                        break;
                    }
                }

                // Cleared so that success, a declined retry or a missing request manager ends the
                // loop; only a confirmed retry sets it again.
                retry = false;
                if (!IsSuccessful)
                {
                    if (useDarkenator)
                    {
                        ManagerCollection.Get<FullScreenDarkenator>().HideDarkenator(DarkenatorFlag.GenericServerRequest);
                        ManagerCollection.Get<FullScreenDarkenator>().HideSpinner(DarkenatorFlag.GenericServerRequest);
                    }

                    if (m_requestManager != null)
                    {
                        popup.Show();

                        // Example: the first two failures show the popup at once; after two
                        // confirmed retries m_attemptCount is 2, so the third failure waits 10
                        // real seconds before Init.
                        if (m_attemptCount >= MAX_ATTEMPTS)
                        {
                            yield return new WaitForSecondsRealtime(ATTEMPT_DELAY);
                            popup.Init();
                        }

                        while (popup.IsVisible() && !popup.RetryConfirmed)
                        {
                            yield return 0;
                        }

                        if (popup.RetryConfirmed)
                        {
                            retry = true;
                            IsComplete = false;

                            // Expired-session and bad-request errors reconnect first, and the
                            // coroutine waits for that before the resend.
                            if (UserMayBeLoggedOut(m_request.Status.Error))
                            {
                                yield return App.AttemptReconnect();
                            }

                            m_requestManager.SendRequest(m_request);
                            m_attemptCount++;
                        }
                    }
                    else
                    {
                        DKCLog.Warning("Tried to run AsyncOperation as retryable without a request manager");
                    }
                }
            }

            if (useDarkenator)
            {
                ManagerCollection.Get<FullScreenDarkenator>().HideDarkenator(DarkenatorFlag.GenericServerRequest);
                ManagerCollection.Get<FullScreenDarkenator>().HideSpinner(DarkenatorFlag.GenericServerRequest);
            }

            if (popup != null)
            {
                popup.Hide(true);
            }
        }

        private static bool UserMayBeLoggedOut(Error error)
        {
            bool mayBeLoggedOut = error == Error.ExpiredSession || error == Error.BadRequest;
            return mayBeLoggedOut;
        }

        public void Reset()
        {
        }

        public bool MoveNext()
        {
            return m_runner.MoveNext();
        }
    }
}
