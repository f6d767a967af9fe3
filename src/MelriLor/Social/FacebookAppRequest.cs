/*
 * Wraps a Facebook SDK app-request dialog as a FacebookRequest. The constructor stores a
 * FacebookAppRequestConfig. Begin calls the FB.AppRequest overload that matches the config's
 * behaviour, and the SDK callback passes its IResult to the base class's Complete.
 */
using MelriLor.Core;
using System;
using UnityEngine;
using Facebook.Unity;

namespace MelriLor.Social
{
    public class FacebookAppRequest : FacebookRequest
    {
        private FacebookAppRequestConfig m_config;

        public FacebookAppRequest(FacebookAppRequestConfig config, Action<FacebookRequest> onCompleteCallback = null)
        : base(RequestType.AppRequest, onCompleteCallback)
        {
            m_config = config;
        }

        public override void Begin()
        {
            base.Begin();
            // Each case forwards only the fields that the matching FacebookAppRequestConfig
            // constructor fills. For example, TypedWithTo passes To but never Filters, ExcludeIDs
            // or MaxRecipients.
            switch (m_config.AppRequestBehaviour)
            {
                case FacebookAppRequestConfig.AppRequestType.UnTyped:
                    FB.AppRequest(m_config.Message, m_config.To, m_config.Filters, m_config.ExcludeIDs, m_config.MaxRecipients, m_config.Data, m_config.FriendSelectorTitle, OnRequestFinished);
                    break;
                case FacebookAppRequestConfig.AppRequestType.TypedWithTo:
                    FB.AppRequest(m_config.Message, m_config.ActionType, m_config.ObjectId, m_config.To, m_config.Data, m_config.FriendSelectorTitle, OnRequestFinished);
                    break;
                case FacebookAppRequestConfig.AppRequestType.TypedWithFilters:
                    FB.AppRequest(m_config.Message, m_config.ActionType, m_config.ObjectId, m_config.Filters, m_config.ExcludeIDs, m_config.MaxRecipients, m_config.Data, m_config.FriendSelectorTitle, OnRequestFinished);
                    break;
            }
        }

        /// <summary>
        /// Passes the SDK result unchanged to Complete, which finishes the request in the base
        /// class.
        /// </summary>
        private void OnRequestFinished(IResult result)
        {
            Complete(result);
        }
    }
}
