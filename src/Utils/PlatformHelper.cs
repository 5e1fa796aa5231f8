using System;
using System.Security;

using UnityEngine;

namespace SolveTo.Utils
{
	/// <summary>
	/// Platform specific stuff stored in this class so it can be overwritten
	/// to adapt the behaviour to the target platform.
	/// For example C# based platform external calls can be overwritten to override the 
	/// platform dependant identifiers through the Glue layer.
	/// </summary>
	public class PlatformHelper
	{
		internal static PlatformHelper platformHelper;

		/// <summary>
		/// Internal platform enum reflecting the server known platforms.
		/// </summary>
		public enum Platform {
			Unknown			= 0,
			WebPlayer		= 1 << 1,
			WindowsPlayer	= 1 << 3,
			OSXPlayer		= 1 << 4,
			Android			= 1 << 5,
			IPhonePlayer	= 1 << 6,
			BlackBerry		= 1 << 9,
			Facebook		= 1 << 10,
			WindowsStore8	= 1 << 11
		}

		private static Platform internalPlatform = Platform.Unknown;

        private static RuntimePlatform runtimePlatform;

        /// <summary>
        /// Sets the platform helper.
        /// </summary>
        /// <param name="platformHelper">Platform helper.</param>
        public static void SetPlatformHelper(PlatformHelper platformHelper)
		{
			PlatformHelper.platformHelper = platformHelper;
		}

		/// <summary>
		/// Gets the platform helper.
		/// </summary>
		/// <returns>The platform helper.</returns>
		public static PlatformHelper GetPlatformHelper()
		{
			return platformHelper;
		}

		/// <summary>
		/// Sets the platform.
		/// </summary>
		/// <param name="platform">Platform.</param>
		/// <param name="facebook">If set to <c>true</c> facebook.</param>
		public static void SetPlatform(RuntimePlatform platform, bool facebook)
		{
			if (internalPlatform == Platform.Unknown) {

                runtimePlatform = platform;

				switch (platform) {
				case RuntimePlatform.WindowsWebPlayer:
				case RuntimePlatform.OSXWebPlayer:
					if (facebook)
						internalPlatform = Platform.Facebook;
					else
						internalPlatform = Platform.WebPlayer;
					break;
				case RuntimePlatform.WindowsPlayer: 		internalPlatform = Platform.WindowsPlayer;break;
				case RuntimePlatform.OSXPlayer: 			internalPlatform = Platform.OSXPlayer;break;
				case RuntimePlatform.IPhonePlayer: 			internalPlatform = Platform.IPhonePlayer;break;
				case RuntimePlatform.Android: 				internalPlatform = Platform.Android;break;
				case RuntimePlatform.BlackBerryPlayer: 		internalPlatform = Platform.BlackBerry;break;
                case RuntimePlatform.MetroPlayerX86:
                case RuntimePlatform.MetroPlayerX64:
                case RuntimePlatform.MetroPlayerARM:
                                                            internalPlatform = Platform.WindowsStore8; break;
                default: 									internalPlatform = Platform.Unknown;break;
				}
			}
		}

		/// <summary>
		/// Gets the internal platform.
		/// </summary>
		/// <returns>The internal platform.</returns>
		public static Platform GetInternalPlatform()
		{
			return internalPlatform;
		}

        /// <summary>
        /// Get the Unity RuntimePlatform
        /// </summary>
        /// <returns></returns>
        internal static RuntimePlatform GetRuntimePlatform()
        {
            return runtimePlatform;
        }

		/// <summary>
		/// Gets a value indicating whether the given Ad-format is usable in
		/// this platforms certified environment
		/// </summary>
		/// <returns>The format for platform.</returns>
		public static bool IsValidForPlatform(AdFormat format)
		{
			switch(format) {
			case AdFormat.BANNER_300x250:
				return true;
			case AdFormat.BANNER_320x50:
				return Utility.IsMobile();
			case AdFormat.BANNER_160x600: 
				return true;
			case AdFormat.BANNER_728x90:
				return true;
			case AdFormat.INTERSTITIAL:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Gets the device I.
		/// </summary>
		/// <returns>The device I.</returns>
		public virtual byte[] GetDeviceID ()
		{
			return new byte[0];
		}

		/// <summary>
		/// Gets the advertising I.
		/// </summary>
		/// <returns>The advertising I.</returns>
		public virtual byte[] GetAdvertisingID ()
		{
			return new byte[0];
		}

		/// <summary>
		/// Gets the unity I.
		/// </summary>
		/// <returns>The unity I.</returns>
		public virtual byte[] GetUnityIdentifier ()
		{
            string hexString = SystemInfo.deviceUniqueIdentifier.Replace("-", "");

            return Utility.HexStringToByteArray(hexString);
		}

		/// <summary>
		/// Gets the network operator.
		/// </summary>
		/// <returns>The network operator.</returns>
		public virtual string GetNetworkOperator ()
		{
			return "";
		}

		public virtual string GetUserAgent () {
			return "";
		}
		
		public virtual string GetPageAddress () {
			return "";
		}
		
		public virtual IDownloadClient GetDownloadClient() {
			return new WWWDownloadClient();
		}

		/// <summary>
		/// Init JS css/js parser + inserts adSpace function calls into the domDoc 
		/// </summary>
		public void InitWebHelper()
		{
			Application.ExternalEval(
				@"if (typeof(GAT_WebHelper) === 'undefined') {
    gatWebHelper = null;
    SolveToDelayed = function() {};    var s = document.createElement('script');
    s.type = 'text/javascript';
    s.src = '" + Config.jsWebHelperUrl + @"';
    s.onreadystatechange = s.onload = function() {
        gatWebHelper = new GAT_WebHelper('" + Application.srcValue + @"');
    }
    document.getElementsByTagName('head')[0].appendChild(s);
}
else if (gatWebHelper === undefined || gatWebHelper === null || typeof(gatWebHelper) === 'undefined'){    gatWebHelper = new GAT_WebHelper('" + Application.srcValue + @"');}"
			);
		}
		
		/// <summary>
		/// Init browser query through JS
		/// </summary>
		/// <param name="gameObjectName">Game object name.</param>
		public void StartBrowserQueryInternal(string gameObjectName)
		{
			Application.ExternalEval(
				@"var userAgent = navigator.userAgent;"
				+
				@"var newURL = window.location.protocol + ""//"" + window.location.host + window.location.pathname;"
				+
				@"if (typeof(gatWebHelper) !== 'undefined' && gatWebHelper !== null) {" +
					"   gatWebHelper.getUnityObject().SendMessage('" + gameObjectName + @"', 'SetPageAddress', newURL);" +
					"   gatWebHelper.getUnityObject().SendMessage('" + gameObjectName + @"', 'SetUserAgent', userAgent);" +
				@"}"+
				@"else {" +
				@"   SolveToDelayed = function() {" +
					"       gatWebHelper.getUnityObject().SendMessage('" + gameObjectName + @"', 'SetPageAddress', newURL);" +
					"       gatWebHelper.getUnityObject().SendMessage('" + gameObjectName + @"', 'SetUserAgent', userAgent);" +
					"   };" +
				@"}"
			);
		}       		
	}
}
