/*
 * Supplies iOS device details through native functions linked into the app: a device ID, a carrier
 * name, a user agent and point/pixel conversion. Each string getter catches exceptions from its
 * native call, logs a warning and returns an empty string. GetDeviceID treats that empty string as
 * "not available".
 */
using System;
using UnityEngine;
using SolveTo;

namespace SolveTo.Utils
{
	public class iOSHelper : PlatformHelper
	{	
        #region DllImports
        [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "GATiOSHelper_GetIDFA")]
        private static extern string GATiOSHelper_GetIDFA();

        [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "GATiOSHelper_GetUDID")]
        private static extern string GATiOSHelper_GetUDID();

        [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "GATiOSHelper_GetNetworkOperator")]
        private static extern string GATiOSHelper_GetNetworkOperator();

        [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "GATiOSHelper_GetUserAgent")]
        private static extern string GATiOSHelper_GetUserAgent();

        [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "GATiOSHelper_PxToPt")]
        private static extern int GATiOSHelper_PxToPt(int px);

        [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "GATiOSHelper_PtToPx")]
        private static extern int GATiOSHelper_PtToPx(int pt);
        #endregion DllImports

        /// <summary>
        /// Both conversions are done entirely on the native side, and no scaling happens in managed
        /// code.
        /// </summary>
        public int PxToPt(int px) {
			return GATiOSHelper_PxToPt(px);
		}
		
		public int PtToPx(int pt) {
			return GATiOSHelper_PtToPx(pt);
		}

		/// <summary>
		/// Prefers the advertising identifier and falls back to the UDID only when that comes back
		/// empty; with both empty the result is an empty array. A value like "AB-CD" becomes "ABCD"
		/// before Utility.HexStringToByteArray turns it into bytes.
		/// </summary>
		public override byte[] GetDeviceID() {
            // ADID/IDFA/UDID
            byte[] deviceID = new byte[0];
            string adid = GetAdvertisingIdentifier();
            if (adid.Length == 0)
                adid = GetUDID();
            
            if (adid.Length > 0) {
                adid = adid.Replace("-", "");    // should be no "-", but removing to be safe
                deviceID = Utility.HexStringToByteArray(adid);
            }
            
            return deviceID;
		}

		private string GetUDID() {
			string deviceID = "";

			try {
				deviceID = GATiOSHelper_GetUDID();
			} catch(Exception exception) {
				Debug.LogWarning("Failed to get DeviceID: " + exception);
			}

			return deviceID;
		}
		
		/// <summary>
		/// Queried first by GetDeviceID; an empty result sends it on to GetUDID.
		/// </summary>
		private string GetAdvertisingIdentifier() {
			string advertisingIdentifier = "";
			
			try {
				advertisingIdentifier = GATiOSHelper_GetIDFA();
			} catch(Exception exception) {
				Debug.LogWarning("Failed to get AdvertisingIdentifier: " + exception);
			}
			
			return advertisingIdentifier;
		}

		public override string GetNetworkOperator()
		{
            String carrier = "";
            try
            {
                carrier = GATiOSHelper_GetNetworkOperator();
            }
            catch (Exception exception)
            {
                Debug.LogWarning("Failed to get NetworkOperator: " + exception);
            }
            return carrier;
        }

		public override string GetUserAgent()
		{
            String userAgent = "";
            try
            {
                userAgent = GATiOSHelper_GetUserAgent();
            }
            catch (Exception exception)
            {
                Debug.LogWarning("Failed to get UserAgent: " + exception);
            }
            return userAgent;
        }
		
		/// <summary>
		/// Each call creates a new native-backed download client, so the caller owns it. Its native
		/// handle is released only when its finalizer runs.
		/// </summary>
		public override IDownloadClient GetDownloadClient()
		{
            return new iOSDownloadClient(true);
        }
	}
}
