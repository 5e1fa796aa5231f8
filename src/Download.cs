using System.Collections.Specialized;
using SolveTo.Http;

namespace SolveTo
{
	/// <summary>
	/// Generic template to implement download clients.
	/// </summary>
	public class Download
	{
		public enum Method
		{
			POST,
			GET
		}
		
		//how much time in seconds to wait between download retries
		private static float resendingDelay = 10.0f;

		private string url = "";
		internal string Url {
			get {
				return url;
			}
			set {
				url = value;
			}
		}
		private string filepath = null;
		internal string Filepath {
			get {
				return filepath;
			}
			set {
				filepath = value;
			}
		}
		private Method method;
		private NameValueCollection postParameterList = null;
		private NameValueCollection additionalHeaders = null;
		
		private HttpResponse httpResponse = null;
		internal HttpResponse Response {
			get {
				lock (this) {
					return httpResponse;
				}
			}
			set {
				lock (this) {
					httpResponse = value;
				}
			}
		}

		private int attempts = 0;
		internal int Attempts {
			get {
				return attempts;
			}
			set {
				attempts = value;
			}
		}

		private float lastSendTime = 0;
		
		//the current time
		private float currentTime = 0;
		
		private DownloadFinishedCallback downloadFinishedCallback = null;

		private IDownloadClient client = null;

		private bool isDone = false;
		internal bool IsDone {
			get {
				return isDone;
			}
		}
		private bool hasError = false;
		internal bool HasError {
			get {
				return hasError;
			}
		}

		/// <summary>
		/// Creates a download instance.
		/// </summary>
		/// <param name='url'>
		/// The download URL.
		/// </param>
		/// <param name='method'>
		/// The download method (POST or GET).
		/// </param>
		/// <param name='downloadFinishedCallback'>
		/// The Callback which is called after the download is complete.
		/// Should handle the received <see cref="HttpResponse"/>.
		/// </param>
		/// <param name='postParameterList'>
		/// An optional POST parameter-value list.
		/// </param>
		/// <param name='additionalHeaders'>
		/// Optional additional headers which should be send to the specified URL.
		/// </param>
		/// <param name='filepath'>
		/// An optional file path the downloaded content is written to.
		/// </param>
		internal static Download Create(string url, Method method, DownloadFinishedCallback downloadFinishedCallback,
		                                NameValueCollection postParameterList = null, NameValueCollection additionalHeaders = null, string filepath = null)
		{
			return new Download()
			{
				Url = url,
				Filepath = filepath,
				method = method,
				postParameterList = postParameterList,
				additionalHeaders = additionalHeaders,
				client = DownloadManager.GetDownloadClient(),
				downloadFinishedCallback = downloadFinishedCallback
			};
		}

		private Download()
		{
		}

		internal void Update(float time)
		{
			currentTime = time;
			if (client.IsDone)
			{
				if (client.HasError)
				{
					if (Attempts < Config.maxSendingAttempts)
					{
						if (lastSendTime + resendingDelay <= time)
						{
							//Resend
							client.Retry();
							Attempts += 1;
							lastSendTime = time;
						}
					}
					else
					{                                        
						hasError = true;
						isDone = true;
						httpResponse = client.Response;

						if (downloadFinishedCallback != null)
							downloadFinishedCallback.Invoke(this);
					}
				}
				else
				{
					isDone = true;
					httpResponse = client.Response;
					AdManager.UpdateSessionTimestamp(currentTime);

					if (downloadFinishedCallback != null)
						downloadFinishedCallback.Invoke(this);
				}
			}
		}
		
		public void Start()
		{
			Attempts = 1;
			lastSendTime = UnityEngine.Time.time;
			client.Start(url, method, postParameterList, additionalHeaders, Filepath);
			DownloadManager.AddDownload(this);
		}
	}
}
