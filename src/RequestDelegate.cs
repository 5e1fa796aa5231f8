using System;

namespace SolveTo
{
	/// <summary>
	/// Delegate for calling back when an AdContent (e.g. image) is successfully downloaded.
	/// </summary>
	internal delegate void RequestDelegate(AdContent adContent);	
}
