/*
 * Checks the geometry types against hand-computed answers: ray tests on a triangle, a transformed
 * box and a sphere, projections and signed distances for rays and planes, and the vector,
 * quaternion and rectangle helpers. Each hit comes with the misses around it: outside, behind,
 * parallel or out of reach.
 */
using System;
using LorvaRia;
using Sce.PlayStation.Core;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Triangles, boxes, spheres, rays and planes; the helpers in Extensions.</summary>
	public class GeometryTests
	{
		static Ray RayAt(float X, float Y, float Z, float NX, float NY, float NZ)
		{
			var p = new Vector3(X, Y, Z);
			var n = new Vector3(NX, NY, NZ);
			// Builds a ray from a start point and a direction.
			return new Ray(ref p, ref n, false);
		}

		[Fact]
		public void TriangleHitsInFrontInsideOnly()
		{
			var t = new Triangle() { PointA = new Vector3(0, 0, 0), PointB = new Vector3(4, 0, 0), PointC = new Vector3(0, 4, 0) };
			var hit = RayAt(1, 1, 5, 0, 0, -1);
			Vector3 at;
			Assert.True(t.IntersectsWith(ref hit));
			Assert.True(t.Intersect(ref hit, out at));
			Device.Near(new Vector3(1, 1, 0), at);

			// (3,3) lies past the edge x + y = 4; the other two point away or run alongside.
			var outside = RayAt(3, 3, 5, 0, 0, -1);
			var behind = RayAt(1, 1, 5, 0, 0, 1);
			var parallel = RayAt(1, 1, 5, 1, 0, 0);
			foreach (var r in new Ray[] { outside, behind, parallel })
			{
				var ray = r;
				Assert.False(t.IntersectsWith(ref ray));
				Assert.False(t.Intersect(ref ray, out at));
				// A miss leaves the out point at zero.
				Assert.Equal(Vector3.Zero, at);
			}
		}

		[Fact]
		public void BoxTestsUseTheTransformedCorners()
		{
			var box = new AABB() { Min = new Vector3(-1, -1, -1), Max = new Vector3(1, 1, 1) };
			var world = Matrix4.Translation(new Vector3(10, 0, 0)) * Matrix4.Scale(new Vector3(-2, 1, 1));
			// Scale −2 turns x from −1..1 into 2..−2 and the shift gives 12..8; min and max still
			// come out ordered as 8 and 12.
			box.Transform(ref world);
			Device.Near(new Vector3(8, -1, -1), box.CurrentMin);
			Device.Near(new Vector3(12, 1, 1), box.CurrentMax);

			var inside = RayAt(10, 0, 0, 0, 1, 0);
			var hit = RayAt(0, 0, 0, 1, 0, 0);
			var miss = RayAt(0, 5, 0, 1, 0, 0);
			var away = RayAt(0, 0, 0, -1, 0, 0);
			// Starts at z −9, inside the box's x and y range, and enters through z −1.
			var along = RayAt(10, 0, -9, 0, 0, 1);
			Assert.True(box.IntersectsWith(ref inside));
			Assert.True(box.IntersectsWith(ref hit));
			Assert.True(box.IntersectsWith(ref along));
			Assert.False(box.IntersectsWith(ref miss));
			Assert.False(box.IntersectsWith(ref away));

			// Equal entry distances on X and Y: a tied axis is taken, not the unentered Z.
			var unit = new AABB() { Min = new Vector3(-1, -1, -1), Max = new Vector3(1, 1, 1) };
			var identity = Matrix4.Identity;
			unit.Transform(ref identity);
			var diagonal = RayAt(-2, -2, 0, 1, 1, 0);
			Assert.True(unit.IntersectsWith(ref diagonal));

			// A quarter turn about Z: every corner counts, so the world box still encloses it.
			var turned = Matrix4.RotationZ((float)Math.PI / 4);
			// Turning by π/4 moves corner (1,1) to (0,√2) and (1,−1) to (√2,0), so the box spreads
			// to ±√2 in x and y.
			unit.Transform(ref turned);
			Device.Near(new Vector3(-(float)Math.Sqrt(2), -(float)Math.Sqrt(2), -1), unit.CurrentMin);
			Device.Near(new Vector3((float)Math.Sqrt(2), (float)Math.Sqrt(2), 1), unit.CurrentMax);
		}

		[Fact]
		public void SphereIsHitWithinItsWorldRadiusAndGivesDistanceToCentre()
		{
			// The hit uses CurrentRadius 10, not Radius 1: the near ray passes 5 from the centre,
			// the far one 11.
			var sphere = new Sphere() { Center = new Vector3(0, 0, -20), Radius = 1, CurrentRadius = 10 };
			var near = RayAt(5, 0, 0, 0, 0, -1);
			var far = RayAt(11, 0, 0, 0, 0, -1);
			var behind = RayAt(0, 0, 0, 0, 0, 1);

			Assert.True(sphere.IntersectsWith(ref near));
			// √425 is from the ray's start (5,0,0) to the centre (0,0,−20), 25 + 400, not to the
			// surface; misses give −1.
			Assert.Equal((float)Math.Sqrt(425), sphere.IntersectDistance(ref near), 3);
			Assert.False(sphere.IntersectsWith(ref far));
			Assert.Equal(-1f, sphere.IntersectDistance(ref far));
			Assert.False(sphere.IntersectsWith(ref behind));
			Assert.Equal(-1f, sphere.IntersectDistance(ref behind));
		}

		[Fact]
		public void RayProjectsPointsOntoItsLine()
		{
			var a = new Vector3(1, 1, 1);
			var b = new Vector3(1, 1, 10);
			// Built from two points, so the direction is +Z from (1,1,1).
			var ray = new Ray(ref a, ref b);
			var p = new Vector3(4, 6, 3);
			Vector3 onLine;
			Ray.ProjectPointOnLine(ref ray, ref p, out onLine);
			Device.Near(new Vector3(1, 1, 3), ray.ProjectPointOnLine(p));
			Device.Near(new Vector3(1, 1, 3), onLine);

			// Distances to the line, and to the ray: negative from the start for a point behind it.
			var ahead = new Vector3(4, 5, 3);
			var behind = new Vector3(4, 5, -2);
			// (4,5,3) is 3 and 4 off the line, so 5; behind the start, (4,5,−2) is still 5 from
			// the line but √(9 + 16 + 9) = √34 from (1,1,1), made negative.
			Assert.Equal(5f, ray.LineDistance(ahead), 4);
			Assert.Equal(5f, ray.RayDistance(ahead), 4);
			Assert.Equal(5f, ray.LineDistance(behind), 4);
			Assert.Equal(-(float)Math.Sqrt(34), ray.RayDistance(behind), 4);
		}

		[Fact]
		public void PlaneMeasuresProjectsAndMeetsRays()
		{
			var a = new Vector3(0, 2, 0);
			var b = new Vector3(0, 2, 1);
			var c = new Vector3(1, 2, 0);
			// The normal is (b − a) × (c − a) = (0,0,1) × (1,0,0) = (0,1,0).
			var plane = new Plane(ref a, ref b, ref c);
			var p = new Vector3(3, 7, -4);
			var q = new Vector3(1, -3, 2);

			Device.Near(new Vector3(0, 1, 0), plane.Normal);
			// Signed: y 7 is 5 above the plane y = 2 and y −3 is 5 below.
			Assert.Equal(5f, plane.DistanceToPoint(ref p), 4);
			Assert.Equal(-5f, plane.DistanceToPoint(ref q), 4);
			Device.Near(new Vector3(3, 2, -4), plane.Project(ref p));
			Device.Near(new Vector3(1, 2, 2), plane.Project(ref q));

			var ray = RayAt(1, 10, 1, 0, -1, 0);
			Device.Near(new Vector3(1, 2, 1), plane.Intersection(ref ray));

			var n = Vector3.UnitY;
			var origin = new Vector3(0, 2, 0);
			Assert.Equal(5f, new Plane(ref n, ref origin).DistanceToPoint(ref p), 4);
		}

		[Fact]
		public void TrackballRotatesAboutTheCrossProduct()
		{
			// Rotates about (1,0,0) × (0,1,0) = +Z, so X turns toward Y.
			var q = Extensions.TrackballRotate(new Vector3(1, 0, 0), new Vector3(0, 1, 0));
			var x = Vector3.UnitX;
			Vector3 turned;
			q.Transform(ref x, out turned);
			// A difference of length sqrt 2 gives 2 asin(sqrt 2 / 4).
			float angle = 2 * (float)Math.Asin(Math.Sqrt(2) / 4);
			Device.Near(new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0), turned);

			// The difference is about 8, and 8 / 4 lies outside asin's range; a W of 0 is
			// cos(π/2), what a ratio held at 1 gives.
			var clamped = Extensions.TrackballRotate(new Vector3(4, 0, 0), new Vector3(-4, 0.001f, 0));
			Assert.Equal(0f, clamped.W, 2);
		}

		[Fact]
		public void RectanglesOverlapWhenEdgesTouch()
		{
			var r = new Rectangle(0, 0, 10, 10);
			Assert.True(r.Intersects(new Rectangle(5, 5, 10, 10)));
			// Sharing the edge x = 10 counts as overlap; a 0.5 gap does not, nor does y −6..−1
			// below.
			Assert.True(r.Intersects(new Rectangle(10, 0, 5, 5)));
			Assert.False(r.Intersects(new Rectangle(10.5f, 0, 5, 5)));
			Assert.False(r.Intersects(new Rectangle(0, -6, 5, 5)));
		}

		[Fact]
		public void ProjectionOnAVectorNormalisesItButNotOnANormal()
		{
			var p = new Vector3(2, 3, 4);
			var v = new Vector3(0, 5, 0);
			// Project divides by v's length, giving (0,1,0) × 3; ProjectOnNormal takes v as a unit
			// vector, giving 15 × (0,5,0).
			Device.Near(new Vector3(0, 3, 0), p.Project(ref v));
			Device.Near(new Vector3(0, 75, 0), p.ProjectOnNormal(ref v));
		}
	}
}
