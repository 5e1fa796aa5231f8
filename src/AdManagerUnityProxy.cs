using System;
using System.Collections.Specialized;

using SolveTo.Utils;
using SolveTo.Http;

using UnityEngine;
using LitJson;
using SolveTo.Geometry2D;

namespace SolveTo
{
    /// <summary>
    /// Wraps the logic to use the unity framework to download from the ad server.
    /// This simplifies the asynchronous downloading process.
    /// </summary>
    public class AdManagerUnityProxy : IAdManagerProxy
    {
        protected bool loginSuccessful = false;
        protected int userMatchingDownloads = 0;

        protected bool loginDownloadDone = false;

        public AdManagerUnityProxy()
        {
        }

        /// <summary>
        /// Does nothing by default at this point
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Login in this session with the ad server
        /// Will call LoginCallback after everything is done (with or
        /// without error)
        /// </summary>
        public void Login(bool forceRelogin)
        {
            // Get the proper identifiers
			var pHelper = PlatformHelper.GetPlatformHelper();
            byte[] deviceIdentifier = pHelper.GetDeviceID();
            byte[] unityIdentifier = pHelper.GetUnityIdentifier();
            string networkOperator = pHelper.GetNetworkOperator();
			string userAgent = pHelper.GetUserAgent() == null ? "" : pHelper.GetUserAgent();

            // Extract mcc/mnc
            ushort ump_mcc = 0x0;
            ushort ump_mnc = 0x0;

			if (networkOperator.Length > 0)
			{
				string[] tokens = networkOperator.Split('-');
				if (tokens.Length == 2)
				{
					ushort.TryParse(tokens[0], out ump_mcc);
					ushort.TryParse(tokens[1], out ump_mnc);
				}
			}
                
            Logger.Log("Login", AdManager.VerboseMode.VERBOSE_LEVEL_1);
            
            NameValueCollection parameters = new NameValueCollection();
            parameters["unity"] = Utility.ByteArrayToHexString(unityIdentifier);
            parameters["device_id"] = Utility.ByteArrayToHexString(deviceIdentifier);
            parameters["mcc"] = ump_mcc.ToString();
            parameters["mnc"] = ump_mnc.ToString();
			parameters["sdk"] = Config.sdkVersionMajor + "." + Config.sdkVersionMinor + "." + Config.sdkVersionRevision;
            parameters["platform"] = ((int)PlatformHelper.GetInternalPlatform()).ToString();
			parameters["hostUrl"] = pHelper.GetPageAddress() == null ? "" : pHelper.GetPageAddress();
			parameters["ua"] = userAgent;
            
            this.loginDownloadDone = false;
            Download.Create(Config.loginUrl, Download.Method.POST, LoginCallback, parameters).Start();
        }
        
        /// <summary>
        /// Possibly clean stuff up
        /// </summary>
        public void OnStart()
        {
        }

        /// <summary>
        /// Possibly clean stuff up
        /// </summary>
        public void OnStop()
        {
        }

        /// <summary>
        /// Possibly clean stuff up
        /// </summary>
        public void OnDestroy()
        {
        }

        /// <summary>
        /// Handle login response
        /// </summary>
        /// <param name="download"></param>
        private void LoginCallback(Download download)
        {
            HttpResponse response = download.Response;
            bool success = !download.HasError && response != null && response.ResponseCode == 200;
            LoginResponseData data = null;
            AdManager.SetSessionId(null);
			
			if (success)
			{
				AdManager.UpdateSessionTimestamp(Time.time);

				// Try loading received JSON
                string asString = "";
                LoginResponse login = null;
				string skippedPart = "";
				
                try
                {
                    asString = EntityUtils.ToString(response.Entity);
					login = JsonMapper.ToObject<LoginResponse>(asString);
                    data = login.data;

                    if (login.errorCode == 0)
                    {
                        AdManager.SetSessionId(data.sessionID);
                        AdManager.SetAdUpdateInterval(data.adUpdateInterval);
						
						// Start user matching (if not required, login.userMatching is zero length array)
						StartUserMatching(login.userMatching);
                    }
                    else
                    {
                        Logger.LogError("Login error: " + login.errorMessage + "(" + login.errorCode + ")");
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e.Message + "\nResponse: " + asString + "=>" + skippedPart);
                }
			}

            if (AdManager.GetSessionId() != null)
            {
                Config.InitConfig(data);
                loginSuccessful = true;
            }
            else
            {
                loginSuccessful = false;
            }

            this.loginDownloadDone = true;
        }

        public bool LoginDone()
        {
            return loginDownloadDone && userMatchingDownloads == 0;
        }

        public bool LoginSuccessful()
        {
            return loginSuccessful;
        }

        /// <summary>
        /// Start user matching after login was successful and the user
        /// matching URL(s) is known.
        /// </summary>
        /// <param name="urls">Urls.</param>
        protected void StartUserMatching(string[] urls)
        {
			userMatchingDownloads = 0;

            if (urls == null || urls.Length == 0) return;
			
            foreach (string url in urls)
            {
                userMatchingDownloads++;
                Download.Create(url, Download.Method.GET, UserMatchingDownloadDone).Start();
            }
        }

        /// <summary>
        /// A user matching download finished, decrease counter.
        /// </summary>
        /// <param name="d">D.</param>
        protected void UserMatchingDownloadDone(Download d)
        {
            Logger.Log("UserMatching done: " + (d.Response != null ? d.Response.RequestUri.Host : ""), AdManager.VerboseMode.VERBOSE_LEVEL_3);
            userMatchingDownloads--;
        }
    }

}
