/*
 * A four-corner quad in world space, with corners A, B, C, D taken in order around it. Area splits
 * the quad along the diagonal A-C into two triangles and sums their areas. ProjectToScreen maps
 * the corners through a camera to a 2D Quad, and ToPolygon wraps the same corners as a Polygon3D.
 */
using UnityEngine;
using TalneVel;

internal sealed class Quad3D
{
    internal Vector3 CornerA;
    internal Vector3 CornerB;
    internal Vector3 CornerC;
    internal Vector3 CornerD;

    internal Quad3D( Vector3 a, Vector3 b, Vector3 c, Vector3 d )
    {
        CornerA = a;
        CornerB = b;
        CornerC = c;
        CornerD = d;
    }

    internal Vector3 Center()
    {
        // This is the midpoint of diagonal A-C, which is the quad's center only for a
        // parallelogram.
        return CornerA + (CornerC - CornerA) * 0.5f;
    }

    internal Vector3 Normal()
    {
        // The cross product of AB and AD. Reversing the corner order flips the normal.
        return Vector3.Cross( CornerB - CornerA, CornerD - CornerA ).normalized;
    }

    internal float Area()
    {
        float result = 0;
        Triangle3D[] half_tris = ToTriangles();
        foreach( Triangle3D half_tri in half_tris )
        {
            result += half_tri.Area();
        }
        return result;
    }

    internal Triangle3D[] ToTriangles()
    {
        // For a non-planar quad, the result depends on which diagonal is used to split it.
        Triangle3D[] tris = new Triangle3D[2] {new Triangle3D(CornerA,CornerB,CornerC), new Triangle3D(CornerA,CornerC,CornerD)};
        return tris;
    }

    internal Quad ProjectToScreen( Camera camera )
    {
        Vector2 A = camera.WorldToScreenPoint( CornerA );
        Vector2 B = camera.WorldToScreenPoint( CornerB );
        Vector2 C = camera.WorldToScreenPoint( CornerC );
        Vector2 D = camera.WorldToScreenPoint( CornerD );

        return new Quad( A, B, C, D );
    }

    internal Polygon3D ToPolygon()
    {
        Vector3[] arr = new Vector3[4] { CornerA, CornerB, CornerC, CornerD };
        return new Polygon3D( arr );
    }

    internal void DrawDebug()
    {
        Debug.DrawLine( CornerA, CornerB, Color.red );
        Debug.DrawLine( CornerB, CornerC, Color.red );
        Debug.DrawLine( CornerC, CornerD, Color.red );
        Debug.DrawLine( CornerD, CornerA, Color.red );
        // Draws the unit normal from the center, showing which way the quad faces.
        Debug.DrawLine( Center(), Center() + Normal(), Color.red );
    }
}
