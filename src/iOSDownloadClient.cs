/*
 * Runs HTTP requests through a native download client on iOS and adapts the results to the shared
 * IDownloadClient shape. The constructor creates a native handle that every call passes back.
 * Start sends the headers, parameters and request, and the caller polls IsDone and HasError.
 * Response then copies the status, headers and body into managed objects once. Retry repeats the
 * stored request on the same handle, and the finalizer destroys the handle.
 */
using System;
using System.Net;
using System.Collections.Specialized;

using SolveTo.Http;
using UnityEngine;

using LitJson;
using System.Runtime.InteropServices;

namespace SolveTo {
	class iOSDownloadClient : IDownloadClient {
		
		
		/// <summary>
		/// Opaque native handle; zero means creation failed, which makes IsDone false and HasError
		/// true.
		/// </summary>
		protected System.IntPtr client = System.IntPtr.Zero;

		/// <summary>
		/// Built on the first successful read of Response and returned unchanged after that.
		/// </summary>
		protected HttpResponse response = null;
		protected string requestUrl;
		/// <summary>
		/// When set, the body goes to this file and Response leaves Entity.Content unset.
		/// </summary>
		protected string filepath;
		protected Download.Method requestMethod;

		public override HttpResponse Response {
			get {
				// Returns null while the request is still running or after an error, so callers
				// must check IsDone first.
				if (!IsDone || HasError)
					return null;
				
				if (response == null) {
					response = new HttpResponse();
					response.RequestUri = new System.Uri(GATDownloadClientWrapper_DownloadGetResponseUrl(client));
					response.ResponseCode = GATDownloadClientWrapper_DownloadGetResponseStatusCode(client);
					
					// Headers are read by index. The native side hands back string pointers, and
					// Marshal.PtrToStringAuto converts them to managed strings.
					int numHeaders = GATDownloadClientWrapper_DownloadGetNumResponseHeader(client);
					WebHeaderCollection headerCollection = new WebHeaderCollection();
					for(int i=0;i<numHeaders;i++) {
						IntPtr headerName;
						IntPtr headerValue;
						GATDownloadClientWrapper_DownloadGetResponseHeader(client, i, out headerName, out headerValue);
						headerCollection.Add(Marshal.PtrToStringAuto(headerName), Marshal.PtrToStringAuto(headerValue));
					}
					response.Headers = headerCollection;
					
					response.Entity = new HttpEntity();
					IntPtr dataPtr;
					// The native call returns the body length and writes a pointer to the body
					// bytes into dataPtr.
					response.Entity.ContentLength = GATDownloadClientWrapper_DownloadGetResponseBody(client, out dataPtr);
					response.Entity.ContentEncoding = response.Headers["Content-Encoding"];
					response.Entity.ContentType = response.Headers["Content-Type"];
					
					// Only in-memory downloads are copied, and a zero length leaves Content null.
					if (response.Entity.ContentLength > 0 && filepath == null) {
						byte[] bytes = new byte[response.Entity.ContentLength];
						Marshal.Copy(dataPtr, bytes, 0, (int)response.Entity.ContentLength);
						response.Entity.Content = bytes;
					}
				}
				
				return response;
			}
		}

		public override bool IsDone {
			get {
				return (client != System.IntPtr.Zero) && GATDownloadClientWrapper_DownloadIsDone(client);
			}
			protected set { }
		}

		public override bool HasError {
			get {
				// Any non-empty native error string counts as a failure.
				return (client == System.IntPtr.Zero) || GATDownloadClientWrapper_DownloadGetError(client) != "";
			}
			protected set { }
		}

		public iOSDownloadClient (bool isAlternative) {
			client = GATDownloadClientWrapper_CreateDownloadClient();
		}
		
		/// <summary>
		/// Runs when the garbage collector finalizes the object and releases the native client.
		/// </summary>
		~iOSDownloadClient() {
			GATDownloadClientWrapper_DestroyDownloadClient(client);
		}

		/// <summary>
		/// The URL, method and filepath are kept so that Retry can resend the same request. Headers
		/// and parameters are passed one pair at a time before the download starts.
		/// </summary>
		public override void Start(string url, Download.Method method, NameValueCollection parameters, NameValueCollection headers, string filepath) {
			requestUrl = url;
			this.filepath = filepath;
			requestMethod = method;
			
			if (headers != null && headers.Count > 0) {
				foreach(string name in headers) {
					GATDownloadClientWrapper_DownloadAddRequestHeader(client, name, headers[name]);
				}
			}
			if (parameters != null && parameters.Count > 0) {
				foreach(string name in parameters) {
					GATDownloadClientWrapper_DownloadAddRequestParameter(client, name, parameters[name]);
				}
			}

			// The method enum is sent as its name string, produced by concatenating it with an
			// empty string.
			GATDownloadClientWrapper_StartDownload(client, url, method + "", this.filepath);
		}

		/// <summary>
		/// Resends using the stored URL, method and filepath; does nothing when there is no native
		/// handle.
		/// </summary>
		public override void Retry() {
			if (client != System.IntPtr.Zero) {
				GATDownloadClientWrapper_StartDownload(client, requestUrl, requestMethod + "", filepath);
			}
		}

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_CreateDownloadClient")]
		private static extern System.IntPtr GATDownloadClientWrapper_CreateDownloadClient();

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DestroyDownloadClient")]
		private static extern void GATDownloadClientWrapper_DestroyDownloadClient(System.IntPtr client);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_StartDownload")]
		private static extern void GATDownloadClientWrapper_StartDownload(System.IntPtr client, string url, string method, string filepath);
		
		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadAddRequestHeader")]
		private static extern void GATDownloadClientWrapper_DownloadAddRequestHeader(System.IntPtr client, string headerName, string headerValue);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadAddRequestParameter")]
		private static extern void GATDownloadClientWrapper_DownloadAddRequestParameter(System.IntPtr client, string parameterName, string parameterValue);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadGetResponseStatusCode")]
		private static extern int GATDownloadClientWrapper_DownloadGetResponseStatusCode(System.IntPtr client);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadGetNumResponseHeader")]
		private static extern int GATDownloadClientWrapper_DownloadGetNumResponseHeader(System.IntPtr client);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadGetResponseHeader")]
		private static extern void GATDownloadClientWrapper_DownloadGetResponseHeader(System.IntPtr client, int headerIndex, out System.IntPtr headerName, out System.IntPtr headerValue);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadGetResponseUrl")]
		private static extern string GATDownloadClientWrapper_DownloadGetResponseUrl(System.IntPtr client);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadIsDone")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool GATDownloadClientWrapper_DownloadIsDone(System.IntPtr client);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadGetError")]
		private static extern string GATDownloadClientWrapper_DownloadGetError(System.IntPtr client);

		[DllImport("__Internal", EntryPoint="GATDownloadClientWrapper_DownloadGetResponseBody")]
		private static extern uint GATDownloadClientWrapper_DownloadGetResponseBody(System.IntPtr client, out System.IntPtr dataPtr);
	}
}
