/*
 * Describes a request's outcome: an app Error value, an HTTP status code and a description. It can
 * be built from an error, from a description alone (which gives UnknownError), from a server error
 * dictionary, or as a copy. It is later refined from the STATUS response header.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PCubed = MelriLor.PCubed;

namespace AppServer
{
	public class RequestStatus
	{
		public int HttpStatusCode;
		public Error Error;
		public string Description;

		private static readonly char[] s_headerSplit = { ' ' };

		public RequestStatus(RequestStatus status)
		{
			Error = status.Error;
			HttpStatusCode = status.HttpStatusCode;
			Description = status.Description;
		}

		public RequestStatus(Error error, string description)
		{
			Error = error;
			Description = description;
		}
		
		public RequestStatus(string description) : this(Error.UnknownError, description) {}
		
		public RequestStatus(IDictionary<string, object> dict)
		{	
			int pcubedErrorCode;
			// A missing "code" defaults to 1000, and any value that is not defined in Error
			// becomes UnknownError.
			PCubed.Helpers.TryGetTypedValue(dict, "code", 1000, out pcubedErrorCode);
			if (System.Enum.IsDefined(typeof(Error), pcubedErrorCode))
			{
				Error = (Error)pcubedErrorCode;	
			}
			else
			{
				Error = Error.UnknownError;
			}
			
			PCubed.Helpers.TryGetTypedValue(dict, "message", out Description);
		}

		public void SetStatusFromHeader(string header)
		{
			// The header is split on spaces and its second token is parsed; for example, "HTTP/1.1
			// 503 Service Unavailable" gives 503. A failed parse sets HttpStatusCode to 0, and a
			// header with a single token leaves it unchanged.
			string[] splitResponse = header.Split(s_headerSplit);

			if (splitResponse.Length > 1)
			{
				int.TryParse(splitResponse[1], out HttpStatusCode);

				if (HttpStatusCode >= 400 && Error == Error.None)
				{
					Error = Error.UnknownError;	// We weren't sent a valid error code, but we found a server error so set a generic error
				}
			}
		}

		public override string ToString()
		{
			return string.Format("[RequestStatus: HttpStatusCode={0}, ServerErrorCode={1} {2}, Description={3}]", HttpStatusCode, (int)Error, Error, Description);
		}
	}
}
