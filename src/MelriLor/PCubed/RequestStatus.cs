using System.Collections.Generic;

namespace MelriLor.PCubed
{
	/// <summary>
	/// Outcome of a request: the back-end error code, the HTTP status code and a description.
	/// </summary>
	public class RequestStatus
	{
		public int HttpStatusCode;
		public Error PCubedError;
		public string Description;

		private static readonly char[] s_headerSplit = { ' ' };

		public RequestStatus(Error error, string description)
		{
			PCubedError = error;
			Description = description;
		}

		/// <summary>
		/// A transport failure, e.g. no connection: the description is the transport's error text.
		/// </summary>
		public RequestStatus(string description) : this(Error.UnknownError, description) { }

		/// <summary>
		/// Reads a reply's "error" object: "code" and "message". A missing code, or one that Error
		/// does not define, gives UnknownError.
		/// </summary>
		public RequestStatus(IDictionary<string, object> errorTree)
		{
			int code;
			if (Helpers.TryGetTypedValue(errorTree, "code", out code) && System.Enum.IsDefined(typeof(Error), code))
			{
				PCubedError = (Error)code;
			}
			else
			{
				PCubedError = Error.UnknownError;
			}

			Helpers.TryGetTypedValue(errorTree, "message", out Description);
		}

		/// <summary>
		/// Expects "&lt;protocol&gt; &lt;code&gt; ...", e.g. "HTTP/1.1 404 Not Found" gives 404. A code
		/// of 400 or more with no back-end error becomes UnknownError.
		/// </summary>
		public void SetStatusFromHeader(string header)
		{
			string[] splitResponse = header.Split(s_headerSplit);

			if (splitResponse.Length > 1)
			{
				int.TryParse(splitResponse[1], out HttpStatusCode);

				if (HttpStatusCode >= 400 && PCubedError == Error.None)
				{
					PCubedError = Error.UnknownError;
				}
			}
		}

		public override string ToString()
		{
			return string.Format("[RequestStatus: HttpStatusCode={0}, PCubedError={1} {2}, Description={3}]", HttpStatusCode, (int)PCubedError, PCubedError, Description);
		}
	}
}
