/*
 * Checks that clipping a 1024 by 768 screen polygon against an ad's rect keeps only the part on
 * screen, and that DrawDebug turns the clipped polygon into a closed list of edge endpoints. Both
 * tests build their polygons through Visible, so every expected area is the overlap of the ad's
 * rect with the screen.
 */
using System.Collections.Generic;
using SolveTo.Geometry2D;
using UnityEngine;
using Xunit;
using GeoRect = SolveTo.Geometry2D.Rect;

namespace SolveTo.Tests
{
	/// <summary>The screen polygon clipped by an ad's screen rect, as AdSpaceGUI.CalcDebugPolygon does it.</summary>
	public class GeometryTests
	{
		private static Polygon Visible(float xMin, float yMin, float xMax, float yMax)
		{
			Polygon screen = new Polygon(new Vector2[] { new Vector2(0, 0), new Vector2(1024, 0), new Vector2(1024, 768), new Vector2(0, 768) });
			return screen.Clip(new GeoRect(new Vector2(xMin, yMin), new Vector2(xMax, yMax)));
		}

		[Fact]
		public void ClipKeepsTheVisiblePartOfTheAd()
		{
			Assert.Equal(320f * 50f, Visible(100, 100, 420, 150).GetArea(), 2);
			Assert.Equal(160f * 50f, Visible(864, 100, 1184, 150).GetArea(), 2);
			// The rect from (-100,-20) to (220,30) overlaps the screen from 0 to 220 in x and 0 to
			// 30 in y, so 220 by 30 remains; the last argument compares to two decimal places.
			Assert.Equal(220f * 30f, Visible(-100, -20, 220, 30).GetArea(), 2);
			Assert.Equal(50f * 30f, Visible(974, 738, 1274, 988).GetArea(), 2);
		}

		[Fact]
		public void DrawDebugAddsBothEndsOfEachEdgeAndNothingOffScreen()
		{
			Polygon polygon = Visible(-100, -20, 220, 30);
			List<Vector2> lines = new List<Vector2>();
			polygon.DrawDebug(ref lines);

			int n = polygon.vertices.Length;
			Assert.Equal(4, n);
			Assert.Equal(2 * n, lines.Count);
			for (int i = 0; i < n; i++)
			{
				Assert.Equal(polygon.vertices[i], lines[2 * i]);
				// Each edge's end must be the next edge's start, and the modulo wraps the last
				// edge back onto the first vertex.
				Assert.Equal(lines[2 * i + 1], lines[(2 * i + 2) % (2 * n)]);
			}

			// This rect starts at x 1100, right of the 1024 wide screen, so nothing is left and
			// DrawDebug must add no points.
			Polygon offScreen = Visible(1100, 100, 1420, 150);
			lines.Clear();
			offScreen.DrawDebug(ref lines);
			Assert.Equal(0f, offScreen.GetArea());
			Assert.Empty(lines);
		}
	}
}
