using System;


namespace SolveTo.Utils
{
	/// <summary>
	/// Delegate for calling back responses that come back from the server, e.g. impression/tracking/login.
	/// </summary>
	internal delegate void ResponseCallback<T> (SendQueue<T>.SendingResponse response, ulong requestId);
}
