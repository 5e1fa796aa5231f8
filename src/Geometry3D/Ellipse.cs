/*
 * Projects an ellipsoid to a 2D screen ellipse and a 3D line segment to a 2D segment. The
 * ellipsoid becomes a quadric. The cone of camera rays touching it is built, and that cone is cut
 * by the near clip plane to give the outline.
 */
using UnityEngine;
using SolveTo.Math;
using SolveTo.Geometry2D;


namespace SolveTo.Geometry3D
{ 
	internal class Ellipsoid
	{
		internal Vector3 center; 
		/// <summary>
		/// Semi-axis lengths along each entry of axis; each must be non-zero, since ToCoefficients
		/// divides by them.
		/// </summary>
		internal Vector3 extends;
		internal Vector3[] axis;

		internal Ellipsoid()
		{
			center = Vector3.zero;
			extends = Vector3.one;
			axis = new Vector3[3] { Vector3.right, Vector3.up, Vector3.forward };
		}
		
		internal Ellipsoid(Vector3 center, Vector3[] axis, Vector3 extends)
		{
			this.center = center;
			this.axis = axis;
			this.extends = extends;
		}

		internal Ellipse2 ProjectToScreen(Camera cam)
		{
			float fovy = Mathf.Deg2Rad * cam.fieldOfView;
			float fovx = 2 * Mathf.Atan(Mathf.Tan(fovy * 0.5f) * cam.aspect);

			Vector3 campos = cam.transform.position; 
			Vector3 right = cam.transform.right.normalized * 2 * Mathf.Tan(fovx * 0.5f) * cam.nearClipPlane;
			Vector3 up = cam.transform.up.normalized * 2 * Mathf.Tan(fovy * 0.5f) * cam.nearClipPlane;
			Plane plane = new Plane(cam.transform.forward.normalized, cam.transform.position
				+ cam.nearClipPlane * cam.transform.forward.normalized);
			
			Ellipsoid ell = this;
			Matrix3 A; Vector3 B; float C;
			ell.ToCoefficients(out A, out B, out C);
			
			Vector3 E = A * campos;
			float k1 = Vector3.Dot(campos, E);
			float k2 = Vector3.Dot(B, campos);
			
			// For a ray campos + t*u, the quadric is a quadratic in t whose discriminant is u'Mu
			// with M below. It is zero exactly where the ray grazes the ellipsoid, which traces
			// the silhouette cone.
			float lambda = 4f * (k1 + k2 + C);
			
			Vector3 v = B + 2f * E;
			Matrix3 M = Matrix3.TensorProduct(v, v) - lambda * A;
			Vector3 w0 = M * right;
			Vector3 w1 = M * up;
			Vector3 w2 = M * plane.normal;
			
			float d = -plane.GetDistanceToPoint(campos);
			
			Matrix2 A0 = Matrix2.identity; 
			Vector2 B0 = new Vector2();

			// A near-plane point is campos + d*normal + x*right + y*up, where d equals
			// nearClipPlane. Because right and up span the full near-plane width and height, x and
			// y run from -0.5 to 0.5 across the view.
			A0[0, 0] = Vector3.Dot(right, w0);
			A0[0, 1] = Vector3.Dot(right, w1);
			A0[1, 1] = Vector3.Dot(up, w1);
			A0[1, 0] = A0[0, 1];
			B0[0] = 2f * d * Vector3.Dot(right, w2);
			B0[1] = 2f * d * Vector3.Dot(up, w2);
			float C0 = d * d * Vector3.Dot(plane.normal, w2);
			
			Ellipse2 ret = new Ellipse2();
			ret.FromCoefficients(A0, B0, C0);
			
			// Moves the origin to the view corner, so 0 to 1 covers the visible area.
			ret.center += Vector2.one * 0.5f;
			return ret;
		}

		protected void ToCoefficients(out Matrix3 A, out Vector3 B, out float C)
		{
			Vector3 pa = axis[0] / extends[0];
			Vector3 pb = axis[1] / extends[1];
			Vector3 pc = axis[2] / extends[2];
			// Expanding (x-center)'A(x-center) - 1 = 0 gives these B and C. With orthonormal axes,
			// center + extends[0]*axis[0] makes the quadratic part 1, so it lies on the surface.
			A = Matrix3.TensorProduct(pa, pa) + Matrix3.TensorProduct(pb, pb) + Matrix3.TensorProduct(pc, pc);
			B = -2f * (A * center); 
			C = A.QForm(center, center) - 1;
		}
	}

	internal class LineSegment
	{
		internal Vector3 s;
		internal Vector3 t;

		internal LineSegment(Vector3 start, Vector3 end)
		{
			s = start;
			t = end;
		}

		internal float GetLength()
		{
			return Vector3.Distance(s, t);
		}

		internal Geometry2D.LineSegment ProjectToScreen(Camera cam)
		{
			Vector2 s2 = (Vector2)cam.WorldToScreenPoint(s);
			Vector2 t2 = (Vector2)cam.WorldToScreenPoint(t);
			return new Geometry2D.LineSegment(s2, t2);
		}

		internal void DrawDebug()
		{
			Debug.DrawLine(s, t, Color.red);
		}
	}
}
