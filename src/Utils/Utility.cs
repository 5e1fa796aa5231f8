/*
 * Static helpers used across the SDK: Unity scene paths, ASCII and hex byte conversions,
 * power-of-two rounding, endian-aware integer encoding, SDK version strings from Config, input
 * detection, ad-size lookup and case conversion. The methods stand apart from one another, except
 * that NearestPOT builds on LargerPOT, the GetBytes overloads rely on ReverseBytes, and AnyInput
 * keeps the last mouse position between calls.
 */
using System;
using System.IO.Compression;
using System.IO;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using LitJson;
using SolveTo.Http;
using System.Collections.Generic;
using System.Globalization;

namespace SolveTo.Utils
{
	public class Utility
	{
		/// <summary>
		/// Walks from the object up through its parents, prepending each name, so a child under
		/// Root gives "/Root/Child"; null gives an empty string.
		/// </summary>
		public static string GetGameObjectPath(GameObject o)
		{
		    string path = "";
			Transform t = null;
			if(o != null)
				t = o.transform;
			
		    while (t != null)
		    {
		        path = "/" + t.name + path;
				t = t.parent;
		    }
		    
		    return path;
		}
		
		internal static byte[] StringToByteArray(String str)
		{
		    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
		    return encoding.GetBytes(str);
		}
		
		internal static string ByteArrayToString(byte[] arr)
		{
		    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
		    return encoding.GetString(arr);
		}
		
		/// <summary>
		/// Rounds up to a power of two by smearing the highest set bit of number-1 into every lower
		/// bit: 20 becomes 19 (10011), then 11111 (31), then 32; an exact power such as 16 returns
		/// itself.
		/// </summary>
		internal static int LargerPOT(int number)
		{
		  number--;
		  number |= number >> 1;
		  number |= number >> 2;
		  number |= number >> 4;
		  number |= number >> 8;
		  number |= number >> 16;
		  number++;
		  return number;
		}

		/// <summary>
		/// Picks whichever neighbouring power of two is closer and takes the larger on a tie: 20
		/// lies between 16 and 32, and since 12 &gt; 4 it returns 16; 24 ties at 8 and returns 32.
		/// </summary>
		internal static int NearestPOT(int number)
		{
		  int np2 = LargerPOT(number);
		  int sp2 = np2 / 2;
		  
		  if((np2-number)>(number-sp2))
		  	return sp2;
		  else
		  	return np2;
		}
		
 		internal static string GetTempPath()
        {
            return Application.temporaryCachePath + System.IO.Path.DirectorySeparatorChar;
        }
		
		internal static string GetiPhoneDocumentsPath (){
			// your game is: /var/mobile/Applications/<application UID>/myGame.app
			// we walk up one directory -- to /var/mobile/Applications/<application UID>/
			string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5); 

			path = path.Substring(0, path.LastIndexOf('/'));
			return path + "/Documents";
		}
		
		public static bool IsMobile(){
			PlatformHelper.Platform internalPlatform = PlatformHelper.GetInternalPlatform();
			return (internalPlatform==PlatformHelper.Platform.Android || internalPlatform==PlatformHelper.Platform.IPhonePlayer);
		}
		
		
		public static int GetSdkVersionMajor(){
			return Convert.ToInt32(SolveTo.Config.sdkVersionMajor);	
		}
		public static int GetSdkVersionMinor(){
			return Convert.ToInt32(SolveTo.Config.sdkVersionMinor);	
		}
		public static int GetSdkVersionRevision(){
			return Convert.ToInt32(SolveTo.Config.sdkVersionRevision);	
		}
		public static String GetSdkVersion(){
			return SolveTo.Config.sdkVersionMajor+"."+SolveTo.Config.sdkVersionMinor+"."+SolveTo.Config.sdkVersionRevision;
		}
		
		static String GetMD5(byte[] data){
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(data);
	
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2"));
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Only creates the request; the caller has to wait for the WWW to finish before reading
		/// it.
		/// </summary>
		public static WWW GetSdkVersionFromServer(){
			return new WWW(SolveTo.Config.sdkUrl);
		}
		
		static Vector3 lastMousePosition = new Vector3();
		/// <summary>
		/// Any nonzero accumulated acceleration, a touch, a key, or a mouse move since the previous
		/// call counts as input; because lastMousePosition is updated on each call, a mouse that
		/// stops reports movement only once.
		/// </summary>
		internal static bool AnyInput(){
			Vector3 mouse = Vector3.zero;
			for(int i=0;i<Input.accelerationEventCount;i++){
				AccelerationEvent ev = Input.GetAccelerationEvent(i);
				mouse += ev.acceleration * ev.deltaTime;
			}
			
			bool mouseOk = mouse.magnitude != 0;
			bool touchOk = Input.touchCount != 0;
			bool inputOk = Input.anyKey || Input.anyKeyDown;
			bool mousPosOk = Input.mousePosition != lastMousePosition;
			lastMousePosition = Input.mousePosition;
			
			return mouseOk || touchOk || inputOk || mousPosOk;
		}
		
		internal static String Validate<T>(SendQueue<T>.SendingResponse sendingResponse){
			return "";
		}
		
		/// <summary>
		/// Reverses in place and returns the same array, so the caller's array is changed.
		/// </summary>
		internal static byte[] ReverseBytes(byte[] inArray)
        {
            byte tmp;
            int highCtr = inArray.Length-1;

            for(int ctr = 0; ctr < inArray.Length / 2; ctr++) {
                tmp           = inArray[ctr];
                inArray[ctr] = inArray[highCtr];
                inArray[highCtr] = tmp;
                highCtr -= 1;
            } //byte swapper
            return inArray;
        } 
		
		/// <summary>
		/// Bytes are reversed when host order differs from the requested one: networkOrder true
		/// gives big-endian and false gives little-endian, so 0x0102 with true is {0x01, 0x02} on
		/// any host.
		/// </summary>
		internal static byte[] GetBytes(UInt16 value, bool networkOrder)
		{
			if(BitConverter.IsLittleEndian == networkOrder)
				return ReverseBytes(BitConverter.GetBytes(value));
			return BitConverter.GetBytes(value);
		}
		
		internal static byte[] GetBytes(Int32 value, bool networkOrder)
		{
			if(BitConverter.IsLittleEndian == networkOrder)
				return ReverseBytes(BitConverter.GetBytes(value));
			return BitConverter.GetBytes(value);
		}
		
		internal static byte[] GetBytes(UInt64 value, bool networkOrder)
		{
			if(BitConverter.IsLittleEndian == networkOrder)
				return ReverseBytes(BitConverter.GetBytes(value));
			return BitConverter.GetBytes(value);
		}
		
		/// <summary>
		/// Converts to a float rounded to three decimals, so 1.23456 becomes 1.235.
		/// </summary>
		public static ImporterFunc<double,float> importer = input => (float)Math.Round(Convert.ToSingle(input),3);
		
		/// <summary>
		/// Sorts in place by negating CompareTo, so {1, 3, 2} becomes {3, 2, 1}.
		/// </summary>
		internal static class ArraySorter<T> where T: IComparable
		{
		    internal static void SortDescending(T[] array)
		    {
		        Array.Sort(array, s_Comparer);
		    }

		    private static ReverseComparer s_Comparer = new ReverseComparer();

		    private class ReverseComparer : IComparer<T>
		    {
		        public int Compare(T object1, T object2)
		        {
		            return -object1.CompareTo(object2);
		        }
		    }
		}
		
		public enum Case{PascalCase,CamelCase};
		
		/// <summary>
		/// For CamelCase every word is lowercased, and each word added after some text already
		/// exists gets an uppercase first letter: "ad_format_name" split on '_' gives
		/// "adFormatName"; empty pieces add nothing.
		/// </summary>
		public static String ConvertCaseString(String phrase, Case cases, params char[] delimiters)
	    {
	        string[] splittedWords = phrase.Split(delimiters);//split words based on some characters

	        StringBuilder builder = new StringBuilder();
			if(cases==Case.CamelCase){
				foreach (string word in splittedWords)
				{
				    var camelCasedWord = word.ToLower();
				    char[] chars = camelCasedWord.ToCharArray ();
					if(chars.Length > 0 && builder.Length > 0)
		            	chars [0] = new string(chars [0],1).ToUpper()[0];
					camelCasedWord = new string(chars);
					
				    builder.Append(camelCasedWord);
				}
				
			}
			if(cases==Case.PascalCase)
				return phrase;
	        return builder.ToString();
	    }
		
		/// <summary>
		/// Interstitials take the current screen size in pixels; unknown formats log a warning and
		/// return (0, 0).
		/// </summary>
		public static Vector2 GetDimensions(AdFormat format){
			switch(format){
				case AdFormat.BANNER_300x250:
					return new Vector2(300,250);
				case AdFormat.BANNER_320x50:
					return new Vector2(320,50);
				case AdFormat.BANNER_160x600:
					return new Vector2(160,600);
				case AdFormat.BANNER_728x90:
					return new Vector2(728,90);
				case AdFormat.INTERSTITIAL:
					return new Vector2(Screen.width,Screen.height);
				default:
					Logger.LogWarning("Unknown dimensions("+format.ToString()+")");
					return Vector2.zero;
			}
		}
		
		/// <summary>
		/// Strips dashes and parses hex pairs into at most 16 bytes; a short string leaves trailing
		/// zero bytes, a final odd digit is ignored, and non-hex text throws FormatException from
		/// byte.Parse.
		/// </summary>
		internal static byte[] UUIDStringToByteArray(String uuid){
			String hex = uuid.Replace("-", "");
		    int index = 0;
		    byte[] buffer = new byte[16];
		    for (int i = 0; i + 1 < hex.Length && index < buffer.Length; i += 2)
		    {
		        buffer[index++] = byte.Parse(hex[i].ToString() + hex[i + 1].ToString(),
		                NumberStyles.HexNumber);
		    }
			return buffer;
		}
		
		/// <summary>
		/// Writes two uppercase hex digits per byte, so {10, 255} gives "0AFF".
		/// </summary>
		public static String ByteArrayToHexString(byte[] array){
			StringBuilder hex = new StringBuilder(array.Length);
			foreach(byte b in array){
				hex.Append(b.ToString("X2"));
			}
			return hex.ToString();
		}
		
		/// <summary>
		/// Reads two digits per byte, so "0aFF" gives {0x0A, 0xFF}; an odd last digit is dropped,
		/// and any non-hex pair returns an empty array instead of throwing.
		/// </summary>
		public static byte[] HexStringToByteArray(String text){
			byte[] bytes = new byte[text.Length / 2];
			try {
			    for (int i = 0; i + 1 < text.Length; i += 2)
			        bytes[i /2] = byte.Parse(text[i].ToString()+text[i+1].ToString(), System.Globalization.NumberStyles.HexNumber);
			    }
				catch (FormatException)
				{
					return new byte[0];
				}
			return bytes;
		}
	}
}
