#region usings
using System;
using System.Collections.Generic;
#endregion

namespace SolveTo.Utils
{
	/// <summary>
	/// Sending attempt class.
	/// Holds a dictionary which contains the id of all sendable objects and a queue
	/// which holds all request data.
	/// </summary>
	internal class SendingAttempt
	{
		internal class SendingData
		{
			internal object sendData;
			internal int attempt;
			
			internal SendingData(object sendData, int attempt)
			{
				this.sendData = sendData;
				this.attempt = attempt;
			}
		}
		
		private Dictionary<ulong, Queue<SendingData>> requests = new Dictionary<ulong, Queue<SendingData>>();
		
		internal SendingAttempt()
		{
		}

		/// <summary>
		/// Enqueues the request.
		/// </summary>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		/// <param name='sendData'>
		/// Object data which should be send to the server.
		/// </param>
		/// <param name='attempt'>
		/// Attempt on how often the sending operation was retried.
		/// </param>
		internal void EnqueueRequest(ulong id, object sendData, int attempt)
		{	
			if(!requests.ContainsKey(id)){
				requests[id] = new Queue<SendingData>();
			}
			requests[id].Enqueue(new SendingData(sendData, attempt));
		}
		
		/// <summary>
		/// Dequeues the request.
		/// </summary>
		/// <returns>
		/// The request.
		/// </returns>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		internal SendingData DequeueRequest(ulong id)
		{
			if(requests.ContainsKey(id) && requests[id].Count > 0){
				SendingData data = requests[id].Dequeue();
				if(requests[id].Count == 0){
					requests.Remove(id);
				}
				return data;
			}
			
			//should never happen
			return null;
		}
		
		/// <summary>
		/// Count this instance.
		/// </summary>
		/// <returns>
		/// The count over all object ids.
		/// </returns>
		internal int Count()
		{
			return requests.Count;
		}
		
		/// <summary>
		/// Count the specified send data queue for the given id.
		/// </summary>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		internal int Count(ulong id)
		{
			if(requests.ContainsKey(id)){
				return requests[id].Count;
			}
			return 0;
		}

		/// <summary>
		/// Clear all owned requests.
		/// </summary>
		internal void Clear()
		{
			requests.Clear();
		}
		
		/// <summary>
		/// Clear all requests from the given object id.
		/// </summary>
		/// <param name='id'>
		/// Identifier.
		/// </param>
		internal void Clear(ulong id)
		{
			if(requests.ContainsKey(id)){
				requests.Remove(id);
			}
		}
	}
}
