/*
 * Runs each ad space through its lifecycle. IAdSpace holds the shared settings and the abstract
 * Unity-style hooks, and AdSpace drives each instance through IDLE, AWAKE, START and UPDATE, one
 * step per call to Update(time). Once in UPDATE, control passes to a state machine that moves from
 * content request to download to tracking. The constructor registers the instance with AdManager
 * and OnDestroy unregisters it and detaches its AdContent. While tracking, view time, exposures
 * and cool-off periods are kept per space and mirrored into the shared AdContent, and ad contacts
 * are built from them.
 */
using System;
using System.Collections.Generic;

using SolveTo.Utils;

using UnityEngine;

namespace SolveTo {
    /// <summary>
    /// Ad space interface.
    /// </summary>
    public abstract class IAdSpace {
        internal string name = "";
        internal int adSpaceID = 0;
        internal int adSpaceInstanceID = 0;
        internal bool debugging = true;
        
        /// <summary>Ad space type.</summary>
        public enum AdSpaceType {
            /// <summary>
            /// NONE is the default until a subclass assigns adSpaceType; OnEnable treats GUITEXTURE
            /// differently from every other type.
            /// </summary>
            NONE = 0,
            GAME = 1, 
            GUITEXTURE = 2,
            TEXTURE2D = 3
        }
        
        /// <summary>
        /// Only readable through Type, so a subclass sets the field directly.
        /// </summary>
        internal AdSpaceType adSpaceType = AdSpaceType.NONE;
        /// <summary>
        /// When true, the first Update leaves IDLE without any call to Initialize.
        /// </summary>
        internal bool autoInit = true; 
        /// <summary>
        /// Checked by both Reset and OnDestroy before the content is handed to
        /// AdContentManager.Remove.
        /// </summary>
        internal bool removeAdContentOnDestroy = true; 
        /// <summary>
        /// Cleared after it is invoked by CallInitDoneCallback, so each callback assigned here
        /// fires at most once.
        /// </summary>
        internal InitDoneCallback initDoneCallback = null;
        internal bool proceedOnFinishDownload = true;
        internal int adContactCounter = 0;
        /// <summary>
        /// Together with adUpdateInterval, this makes UpdateTracking restart the space each time
        /// the accumulated view time crosses a multiple of the interval; an interval of 0 or less
        /// turns this off.
        /// </summary>
        internal bool updateAd = true;
        internal float adUpdateInterval = 0f;
        internal bool unregister = false;

        /// <summary>Name of ad space.</summary>
        /// <value>Name.</value>
        public virtual string Name {
            get { return name; }
            set { name = value; }
        }
        
        /// <summary>Ad space identifier.</summary>
        /// <value>ID.</value>
        public virtual int AdSpaceID {
            get { return adSpaceID; }
            set { adSpaceID = value; }
        }
        
        /// <summary>Ad space instance identifier.</summary>
        /// <value>ID.</value>
        public virtual int AdSpaceInstanceID {
            get { return adSpaceInstanceID; }
            set { adSpaceInstanceID = value; }
        }
        
        /// <summary>Flag for debugging status.</summary>
        /// <value><c>true</c> if debugging; otherwise, <c>false</c>.</value>
        public virtual bool Debugging {
            get { return debugging; }
            set { debugging = value; }
        }
        
        /// <summary>Ad space type.</summary>
        /// <value>Type.</value>
        public virtual AdSpaceType Type {
            get { return adSpaceType; }
        }
        
        /// <summary>Flag for Initialize processing.</summary>
        /// <value><c>true</c> if auto init; otherwise, <c>false</c>.</value>
        public virtual bool AutoInit {
            get { return autoInit; }
            set { autoInit = value; }
        }

        /// <summary>Flag for update ad processing.</summary>
        /// <value><c>true</c> if update ad; otherwise, <c>false</c>.</value>
        public virtual bool UpdateAd {
            get { return updateAd; }
            set { updateAd = value; }
        }

        /// <summary>Interval for updating ad.</summary>
        /// <value>Amount of seconds.</value>
        public virtual float AdUpdateInterval {
            get { return adUpdateInterval; }
            set { adUpdateInterval = value; }
        }
        
        /// <summary>Callback on done initializing.</summary>
        /// <value>Method.</value>
        public virtual InitDoneCallback InitDoneCallback {
            get { return initDoneCallback; }
            set { initDoneCallback = value; }
        }
        
        /// <summary>Flag for proceed on finish download.</summary>
        /// <value><c>true</c> if proceed on finish download; otherwise, <c>false</c>.</value>
        public virtual bool ProceedOnFinishDownload {
            get { return proceedOnFinishDownload; }
            set { proceedOnFinishDownload = value; }
        }
        
        /// <summary>Counter for sent ad contacts.</summary>
        /// <value>Amount.</value>
        public virtual int AdContactCounter {
            get { return adContactCounter; }
            // Only code inside the assembly can change the counter.
            internal set { adContactCounter = value; }
        }
        
        /// <summary>Flag to unregister ad space instance on out-of-range device.</summary>
        /// <value><c>true</c> if unregister; otherwise, <c>false</c>.</value>
        public virtual bool Unregister {
            get { return unregister; }
            set { unregister = value; }
        }
        
        /// <summary>Method for rendering object.</summary>
        public abstract void OnRenderObject();
        
        /// <summary>Method for destroying object.</summary>
        public abstract void OnDestroy();
        
        /// <summary>Method for object becomes visible.</summary>
        public abstract void OnBecameVisible();
        
        /// <summary>Method for object becomes invisible.</summary>
        public abstract void OnBecameInvisible();
        
        /// <summary>Method for enable processing.</summary>
        public abstract void OnEnable();
        
        /// <summary>Method for disable processing.</summary>
        public abstract void OnDisable();
        
        /// <summary>Method for GUI processing.</summary>
        public abstract void OnGUI();
        
        /// <summary>Method for checking if ad content is received.</summary>
        /// <returns><c>true</c>, if ad content, <c>false</c> otherwise.</returns>
        public abstract bool HasAdContent();
        
        /// <summary>Method for initializing ad space.</summary>
        public abstract void Initialize(InitDoneCallback initDoneCallback = null);
        
        /// <summary>Method for restarting ad space.</summary>
        public abstract void Restart(InitDoneCallback initDoneCallback = null);
        
        /// <summary>Method for updating ad space.</summary>
        public abstract void Update(float time);
    }
    
    /// <summary>
    /// Ad space class.
    /// </summary>
    public abstract class AdSpace : IAdSpace {
        /// <summary>
        /// These start as null and Reset returns them to null, whereas the download and landing
        /// page URLs reset to the empty string.
        /// </summary>
        internal string deliveryUrl;
        internal string impressionUrl;
        
        internal string downloadUrl = "";
        /// <summary>
        /// An empty string means there is no landing page; CanOpenLandingPage compares against it.
        /// </summary>
        internal string landingPageUrl = "";

        /// <summary>Flag for removing ad content on destroy.</summary>
        /// <value><c>true</c> if remove; otherwise, <c>false</c>.</value>
        public bool RemoveAdContentOnDestroy {
            get { return removeAdContentOnDestroy; }
            set { removeAdContentOnDestroy = value; }
        }
        
        /// <summary>Ad download URL (usually null if Ad Tag is used).</summary>
        /// <value>URL.</value>
        internal string DownloadUrl {
            get { return downloadUrl; }
            set { downloadUrl = value; }
        }
        
        /// <summary>Ad landing page URL.</summary>
        /// <value>URL.</value>
        internal string LandingPageUrl {
            get { return landingPageUrl; }
            set { landingPageUrl = value; }
        }
        
        /// <summary>
        /// May be null, because the constructor accepts it as optional.
        /// </summary>
        internal GameObject gameObject = null;
        /// <summary>
        /// A non-null value marks a pending contact for the current view; StartCoolOff clears it
        /// and StopTracking checks it to choose between cool-off and exposure counting.
        /// </summary>
        internal AdContact adContact = null;
        
        /// <summary>
        /// A value of 0 is the marker for "not tracking", and IsTracking tests against it.
        /// </summary>
        internal float startTrackingTime = 0;
        /// <summary>
        /// A value of 0 is the marker for "not in cool-off", and IsCoolOff and UpdateCoolOff test
        /// against it.
        /// </summary>
        internal float startCoolOffTime = 0;
        internal int exposures = 0;
        internal float totalViewTime = 0;
        /// <summary>
        /// View time of the current run. StopTracking resets it when no contact exists, and
        /// GenerateAdContact resets it too.
        /// </summary>
        internal float currentViewTime = 0;
        internal float deltaViewTime = 0;
        internal float currentScreenSizePercentage = 0;
        internal float currentArea = 0;
        internal bool visible = false;
        
        internal AdContent adContent = null;
        
        /// <summary>Ad content container.</summary>
        /// <value>Container.</value>
        internal AdContent AdContent {
            get { return adContent; }
            set { adContent = value; }
        }
        
        /// <summary>
        /// When set, a NO_CONTENT result from the request state still advances to the download
        /// state.
        /// </summary>
        internal bool forceTracking = false;
        
        internal bool ForceTracking {
            set { forceTracking = value; }
            get { return forceTracking; }
        }
        
        /// <summary>
        /// The constructor binds each of the three states to this ad space. Update compares the
        /// machine's current state to these by reference.
        /// </summary>
        internal StateMachine stateMachine = new StateMachine();
        internal AdSpaceRequestContentState requestContentState = new AdSpaceRequestContentState("AdSpaceRequestContentState");
        internal AdSpaceDownloadContentState downloadContentState = new AdSpaceDownloadContentState("AdSpaceDownloadContentState");
        internal AdSpaceTrackingState trackingState = new AdSpaceTrackingState("AdSpaceTrackingState");
        
        /// <summary>
        /// This outer lifecycle is separate from the inner request, download and tracking states in
        /// stateMachine.
        /// </summary>
        internal enum AdSpaceState {
            IDLE = 0,
            AWAKE = 1,
            START = 2,
            UPDATE = 3,
            RESTART = 4
        }

        internal AdSpaceState state = AdSpaceState.IDLE;
        internal AdSpaceState State {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Starts one cool-off period before time zero, so a difference measured from it already
        /// equals Config.coolOffPeriod at time 0.
        /// </summary>
        internal float lastLandingPageTime = -Config.coolOffPeriod;
        
        /// <summary>
        /// Refreshed on every Update; Reset uses it as the time at which tracking stops.
        /// </summary>
        internal float currentTime = 0;
        
        /// <summary>
        /// Set by Initialize and consumed by the next Update while in IDLE.
        /// </summary>
        internal bool initializeManually = false;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AdSpace"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="adSpaceID">Ad space identifier.</param>
        /// <param name="gameObject">Optional game object.</param>
        /// <param name="debugging">Flag for debugging status.</param>
        /// <param name="initialize">Flag for Initialize processing.</param>
        /// <param name="updateAd">Flag for update ad processing.</param>
        public AdSpace(string name, int adSpaceID, GameObject gameObject, bool debugging, bool initialize, bool updateAd) {
            // Any exception, including one from AdManager.Register, is logged and the instance is
            // unregistered; the constructor does not rethrow, so the caller still receives the
            // object.
            try {
                this.name = name;
                this.adSpaceID = adSpaceID;
                this.gameObject = gameObject;
                this.debugging = debugging;
                this.autoInit = initialize;
            
                requestContentState.AdSpace = this;
                downloadContentState.AdSpace = this;
                trackingState.AdSpace = this;

                this.updateAd = updateAd;

                // Registration comes last, so the states are already bound to this instance.
                AdManager.Register(this);
            } catch (Exception e) {
                AdManager.UnRegister(this);
                Logger.LogError("Constructor error (" + this.name + "): " + e.Message);
            }
        }
        
        /// <summary>
        /// Creates the line material once, stored in a static field shared by all instances, then
        /// sets START so that the next Update runs Start.
        /// </summary>
        internal virtual void Awake() {
            if (debugMaterial == null) {
                debugMaterial = new Material("Shader \"Lines/Colored Blended\" {SubShader { Pass { " + 
                        "    Blend SrcAlpha OneMinusSrcAlpha " +
                        "    ZWrite Off Cull Off Fog { Mode Off } " +
                        "    BindChannels { " +
                        "     Bind \"vertex\", vertex Bind \"color\", color }} } }");
                
                // HideAndDontSave keeps the material and its shader out of the hierarchy and out
                // of saved scenes, and stops them being unloaded as unused assets.
                debugMaterial.hideFlags = HideFlags.HideAndDontSave;
                debugMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
            }
            
            State = AdSpaceState.START;
        }
        
        /// <summary>
        /// Reset clears any previous run and sets State to IDLE, so State must be set to UPDATE
        /// after it, and only then is the request state queued.
        /// </summary>
        internal virtual void Start() {
            Logger.Log("Start(): " + name, AdManager.VerboseMode.VERBOSE_LEVEL_3);
            
            Reset();
            
            State = AdSpaceState.UPDATE;
            stateMachine.SetNextState(requestContentState);
        }
        
        internal virtual void Reset() {
            // Passing true lets the tracking state try to send a contact for the view that is
            // ending before the content is released.
            StopTracking(currentTime, true);
            StopCoolOff();
            
            downloadUrl = "";
            landingPageUrl = "";
            deliveryUrl = null;
            impressionUrl = null;
            
            // The content is removed from the manager only when configured to do so, but the
            // reference is dropped in every case.
            if (removeAdContentOnDestroy) {
                AdContentManager.Remove(adContent, this);
            }
            adContent = null;
            
            State = AdSpaceState.IDLE;
            stateMachine.Reset();
        }
        
        /// <summary>
        /// Initializes the ad space. Only neccessary if autoInit is false.
        /// </summary>
        public override void Initialize(InitDoneCallback initDoneCallback = null) {
            // Calls outside IDLE are ignored, including the callback passed with them.
            if (State == AdSpaceState.IDLE) {
                initializeManually = true;
                InitDoneCallback = initDoneCallback;
            }
        }
        
        /// <summary>
        /// Restarts the ad space.
        /// </summary>
        public override void Restart(InitDoneCallback initDoneCallback = null) {
            // Forcing IDLE makes Initialize accept the call. The next Update then moves through
            // AWAKE and START, and Start calls Reset, which clears the URLs and content.
            State = AdSpaceState.IDLE;
            Initialize(initDoneCallback);
        }
        
        internal void CallInitDoneCallback(bool success) {
            // The callback is copied to a local before it is invoked and is cleared afterwards. A
            // null callback does nothing.
            InitDoneCallback temp = InitDoneCallback;
            if (temp != null)
            {
                temp(success);
                InitDoneCallback = null;
            }
        }
        
        /// <summary>
        /// Update the ad space.
        /// </summary>
        /// <param name="time">Time.</param>
        public override void Update(float time) {
            // Each call makes at most one lifecycle step. With autoInit, call 1 moves IDLE to
            // AWAKE, call 2 runs Awake and moves to START, call 3 runs Start and moves to UPDATE,
            // and call 4 is the first that drives the state machine.
            currentTime = time;
            
            switch (State) {
                case AdSpaceState.IDLE:
                    if (autoInit || initializeManually) {
                        initializeManually = false;
                        State = AdSpaceState.AWAKE;
                    }
                    break;
                case AdSpaceState.AWAKE:
                    Awake();
                    break;
                case AdSpaceState.START:
                    Start();
                    break;
                case AdSpaceState.UPDATE:
                    stateMachine.Update(time);
                    // This local shadows the state field and holds the inner machine state, not
                    // the lifecycle state.
                    State state = stateMachine.GetCurrentState();
                    
                    if (state == requestContentState) {
                        AdSpaceRequestContentState.RequestState rState = requestContentState.State;
                        // The request state advances on SUCCESS, or on NO_CONTENT when
                        // ForceTracking is set; any other result keeps the space in the request
                        // state.
                        if (rState == AdSpaceRequestContentState.RequestState.SUCCESS || 
                            (rState == AdSpaceRequestContentState.RequestState.NO_CONTENT && ForceTracking)) {
                            stateMachine.SetNextState(downloadContentState);
                        }
                    } else if (state == downloadContentState) {
                        AdSpaceDownloadContentState.DownloadState dState = downloadContentState.State;
                        // Only a successful download leads to tracking. Nothing here moves the
                        // machine out of the tracking state.
                        if (dState == AdSpaceDownloadContentState.DownloadState.SUCCESS) {
                            stateMachine.SetNextState(trackingState);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Destroys the ad space.
        /// </summary>
        public override void OnDestroy() {
            // Each state gets the destroy time before stateMachine.Reset, so any exit work they do
            // uses the current time; after that the references are dropped.
            float time = UnityEngine.Time.time;
            trackingState.CurrentTime = time;
            downloadContentState.CurrentTime = time;
            requestContentState.CurrentTime = time;
            
            stateMachine.Reset();
            trackingState = null;
            downloadContentState = null;
            requestContentState = null;
            stateMachine = null;
        
            // Removal, unregistering and detaching follow this order, and the content's tracking
            // flag is unset before the space is removed from it.
            if (removeAdContentOnDestroy) {
                AdContentManager.Remove(adContent, this);
            }
            AdManager.UnRegister(this);
        
            if (adContent != null) {
                adContent.UnsetTracking(this);
                adContent.RemoveAdSpace(this);
                adContent = null;
            }
        }
        
        internal bool HasAdContact() {
            return !(adContact == null);
        }
        
        /// <summary>
        /// Determines whether this instance has ad content.
        /// </summary>
        /// <returns><c>true</c> if this instance has ad content; otherwise, <c>false</c>.</returns>
        public override bool HasAdContent() {
            // Dummy content and content that is not yet in HAS_CONTENT both count as no content.
            return adContent != null && adContent.State == SolveTo.AdContent.AdContentState.HAS_CONTENT && !adContent.IsDummy;
        }
        
        public override void OnBecameVisible() {
            visible = true;
        }
        
        public override void OnBecameInvisible() {
            visible = false;
        }

        /// <summary>
        /// Only GUITEXTURE spaces become visible on enable. Other types wait for OnBecameVisible,
        /// but every type turns invisible on disable.
        /// </summary>
        public override void OnEnable() {
            if (adSpaceType == AdSpaceType.GUITEXTURE) {
                visible = true;
            }
        }
        
        public override void OnDisable() {
            visible = false;
        }
                
        /// <summary>
        /// Determines whether instance ad space can open landing page.
        /// </summary>
        /// <returns><c>true</c>, if instance ad space can open landing page, <c>false</c> otherwise.</returns>
        public bool CanOpenLandingPage() {
            // All four conditions must hold. For example, valid content with an empty
            // landingPageUrl returns false.
            return HasAdContent() && IsClickable() && landingPageUrl != "" && visible;
        }

        /// <summary>
        /// Opens the landing page.
        /// </summary>
        public void OpenLandingPage() {
            // Landing page handling, including any timing it needs, lives in the tracking state.
            trackingState.OpenLandingPage();
        }
        
        /// <summary>
        /// Determines whether this instance is visible.
        /// </summary>
        /// <returns><c>true</c> if this instance is visible; otherwise, <c>false</c>.</returns>
        public bool IsVisible() {
            return visible;
        }

        /// <summary>
        /// Determines whether this instance is clickable.
        /// </summary>
        /// <returns><c>true</c> if this instance is clickable; otherwise, <c>false</c>.</returns>
        public bool IsClickable() {
            // The mask removes the EXT_COUNTRY_DENIED bit before the test. A category holding only
            // that bit gives 0 and is not clickable, while any other set bit makes the space
            // clickable.
            return (AdContent != null && (AdContent.AdSpaceCategory & ~AdSpaceCategory.EXT_COUNTRY_DENIED) != 0);
        }

        internal static Material debugMaterial = null;
        
        internal virtual bool IsTrackable(bool checkVideo = true) {
            // The user inactivity and the hourly and session contact caps are global and are
            // checked before visibility and the content's own rule. Reaching any of them stops
            // tracking for every space.
            if (AdManager.inputTimeSpan >= Config.userInactivityCap || AdManager.AdContactCountHour >= Config.adContactHourMax || 
                AdManager.AdContactCountSession >= Config.adContactSessionMax || !visible) {
                return false;
            } else if (adContent != null) {
                return adContent.IsTrackable(this);
            }  else {
                // Without content, a visible space under the caps counts as trackable.
                return true;
            }
        }
        
        /// <summary>
        /// Gets the current performance text.
        /// </summary>
        /// <returns>The performance text.</returns>
        public abstract string GetPerformanceText();
        
        /// <summary>
        /// Clears the pending contact and records the start. With checkGrouping, the content is
        /// also told, so spaces sharing it can take part in the cool-off.
        /// </summary>
        internal virtual void StartCoolOff(float currentTime, bool checkGrouping) {
            adContact = null;
            startCoolOffTime = currentTime;
            if (checkGrouping && adContent != null) {
                adContent.StartCoolOff(this, currentTime);
            }
        }
        
        internal virtual void UpdateCoolOff(float currentTime) {
            // The cool-off ends on the first update whose time is at least the period past the
            // start. For example, with a start of 10 s and a 30 s period it ends at 40 s or later.
            if (startCoolOffTime > 0.0) {
                if (currentTime - startCoolOffTime >= Config.coolOffPeriod) {
                    StopCoolOff();
                }
            } 
        }   
        
        internal virtual void StopCoolOff() {
            // Resetting to 0 also makes IsCoolOff false.
            startCoolOffTime = 0;
            if (adContent != null) {
                adContent.UnsetTracking(this);
            }
        }
        
        /// <summary>
        /// The content is marked as tracking as well, so IsTracking stays true for any space that
        /// shares it.
        /// </summary>
        internal void StartTracking(float currentTime) {
            startTrackingTime = currentTime;
            if (adContent != null) {
                adContent.SetTracking(this);
            }
        }
        
        /// <summary>
        /// Number of update intervals already acted on. Neither it nor totalViewTime is reset in
        /// Reset, so they count across restarts.
        /// </summary>
        private int adUpdateCounter = 0;
        
        internal virtual void UpdateTracking(float currentTime) {
            // The delta is the elapsed time since the start minus what was already counted.
            // Starting at 5 s with 2 s counted, an update at 8 s gives a delta of 1 s and a
            // currentViewTime of 3 s.
            deltaViewTime = (currentTime - startTrackingTime - currentViewTime);
            currentViewTime += deltaViewTime;
            totalViewTime += deltaViewTime;
            if (adContent != null) {
                adContent.UpdateViewTime(deltaViewTime);
            }
            // Passing true tries to send a contact while tracking continues; StopTracking passes
            // false when the view ends.
            trackingState.TrySendAdContact(true);

            if (UpdateAd) {
                if (AdUpdateInterval > 0) {
                    // With a 10 s interval, a totalViewTime of 25 s gives 2, which is above a
                    // counter of 1, so the counter becomes 2 and the space restarts once.
                    if ((int)(totalViewTime/AdUpdateInterval) > adUpdateCounter) {
                        adUpdateCounter = (int)(totalViewTime/AdUpdateInterval);
                        Restart(initDoneCallback);
                    }
                }
            }
        }
        
        internal void StopTracking(float currentTime, bool trySendAdContact) {
            startTrackingTime = 0;
            
            if (trySendAdContact) {
                trackingState.TrySendAdContact(false);
            }
            
            // With a contact, the view ends in a cool-off unless one is already running. Without
            // one, the view counts as an exposure only if it lasted at least
            // Config.exposureThresholdMin, and the counters are then cleared.
            if (HasAdContact()) {
                if (!IsCoolOff()) {
                    StartCoolOff(currentTime, true);
                }
            } else {
                if (currentViewTime >= Config.exposureThresholdMin) {
                    exposures++;  
                    if (adContent != null) {
                        adContent.AddExposure();
                    }
                }
                currentViewTime = 0f;
                if (adContent != null) {
                    adContent.UnsetTracking(this);
                }
            }
        }
        
        internal virtual bool IsTracking() {
            // A space counts as tracking when it has its own start time or when its shared content
            // is being tracked.
            return !(startTrackingTime == 0) || (adContent != null && adContent.isTracking);
        }
        
        internal virtual bool IsCoolOff() {
            return !(startCoolOffTime == 0);
        }
        
        /// <summary>
        /// The exposures parameter shadows the field and is what goes into the contact data, while
        /// this.exposures is the count incremented here. The content's current exposures are
        /// cleared first.
        /// </summary>
        internal AdContact GenerateAdContact(int exposures, AdSpaceCategory category) {
            
            if (adContent != null) {
                adContent.ClearCurrentExposures();
            }
            
            AdContact.AdContactData adContactData = new AdContact.AdContactData(name, adSpaceInstanceID, (int)category, exposures);
    
            AdContact adContact = new AdContact(adContactData, adContent);
            
            currentViewTime = 0;
            this.exposures++;
             
            return adContact;
        }
        
        /// <summary>
        /// Subclasses supply download completion handling, the request payload and the debug
        /// drawing.
        /// </summary>
        internal abstract void OnFinshAdContentDownload(AdContent adContent, AudioSource audio, bool ogg);
        internal abstract AdContentRequest GetAdContentRequestData();
        internal abstract void DrawDebug();
        
        /// <summary>
        /// Sets an interstitial for running game.
        /// </summary>
        /// <param name="adSpaceID">Ad space identifier.</param>
        public static void Interstitial(int adSpaceID) {
            // Works only in WebPlayer builds, where it evaluates a page script call with the ad
            // space ID and the manager component name. Other builds only log a warning.
            if (Application.isWebPlayer) {
                Application.ExternalEval("gatWebHelper.interstitial(null, " + adSpaceID + ", '" + AdManager.adManagerComponentName + "')");
            } else {
                Logger.LogWarning("Interstitial are only supported in WebPlayer builds");
            }
        }
    }
}
