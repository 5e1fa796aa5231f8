// Stand-in for the Unity engine (UnityEngine.GL): a plain renderer that keeps the lines drawn
// in the current frame (host side), each set with its colour.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Low level drawing.</summary>
	public static class GL
	{
		public const int LINES = 1;

		/// <summary>The line sets drawn this frame: colour and vertices, two a line.</summary>
		public static readonly List<(Color color, List<Vector3> vertices)> lines = new List<(Color, List<Vector3>)>();

		private static Color color;
		private static List<Vector3> vertices;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }

		public static void Begin(int mode)
		{
			vertices = new List<Vector3>();
		}

		public static void Color(Color c)
		{
			color = c;
		}

		public static void Vertex(Vector3 v)
		{
			vertices.Add(v);
		}

		public static void End()
		{
			lines.Add((color, vertices));
		}
	}
}
