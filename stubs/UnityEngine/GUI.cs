// Stand-in for the Unity engine (UnityEngine.GUI): a plain renderer that keeps what was drawn
// in the current frame (host side: textures and labels).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>The immediate mode GUI.</summary>
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		/// <summary>The textures drawn this frame, with their screen rect and texture coordinates.</summary>
		public static readonly List<(Texture texture, Rect position, Rect texCoords)> textures = new List<(Texture, Rect, Rect)>();

		/// <summary>The window titles and label texts drawn this frame.</summary>
		public static readonly List<string> labels = new List<string>();

		public static GUISkin skin { get; } = new GUISkin();

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			labels.Add(text);
			func(id);
			return clientRect;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			labels.Add(text);
		}

		public static void DragWindow(Rect position)
		{
		}

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
			textures.Add((image, position, texCoords));
		}
	}
}
