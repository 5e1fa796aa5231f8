/*
 * First step of an ad space's load. It posts the ad space's AdContentRequest through
 * AdManager.adContentSendQueue and interprets the reply. On success it stores the banner, click,
 * delivery and impression URLs on the ad space. A no-content reply sets NO_CONTENT, which OnLeave
 * passes on as currentlyNoContent. Other errors restart the session, resend up to
 * Config.maxSendingAttempts, or report failed init. Each send gets a request id, and only the
 * reply to the latest one is acted on.
 */
namespace SolveTo
{
    internal class AdSpaceRequestContentState : State
    {
        internal enum RequestState
        {
            READY,
            REQUEST_STARTED,
            SUCCESS,
            ERROR,
            NO_CONTENT,
            ABORT,
            RESTART,
        }

        private RequestState state = RequestState.READY;
        private float currentTime = 0;
        private float lastTime = 0;
        /// <summary>
        /// Id of the most recent send. Replies carrying any other id are discarded in the callback.
        /// </summary>
        private ulong lastRequestId = 0;
        private AdSpace adSpace = null;

        /// <summary>
        /// Keeps the payload and attempt number per request id so that a failed request can be
        /// resent.
        /// </summary>
        internal Utils.SendingAttempt sendingAttemptsAdContent = new Utils.SendingAttempt();
        private AdContentRequest adContentRequest;

        /// <summary>
        /// Read by AdSpaceDownloadContentState.OnEnter. It is stored even when the reply carries an
        /// error code.
        /// </summary>
        internal AdContentResponse adContentResponse;

        internal RequestState State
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

        internal ulong LastRequestId
        {
            get { return lastRequestId; }
            set { lastRequestId = value; }
        }

        internal AdSpaceRequestContentState(string name)
            : base(name)
        {

        }

        /// <summary>
        /// Only READY triggers a send; in every other state this waits for the callback.
        /// </summary>
        internal override void Update(float time)
        {
            LastTime = CurrentTime;
            CurrentTime = time;

            if (State == RequestState.READY)
            {
                RequestContent();
            }
        }

        internal override void OnEnter(State prevState)
        {
            active = true;

            // The request data is fetched once per entry and reused by every retry from Update.
            adContentRequest = adSpace.GetAdContentRequestData();

            RequestContent();
        }

        internal override void OnLeave(State nextState)
        {
            // The hand-over must run before State is reset to READY below, or a NO_CONTENT result
            // would be lost. The exact type comparison excludes subclasses.
            if (nextState != null && nextState.GetType() == typeof(AdSpaceDownloadContentState))
            {
                AdSpaceDownloadContentState adSpaceDownloadContentState = (AdSpaceDownloadContentState)nextState;
                adSpaceDownloadContentState.currentlyNoContent = State == RequestState.NO_CONTENT;
            }

            State = RequestState.READY;
            active = false;
        }

        private void RequestContent()
        {
            if (State == RequestState.READY)
            {
                // When not logged in, State stays READY and Update retries later.
                if (AdManager.IsLogin())
                {
                    State = RequestState.REQUEST_STARTED;
                    SolveTo.Utils.Logger.Log(name + " request AdContent URL", AdManager.VerboseMode.VERBOSE_LEVEL_3);
                    // The first send counts as attempt 1.
                    SendAdContentRequest(adContentRequest, 1);
                }
            }
        }

        /// <summary>
        /// Searches a batched reply for the entry whose instanceId equals the given id and attaches
        /// the rawData element at the same index. Example: with data instance ids [3, 7] and id 7,
        /// entry 1 gets rawData[1]. Returns null for a missing response, missing data, or no match.
        /// </summary>
        internal static AdContentResponse GetResponse(Utils.SendQueue<AdContentResponse>.SendingResponse response, int adSpaceInstanceID)
        {
            if (response == null || response.data == null)
            {
                return null;
            }

            for (int i = 0; i < response.data.Length; i++)
            {
                AdContentResponse item = response.data[i];

                if (adSpaceInstanceID == item.instanceId)
                {
                    item.rawAdResponse = response.rawData[i];
                    return item;
                }
            }
            return null;
        }

        private void AdContentUrlRequestCallback(Utils.SendQueue<AdContentResponse>.SendingResponse response, ulong requestId)
        {
            // A reply to an older request, or one arriving after OnLeave, only clears its attempt
            // record; State is not touched.
            if (requestId != LastRequestId || !active)
            {
                sendingAttemptsAdContent.Clear(requestId);
                return;
            }
            // Stays true on the error paths, where the outcome is resend or failure. Success and
            // no-content clear it, which leads to the session timestamp update at the end.
            bool adCouldBeReceived = true;

            // Defaults to ERROR; only success, no-content or a resend change it.
            State = RequestState.ERROR;
            // Removes the attempt record for this id. If it comes back null, no resend is
            // possible.
            Utils.SendingAttempt.SendingData sendingData = sendingAttemptsAdContent.DequeueRequest(requestId);
            bool resendOnError = false;

            if (response != null && response.errorCode == 0)
            {
                AdContentResponse adContentResponse = GetResponse(response, adSpace.adSpaceInstanceID);

                if (adContentResponse != null)
                {
                    this.adContentResponse = adContentResponse;
                    if (adContentResponse.errorCode != 0)
                    {
                        Utils.Logger.LogWarning("AdContentUrlRequestCallback (" + name + "): " + (adContentResponse.errorMessage + " (errorcode " + adContentResponse.errorCode + ")"));

                        // Both codes count as no content. The request still goes on to the
                        // download state, which then fetches dummy content.
                        if ((Utils.ErrorHandler.ErrorCodes)adContentResponse.errorCode == Utils.ErrorHandler.ErrorCodes.REQUEST_CURRENTLY_NO_CONTENT
                            || (Utils.ErrorHandler.ErrorCodes)adContentResponse.errorCode == Utils.ErrorHandler.ErrorCodes.BRANDING_ADSPACE_NOT_ALLOWED)
                        {
                            adSpace.ForceTracking = Config.trackNoneContacts;
                            adCouldBeReceived = false;
                            State = RequestState.NO_CONTENT;
                        }
                        else if (Utils.ErrorHandler.HandleByNewSession(adContentResponse.errorCode))
                        {
                            // The session is restarted without a resend, so the ad space also gets
                            // a failed init callback below.
                            AdManager.InternalRestart();
                        }
                        else
                        {
                            // Example: with maxSendingAttempts 3, failures on attempts 1 and 2 are
                            // resent, and a failure on attempt 3 gives up.
                            resendOnError = sendingData != null && (sendingData.attempt < Config.maxSendingAttempts);
                        }
                    }
                    else
                    {
                        State = RequestState.SUCCESS;
                        adCouldBeReceived = false;
                        adSpace.DownloadUrl = adContentResponse.bannerUrl;
                        adSpace.LandingPageUrl = adContentResponse.clickUrl;
                        adSpace.deliveryUrl = adContentResponse.deliveryUrl;
                        adSpace.impressionUrl = adContentResponse.impressionUrl;
                    }
                }
                else
                {
                    // Reached when the batch has no entry for this ad space instance.
                    SolveTo.Utils.Logger.LogWarning("AdContentUrlRequestCallback: " + (response.errorMessage + " (errorcode " + response.errorCode + ")"));
                    resendOnError = sendingData != null && (sendingData.attempt < Config.maxSendingAttempts);
                }
            }
            else
            {
                if (response != null)
                {
                    SolveTo.Utils.Logger.LogWarning("AdContentUrlRequestCallback: " + (response.errorMessage + " (errorcode " + response.errorCode + ")"));
                }

                if (response != null && Utils.ErrorHandler.HandleByNewSession(response.errorCode))
                {
                    AdManager.InternalRestart();
                }
                else
                {
                    resendOnError = sendingData != null && (sendingData.attempt < Config.maxSendingAttempts);
                }
            }
            if (adCouldBeReceived)
            {
                if (resendOnError)
                {
                    // The stored payload is resent with the next attempt number, and State returns
                    // to REQUEST_STARTED so Update does not send a second copy.
                    State = RequestState.REQUEST_STARTED;
                    AdContentRequest adContentPost = (AdContentRequest)sendingData.sendData;
                    SendAdContentRequest(adContentPost, sendingData.attempt + 1);
                }
                else
                {
                    // Giving up leaves State at ERROR.
                    adSpace.CallInitDoneCallback(false);
                    return;
                }
            }
            else
            {
                // Only success and no-content refresh the session timestamp.
                AdManager.UpdateSessionTimestamp(CurrentTime);
            }
        }

        internal void SendAdContentRequest(AdContentRequest adContentPost, int attempt)
        {
            // The new id replaces LastRequestId, so any later reply to an earlier send is ignored.
            // The attempt is then recorded under that id for DequeueRequest.
            LastRequestId = AdManager.adContentSendQueue.PostAsJson(adContentPost, Config.contentRequestUrl, AdContentUrlRequestCallback);
            sendingAttemptsAdContent.EnqueueRequest(LastRequestId, adContentPost, attempt);
        }
    }
}
