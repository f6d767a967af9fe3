/*
 * Overrides response routing to check the response data for an "example" dictionary entry via
 * TryGetTypedValue.
 */
using System.Collections.Generic;
using MelriLor.PCubed;

public class ResponseHandler : BaseResponseHandler
{
    protected override void RouteResponseData(IDictionary<string, object> responseData)
    {
        IDictionary<string, object> dict;
        if (responseData.TryGetTypedValue("example", out dict))
        {
        }
    }
}
