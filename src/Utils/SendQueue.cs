/*
 * Batches JSON payloads per URL and posts each batch at most once per update interval, then hands
 * the parsed reply to the callbacks registered for that batch. PostAsJson queues a payload and a
 * callback and returns the batch's request id. Update, driven by the caller's clock, sends the
 * pending batches and records each post in activeDownloads. HttpPostCallback then calls the merged
 * callback with that id.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using LitJson;
using SolveTo.Http;
using System.Reflection;


namespace SolveTo.Utils
{
	public class SendQueue<T>
	{
		/// <summary>
		/// Pending batch and current request id per URL; entries stay after a flush and are reused
		/// for the next batch.
		/// </summary>
		Dictionary<String, PostData> postDataDictionary = new Dictionary<String, PostData>();
		/// <summary>
		/// Distinct callbacks waiting on the next batch for each URL.
		/// </summary>
		Dictionary<String, List<ResponseCallback<T>>> callbackDictionary = new Dictionary<String, List<ResponseCallback<T>>>();
		Dictionary<Download,DownloadData> activeDownloads = new Dictionary<Download,DownloadData>();
		
		ulong requestIdCount = 0;
		
		float updateInterval = 10f;
		float lastUpdateTime = 0f;
		
		internal SendQueue(float updateInterval){
			this.updateInterval = updateInterval;
		}
		
		ResponseCallback<T>[] GetCallbacks(String url, bool clear){
			if(callbackDictionary.ContainsKey(url)){
				List<ResponseCallback<T>> callbacks = callbackDictionary[url];
				
				if(clear)
					callbackDictionary.Remove(url);
				
				return callbacks.ToArray();
			}
			else
				return null;
		}
		
		/// <summary>
		/// Every payload added to a URL before the next flush shares one id: with the counter at 0,
		/// two posts to A both return 0 and the counter becomes 1; after Update sends A, the next
		/// post to A gets 1.
		/// </summary>
		internal ulong PostAsJson(object postData, String url, ResponseCallback<T> callback){
			if(!postDataDictionary.ContainsKey(url))
				postDataDictionary[url] = new PostData(new JsonData(new ArrayList()), requestIdCount, true);

			postDataDictionary[url].jsonData.data.Add(postData);
			
			if(!callbackDictionary.ContainsKey(url))
				callbackDictionary[url] = new List<ResponseCallback<T>>();
			if(!callbackDictionary[url].Contains(callback))
				callbackDictionary[url].Add(callback);
			
			//bool var make sure that response number matches id
			if(postDataDictionary[url].increment){
				postDataDictionary[url].increment = false;
				postDataDictionary[url].requestId = requestIdCount++;
			}
			
			return this.postDataDictionary[url].requestId;
		}
		
		internal void Update(float currentTime){
			if(CanUpdate(currentTime)){
				lastUpdateTime = currentTime;
				
				// Only URLs with queued payloads are sent; the body is {"data":[...]} from the
				// JsonData wrapper, posted as a form field beside the session id.
				foreach(KeyValuePair<String,PostData> pair in postDataDictionary){
					if(pair.Value.jsonData.data.Count>0){
						//posting function
						String jsonString = JsonMapper.ToJson(pair.Value.jsonData);
						
						NameValueCollection postParams = new NameValueCollection();
						postParams["jaltedex_GCID"] = AdManager.GetSessionId();
						postParams["jsonData"] = jsonString;
						
						// Callbacks are removed here, so callers posting after this flush register
						// again for the following batch; the ones taken become a single multicast
						// delegate.
						ResponseCallback<T>[] callbacks = GetCallbacks(pair.Key,true);
						ResponseCallback<T> callback = (ResponseCallback<T>)Delegate.Combine(callbacks);
					    
						Download download = Download.Create(pair.Key,Download.Method.POST,new DownloadFinishedCallback(HttpPostCallback),postParams,null,null);
						
						download.Start();
						this.activeDownloads[download] = new DownloadData(pair.Value.requestId,callback);							

						// Clearing the batch and setting increment makes the next PostAsJson for
						// this URL draw a fresh id.
						pair.Value.jsonData.data.Clear();
						pair.Value.increment = true;
					}
				}
			}
		}
		/// <summary>
		/// With an interval of 10 and the last flush at 0, a time of 9.5 waits and 10 flushes; the
		/// first flush needs a currentTime of at least the interval.
		/// </summary>
		bool CanUpdate(float currentTime){
			return (currentTime-lastUpdateTime)>=updateInterval;
		}
		
		
		void HttpPostCallback(Download download){
			HttpResponse response = download.Response;
			
			//only when there is no error and the response exists and the status is 200
			if(!download.HasError && response!=null && response.ResponseCode==200){
				String responseStr = "";
				SendingResponse receivedResponse = null; 
				
				try{
					responseStr = EntityUtils.ToString(response.Entity);
					
					// The reply is read twice: once into SendingResponse while ignoring unknown
					// fields, then raw, so each element of its data array is kept as its own JSON
					// string in rawData.
					receivedResponse = JsonMapper.ToObject<SendingResponse>(new JsonReader(responseStr) { SkipNonMembers = true });
					LitJson.JsonData rawData = JsonMapper.ToObject(responseStr);
					rawData = rawData["data"];
					receivedResponse.rawData = new String[rawData.Count];
			        for (int i = 0; i < rawData.Count; i++){
						receivedResponse.rawData[i] = rawData[i].ToJson();
					}
					
					DownloadData data = this.activeDownloads[download];
					if(data!=null){
						data.callback(receivedResponse,data.requestId);
					}
					this.activeDownloads.Remove(download);
				}catch(Exception e){
					//http response was not understood by the message
					Logger.LogError(e.Message+"\nResponse: "+responseStr);
					// The entry is dropped either way, and the callback gets null only if parsing
					// did not finish building rawData.
					DownloadData data;
					if(this.activeDownloads.TryGetValue(download, out data)){
						this.activeDownloads.Remove(download);
						if(data!=null && (receivedResponse==null || receivedResponse.rawData==null))
							data.callback(null,data.requestId);
					}
				}
			}else{
				DownloadData data = this.activeDownloads[download];
				
				SendingResponse errorResponse = null;
				
				// A missing response yields a synthetic error with code 999; any other failed or
				// non-200 reply reaches the callback as null.
				if(response==null){
					errorResponse = new SendingResponse();
					errorResponse.errorCode = 999;//999 -> network error
					errorResponse.errorMessage = "999 network error (no response).";
				}
				
				if(data!=null){
					data.callback(errorResponse,data.requestId);
				}
				this.activeDownloads.Remove(download);
			}
		}
		
		[Obfuscation(Exclude=true)]
		class JsonData{
			public JsonData(ArrayList data){
				this.data = data;
			}
			public ArrayList data;
		}
		
		[Obfuscation(Exclude=true)]
		class PostData{
			public PostData(JsonData jsonData, ulong requestId, bool increment){
				this.jsonData = jsonData;
				this.requestId = requestId;
				this.increment = increment;
			}
			public JsonData jsonData;
			public ulong requestId;
			public bool increment;//increment the requestId because one was ended for this URL
		}
		
		[Obfuscation(Exclude=true)]
		internal class SendingResponse {
			public SendingResponse(){}
			public String[] rawData;
			public String errorMessage = "";
			public int errorCode = -1;
			public T[] data = null;
		}
		
		private class DownloadData{
			public DownloadData(ulong requestId, ResponseCallback<T> callback){
				this.requestId = requestId;
				this.callback = callback;
			}
			public ulong requestId;
			public ResponseCallback<T> callback;
		}
	}
}
