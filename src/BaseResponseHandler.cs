/*
 * A response handler base that passes the data of successful requests to RouteResponseData, which
 * subclasses override to dispatch named sections of the response.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MelriLor.PCubed;

public abstract class BaseResponseHandler : MonoBehaviour, AppServer.IResponseHandler
{
    public virtual void OnResponseReceived(AppServer.Request request)
    {
        if (request.IsSuccessful)
        {
            RouteResponseData(request.ResponseData);
        }
    }

    /// <summary>
    /// By default this only looks up an "example" section and does nothing with it.
    /// </summary>
    protected virtual void RouteResponseData(IDictionary<string, object> responseData)
    {
        IDictionary<string, object> data;

        if (Helpers.TryGetTypedValue(responseData, "example", out data))
        {
        }
    }
}
