using System;
using Facebook.Unity;

namespace MelriLor.Social
{
    /// <summary>
    /// One request to Facebook. A subclass makes the SDK call in Begin and hands the SDK's result
    /// to Complete, which passes the finished request to the callback given at construction.
    /// </summary>
    public abstract class FacebookRequest
    {
        public enum RequestType
        {
            AppRequest
        }

        private readonly Action<FacebookRequest> m_onCompleteCallback;

        protected FacebookRequest(RequestType type, Action<FacebookRequest> onCompleteCallback)
        {
            Type = type;
            m_onCompleteCallback = onCompleteCallback;
        }

        public RequestType Type { get; private set; }

        /// <summary>
        /// The SDK's answer; null until the request completes.
        /// </summary>
        public IResult Result { get; private set; }

        /// <summary>
        /// Clears the answer of an earlier run.
        /// </summary>
        public virtual void Begin()
        {
            Result = null;
        }

        protected void Complete(IResult result)
        {
            Result = result;

            if (m_onCompleteCallback != null)
            {
                m_onCompleteCallback(this);
            }
        }
    }
}
