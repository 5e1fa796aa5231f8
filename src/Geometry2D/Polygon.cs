using System.Collections.Generic;
using UnityEngine;

namespace SolveTo.Geometry2D
{
	/// <summary>
	/// A convex polygon given by its vertices in order.
	/// </summary>
	internal class Polygon
	{
		internal Vector2[] vertices;

		internal Polygon(Vector2[] vertices)
		{
			this.vertices = vertices;
		}

		/// <summary>
		/// Gives the part of the polygon inside the rect, clipping it against each side in turn.
		/// </summary>
		internal Polygon Clip(Rect rect)
		{
			List<Vector2> points = new List<Vector2>(vertices);
			foreach (ClippingSide side in new ClippingSide[] { ClippingSide.Left, ClippingSide.Right, ClippingSide.Bottom, ClippingSide.Top })
			{
				points = ClipSide(points, rect, side);
			}
			return new Polygon(points.ToArray());
		}

		private static List<Vector2> ClipSide(List<Vector2> points, Rect rect, ClippingSide side)
		{
			List<Vector2> result = new List<Vector2>();
			for (int i = 0; i < points.Count; i++)
			{
				Vector2 start = points[i];
				Vector2 end = points[(i + 1) % points.Count];

				Clipped clipped = (Inside(start, rect, side) ? Clipped.None : Clipped.Start) | (Inside(end, rect, side) ? Clipped.None : Clipped.End);
				if (clipped == Clipped.Start || clipped == Clipped.End)
					result.Add(Intersect(start, end, rect, side));
				if (clipped == Clipped.None || clipped == Clipped.Start)
					result.Add(end);
			}
			return result;
		}

		private static bool Inside(Vector2 p, Rect rect, ClippingSide side)
		{
			switch (side)
			{
			case ClippingSide.Left:		return p.x >= rect.min.x;
			case ClippingSide.Right:	return p.x <= rect.max.x;
			case ClippingSide.Bottom:	return p.y >= rect.min.y;
			default:					return p.y <= rect.max.y;
			}
		}

		private static Vector2 Intersect(Vector2 start, Vector2 end, Rect rect, ClippingSide side)
		{
			if (side == ClippingSide.Left || side == ClippingSide.Right)
			{
				float x = side == ClippingSide.Left ? rect.min.x : rect.max.x;
				return new Vector2(x, start.y + (end.y - start.y) * (x - start.x) / (end.x - start.x));
			}
			float y = side == ClippingSide.Bottom ? rect.min.y : rect.max.y;
			return new Vector2(start.x + (end.x - start.x) * (y - start.y) / (end.y - start.y), y);
		}

		/// <summary>
		/// The enclosed area (shoelace formula); 0 for fewer than three vertices.
		/// </summary>
		internal float GetArea()
		{
			float area = 0f;
			for (int i = 0; i < vertices.Length; i++)
			{
				Vector2 a = vertices[i];
				Vector2 b = vertices[(i + 1) % vertices.Length];
				area += a.x * b.y - b.x * a.y;
			}
			return System.Math.Abs(area) / 2f;
		}

		/// <summary>
		/// Adds both ends of each edge, as GL.LINES draws them.
		/// </summary>
		internal void DrawDebug(ref List<Vector2> lines)
		{
			for (int i = 0; i < vertices.Length; i++)
			{
				lines.Add(vertices[i]);
				lines.Add(vertices[(i + 1) % vertices.Length]);
			}
		}
	}
}
