/*
 * Runs an ad system as a static facade over a two-state machine. A login state asks an injected
 * proxy to log in and reports the result to registered callbacks. An update state keeps the
 * session alive with periodic pings, resets the hourly contact counter, tracks idle input time and
 * updates every registered ad space. The host calls CreateInstance first and then forwards Unity's
 * Awake, Start, Update, OnGUI and pause/quit events; Update pumps the send queues, the content and
 * download managers and the state machine, then moves from login to update on success or resets
 * the machine on error. Static fields hold the state both state classes share, and the trailing
 * classes are field holders for login, ping and ad content data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.Specialized;

using SolveTo.Utils;
using SolveTo.Http;

namespace SolveTo
{
	/// <summary>
	/// Ad Manager
	/// Simple singleton class
	/// </summary>
	public static class AdManager
	{
		/// <summary>
		/// Key bindings for the debug window. A hold key left at KeyCode.None counts as always held
		/// (see OnGUI). Scrolling defaults to PageUp and PageDown, and the view toggle defaults to
		/// F1.
		/// </summary>
		internal static KeyCode 	debugScrollHold1 		= KeyCode.None;
		internal static KeyCode 	debugScrollHold2 		= KeyCode.None;
		internal static KeyCode 	debugScrollUp 			= KeyCode.PageUp;
		internal static KeyCode 	debugScrollDown 		= KeyCode.PageDown;
		internal static KeyCode 	toggleDebugView			= KeyCode.F1;
		
		public static KeyCode DebugScrollHold1
		{
			get { return debugScrollHold1; }
			set { debugScrollHold1 = value;}
		}
		
		public static KeyCode DebugScrollHold2
		{
			get { return debugScrollHold2; }
			set { debugScrollHold2 = value;}
		}
		
		public static KeyCode DebugScrollUp
		{
			get { return debugScrollUp; }
			set { debugScrollUp = value;}
		}
		
		public static KeyCode DebugScrollDown
		{
			get { return debugScrollDown; }
			set { debugScrollDown = value;}
		}
		
		public static KeyCode ToggleDebugView
		{
			get { return toggleDebugView; }
			set { toggleDebugView = value;}
		}
		
		#region VERBOSE
		/// <summary>
		/// Levels passed to Logger.Log; the update state logs its enter, leave and ping messages at
		/// level 3.
		/// </summary>
		public enum VerboseMode
		{
			VERBOSE_LEVEL_0,
			VERBOSE_LEVEL_1,
			VERBOSE_LEVEL_2,
			VERBOSE_LEVEL_3
		}

		private static VerboseMode	verbose					= VerboseMode.VERBOSE_LEVEL_0;

		public static VerboseMode Verbose
		{
			get { return verbose; }
			set { verbose = value; }
		}
		#endregion
		
		/// <summary>
		/// Together with valid, this gates both the debug window in OnGUI and the toggle key
		/// handling in Update.
		/// </summary>
		internal static bool		debugging 				= false;

		public static bool Debugging
		{
			get { return debugging; }
			set { debugging = value; }
		}
		
		/// <summary>
		/// Set by the first CreateInstance call. Awake, InternalStart and the debug drawing do
		/// nothing until it is true.
		/// </summary>
		internal static bool		valid 					= false;
		internal static Rect 		debugWindowRect;
		internal static Vector2 	scrollPosition 			= new Vector2();
		/// <summary>
		/// Set by DrawDebugWindow when the text is taller than the window. OnGUI applies the scroll
		/// keys only while it is true, so key scrolling reacts one draw after the content grows.
		/// </summary>
		internal static bool		scrollable				= false;
		/// <summary>
		/// Registered ad spaces in registration order. The update state walks this list backwards
		/// so it can remove flagged entries while iterating.
		/// </summary>
		internal static List<IAdSpace> adSpaces				= new List<IAdSpace>();

		// SessionID from LoginRequest
		internal static string		sessionId				= null;
		/// <summary>
		/// The current state is one of the two state instances below, or whatever the machine holds
		/// after Reset.
		/// </summary>
		internal static StateMachine stateMachine 			= new StateMachine();
		
		// States
		internal static AdManagerLoginState loginState	= new AdManagerLoginState("AdManagerLoginState");
		/// <summary>
		/// Both states are single instances reused across restarts; IsLogin and CanRestart compare
		/// against them by reference.
		/// </summary>
		internal static AdManagerUpdateState updateState 	= new AdManagerUpdateState("AdManagerUpdateState");

		internal enum AdManagerState
		{
			UNKNOWN,
			LOGIN,
			LOGIN_STARTED,
			UPDATE,
			RESTART,
			STOP,
			ERROR,
			START
		}
		
		/// <summary>
		/// Seconds accumulated by the update state. When this reaches 3600, it wraps and
		/// adContactCountHour is zeroed.
		/// </summary>
		internal static float		currentHour				= 0.0F;
		/// <summary>
		/// Seconds since the last frame with any input; it is reset to zero on every frame that has
		/// input.
		/// </summary>
		internal static float 		inputTimeSpan			= 0.0F;
		internal static int			adContactCountHour		= 0; 
		internal static int			adContactCountSession	= 0;
		/// <summary>
		/// Time of the last ping round trip. The update state pings once this plus
		/// Config.sessionPingInterval is reached.
		/// </summary>
		internal static float		sessionTimestamp		= 0.0F;
		
		public static int AdContactCountSession
		{
			get { return AdManager.adContactCountSession; }
		}
		
		public static int AdContactCountHour
		{
			get { return AdManager.adContactCountHour; }
		}
		
		/// <summary>
		/// Copy of Time.time taken at the start of each Update; IsLoginCoolOff measures against it.
		/// </summary>
		internal static float 		currentTime				= 0.0F;
		
		public enum DebugView
		{
			AD_SPACE_PERFORMANCE,
			AD_CONTENT_PERFORMANCE,
			GLOBAL_ADVERTISING_PERFORMANCE
		}
		
		internal static DebugView	debugView				= DebugView.AD_SPACE_PERFORMANCE;
		/// <summary>
		/// Top-left corner of the debug window, applied in Awake.
		/// </summary>
		internal static Vector2 	debugViewInitPos 		= new Vector2(10, 100);
		
		/// <summary>
		/// Guards Start so InternalStart runs once; InternalRestart clears it to allow another
		/// start.
		/// </summary>
		internal static bool		externalStart			= false;

		/// <summary>
		/// Receives login and lifecycle calls. Pause, quit and start tolerate null, but the login
		/// state refuses to log in without a proxy.
		/// </summary>
		private static IAdManagerProxy proxy				= null;
		internal static string		adManagerComponentName	= "";
		
		/// <summary>
		/// OnLoginDone callback
		/// </summary>
		public delegate void LoginDoneCallback(bool success);
		
		/// <summary>
		/// Multicast delegate that the login state invokes when the proxy reports completion,
		/// passing true only on success.
		/// </summary>
		internal static LoginDoneCallback loginDoneCallback	= null;
		/// <summary>
		/// Null callbacks are ignored. Adding the same callback twice makes it run twice, because
		/// delegate combination keeps duplicates.
		/// </summary>
		public static void AddLoginDoneCallback(LoginDoneCallback callback)
		{
			if(callback != null)
			{
				if(loginDoneCallback == null)
					loginDoneCallback = callback;
				else
					loginDoneCallback += callback;
			}
		}
		public static void ClearLoginDoneCallbacks()
		{
			loginDoneCallback = null;
		}
		
		/// <summary>
		/// OnClick callback
		/// OnOverlayOpened/Closed callback
		/// </summary>
		public delegate void ClickDelegate(AdSpaceComponent adSpace);
		public delegate void OverlayOpenedDelegate(string gameObjectPath);
		public delegate void OverlayClosedDelegate(string gameObjectPath);

		public static ClickDelegate ClickCallback = null;
		public static OverlayOpenedDelegate OverlayOpenedCallback = null;
		public static OverlayClosedDelegate OverlayClosedCallback = null;


		/// <summary>
		/// The update state compares this against the current time to decide when to ping.
		/// </summary>
		internal static float SessionTimestamp {
			get {
				return AdManager.sessionTimestamp;
			}
			set {
				AdManager.sessionTimestamp = value;
			}
		}


		/// <summary>
		/// Creates the instance.
		/// </summary>
		/// <returns>
		/// Returns <c>true</c>, if instance was created, <c>false</c> otherwise.
		/// </returns>
		public static bool CreateInstance(KeyCode debugScrollKey1, KeyCode debugScrollKey2, KeyCode debugScrollUp, KeyCode debugScrollDown,
											KeyCode toggleDebugView,
											AdManager.VerboseMode verbose,
		                                  	bool debugging, 
		                                  	Vector2 debugViewInitPos, IAdManagerProxy proxy, string gameObjectName)
		{
			// These settings are overwritten on every call, even when the instance already exists
			// and false is returned. A second call therefore still replaces the keys, verbosity,
			// proxy and name.
			debugScrollHold1 = debugScrollKey1;
			debugScrollHold2 = debugScrollKey2;
			AdManager.debugScrollUp = debugScrollUp;
			AdManager.debugScrollDown = debugScrollDown;
			AdManager.toggleDebugView = toggleDebugView;
			AdManager.verbose = verbose;
			AdManager.debugging = debugging;
			AdManager.debugViewInitPos = debugViewInitPos;
			AdManager.proxy = proxy;
			adManagerComponentName = gameObjectName;
			
			// Check if singleton was created already
			if(!valid)
			{
				valid = true;

				// LitJson reads JSON numbers as double, so this importer lets it fill float fields
				// such as those of the response classes below.
				LitJson.JsonMapper.RegisterImporter<double, float>(Utils.Utility.importer);
				Config.PreInitConfig();

				// Only the first call returns true; the one-time setup runs only here.
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Gets the session identifier.
		/// </summary>
		/// <returns>
		/// The session identifier.
		/// </returns>
		public static string GetSessionId()
		{
			return sessionId;
		}
		
		/// <summary>
		/// Sets the session identifier.
		/// </summary>
		/// <param name='sessionId'>
		/// Session identifier.
		/// </param>
		public static void SetSessionId(string sessionId)
		{
			AdManager.sessionId = sessionId;
		}
		
		/// <summary>
		/// Sets the AdSpace update Interval.
		/// </summary>
		/// <param name='interval'>
		/// Interval in seconds
		/// </param>
		public static void SetAdUpdateInterval(float interval)
		{
			// Affects only the ad spaces registered now; spaces registered later take
			// Config.AdUpdateInterval in Register.
			foreach(IAdSpace adSpace in adSpaces)
			{
				adSpace.AdUpdateInterval = interval;
			}
		}
		
		private static int lastAdSpaceInstanceID = 0;
		
		/// <summary>
		/// Pre-increment makes the first ID 1, and each call returns one more than the last; IDs
		/// are not reused after unregistering.
		/// </summary>
		public static int GetNextAdSpaceInstanceID()
		{
			return ++lastAdSpaceInstanceID;
		}
		
		/// <summary>
		/// Determines whether this instance is valid.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsValid()
		{
			return valid;
		}

		
		/// <summary>
		/// Determines whether this instance is login.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is login; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsLogin()
		{
			// True only while the update state is current, that is, after a successful login has
			// been acted on by Update; it is false during a login attempt.
			return stateMachine.GetCurrentState() == updateState;
		}
		
		/// <summary>
		/// Awake this instance.
		/// Unity MonoBehaviour.Awake Method
		/// </summary>
		public static void Awake()
		{
			if(valid)
			{
				// The window is 300 pixels wide and 200 pixels shorter than the screen. It is
				// sized only when valid, so CreateInstance must run before Awake.
				debugWindowRect = new Rect(AdManager.debugViewInitPos.x, AdManager.debugViewInitPos.y, 300, Screen.height - 200);
			}
		}
		
		/// <summary>
		/// Start this instance.
		/// Unity MonoBehaviour.Start Method
		/// </summary>
		public static void Start()
		{
			// A second Start does nothing until InternalRestart clears externalStart.
			if(!externalStart)
			{
				externalStart = true;
				InternalStart();
			}
		}

		/// <summary>
		/// Pausing maps to proxy.OnStop and resuming to proxy.OnStart; nothing happens without a
		/// proxy.
		/// </summary>
		public static void OnApplicationPause(bool pauseStatus)
		{
			if(proxy != null)
			{
				if(pauseStatus)
					proxy.OnStop();
				else
					proxy.OnStart();
			}
		}

		public static void OnApplicationQuit()
		{
			if(proxy != null)
			{
				proxy.OnDestroy();
			}

		}
		
		#region InternalMethods
		/// <summary>
		/// Internals the start.
		/// </summary>
		internal static void InternalStart()
		{
			// Skipped unless the instance is valid and CanRestart allows it. externalStart stays
			// true even when this is skipped.
			if(valid && CanRestart())
			{
				// Clears the session ID and the state machine before a fresh login.
				Reset();
				
				#region WebPlayerGlue
				// On the web player, CanLogin later refuses to log in while the platform helper's
				// user agent is null.
				if(Application.isWebPlayer)
				{
					PlatformHelper platform = PlatformHelper.GetPlatformHelper();
					platform.GetUserAgent();
				}
				#endregion

				if(proxy != null)
				{
					// The proxy is initialized before being handed to the login state, which
					// issues the actual login.
					proxy.Initialize();
				}
				loginState.SetAdManagerProxy(proxy);

				stateMachine.SetNextState(loginState);
				
				// Each concrete AdSpace is set back to IDLE; other IAdSpace implementations are
				// left unchanged.
				foreach(IAdSpace adSpace in adSpaces)
				{
					if(adSpace is AdSpace)
						((AdSpace) adSpace).State = AdSpace.AdSpaceState.IDLE;
				}
			}
		}
		
		/// <summary>
		/// Reset this instance.
		/// </summary>
		internal static void Reset()
		{
			sessionId = null;
			
			stateMachine.Reset();
		}

		/// <summary>
		/// Determines whether this instance is login cool off.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is login cool off; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsLoginCoolOff()
		{
			// Uses the time copied in the last Update, so before the first Update it measures
			// against 0.
			return loginState.IsLoginCoolOff(AdManager.currentTime);
		}
		
		/// <summary>
		/// Internals the restart.
		/// </summary>
		internal static void InternalRestart()
		{
			// ForceLogin makes CanLogin pass regardless of cool-off and state. Clearing
			// externalStart lets Start call InternalStart again, which still requires CanRestart.
			loginState.ForceLogin = true;
			externalStart = false;
			Start();
		}
		#endregion
		
		internal static bool CanRestart()
		{
			State currentState = stateMachine.GetCurrentState();
			State nextState = stateMachine.GetNextState();
			
			// A restart is allowed when nothing is running or the update state is running, and a
			// login is not already queued. For example, during a login attempt the current state
			// is loginState, so this returns false.
			if((currentState == null || currentState == updateState) && nextState != loginState)
			{
				return true;
			}
			
			return false;
		}

		
		/// <summary>
		/// Two queues built with intervals 1.0 and 0.0; both are pumped every frame at the top of
		/// Update.
		/// </summary>
		internal static SendQueue<AdContentResponse> adContentSendQueue = new SendQueue<AdContentResponse>(1.0F);
		internal static SendQueue<TrackingResponse> trackingSendQueue = new SendQueue<TrackingResponse>(0.0F);
		
		/// <summary>
		/// Update this instance.
		/// Unity MonoBehaviour.Update Method
		/// </summary>
		public static void Update()
		{
			// Order matters: the queues and managers see this frame's time before the state
			// machine runs. The login outcome is read after stateMachine.Update, so a result
			// produced this frame is acted on in the same frame.
			currentTime = Time.time;

#region SENDQUEUES
			trackingSendQueue.Update(currentTime);
			adContentSendQueue.Update(currentTime);
#endregion
			
			AdContentManager.Update();
			DownloadManager.Update(currentTime);
			stateMachine.Update(currentTime);

			State currentState = stateMachine.GetCurrentState();
			
			if(currentState == loginState)
			{
				AdManagerLoginState.LoginState loginStateState = loginState.State;
				if(loginStateState == AdManagerLoginState.LoginState.SUCCESS)
				{
					// On success the machine moves to the update state. The login state's OnLeave
					// then puts it back to READY.
					stateMachine.SetNextState(updateState);
				}
				else if(loginStateState == AdManagerLoginState.LoginState.ERROR)
				{
					// On error the machine is reset instead of being retried here.
					stateMachine.Reset();
				}
			}

			if(valid && debugging)
			{
				if(Input.GetKeyDown(toggleDebugView))
				{
					ToggleDebugText();
				}
			}
		}
		
		/// <summary>
		/// Debug
		/// </summary>
		public static void OnGUI()
		{
			if(valid && debugging)
			{
				#region Scroll debug
				if(scrollable)
				{
					// A hold key set to None counts as pressed, so with both set to None the up
					// and down keys scroll on their own. Unity can call OnGUI several times per
					// frame, and each call moves the view by 5 pixels.
					bool debugScrollHold1Pressed = (debugScrollHold1 != KeyCode.None && Input.GetKey(debugScrollHold1)) || debugScrollHold1 == KeyCode.None;
					bool debugScrollHold2Pressed = (debugScrollHold2 != KeyCode.None && Input.GetKey(debugScrollHold2)) || debugScrollHold2 == KeyCode.None;
					
					if(debugScrollHold1Pressed && debugScrollHold2Pressed)
					{
						if(Input.GetKey(debugScrollUp))
						{
							scrollPosition.y -= 5;
						}
						if(Input.GetKey(debugScrollDown))
						{
							scrollPosition.y += 5;
						}
					}
				}
				#endregion

				string info = debugView == DebugView.AD_CONTENT_PERFORMANCE ? "AdContent Performance" :
								debugView == DebugView.AD_SPACE_PERFORMANCE ? "AdSpace Performance" : 
								debugView == DebugView.GLOBAL_ADVERTISING_PERFORMANCE ? "Globale Advertising Performance" : "";

				// The window ID is the hash of a fixed string, so it is the same on every call.
				// Keeping the returned rect preserves where the user dragged the window.
				debugWindowRect = GUI.Window("SolveTo - AdManager".GetHashCode(), debugWindowRect, DrawDebugWindow, info);
			}
		}
		
		/// <summary>
		/// Height is the label line height times the number of lines, plus 10; the cast truncates
		/// the line height before multiplying. For example, a line height of 15 with 20 lines gives
		/// 310. On a 720-pixel screen the limit is 520, so the view fits without scrolling; on a
		/// 480-pixel screen the limit is 280, so a vertical scrollbar is shown.
		/// </summary>
		static void DrawDebugWindow(int windowID) {

			string info = GetDebugString();

			string[] lines = info.Split(new char[] { '\n' });

			GUIStyle style = new GUIStyle(GUI.skin.GetStyle("Label"));

			int height = (int)style.lineHeight * lines.Length + 10;
			style.contentOffset = new Vector2(20, 10);

			if(height < Screen.height - 200)
			{
				scrollable = false;
				scrollPosition = GUI.BeginScrollView(new Rect(0, 0, 300, height), scrollPosition, new Rect(10, 0, 280, height), false, false);
			}
			else
			{
				scrollable = true;
				scrollPosition = GUI.BeginScrollView(new Rect(0, 0, 300, Screen.height - 200), scrollPosition, new Rect(10, 0, 280, height), false, true);
			}
			GUI.Label(new Rect(0, 20, 300, height), info, style);
			        // Dragging uses a full-screen rect so that any part of the window can move it.
			        GUI.DragWindow(new Rect(0, 0,Screen.width,Screen.height));
			GUI.EndScrollView();
		}
		
		/// <summary>
		/// Returns text for the selected view, or an empty string for any other value.
		/// </summary>
		public static string GetDebugString()
		{
			if(debugView == DebugView.AD_SPACE_PERFORMANCE)
			{
				return GetAdSpacePerformance();
			}
			else if(debugView == DebugView.AD_CONTENT_PERFORMANCE)
			{
				return GetAdContentPerformance();
			}
			else if(debugView == DebugView.GLOBAL_ADVERTISING_PERFORMANCE)
			{
				return GetGlobalPerformance();
			}
			return "";
		}
		
		/// <summary>
		/// Cycles AD_SPACE, then AD_CONTENT, then GLOBAL, then back to AD_SPACE. The modulo 3
		/// matches the enum's three members and must change if members are added.
		/// </summary>
		public static void ToggleDebugText()
		{
			int debugView = (int)AdManager.debugView;
			debugView++;
			debugView %= 3; // Take modulo of enumeration size -> GLOBAL_ADVERTISING_PERFORMANCE
			AdManager.debugView = (DebugView) debugView;
		}
		
		internal static string GetGlobalPerformance()
		{
			string text = "";
			text += "AdContacts Current Hour: "+ adContactCountHour + "\n";
			text += "AdContacts Current Session: "+ adContactCountSession + "\n";
			text += "Total AdContent ViewTime: "+ AdContentManager.GetTotalViewTime() + "\n";
			text += "Total Exposures: "+ AdContentManager.GetTotalExposures() + "\n";
			// Average exposure time is total view time divided by total exposures, rounded to 2
			// decimals.
			text += "Avarage Exposure Time: "+ System.Math.Round(AdContentManager.GetTotalViewTime() / AdContentManager.GetTotalExposures(), 2) + "\n\n";
			return text;
		}
		
		/// <summary>
		/// Lists only concrete AdSpace instances that are both debugging and visible. Empty
		/// performance texts are skipped, and a blank line separates entries.
		/// </summary>
		internal static string GetAdSpacePerformance()
		{
			string text = "";

			foreach(IAdSpace adSpace in adSpaces)
			{
				if(adSpace is AdSpace && adSpace.Debugging && ((AdSpace) adSpace).IsVisible())
				{
					string performance = ((AdSpace) adSpace).GetPerformanceText();
					if(performance != "") {
						text += performance + "\n\n";
					}
				}
			}

			return text;
		}
		
		/// <summary>
		/// Content shown by several ad spaces is listed once, because each content goes into
		/// checkedAdContents after its text is added. Spaces without content are skipped and never
		/// recorded.
		/// </summary>
		internal static string GetAdContentPerformance()
		{
			string text = "";
			List<AdContent> checkedAdContents = new List<AdContent>();
			
			foreach(IAdSpace adSpace in adSpaces)
			{
				if(adSpace is AdSpace && adSpace.Debugging && ((AdSpace) adSpace).IsVisible())
				{
					if(!checkedAdContents.Contains(((AdSpace) adSpace).adContent))
					{
						if(((AdSpace) adSpace).adContent != null)
						{
							string performance = ((AdSpace) adSpace).adContent.GetPerformanceText();
							if(performance != "") {
								text += performance + "\n\n";
							}
							checkedAdContents.Add(((AdSpace) adSpace).adContent);
						}
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Register the specified adSpace in the queue.
		/// </summary>
		/// <param name='adSpace'>
		/// Ad space.
		/// </param>
		public static void Register(IAdSpace adSpace)
		{
			// A duplicate name only produces a warning; the ad space is still added if this exact
			// instance is not yet in the list.
			foreach(IAdSpace adSpace_ in adSpaces)
			{
				if(adSpace_.Name == adSpace.Name)
				{
					Logger.LogWarning("An AdSpace with the same name already exist (" + adSpace_.Name + ").");
				}
			}
			if(!adSpaces.Contains(adSpace))
			{
				// A newly added space gets a fresh ID and the default interval from Config.
				// Registering the same instance again is ignored and keeps its existing ID.
				adSpace.AdSpaceInstanceID = AdManager.GetNextAdSpaceInstanceID();
				adSpaces.Add(adSpace);
				adSpace.AdUpdateInterval = Config.AdUpdateInterval;
			}
		}

		public static void UnRegister(IAdSpace adSpace)
		{
			// Ad spaces that are not registered are ignored.
			if(adSpaces.Contains(adSpace))
			{
				adSpaces.Remove(adSpace);
			}
		}
		
		internal static void UnRegisterAdSpaceByIndex(int index)
		{
			// Out-of-range indices are ignored. The update state calls this while looping
			// backwards over the list.
			if(index >= 0 && index < adSpaces.Count)
			{
				adSpaces.RemoveAt(index);
			}
		}

		internal static void UpdateSessionTimestamp(float time)
		{
			sessionTimestamp = time;
		}
		
		/// <summary>
		/// Gets the ad space.
		/// </summary>
		/// <returns>
		/// The ad space.
		/// </returns>
		/// <param name='adSpaceInstanceID'>
		/// Ad space instance identifier.
		/// </param>
		public static IAdSpace GetAdSpace(int adSpaceInstanceID)
		{
			// Linear search on the adSpaceInstanceID field. It returns the first match, or null
			// when no space has that ID.
			foreach(IAdSpace adSpace in adSpaces)
			{
				if(adSpace.adSpaceInstanceID == adSpaceInstanceID)
				{
					return adSpace;
				}
			}
			return null;
		}

		public static void DrawDebug()
		{
			// Checks only Debugging, not valid, unlike the debug window.
			if(Debugging)
			{
				foreach(IAdSpace adSpace in adSpaces)
				{
					if(adSpace is AdSpace)
						((AdSpace) adSpace).DrawDebug();
				}
			}
		}
	}
	
	#region Login
	/// <summary>
	/// Ad manager login response.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	class LoginResponse
	{
		public string errorMessage = "";
		public int errorCode = -1;
		public LoginResponseData data = null;
		
		public string[] userMatching = null;
	}
	
	/// <summary>
	/// Ad manager login response data.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	class LoginResponseData
	{
		public bool 	trackNoneContacts 			= false;
		
		public string 	trackingUrl 				= "";
		public string 	pingUrl 					= "";
		public string 	contentRequestUrl 			= "";
		public string 	clientErrorUrl 				= "";
		public float 	sessionPingInterval 		= 0.0F;
		public float 	trackingInterval 			= 0.0F;
		public float 	coolOffPeriod 				= 0.0F;
		public float 	exposureThresholdMin 		= 0.0F;
		public float 	exposureThresholdMax 		= 0.0F;
		public float 	minAreaPercentage 			= 0.0F;
		public float 	minScreenPercentage 		= 0.0F;
		public float 	angleThreshold 				= 0.0F;
		public float 	userInactivityCap 			= 0.0F;
		public uint 	adContactSessionMax			= 0u;
		public uint 	adContactHourMax 			= 0u;
		public float	adUpdateInterval			= 30F;

		public string 	sessionID 					= "";
	}
	
	
	/// <summary>
	/// Login progresses from READY to STARTED when a request is issued, then to SUCCESS or ERROR
	/// when the proxy reports it is done. OnLeave returns it to READY; AdManager.Update reacts to
	/// SUCCESS and ERROR.
	/// </summary>
	class AdManagerLoginState : State
	{
		internal enum LoginState
		{
			READY,
			STARTED,
			SUCCESS,
			ERROR,
			ABORT,
			RESTART
		};

		#region attribute		
		private LoginState 	state 					= LoginState.READY;
		internal LoginState State
		{
			get { return state; }
			set { state = value; }
		}
		
		private float		currentTime				= 0.0F;
		internal float CurrentTime
		{
			get { return currentTime; }
			set { currentTime = value; }
		}
		
		private float		lastTime				= 0.0F;
		internal float LastTime
		{
			get { return lastTime; }
			set { lastTime = value; }
		}
		
		/// <summary>
		/// Starting at minus the cool-off lets the first login pass at time 0: -C + C &lt;= 0.
		/// </summary>
		private float		loginCoolOffStartTime	= -Config.loginCoolOff;

		/// <summary>
		/// Passed to proxy.Login and cleared right after the request is issued.
		/// </summary>
		private bool		forceLogin				= false;
		internal bool ForceLogin
		{
			get { return forceLogin; }
			set { forceLogin = value; }
		}

		private IAdManagerProxy proxy				= null;
		private string[] userMatchingUrls			= new string[0];

		internal string[] UserMatchingUrls
		{
			get { return userMatchingUrls; }
		}
		#endregion

		
		internal AdManagerLoginState(string name) : base(name)
		{
		}
		
		internal void SetAdManagerProxy(IAdManagerProxy proxy) {
			this.proxy = proxy;
		}
		
		/// <summary>
		/// In READY this tries to log in on every frame until CanLogin allows it. In STARTED it
		/// polls the proxy, which is known to be non-null because STARTED is only set after
		/// CanLogin checked it.
		/// </summary>
		internal override void Update(float time)
		{
			LastTime = CurrentTime;
			CurrentTime = time;

			if(State == LoginState.READY)
				Login();
			else if(State == LoginState.STARTED)
			{
				if(proxy.LoginDone())
				{
					State = proxy.LoginSuccessful() ? LoginState.SUCCESS : LoginState.ERROR;
					// The cool-off restarts from the completion time, not only from when the
					// request was sent.
					loginCoolOffStartTime = currentTime;
					
					if(AdManager.loginDoneCallback != null)
						AdManager.loginDoneCallback(State == LoginState.SUCCESS);
				}
			}
		}
		
		internal override void OnEnter(State prevState)
		{
			active = true;
		}
		
		/// <summary>
		/// Resetting to READY means the next entry into this state begins a fresh login.
		/// </summary>
		internal override void OnLeave(State nextState)
		{
			state = LoginState.READY;
			active = false;
		}
		
		#region send login request
		private void Login()
		{
			if(CanLogin())
			{
				proxy.Login(forceLogin);
				forceLogin = false;
				
				state = LoginState.STARTED;
				loginCoolOffStartTime = currentTime;
			}
		}

		internal bool IsLoginCoolOff(float currentTime)
		{
			// True while the current time is below start plus Config.loginCoolOff. For example,
			// with a cool-off of 10 and a start at 5, this stays true until time 15.
			return loginCoolOffStartTime + Config.loginCoolOff <= currentTime ? false : true;
		}
		
		internal bool CanLogin()
		{
			if(proxy == null) {
				Logger.LogWarning("AdManagerLoginState: AdManagerProxy must not be null");
				return false;
			}

			string errorMsg = "";
			
			// forceLogin bypasses both the cool-off and the READY check. The warning below is
			// logged only when the result is false, and both messages are joined without a
			// separator.
			bool result = (loginCoolOffStartTime + Config.loginCoolOff <= currentTime && state == LoginState.READY) || forceLogin;
						
			if(!result)
			{
				if(!(loginCoolOffStartTime + Config.loginCoolOff <= currentTime)) {
					errorMsg += "Login cool off is running";
				}
				if(!(state == LoginState.READY)) {
					errorMsg += "State must be: LoginState.READY (is: " + state.ToString() + ")";
				}
				Logger.LogWarning(errorMsg);
			}

			#region WebPlayerGlue
			// On the web player, login also waits for a non-null user agent.
			if(UnityEngine.Application.isWebPlayer)
			{
				PlatformHelper platform = PlatformHelper.GetPlatformHelper();
				string userAgent = platform.GetUserAgent();
				return result && userAgent != null;
			}
			#endregion
			// MobileRing
			return result;
		}
		#endregion
	}
	
	#endregion
	
	#region Ping
	/// <summary>
	/// Ad manager ping response.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	class PingResponse
	{
		public string errorMessage = "";
		/// <summary>
		/// Only an errorCode of 0 counts as success in PingCallback, so a reply that leaves this
		/// default of -1 is treated as an error.
		/// </summary>
		public int errorCode = -1;
	}
	#endregion
	
	class AdManagerUpdateState : State
	{
		internal enum UpdateState
		{
			UPDATE,
			SEND_PING_STARTED,
			ERROR,
			ABORT,
			RESTART
		};

		#region attribute
		private UpdateState state = UpdateState.UPDATE;
		internal UpdateState State
		{
			get { return state; }
			set { state = value; }
		}
		
		private float currentTime = 0f;
		internal float CurrentTime
		{
			get { return currentTime; }
			set { currentTime = value; }
		}
		
		private float lastTime = 0f;
		internal float LastTime
		{
			get { return lastTime; }
			set { lastTime = value; }
		}
		#endregion
		
		
		internal AdManagerUpdateState(string name) : base(name)
		{
		}
		
		internal override void Update(float time)
		{
			LastTime = CurrentTime;
			CurrentTime = time;
			
			// CurrentTime starts at 0, so the first Update after construction adds the whole
			// elapsed time; entering at time 12 adds 12 seconds to currentHour and inputTimeSpan.
			float deltaTime = CurrentTime - LastTime;

			#region adContactCountHour
			AdManager.currentHour += deltaTime;
			// Only one hour is subtracted per frame. For example, 3599.5 plus 1.0 gives 3600.5,
			// which becomes 0.5, and the hourly count is zeroed.
			if(AdManager.currentHour >= 3600F)
			{
				AdManager.currentHour -= 3600F;
				AdManager.adContactCountHour = 0;
			}
			#endregion
			
			#region inputTimeSpan
			if(!Utility.AnyInput())
			{
				AdManager.inputTimeSpan += deltaTime;
			} 
			else
			{
				AdManager.inputTimeSpan = 0.0F;
			}
			#endregion
			
			#region ping update
			// With a timestamp of 100 and an interval of 60, pinging starts on the first update at
			// or after 160. The timestamp moves only when a callback arrives, so SendPing is
			// called each frame until then, and its state check prevents duplicate requests.
			if(AdManager.SessionTimestamp + Config.sessionPingInterval <= currentTime)
			{
				SendPing();
			}
			#endregion
			
			#region loop over ad spaces
			// Walking backwards keeps the indices still to be visited valid after RemoveAt.
			for(int i = AdManager.adSpaces.Count - 1; i >= 0; i--)
			{
				IAdSpace adSpace = AdManager.adSpaces[i];
				
				if(adSpace.Unregister)
				{
					// remove element
					AdManager.UnRegisterAdSpaceByIndex(i);
				}
				else
				{
					// update ad space
					adSpace.Update(time);
				}
			}
			#endregion
		}
		
		internal override void OnEnter(State prevState)
		{
			Logger.Log("OnEnter: " + GetName(), AdManager.VerboseMode.VERBOSE_LEVEL_3);
			active = true;
		}
		
		internal override void OnLeave(State nextState)
		{
			Logger.Log("OnLeave: " + GetName(), AdManager.VerboseMode.VERBOSE_LEVEL_3);
			active = false;
		}
		
		#region send ping
		/// <summary>
		/// Posts the session ID as a form value to Config.pingUrl; PingCallback returns the state
		/// to UPDATE.
		/// </summary>
		private void SendPing()
		{
			if(state != UpdateState.SEND_PING_STARTED)
			{
				Logger.Log("Sending ping to keep session alive: " + currentTime, AdManager.VerboseMode.VERBOSE_LEVEL_3);
				state = UpdateState.SEND_PING_STARTED;
				
				NameValueCollection values = new NameValueCollection();
				values["sessionID"] = AdManager.GetSessionId();
				
				//prepair Request -> Download
				Download.Create(Config.pingUrl, Download.Method.POST, PingCallback, values).Start();
			}
		}
		
		/// <summary>
		/// A transport error, a missing response or a non-200 status still advances the timestamp,
		/// so the next ping waits a full interval. A JSON error code or a parse exception leaves
		/// the timestamp unchanged, so pinging resumes on the next frame. The state always returns
		/// to UPDATE at the end.
		/// </summary>
		private void PingCallback(Download download)
		{
			HttpResponse response =	download.Response;
			if(!download.HasError && response != null && response.ResponseCode == 200)
			{
				string responsetext = "";
				PingResponse pingResponse = null;
				try {
					responsetext = EntityUtils.ToString(response.Entity);
					
					pingResponse = LitJson.JsonMapper.ToObject<PingResponse>(responsetext);
					
					if(pingResponse.errorCode == 0)
					{
						AdManager.UpdateSessionTimestamp(currentTime);
					}
					else
					{
						Logger.LogWarning("Ping error: " + pingResponse.errorMessage + "(" + pingResponse.errorCode + ")");

						if(ErrorHandler.HandleByNewSession(pingResponse.errorCode))
						{
							// A restart forces a new login; CanRestart allows it because the
							// update state is current.
							AdManager.InternalRestart();
						}
					}
				} catch (System.Exception e)
				{
					Logger.LogError(e.Message + "\nResponse: " + responsetext);
				}
			}
			else
			{
				AdManager.UpdateSessionTimestamp(currentTime);
			}
			
			State = UpdateState.UPDATE;
		}

		#endregion
	}
	#region Ad Request
	/// <summary>
	/// Ad content request.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	class AdContentRequest {
		
		public int width;
		public int height;
		public int type;
		
		public int adspaceid				= 0;
		public int location					= 0;
		public double lat					= 0f;
		public double lon					= 0f;
		
		
		public int instanceId = 0;
		
	}
	#endregion
	#region Ad Response
	/// <summary>
	/// Ad content response.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	class AdContentResponse {
		public int type 			= 0;
		public string bannerUrl 	= "";
		public int bannerId			= 0;
		public string clickUrl		= "";
		public string deliveryUrl	= null;
		public string impressionUrl = null;
		public int category			= 0;
		public int adFormatId		= 0;
		public bool cacheable		= false;
		public int instanceId 		= 0;
		
		public string text			= null;
		public string html			= null;
		public int width			= 0;
		public int height			= 0;
		
		// Error
		public int errorCode		= 0;
		
		public string errorMessage	= "";

		public string rawAdResponse	= "";
	}
	#endregion
}
