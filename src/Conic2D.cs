/*
 * An ellipse in normalized screen coordinates: TryFit derives center, extents and axes from a
 * quadratic curve, and ToPolygon and AddCorners turn it into pixel points by scaling with
 * Screen.width and Screen.height.
 */
using UnityEngine;
using TalneVel.Utils;
using System.Collections.Generic;

#region Publics
#endregion
#region Internals

internal sealed class Conic2D 
{
    #region new
    internal Conic2D ()
    {
        Center = Vector2.zero;
        Extents = Vector2.one;
        Axes = new Vector2[] { Vector2.right, Vector2.up };
    }
    /// <summary>
    /// axes is kept as given, not copied, so TryFit writes into the caller's array.
    /// </summary>
    internal Conic2D (Vector2 center, Vector2 extents, Vector2[] axes)
    {
        Center = center;
        Extents = extents;
        Axes = axes;
    }

    #endregion

    #region methods
    
    internal bool TryFit (Matrix2x2 adMatrix, Vector2 adPoint, float distance)
    {
        Matrix2x2 inverse = adMatrix.Inverse();
        if (inverse == Matrix2x2.Zero())
        {
            return false;
        }

        // Reads the curve as xᵀMx + p·x + d = 0, with M = adMatrix, p = adPoint and d = distance;
        // its center is −½M⁻¹p.
        Center = -0.5f * (inverse * adPoint);

        // With the origin moved to the center the curve becomes (x−c)ᵀM(x−c) = −½c·p − d; dividing
        // M by this value gives the form (x−c)ᵀS(x−c) = 1.
        float denominator = -0.5f * Vector2.Dot(Center, adPoint) - distance;
        if (Mathf.Abs(denominator) < float.Epsilon)
        {
            return false;
        }

        float scale = 1.0f / denominator;
        Matrix2x2 scaled = scale * adMatrix;
        SvdSolver2x2 svd = new SvdSolver2x2(scaled);
        svd.Decompose(true);

        for (int axis = 0; axis < 2; ++axis)
        {
            // A zero or negative value gives no ellipse; a false return can leave Center and the
            // earlier axis already changed.
            if (svd.GetSingularValue(axis) <= 0.0f)
            {
                return false;
            }
            // Each extent is 1/√σ: σ = 4 gives 0.5.
            Extents[axis] = 1.0f / Mathf.Sqrt(svd.GetSingularValue(axis));
            Axes[axis] = svd.GetColumn(axis);
        }

        return true;
    }
    
    internal Polygon ToPolygon ()
    {
        List<Vector2> points = new List<Vector2>();

        Vector2 halfExtents = Extents * 0.5f;
        // The signed angle of the first axis from +x, in radians, negative when the axis points
        // downward.
        float angle = 0.017453292519943295f * Vector2.Angle(Vector2.right, Axes[0]) * Mathf.Sign(Vector2.Dot(Vector2.up, Axes[0]));

        for (int count = 8, index = 0; index < count; ++index)
        {
            float theta = index * (2.0f * Mathf.PI / count);
            Vector2 point = new Vector2();
            point.x = Center.x + halfExtents.x * Mathf.Cos(theta) * Mathf.Cos(angle) - halfExtents.y * Mathf.Sin(theta) * Mathf.Sin(angle);
            point.y = Center.y + halfExtents.x * Mathf.Cos(theta) * Mathf.Sin(angle) + halfExtents.y * Mathf.Sin(theta) * Mathf.Cos(angle);
            point = Vector2.Scale(point, new Vector2(Screen.width, Screen.height));
            points.Add(point);
        }
        return new Polygon(points.ToArray());
    }
    
    internal void AddCorners (ref List<Vector2> corners)
    {
        Vector2 screen = new Vector2(Screen.width, Screen.height);
        
        corners.Add(Vector2.Scale(Center - Axes[0] * Extents.x * 0.5f, screen));
        corners.Add(Vector2.Scale(Center + Axes[0] * Extents.x * 0.5f, screen));
        corners.Add(Vector2.Scale(Center - Axes[1] * Extents.y * 0.5f, screen));
        corners.Add(Vector2.Scale(Center + Axes[1] * Extents.y * 0.5f, screen));
    }

    #endregion

    #region variables
    internal Vector2 Center;
    internal Vector2 Extents;
    internal Vector2[] Axes;

    #endregion

}

#endregion
