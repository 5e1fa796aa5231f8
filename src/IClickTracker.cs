using UnityEngine;

namespace SolveTo
{
	/// <summary>
	/// Base class for tracking clicks on the content of an AdSpace.
	/// </summary>
	public abstract class IClickTracker : MonoBehaviour
	{
		/// <summary>
		/// Eventhandler to implement tracking for a click on the AdSpaces content
		/// </summary>
		abstract public void OnClick (AdSpaceComponent adSpace);
	}
}
