using UnityEngine;


static class RayUtility {
	/// <summary>
	/// Intersect two infinite lines, each defined by a ray, in the XY plane.
	/// Returns true if there is an intersection, false if the lines are parallel.
	/// </summary>
	/// <param name="ray1">The ray defining line one</param>
	/// <param name="ray2">The ray defining line two</param>
	/// <param name="closestPoint">outparam closestPoint, the intersection point, if the two lines are parallel, then this will be zero on all axis.</param>
	internal static bool Intersect(Ray ray1, Ray ray2, out Vector3 closestPoint)
	{
		closestPoint = new Vector3();
		
		Vector3 a = ray1.direction;
		if (a.normalized != ray2.direction.normalized)
		{
			float num3 = (((ray1.direction.x * ray1.origin.y) - (ray1.direction.x * ray2.origin.y)) + (ray2.origin.x * ray1.direction.y)) - (ray1.origin.x * ray1.direction.y);
			// Cross product of the two directions in XY. It is zero exactly when they are
			// parallel, so the division is skipped.
			float num5 = ((ray1.direction.x * ray2.direction.y) - (ray2.direction.x * ray1.direction.y));
			float num8 = 0;
			if ((num5 > float.Epsilon) || (num5 < -1e-45f))
			{
				num8 = num3 / num5;
			}
			else
			{
				// opposite directions: the lines are parallel too
				return false;
			}
			// Point on line two at parameter num8. Only x and y were solved, so z follows ray2
			// alone.
			closestPoint = ray2.origin + (num8 * ray2.direction);
			return true;
		}
		return false;
	}
}
