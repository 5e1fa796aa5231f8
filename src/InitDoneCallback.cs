using System;

using SolveTo.Http;

using UnityEngine;

namespace SolveTo
{
	/// <summary>
	/// Delegate called back when the AdManager successfully finished initialization.
	/// </summary>
	public delegate void InitDoneCallback (bool success);
}
