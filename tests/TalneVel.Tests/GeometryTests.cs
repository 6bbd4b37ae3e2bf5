/*
 * Checks the geometry helpers with hand-worked numbers: clipping a 2D polygon to a screen
 * rectangle, the meeting point of two rays, and clipping a 3D quad by a camera's frustum planes.
 */
using UnityEngine;
using Xunit;

public class GeometryTests
{
	[Fact]
	public void ClipKeepsTheInsideOfAPolygonAgainstTheScreen()
	{
		Bounds2D screen = new Bounds2D(new Vector2(0, 0), new Vector2(100, 100));
		Polygon halfOut = new Polygon(new Vector2[] { new Vector2(50, 20), new Vector2(150, 20), new Vector2(150, 80), new Vector2(50, 80) });
		// The rectangle from x 50 to 150 keeps x 50 to 100 over a height of 60, so 3000 remains;
		// the third argument is the precision in decimal places.
		Assert.Equal(50f * 60f, halfOut.Clip(screen).Area(), 1);

		Polygon cornerOut = new Polygon(new Vector2[] { new Vector2(-20, -20), new Vector2(-20, 20), new Vector2(20, 20), new Vector2(20, -20) });
		// Only the quarter from (0, 0) to (20, 20) lies on screen: 20 x 20 = 400.
		Assert.Equal(400f, cornerOut.Clip(screen).Area(), 1);

		Polygon outside = new Polygon(new Vector2[] { new Vector2(200, 0), new Vector2(300, 0), new Vector2(300, 50) });
		Assert.Equal(0f, outside.Clip(screen).Area());
	}

	[Fact]
	public void RaysMeetUnlessTheirLinesAreParallel()
	{
		Vector3 meet;
		// From (0, 0) along (1, 1) and from (4, 0) along (-1, 1), both rays reach (2, 2) after two
		// steps.
		Assert.True(RayUtility.Intersect(new Ray(new Vector3(0, 0, 0), new Vector3(1, 1, 0)), new Ray(new Vector3(4, 0, 0), new Vector3(-1, 1, 0)), out meet));
		Assert.True(meet == new Vector3(2, 2, 0));
		Assert.False(RayUtility.Intersect(new Ray(new Vector3(0, 0, 0), Vector3.right), new Ray(new Vector3(0, 1, 0), Vector3.right), out meet));
		// Parallel lines give false whether the rays run the same way or toward each other.
		Assert.False(RayUtility.Intersect(new Ray(new Vector3(0, 0, 0), Vector3.right), new Ray(new Vector3(5, 1, 0), new Vector3(-1, 0, 0)), out meet));
	}

	[Fact]
	public void ClipByFrustumPlanesKeepsWhatTheCameraSees()
	{
		EngineLoop.Reset();
		Camera camera = new GameObject("cam", typeof(Camera)).GetComponent<Camera>();
		// The test takes half the vertical view angle as 30 degrees, so the half height at
		// distance 5 is 5 tan 30 (about 2.887) and the half width is that times the aspect; at an
		// aspect of 4/3 the half width is about 3.849 and the 2-high strip that remains has an
		// area of about 15.40.
		float halfWidth = 5f * Mathf.Tan(30f * Mathf.Deg2Rad) * camera.aspect;
		Polygon3D wide = new Polygon3D(new Vector3[] { new Vector3(-10, -1, 5), new Vector3(-10, 1, 5), new Vector3(10, 1, 5), new Vector3(10, -1, 5) });
		Polygon3D seen = wide.ClipByPlanes(GeometryUtility.CalculateFrustumPlanes(camera));
		Assert.Equal(2f * halfWidth * 2f, seen.Area(), 2);

		Polygon3D behind = new Polygon3D(new Vector3[] { new Vector3(-1, -1, -5), new Vector3(-1, 1, -5), new Vector3(1, 1, -5), new Vector3(1, -1, -5) });
		// A quad at z = -5 lies behind the camera, so nothing of it remains.
		Assert.Equal(0f, behind.ClipByPlanes(GeometryUtility.CalculateFrustumPlanes(camera)).Area());
	}
}
