// Stand-in for the Unity engine (UnityEngine.WWWForm): an url-encoded form.
using System;
using System.Collections;
using System.Text;

namespace UnityEngine
{
	/// <summary>Form fields to POST with WWW.</summary>
	public class WWWForm
	{
		private readonly StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0)
				fields.Append('&');
			fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}

		public Hashtable headers
		{
			get
			{
				Hashtable table = new Hashtable();
				table["Content-Type"] = "application/x-www-form-urlencoded";
				return table;
			}
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }
	}
}
