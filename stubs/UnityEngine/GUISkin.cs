// Stand-in for the Unity engine (UnityEngine.GUISkin).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>The styles of the GUI.</summary>
	public class GUISkin
	{
		private readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string styleName)
		{
			if (!styles.ContainsKey(styleName))
				styles[styleName] = new GUIStyle();
			return styles[styleName];
		}
	}
}
