using SolveTo.Http;

using UnityEngine;

namespace SolveTo
{
	/// <summary>
	/// Attach this script to your WP overlay (e.g. custom close/open script) to trigger a tracking.
	/// It basically informs the platform script and all attached AdSpace that an overlay has been
	/// opened/closed and will call a tracking method for each overlay AdSpace once.
	/// </summary>
	public abstract class IOverlayTracker : MonoBehaviour
	{
		/// <summary>
		/// Call this whenever the overlay becomes visible.
		/// Starting point of the animation, in case the overlay flies in. 
		/// This will trigger a tracking.
		/// </summary>
		/// <param name="gameObjectPath">Path of the overlay game object that became active.</param>
		abstract public void OnOpen(string gameObjectPath);

		/// <summary>
		/// Call this whenever the overlay is closed.
		/// End point of the animation, in case the overlay is pushed away.
		/// This will register a closing event at the Ad Server.
		/// </summary>
		/// <param name="gameObjectPath">Path of the overlay game object that became inactive.</param>
		abstract public void OnClose(string gameObjectPath);
	}
}
