/*
 * Second step of an ad space's load. Once the content-request state has produced an
 * AdContentResponse, this state asks AdContentManager for the banner, or for dummy content when
 * the server reported none. It waits for the callback, then hands the finished content to the ad
 * space. DownloadState moves READY → DOWNLOAD_STARTED → DOWNLOAD_FINISHED → DOWNLOAD_PROCESSED →
 * SUCCESS, or to ERROR, and OnLeave resets it to READY.
 */
using UnityEngine;

namespace SolveTo
{
    internal class AdSpaceDownloadContentState : State
    {
        internal enum DownloadState
        {
            READY,
            DOWNLOAD_STARTED,
            DOWNLOAD_FINISHED,
            DOWNLOAD_PROCESSED,
            SUCCESS,
            ERROR,
            ABORT,
            RESTART,
        }

        private DownloadState state = DownloadState.READY;
        private float currentTime = 0;
        private float lastTime = 0;
        private AdSpace adSpace = null;
        private string lastUrl = "";
        /// <summary>
        /// Set by AdSpaceRequestContentState.OnLeave before this state is entered. When true,
        /// DownloadContent requests dummy content instead of the banner URL.
        /// </summary>
        internal bool currentlyNoContent = false;
        /// <summary>
        /// Taken from the previous state in OnEnter; supplies the banner id, format, size, category
        /// and cacheable flag for the content request.
        /// </summary>
        private AdContentResponse adContentResponse = null;

        internal DownloadState State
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

        internal AdSpaceDownloadContentState(string name)
            : base(name)
        {

        }

        /// <summary>
        /// READY retries the download, DOWNLOAD_FINISHED processes the content, and
        /// DOWNLOAD_PROCESSED turns into SUCCESS on the following call. DOWNLOAD_STARTED, SUCCESS,
        /// ERROR, ABORT and RESTART are left unchanged.
        /// </summary>
        internal override void Update(float time)
        {
            LastTime = CurrentTime;
            CurrentTime = time;

            switch (State)
            {
                case DownloadState.READY:
                    DownloadContent();
                    break;
                case DownloadState.DOWNLOAD_FINISHED:

                    ProcessDownload(adSpace.AdContent);
                    break;
                case DownloadState.DOWNLOAD_PROCESSED:
                    State = DownloadState.SUCCESS;
                    break;
                default:
                    break;
            }
        }
       

        internal override void OnEnter(State prevState)
        {
            active = true;
            // The response is only taken from an AdSpaceRequestContentState. Any other previous
            // state is logged, and whatever adContentResponse was stored before stays in use.
            if (prevState is AdSpaceRequestContentState)
            {
                adContentResponse = (prevState as AdSpaceRequestContentState).adContentResponse;
            }
            else Utils.Logger.LogError("Unexpected State: " + prevState.GetName() + ". Expected AdSpaceRequestState");
            // Tries at once on entry rather than waiting for the next Update.
            DownloadContent();
        }

        internal override void OnLeave(State nextState)
        {
            // Resetting to READY lets the next entry start a fresh download.
            State = DownloadState.READY;
            active = false;
        }

        private void DownloadContent()
        {
            // The guard makes repeated calls harmless once a download has started.
            if (State == DownloadState.READY)
            {
                string url = adSpace.DownloadUrl;
                TextureFormat textureFormat = TextureFormat.RGBA32;

                lastUrl = url;
                // While not logged in, State stays READY, so Update keeps calling this until login
                // succeeds.
                if (AdManager.IsLogin())
                {
                    State = DownloadState.DOWNLOAD_STARTED;

                    // For dummy content, lastUrl is replaced by the value RequestDummyAdContent
                    // returns, so AdContentCallback matches against that instead of the banner
                    // URL.
                    if (currentlyNoContent)
                        lastUrl = AdContentManager.RequestDummyAdContent((int)AdSpaceCategory.AD_VISIBILITY, adContentResponse.bannerId, (AdFormat)adContentResponse.adFormatId, adContentResponse.width, adContentResponse.height, textureFormat, new RequestCallback(adSpace, new RequestDelegate(AdContentCallback)));
                    else
                        AdContentManager.RequestAdContent(url, adContentResponse.bannerId, (AdSpaceCategory)adContentResponse.category, (AdFormat)adContentResponse.adFormatId, adContentResponse.width, adContentResponse.height, textureFormat, new RequestCallback(adSpace, new RequestDelegate(AdContentCallback)), adContentResponse.cacheable);
                }
            }
        }

        private void AdContentCallback(AdContent adContent)
        {
            // Drops replies to an earlier request. Content whose url differs from lastUrl is
            // ignored, so an older download cannot replace the current one.
            if (adContent != null && lastUrl != adContent.url)
            {
                return;
            }

            // A null content, or the content already assigned, changes nothing and leaves State at
            // DOWNLOAD_STARTED.
            if (adContent != null && adContent != adSpace.AdContent)
            {
                adContent.AddAdSpace(adSpace);
                adSpace.AdContent = adContent;

                if (adContent.State == AdContent.AdContentState.HAS_CONTENT)
                {
                    Utils.Logger.Log("DownloadState.DOWNLOAD_FINISHED:", AdManager.VerboseMode.VERBOSE_LEVEL_3);
                    // Init is reported as done before processing. Setting DOWNLOAD_FINISHED makes
                    // the next Update call ProcessDownload.
                    adSpace.CallInitDoneCallback(true);
                    State = DownloadState.DOWNLOAD_FINISHED;
                }
                else
                {
                    adSpace.CallInitDoneCallback(false);
                    State = DownloadState.ERROR;
                }
            }
        }

        private void ProcessDownload(AdContent adContent)
        {
            // While ProceedOnFinishDownload is false, nothing happens: State stays
            // DOWNLOAD_FINISHED and Update calls this again on its next run.
            if (adContent != null && adContent.State == AdContent.AdContentState.HAS_CONTENT && adSpace.ProceedOnFinishDownload)
            {

                // Dummy content skips the hand-over and the delivery request, but it still reaches
                // DOWNLOAD_PROCESSED.
                if (!adContent.IsDummy)
                {
                    if (adContent.AdFormat.IsVideo())
                    {
                        // Reuses an AudioSource already on the ad space's object, or adds one, so
                        // video sound has a source.
                        UnityEngine.AudioSource audioSource = adSpace.gameObject.GetComponent<AudioSource>();
                        if (audioSource == null)
                        {
                            audioSource = adSpace.gameObject.AddComponent<AudioSource>();
                        }

                        // The third argument is false for the asset-bundle movie texture and true
                        // for OGG. Other video types are not handed over, yet they are still
                        // marked processed.
                        if (adContent.type == AdContent.AdContentType.ASSETBUNDLE_MOVIETEXTURE)
                        {
                            adSpace.OnFinshAdContentDownload(adContent, audioSource, false);
                        }
                        else if (adContent.type == AdContent.AdContentType.OGG)
                        {
                            adSpace.OnFinshAdContentDownload(adContent, audioSource, true);
                        }
                    }
                    else if (adContent.type == AdContent.AdContentType.PNG
                        || adContent.type == AdContent.AdContentType.JPG
                        || adContent.type == AdContent.AdContentType.GIF)
                    {
                        // Image formats need no audio source, so null is passed.
                        adSpace.OnFinshAdContentDownload(adContent, null, false);
                    }

                    if (adSpace.deliveryUrl != null && adSpace.deliveryUrl != "")
                    {
                        // A GET to deliveryUrl with no callbacks; its result is not checked.
                        DownloadManager.GetDownloadClient().Start(adSpace.deliveryUrl, Download.Method.GET, null, null, null);
                    }


                }

                Utils.Logger.Log("DownloadState.DOWNLOAD_PROCESSED:", AdManager.VerboseMode.VERBOSE_LEVEL_3);
                State = DownloadState.DOWNLOAD_PROCESSED;
            }
        }
    }
}
