using AppServer;
using System.Collections;
using UnityEngine;

namespace DKC.Online
{
    // retry:  we want to retry until one of these 3 conditions are met
    // - request successful
    // - 10 seconds have passed
    // - 3 attempts have been made
    // We also use an increasing random delay before the retries, capped at 30 seconds
    public class AutoRetryRequestHandler
    {
        const float c_retryDelayBase = 2.5f;
        const float c_retryDelayMax = 30f;
        const float c_maxRetryDuration = 10f;
        const int c_maxRetryCount = 3;

        bool m_showPopup;
        bool m_retryingConnection;
        bool m_retryingRequest;
        int m_retryCount;
        BasicAsyncOperation m_request;

        public BasicAsyncOperation Request
        {
            get { return m_request; }
        }

        public bool IsSuccessful
        {
            get { return m_request != null && m_request.IsSuccessful; }
        }

        public AutoRetryRequestHandler(BasicAsyncOperation request)
        {
            m_request = request;
            Configure();
        }

        public void Configure(bool showSpinner = true, bool blockInput = true, bool darkenate = true, bool showPopup = false, ErrorContext errorContext = null)
        {
            m_showPopup = showPopup;
        }

        /// <summary>
        /// Attempts count down from three; after a timeout's delay the same request is sent again.
        /// </summary>
        public IEnumerator Run()
        {
            float retryDelay = 0;
            m_retryCount = c_maxRetryCount;
            float giveUpTime = Time.realtimeSinceStartup + c_maxRetryDuration;

            m_retryingConnection = false;
            m_retryingRequest = true;

            while (m_retryingRequest)
            {
                // start attempt
                --m_retryCount;
                // wait for attempt to finish
                yield return m_request.Wait();

                // check if the result is a timeout
                if (!m_request.IsSuccessful && m_request.Request != null && m_request.Status.Error == Error.TimeOut)
                {
                    if (m_retryCount > 0 && giveUpTime > Time.realtimeSinceStartup)
                    {
                        // The delay is a random value between 2.5 seconds and three times the
                        // previous delay, capped at 30. The first range is (2.5, 0), and later
                        // ones grow from there, for example a previous 5 gives a range of 2.5 to
                        // 15.
                        retryDelay = Mathf.Min(c_retryDelayMax, UnityEngine.Random.Range(c_retryDelayBase, retryDelay * 3));
                        yield return new WaitForSeconds(retryDelay);
                        m_request.Resend();
                    }
                    else if (m_showPopup)
                    {
                        // The popup is only reached once the attempts or the time run out.
                        yield return HandleRetryErrorDialogAndDarkenator();
                    }
                }
                else
                {
                    // check if we failed because of no internet
                    if (!m_request.IsSuccessful && m_request.Request != null)
                    {
                        if (Application.internetReachability == NetworkReachability.NotReachable)
                        {
                            m_retryingConnection = true;
                            // Blocks until m_retryingConnection is cleared by CancelRequestRun or
                            // NoInternetRetryRequestRoutine. The continue then skips the time
                            // check below, so waiting offline does not use up the ten-second
                            // window.
                            yield return new WaitWhile(() => m_retryingConnection);
                            m_retryingRequest = m_retryingRequest && m_retryCount > 0;
                            continue;
                        }
                        else
                        {
                            yield return HandleRetryErrorDialogAndDarkenator();
                        }
                    }
                    else // the request was successful and everything is fine andmwe can go away
                    {
                        break;
                    }
                }

                // With showPopup set, the loop keeps going past the count and time limits until it
                // is cancelled or the request succeeds.
                m_retryingRequest = m_retryingRequest && ((m_retryCount > 0 && giveUpTime > Time.realtimeSinceStartup) || m_showPopup);
            }
        }

        private void CancelRequestRun()
        {
            m_retryingConnection = false;
            m_retryingRequest = false;
        }

        private void NoInternetRetryRequest()
        {
            ManagerCollection.Get<OnlineServiceManager>().StartCoroutine(NoInternetRetryRequestRoutine());
        }

        private IEnumerator NoInternetRetryRequestRoutine()
        {
            m_retryingConnection = false;
            yield break;
        }

        private IEnumerator HandleRetryErrorDialogAndDarkenator(UiServerRequestDarkenator darkenator = null)
        {
            // Suspends the run until something clears m_retryingConnection; the darkenator
            // argument is not used.
            m_retryingConnection = true;
            yield return new WaitWhile(() => m_retryingConnection);
        }
    }
}
