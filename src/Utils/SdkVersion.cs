/*
 * Plain holder for a major, minor and revision version number.
 */
using System.IO.Compression;
using UnityEngine;

namespace SolveTo.Utils
{
	public class SdkVersion
	{
		public SdkVersion ()
		{
		}
		
		public int major;
		public int minor;
		public int revision;
	}
}
