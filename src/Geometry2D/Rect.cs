using UnityEngine;

namespace SolveTo.Geometry2D
{
	/// <summary>
	/// An axis-aligned rectangle given by its lowest and highest corner.
	/// </summary>
	internal class Rect
	{
		internal Vector2 min;
		internal Vector2 max;

		internal Rect(Vector2 min, Vector2 max)
		{
			this.min = min;
			this.max = max;
		}
	}
}
