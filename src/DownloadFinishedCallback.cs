using System;

using SolveTo.Http;

using UnityEngine;

namespace SolveTo
{
	/// <summary>
	/// Delegate that is called back when the download of any kind has finished.
	/// </summary>
	public delegate void DownloadFinishedCallback (Download download);
}
