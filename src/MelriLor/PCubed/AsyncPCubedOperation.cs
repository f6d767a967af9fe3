using System.Collections;

namespace MelriLor.PCubed
{
	/// <summary>
	/// Result of a service call that a coroutine can wait on. The service completes it with the
	/// parsed data once its request has finished; Request may be null for calls that send none.
	/// </summary>
	public class AsyncPCubedOperation<T>
	{
		public AsyncPCubedOperation(Request request)
		{
			Request = request;
		}

		public Request Request { get; private set; }

		public T Data { get; private set; }

		public bool IsComplete { get; private set; }

		/// <summary>
		/// Complete, and the request (if any) succeeded.
		/// </summary>
		public bool IsSuccessful
		{
			get { return IsComplete && (Request == null || Request.IsSuccessful); }
		}

		public void Complete(T data)
		{
			Data = data;
			IsComplete = true;
		}

		/// <summary>
		/// Yields every frame until Complete is called.
		/// </summary>
		public IEnumerator Wait()
		{
			while (!IsComplete)
			{
				yield return null;
			}
		}
	}
}
