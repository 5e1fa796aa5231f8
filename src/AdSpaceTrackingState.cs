/*
 * Tracks an ad space's visibility. On each update past the tracking interval, it starts, continues
 * or stops the space's tracking, or advances its cool-off, depending on whether the space is
 * trackable. Ad contacts are posted as JSON through AdManager's tracking send queue, and
 * sendingAttemptsAdContact keeps each one under its request id with an attempt number.
 * TrackingResponseHandle, the queue's callback, checks the response's overall error, then settles
 * each pending contact for this space's instance id by counting it, resending it, or restarting
 * the session or the ad space. OpenLandingPage records a click and opens the landing page; on web
 * players it goes through the page's JavaScript.
 */
using System;
using System.Text;
using LitJson;
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

namespace SolveTo
{

	[Obfuscation(Exclude=true)]
	internal class TrackingResponse
	{
		/// <summary>
		/// GetResponses compares adSpaceInstanceID with the space's instance id. RemoveAdContact
		/// uses adContactId to find the pending contact a response answers.
		/// </summary>
		public int adSpaceInstanceID = 0;
		public string errorMessage = "";
		public int errorCode = 0;
		public uint adContactId = 0;
	}

	internal class AdSpaceTrackingState: State
	{
		
		internal enum TrackingState
		{
			READY,
			UPDATE,
			SUCCESS,
			ERROR,
			ABORT,
			RESTART,
		}
		
		private TrackingState state = TrackingState.READY;
		/// <summary>
		/// Time of the last tracking tick. CanUpdate measures from it, so starting at 0 the first
		/// tick comes once time reaches Config.trackingInterval.
		/// </summary>
		private float currentTime = 0;
		private float lastTime = 0;
		private AdSpace adSpace = null;
		
		/// <summary>
		/// Pending ad contacts per request id, each with its attempt number, so a response can
		/// find, resend or drop them.
		/// </summary>
		internal Utils.SendingAttempt sendingAttemptsAdContact = new Utils.SendingAttempt();		
		
		internal TrackingState State
		{
			get { return state; }
			set { state = value; } 
		}
		
		internal float CurrentTime
		{
			get { return currentTime; } 
			set { currentTime = value; } 
		}
		
		internal float LastTime
		{
			get { return lastTime; } 
			set { lastTime = value; } 
		}
		
		internal AdSpace AdSpace
		{
			get { return adSpace; }
			set { adSpace = value; } 
		}
		
		internal AdSpaceTrackingState(string name) : base(name)
		{
		
		}
		
		internal override void Update(float time)
		{		
			switch (State) 
			{
				// READY only moves on to UPDATE, so tracking work begins on the following update.
				case TrackingState.READY:
					State = TrackingState.UPDATE;
					break;
				
				case TrackingState.UPDATE:
					// With a trackingInterval of 0.5 and the last tick at 10.0, time 10.4 does
					// nothing and 10.5 ticks. LastTime then keeps 10.0 and CurrentTime becomes
					// 10.5.
					if (CanUpdate(time))
					{
						LastTime = CurrentTime;
						CurrentTime = time;
		
						// If the space is trackable, tracking is started or, if already running,
						// updated. If not, a running tracking is stopped; otherwise the cool-off
						// is advanced.
						if (adSpace.IsTrackable(true))
						{
							if (!adSpace.IsTracking())
							{
								adSpace.StartTracking(currentTime);
							}
							else
							{	
								adSpace.UpdateTracking(currentTime);
							}
						}
						else
						{
							if (adSpace.IsTracking())
							{
								adSpace.StopTracking(currentTime, true);
							}
							else
							{
								adSpace.UpdateCoolOff(currentTime);
							}
						}
					}
					break;
			}
		}
		
		internal override void OnEnter(State prevState)
		{
			active = true;
		}
		
		internal override void OnLeave(State nextState)
		{
			// Leaving stops tracking and cool-off and rewinds to READY, so re-entering begins
			// again with the READY step. CurrentTime is kept.
			adSpace.StopTracking(CurrentTime, true);
			adSpace.StopCoolOff();
			State = TrackingState.READY;
			active = false;
		}
		

		/// <summary>
		/// Acts only for content whose category is exactly AD_VISIBILITY, whose format is video and
		/// which reports CanSend. The contact goes out only while the hourly and session counts are
		/// under their Config limits. With stopTracking, tracking stops even when the limits block
		/// the send.
		/// </summary>
		internal void TrySendAdContact(bool stopTracking)
		{
			if (adSpace.adContent != null && adSpace.adContent.AdSpaceCategory == AdSpaceCategory.AD_VISIBILITY)
			{
				bool canSend = false;
				if (adSpace.adContent.AdFormat.IsVideo())
				{
					canSend = adSpace.adContent.CanSend();
				}
				if (canSend)
				{
					if (AdManager.AdContactCountHour < Config.adContactHourMax && AdManager.AdContactCountSession < Config.adContactSessionMax)
					{
						adSpace.adContent.AddExposure();
						adSpace.adContact = adSpace.GenerateAdContact(adSpace.adContent.GetCurrentExposures(), AdSpaceCategory.AD_VISIBILITY);
						SendAdContact(adSpace.adContact, 1);
					}
			
					if (stopTracking)
					{
						adSpace.StopTracking(currentTime, false);
					}
				}
			}
		}
		
		internal virtual void SendAdContact(AdContact adContact, int attempt)
		{
			// The first send uses attempt 1. The contact is stored under the id the queue returns
			// so its response can find it.
			ulong requestId = AdManager.trackingSendQueue.PostAsJson(adContact.data, Config.trackingUrl, TrackingResponseHandle);
			sendingAttemptsAdContact.EnqueueRequest(requestId, adContact, attempt);
		}

		/// <summary>
		/// Returns true only when the whole response has error code 0. A nonzero code may restart
		/// the session, mark every pending contact of the request for resending, or restart the ad
		/// space when campaign limits are reached. Codes in the don't-track group, or in no group,
		/// just count as an error.
		/// </summary>
		private bool HandleGlobalTrackingResponse(Utils.SendQueue<TrackingResponse>.SendingResponse response, ulong requestId)
		{
			bool resendAll = false;
			bool hasError = false;
			if (response.errorCode != 0)
			{
				Utils.Logger.LogWarning("TrackingResponseHandle (" + adSpace.Name + "): " + response.errorMessage + " (errorcode " + response.errorCode + ")");
				
				// The checks run in this order, so a code that several ErrorHandler groups accept
				// takes the first matching branch.
				if (Utils.ErrorHandler.HandleByNewSession(response.errorCode))
				{
					AdManager.InternalRestart();
				}
				else if (Utils.ErrorHandler.HandleByResending(response.errorCode))
				{
					resendAll = true;
				}
				else if (Utils.ErrorHandler.HandleByNewContent(response.errorCode))
				{
					if ((Utils.ErrorHandler.ErrorCodes)response.errorCode == Utils.ErrorHandler.ErrorCodes.TRACK_CAMPAIGN_LIMITS_REACHED)
					{
						adSpace.Restart(null);
					}
				}
				else if (Utils.ErrorHandler.HandleByDontTrack(response.errorCode))
				{
				}
				
				hasError = true;
			}
			
			if (resendAll)
			{
				ResendAllRequests(requestId);
			}
			return !hasError;
		}

		/// <summary>
		/// Drains every pending contact of the request. An entry whose attempt already exceeds
		/// Config.maxSendingAttempts is dropped; the rest are sent again with the next attempt
		/// number. With a maximum of 3, attempt 3 is resent as 4 and attempt 4 is dropped. The loop
		/// ends when DequeueRequest returns null.
		/// </summary>
		private void ResendAllRequests(ulong requestId)
		{
			Utils.SendingAttempt.SendingData sendingData = null;
			while ((sendingData = sendingAttemptsAdContact.DequeueRequest (requestId)) != null)
			{
				if (sendingData.attempt > Config.maxSendingAttempts)
				{
					continue;
				}
				
				AdContact adContact = (AdContact)sendingData.sendData;
				SendAdContact(adContact, sendingData.attempt + 1);
			}	
		}

		/// <summary>
		/// Passes through the request's entries once, using the count taken before the loop. A
		/// non-matching entry is dequeued and enqueued again; the first match is returned and stays
		/// removed. Counting first keeps the loop from cycling over re-enqueued entries. Returns
		/// null when nothing matches.
		/// </summary>
		private Utils.SendingAttempt.SendingData RemoveAdContact(uint adContactId, ulong requestId)
		{
			Utils.SendingAttempt.SendingData sendingData = null;
			for (int length = sendingAttemptsAdContact.Count(requestId); length > 0; length--)
			{
				sendingData = sendingAttemptsAdContact.DequeueRequest(requestId);
				
				AdContact adContact = (AdContact)sendingData.sendData;
				if (adContact.data.adContactId == adContactId)
				{
					return sendingData;
				}
				sendingAttemptsAdContact.EnqueueRequest(requestId, adContact, sendingData.attempt);
			}
			return null;
		}

		private void HandleEachTrackingResponse(TrackingResponse[] trackingResponses, ulong requestId)
		{
			bool hasError = false;
			foreach (TrackingResponse trackingResponse in trackingResponses)
			{
				Utils.SendingAttempt.SendingData sendingData = RemoveAdContact(trackingResponse.adContactId, requestId);
				AdContact adContact = null;
				if (sendingData != null)
				{
					adContact = (AdContact)sendingData.sendData;
				}
				
				Utils.ErrorHandler.ErrorCodes errorCode = (Utils.ErrorHandler.ErrorCodes)trackingResponse.errorCode;
				// With Config.trackNoneContacts on, a no-content answer for a dummy contact counts
				// as success.
				if (errorCode == Utils.ErrorHandler.ErrorCodes.TRACK_ADSPACE_HAS_NO_CONTENT && Config.trackNoneContacts && adContact != null && adContact.adContent.IsDummy)
				{
					errorCode = Utils.ErrorHandler.ErrorCodes.OK;
				}
				
				if (errorCode != Utils.ErrorHandler.ErrorCodes.OK)
				{
					Utils.Logger.LogWarning("TrackingResponseHandle (" + adSpace.Name + "): " + trackingResponse.errorMessage + " (errorcode " + trackingResponse.errorCode + ")");
					
					hasError = true;
					
					// A resend needs the pending entry and an attempt within the limit; attempt 2
					// with a maximum of 3 goes out as attempt 3. Otherwise the session, content
					// and don't-track branches are tried in turn.
					if (Utils.ErrorHandler.HandleByResending(trackingResponse.errorCode) && sendingData != null && sendingData.attempt <= Config.maxSendingAttempts)
					{
						SendAdContact(adContact, sendingData.attempt + 1);
					}
					else if (Utils.ErrorHandler.HandleByNewSession(trackingResponse.errorCode))
					{
						AdManager.InternalRestart();
					}
					else if (Utils.ErrorHandler.HandleByNewContent(trackingResponse.errorCode))
					{
						if (errorCode == Utils.ErrorHandler.ErrorCodes.TRACK_CAMPAIGN_LIMITS_REACHED)
						{
							adSpace.Restart(null);
						}
						else if (errorCode == Utils.ErrorHandler.ErrorCodes.TRACK_ADSPACE_HAS_NO_CONTENT && !Config.trackNoneContacts)
						{
							adSpace.Restart(null);
						}
					}
					else if (Utils.ErrorHandler.HandleByDontTrack(trackingResponse.errorCode))
					{
					}
				}
				else
				{
					// On success the contact counters rise only when the space has no content or
					// its category has the AD_VISIBILITY bit. The session timestamp is updated
					// either way.
					if (adSpace.AdContent == null || (adSpace.adContent.AdSpaceCategory & AdSpaceCategory.AD_VISIBILITY) != 0)
					{
						if (adContact != null && adContact.adContent != null)
						{
							adContact.adContent.IncAdContact();
						}
						
						adSpace.adContactCounter ++;
						AdManager.adContactCountHour ++;
						AdManager.adContactCountSession ++;
					}
					
					AdManager.UpdateSessionTimestamp(CurrentTime);
				}
				
				if (!hasError)
				{
					// The impression URL is fetched only for a successful contact whose bits
					// include AD_VISIBILITY, and only if the space has an impression URL.
					if (adContact != null && (adContact.data.adContactBits & (int)AdSpaceCategory.AD_VISIBILITY) != 0 && (adSpace.impressionUrl != null))
					{
						DownloadManager.GetDownloadClient().Start(adSpace.impressionUrl, Download.Method.GET, null, null, null);
					}
				}
				// Reset for each entry, so one failed entry does not suppress the next one's
				// impression.
				hasError = false;
			}
		}

		/// <summary>
		/// A null response drops every pending contact of the request without resending. After a
		/// clean overall result, only entries for this space's instance id are handled. If there
		/// are none, all pending contacts of the request are resent.
		/// </summary>
		private void TrackingResponseHandle(Utils.SendQueue<TrackingResponse>.SendingResponse response, ulong requestId)
		{
			bool handleError = false;
			
			if (response == null)
			{
				sendingAttemptsAdContact.Clear(requestId);
				
			}
			else if (HandleGlobalTrackingResponse(response, requestId))
			{			
				TrackingResponse[] trackingResponses = GetResponses(response.data, adSpace.adSpaceInstanceID);
				
				if (trackingResponses.Length > 0)
				{				
					HandleEachTrackingResponse(trackingResponses, requestId);				
				}
				else
				{
					Utils.Logger.LogWarning("TrackingResponseHandle (" + adSpace.Name + "): trackingResponses == 0)");
					handleError = true;
				}
			}
			
			if (handleError)
			{
				ResendAllRequests(requestId);
			}
		}
		
		internal bool CanUpdate(float currentTime)
		{
			return (currentTime - this.currentTime >= Config.trackingInterval);
		}
		
		/// <summary>
		/// Outside cool-off, a click counts as an exposure and as a contact. The placeholders
		/// #viewtime# (rounded to two places in invariant culture, so 3.14159 becomes "3.14") and
		/// #exposures# are filled in, and an AD_CLICKS contact is built. Counters rise unless the
		/// category is AD_ACTIONS. Tracking stops and a cool-off starts. During cool-off the URL
		/// keeps its placeholders.
		/// </summary>
		internal void OpenLandingPage()
		{
			if (adSpace.CanOpenLandingPage())
			{	
				string url = adSpace.LandingPageUrl;
					
				if (!adSpace.IsCoolOff())
				{
					adSpace.adContent.AddExposure();
						
					url = url.Replace("#viewtime#", Math.Round(adSpace.adContent.GetCurrentViewTime(), 2).ToString(System.Globalization.CultureInfo.InvariantCulture));
					url = url.Replace("#exposures#", adSpace.adContent.GetCurrentExposures().ToString());
					adSpace.adContact = adSpace.GenerateAdContact(adSpace.adContent.GetCurrentExposures(), AdSpaceCategory.AD_CLICKS);
						
					if (adSpace.AdContent.AdSpaceCategory != AdSpaceCategory.AD_ACTIONS)
					{
						adSpace.adContent.IncAdContact();
						adSpace.adContactCounter ++;
						AdManager.adContactCountHour ++;
						AdManager.adContactCountSession ++;
					}
					
					adSpace.StopTracking(currentTime, false);	
				  	adSpace.StartCoolOff(currentTime, false);	
				}

                // Web players leave full screen and pass the page a JSON object with the ad's
                // details; the ad space is not restarted there. Other platforms open the URL, call
                // ClickCallback with the space's AdSpaceComponent and restart the ad space.
                switch (UnityEngine.Application.platform)
                {
                    case RuntimePlatform.OSXWebPlayer:
                    case RuntimePlatform.WindowsWebPlayer:

                        if (Screen.fullScreen)
                            Screen.fullScreen = false;

                        StringBuilder sb = new StringBuilder();
                        JsonWriter jw = new JsonWriter(sb);
                        jw.WriteObjectStart();
                        jw.WritePropertyName("adManagerName");
                        jw.Write(AdManager.adManagerComponentName);
                        jw.WritePropertyName("adSpaceGameObjectName");
                        jw.Write(Utils.Utility.GetGameObjectPath(adSpace.gameObject));
                        jw.WritePropertyName("adSpaceID");
                        jw.Write(adSpace.AdSpaceID);
                        jw.WritePropertyName("bannerID");
                        jw.Write(adSpace.AdContent.BannerID);
                        jw.WritePropertyName("landingPageUrl");
                        jw.Write(url);
                        jw.WritePropertyName("bannerUrl");
                        jw.Write(adSpace.AdContent.GetUrl);
                        jw.WritePropertyName("bannerWidth");
                        jw.Write(adSpace.AdContent.width);
                        jw.WritePropertyName("bannerHeight");
                        jw.Write(adSpace.AdContent.height);
                        jw.WritePropertyName("image");
                        // A missing image is sent as an empty base64 string.
                        jw.Write(System.Convert.ToBase64String(AdSpace.AdContent.Content != null ? AdSpace.AdContent.Content : new byte[0]));
                        jw.WritePropertyName("rawAdResponse");
                        jw.Write(adSpace.requestContentState.adContentResponse.rawAdResponse);
                        jw.WriteObjectEnd();

                        // Backslashes are doubled before quotes are escaped, so the JSON stays
                        // intact inside a single-quoted JavaScript string. In the reverse order,
                        // the backslashes added for the quotes would be doubled too.
                        UnityEngine.Application.ExternalEval("gatWebHelper.redirect('" + sb.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "');");
                        break;
                    default:
                        UnityEngine.Application.OpenURL(url);
                        if (AdManager.ClickCallback != null) AdManager.ClickCallback(adSpace.gameObject.GetComponent<AdSpaceComponent>());
                        adSpace.Restart(null);
                        break;
                }
			}
			
		}

		/// <summary>
		/// Keeps, in order, the responses whose adSpaceInstanceID equals the given id. A null array
		/// gives an empty array, never null.
		/// </summary>
		internal static TrackingResponse[] GetResponses(TrackingResponse[] responses, int adSpaceInstanceID)
		{
			List<TrackingResponse> bufferResponses = new List<TrackingResponse>();
			
			if (responses != null)
			{
				foreach (TrackingResponse response in responses)
				{
					if (adSpaceInstanceID == response.adSpaceInstanceID)
					{
						bufferResponses.Add(response);
					}
				}
			}
			
			return bufferResponses.ToArray();
		}
	}
}
