/*
 * Holds the fixed arguments for one Facebook app request, along with which of three FB.AppRequest
 * call shapes they belong to. Each constructor sets AppRequestBehaviour to its own kind and fills
 * only the fields that call shape reads. The other fields stay at their defaults: null, or the
 * default OGActionType. FacebookAppRequest switches on AppRequestBehaviour to pick the matching
 * overload.
 */
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace MelriLor.Social
{
    public class FacebookAppRequestConfig
    {
        public string Message { get; private set; }
        public OGActionType ActionType { get; private set; }
        public string ObjectId { get; private set; }
        public string[] To { get; private set; }
        public List<object> Filters { get; private set; }
        public string[] ExcludeIDs { get; private set; }
        public int? MaxRecipients { get; private set; }
        public string Data { get; private set; }
        public string FriendSelectorTitle { get; private set; }
        /// <summary>
        /// This is set only by whichever constructor ran; the private setter means nothing else
        /// changes it afterwards.
        /// </summary>
        public AppRequestType AppRequestBehaviour { get; private set; }
        /// <summary>
        /// A typed request sent to listed recipients; Filters, ExcludeIDs and MaxRecipients stay
        /// null.
        /// </summary>
        public FacebookAppRequestConfig(string message, OGActionType actionType, string objectId, string[] to, string data = "", string friendSelectorTitle = "")
        {
            AppRequestBehaviour = AppRequestType.TypedWithTo;
            Message = message;
            ActionType = actionType;
            ObjectId = objectId;
            To = to;
            Data = data;
            FriendSelectorTitle = friendSelectorTitle;
        }

        /// <summary>
        /// A typed request whose friend selector is shaped by filters; To stays null. A call with
        /// only message, action type and object id resolves to this overload, because the To
        /// overload requires a to argument.
        /// </summary>
        public FacebookAppRequestConfig(string message, OGActionType actionType, string objectId, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string friendSelectorTitle = "")
        {
            AppRequestBehaviour = AppRequestType.TypedWithFilters;
            Message = message;
            ActionType = actionType;
            ObjectId = objectId;
            Filters = filters;
            ExcludeIDs = excludeIds;
            MaxRecipients = maxRecipients;
            Data = data;
            FriendSelectorTitle = friendSelectorTitle;
        }

        /// <summary>
        /// An untyped request with no action or object: ActionType keeps its default value and
        /// ObjectId stays null.
        /// </summary>
        public FacebookAppRequestConfig(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "",  string friendSelectorTitle = "")
        {
            AppRequestBehaviour = AppRequestType.UnTyped;
            Message = message;
            To = to;
            Filters = filters;
            ExcludeIDs = excludeIds;
            MaxRecipients = maxRecipients;
            Data = data;
            FriendSelectorTitle = friendSelectorTitle;
        }

        public enum AppRequestType
        {
            TypedWithTo,
            TypedWithFilters,
            UnTyped
        }
    }
}
