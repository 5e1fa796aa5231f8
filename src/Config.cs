/*
 * Holds the SDK's settings as static fields, most of them defaults that stay in effect until a
 * login succeeds. PreInitConfig must run before the login request, since it is the only code here
 * that fills in loginUrl. InitConfig then overwrites the session settings with the values sent in
 * the login response.
 */
#region usings
using System;
using UnityEngine;
#endregion

namespace SolveTo
{
	/// <summary>
	/// Contains all configurable options.
	/// </summary>
	public static class Config
	{

		#region SDK configs

		/// <summary>
		/// This is the only public read path for adUpdateInterval; it returns 30 until InitConfig
		/// replaces it.
		/// </summary>
		public static float AdUpdateInterval{
			get{
				return adUpdateInterval;
			}
		}

		#endregion
		#region custom constants

		/// <summary>
		/// Download.Start sets Attempts to 1, and Download.Update retries only while Attempts is
		/// below this value, so a request is sent at most 3 times. AdContent also compares its own
		/// download error count against this limit.
		/// </summary>
		internal static readonly int maxSendingAttempts = 3;
		internal static readonly float loginCoolOff = 5*60; //wait 5 min before retrying
        /// <summary>
        /// When the page URL does not start with "http", the address is prefixed with "http:" so it
        /// is absolute. Otherwise it stays scheme-relative and uses the page's own scheme.
        /// </summary>
        public static readonly string jsWebHelperUrl = 
            (!Application.absoluteURL.StartsWith("http")?"http:":"") + "//cdn.adnetwork.example/webhelper_0.9.1-min.js";
		#endregion

        internal static void PreInitConfig() {
            if (Application.isWebPlayer) {
                // This uses the same scheme rule as jsWebHelperUrl, because a web player page can
                // be loaded without an http or https URL.
                loginUrl = (!Application.absoluteURL.StartsWith("http")?"http:":"") + "//api.adnetwork.example/v0.9/login";
            } else {
                loginUrl = "http://api.adnetwork.example/v0.9/login";
            }
        }

        /// <summary>
        /// Every field set here takes the value from the response, including an empty or zero one,
        /// so the defaults below do not survive a login.
        /// </summary>
        internal static void InitConfig(LoginResponseData loginResponse) {
            trackNoneContacts = loginResponse.trackNoneContacts;
            pingUrl = loginResponse.pingUrl;
            contentRequestUrl = loginResponse.contentRequestUrl;
            trackingUrl = loginResponse.trackingUrl;
            clientErrorUrl = loginResponse.clientErrorUrl;
            sessionPingInterval = loginResponse.sessionPingInterval;
            trackingInterval = loginResponse.trackingInterval;
            coolOffPeriod = loginResponse.coolOffPeriod;
            exposureThresholdMin = loginResponse.exposureThresholdMin;
            exposureThresholdMax = loginResponse.exposureThresholdMax;
            minAreaPercentage = loginResponse.minAreaPercentage;
            minScreenPercentage = loginResponse.minScreenPercentage;
            angleThreshold = loginResponse.angleThreshold;
            userInactivityCap = loginResponse.userInactivityCap;
            adContactSessionMax  = loginResponse.adContactSessionMax;
            adContactHourMax = loginResponse.adContactHourMax;
			adUpdateInterval = loginResponse.adUpdateInterval;
        }

        #region Login URLs
        /// <summary>
        /// This stays empty until PreInitConfig runs.
        /// </summary>
        internal static string loginUrl = "";
        internal static string sdkUrl = "http://api.adnetwork.example/sdkversion";
        #endregion

        #region SDK Config (changeable over time)
        internal static int socketPolicyServerPort = 843;
        
        internal static bool trackNoneContacts = false;
        internal static string trackingUrl = "";
        internal static string pingUrl = "";
        internal static string contentRequestUrl = "";
        internal static string clientErrorUrl = "";

        internal static float sessionPingInterval = 600f;           //10 minutes in s
        internal static float trackingInterval = 0.1f;              //in s
        internal static float coolOffPeriod = 20f;                  //in seconds
        internal static float exposureThresholdMin = 0.5f;			//in seconds
        /// <summary>
        /// AdContent.CanSend compares its current view time against this value. With the default of
        /// 10, content viewed for 9.9 seconds cannot be sent yet, and content viewed for 10 seconds
        /// can.
        /// </summary>
        internal static float exposureThresholdMax = 10f;			//in seconds
        internal static float minAreaPercentage = 0.75f;			//ratio between 0 and 1
		internal static float minScreenPercentage = 0.015f;			//0.015% ca. 200px iPhone 5 resolution
		internal static float angleThreshold = 55f;                 //maximum Degrees between game / ad creative normal and device orientation normal
        internal static float userInactivityCap = 3600f;            //one hour
        internal static uint adContactSessionMax = 100;
        internal static uint adContactHourMax = 25;
		internal static float adUpdateInterval = 30f;	//in seconds
		#endregion

		#region SDK Version

		internal static string sdkVersionMajor = "0";
		internal static string sdkVersionMinor = "9";
		internal static string sdkVersionRevision = "1";

		#endregion
	}
}
