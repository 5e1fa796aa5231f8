#region usings
using System.Collections.Specialized;
using System.Reflection;
using LitJson;

#endregion

namespace SolveTo.Utils
{
	/// <summary>
	/// Error handler.
	/// Contains all known error codes and descriptions for the SDK.
	/// </summary>
	internal class ErrorHandler
	{
		/// <summary>
		/// Error codes reported by the server or sent to the server by the client.
		/// </summary>
		internal enum ErrorCodes
		{
			OK											= 0,
			
			//general errors
			INVALID_FIELDS								= 2,
			INVALID_CREDENTIALS							= 3,
			INVALID_SESSION								= 4,
			
			//request errors - could not happen
			REQUEST_INVALID_ADSPACE_NAME				= 5,
			REQUEST_INVALID_ADSPACE_FORMAT				= 6,
			REQUEST_INVALID_ADSPACE_CATEGORY			= 7,
			
			//request errors
			REQUEST_COULD_NOT_CREATE_ADSPACE			= 8,
			REQUEST_CURRENTLY_NO_CONTENT				= 9,
			
			//track errors
			TRACK_UNKNOWN_ADSPACE						= 10,
			TRACK_ADSPACE_HAS_NO_CONTENT				= 11,
			TRACK_COULD_NOT_SAVE_ADCONTACT				= 12,
			TRACK_NO_COMMITMENT_IN_PROGRESS				= 13,
			
			//tweaking errors
			TWEAKING_NOT_ACTIVATED						= 15,
			
			TRACK_INVALID_ADCONTACT_TYPE				= 16,
			TRACK_COOLOFF_IN_PROGRESS					= 17,
			TRACK_CONTACT_LIMIT_REACHED					= 18,
			TRACK_CAMPAIGN_LIMITS_REACHED				= 19,
			INVALID_SDK									= 20,
			LOGIN_DECODE_FAILED							= 21,
			INVALID_PLATFORM							= 22,
			TRACK_NO_CONTACT							= 23,
			REQUEST_INVALID_ADENVIRONMENT				= 24,
			UNKNOWN_GAME								= 25,
			CLIENT_UNSUPPORTED_ADCONTENT				= 26,
			INVALID_REQUEST								= 27,
			REQUEST_INVALID_ADSPACEINSTANCEID			= 28,
			BRANDING_ADSPACE_NOT_ALLOWED				= 29
		}

		/// <summary>
		/// Determines if the given error code means that a new session should be recreated.
		/// </summary>
		/// <returns>
		/// <c>true</c> if it is necessary to create a new session; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='errorCode'>
		/// The error code.
		/// </param>
		internal static bool HandleByNewSession(int errorCode)
		{
			ErrorCodes code = (ErrorCodes)errorCode;
			return code == ErrorCodes.INVALID_SESSION;
		}

		/// <summary>
		/// Determines if the given error code means that a resending should be done.
		/// </summary>
		/// <returns>
		/// <c>true</c> if it is necessary to resend the message; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='errorCode'>
		/// The error code.
		/// </param>
		internal static bool HandleByResending(int errorCode)
		{
			ErrorCodes code = (ErrorCodes)errorCode;
			
			switch (code) {
			case ErrorCodes.TRACK_COULD_NOT_SAVE_ADCONTACT:
			case ErrorCodes.REQUEST_COULD_NOT_CREATE_ADSPACE:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Determines if the given error code means that the with this error code
		/// related adspace instance should request new content.
		/// </summary>
		/// <returns>
		/// <c>true</c> if it is necessary to request new content; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='errorCode'>
		/// The error code.
		/// </param>
		internal static bool HandleByNewContent(int errorCode)
		{
			ErrorCodes code = (ErrorCodes)errorCode;
			
			switch (code) {
			case ErrorCodes.TRACK_ADSPACE_HAS_NO_CONTENT:
			case ErrorCodes.TRACK_CAMPAIGN_LIMITS_REACHED:
			case ErrorCodes.TRACK_INVALID_ADCONTACT_TYPE:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Determines if the given error code means that all further tracking attempts has to be deactivated.
		/// </summary>
		/// <returns>
		/// <c>true</c> if it is necessary to do no tracking attempts; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='errorCode'>
		/// The error code.
		/// </param>
		internal static bool HandleByDontTrack(int errorCode)
		{
			ErrorCodes code = (ErrorCodes)errorCode;
			
			switch (code) {
			case ErrorCodes.TRACK_COOLOFF_IN_PROGRESS:
			case ErrorCodes.TRACK_CONTACT_LIMIT_REACHED:
			case ErrorCodes.TRACK_NO_COMMITMENT_IN_PROGRESS:
				return true;
			default:
				return false;	
			}
		}

		#pragma warning disable 0169
		[Obfuscation(Exclude = true)]
		internal struct ClientError
		{
			public int errorCode;
			public string errorMessage;
			public string adSpaceName;
		}
		#pragma warning restore 0169
		internal static void SendToServer(ErrorCodes errorCode, string message, string adSpaceName = "")
		{
			ClientError error;
			error.adSpaceName = adSpaceName;
			error.errorCode = (int)errorCode;
			error.errorMessage = message;

			NameValueCollection parameters = new NameValueCollection();
			//set json request parameter
			parameters["jsonData"] = JsonMapper.ToJson(error);
			//set mandatory session id request parameter
			parameters["sessionID"] = AdManager.sessionId;
			
			Download.Create(Config.clientErrorUrl, Download.Method.POST, null /*continue sending*/, parameters, null, null).Start();
		}
	}
}
