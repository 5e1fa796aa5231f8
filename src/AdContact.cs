/*
 * Pairs one ad space contact record with the AdContent it refers to. Each new AdContactData takes
 * the next value of a static counter as its adContactId.
 */
using UnityEngine;
using System.Reflection;

namespace SolveTo
{
	public class AdContact
	{
		[Obfuscation(Exclude=true)]
		public class AdContactData
		{
			internal string adSpaceName = "";
			public int adSpaceInstanceID = 0;
			public int adContactBits = 0;
			public int adExposures = 0;
			public uint adContactId = 0;
			
			public AdContactData(string adSpaceName, int adSpaceInstanceID, int adContactBits, int adExposures)
			{
				this.adSpaceName = adSpaceName;	
				this.adSpaceInstanceID = adSpaceInstanceID;
				this.adContactBits = adContactBits;
				this.adExposures = adExposures;
				// Pre-increment gives the first record 1 and the second 2, so 0 never appears as
				// an assigned id. The counter is the static field on AdContact and is shared by
				// every record.
				this.adContactId = ++id;
			}
		}
		
		internal AdContent adContent = null;
		internal AdContact.AdContactData data = null;
		
		internal AdContact(AdContact.AdContactData data, AdContent adContent)
		{
			this.adContent = adContent;
			this.data = data;
		}
		
		static uint id = 0;
		
	}
}
