/*
 * A planar polygon in world space, stored as an array of vertices. Area splits it into a fan of
 * Triangle3D and sums their areas. Normal uses Newell's method, and Centroid is the plain average
 * of the vertices. ClipByPlanes cuts the polygon against each plane in turn. ProjectToScreen maps
 * each vertex through a camera to a 2D Polygon.
 */
using System.Collections.Generic;
using UnityEngine;

internal sealed class Polygon3D
{
    //The vertices should always be in CW order and in the same plane
    internal Vector3[] Vertices;

    internal Polygon3D()
    {

    }

    internal Polygon3D( Vector3[] v )
    {
        Vertices = v;
    }

    //Indices must be at least 3
    internal bool IsValid()
    {
        return (Vertices != null && Vertices.Length >= 3);
    }

    internal float Area()
    {
        if( this.IsValid() )
        {
            float result = 0;
            // A fan sum equals the polygon's area only when every fan triangle lies inside the
            // polygon, as it does for convex polygons.
            Triangle3D[] half_tris = this.Triangulate();
            if( half_tris == null ) return 0f;
            foreach( Triangle3D half_tri in half_tris )
            {
                result += half_tri.Area();
            }
            return result;
        }
        return 0;
    }

    internal Vector3 Centroid()
    {
        Vector3 mid = new Vector3( 0f, 0f, 0f );
        if( this.IsValid() )
        {
            for( int i = 0; i < Vertices.Length; i++ )
            {
                mid += Vertices[i];
            }
            // This averages the vertices and is not the area centroid. Example: the square
            // (0,0,0), (2,0,0), (2,2,0), (0,2,0) gives (1,1,0).
            mid *= (1f / Vertices.Length);
        }
        return mid;
    }

    internal Vector3 Normal()
    {
        Vector3 n = new Vector3( 0f, 0f, 0f );
        if( this.IsValid() )
        {
            for( int i = 0; i < Vertices.Length; i++ )
            {
                Vector3 A = Vertices[i];
                Vector3 B = Vertices[(i + 1) % Vertices.Length];
                // Newell's method: summed over all edges, this gives a vector along the plane
                // normal whose length is twice the area. An invalid polygon leaves the zero
                // vector, and Unity's normalized returns zero for that.
                n.x = n.x + (A.y - B.y) * (A.z + B.z);
                n.y = n.y + (A.z - B.z) * (A.x + B.x);
                n.z = n.z + (A.x - B.x) * (A.y + B.y);
            }
        }
        return n.normalized;
    }

    internal Polygon ProjectToScreen( Camera camera )
    {
        // Unlike Area, this has no validity check, so Vertices must not be null.
        Vector2[] arr = new Vector2[Vertices.Length];
        for( int i = 0; i < Vertices.Length; i++ )
        {
            // WorldToScreenPoint returns a Vector3. Assigning it to a Vector2 drops the depth, so
            // points behind the camera are not told apart.
            arr[i] = camera.WorldToScreenPoint( Vertices[i] );
        }
        return new Polygon( arr );
    }

    //This will only return triangles in a fan
    internal Triangle3D[] Triangulate()
    {
        if( IsValid() )
        {
            // n vertices give n-2 triangles sharing vertex 0. Example: a pentagon gives (0,1,2),
            // (0,2,3) and (0,3,4).
            Triangle3D[] tris = new Triangle3D[Vertices.Length - 2];
            for( int i = 0; i < Vertices.Length - 2; i++ )
            {
                tris[i] = new Triangle3D( Vertices[0], Vertices[i + 1], Vertices[i + 2] );
            }
            return tris;
        }
        return null;
    }

    internal void DrawDebug()
    {
        for( int i = 0; i < Vertices.Length; i++ )
        {
            Debug.DrawLine( Vertices[i], Vertices[(i + 1) % Vertices.Length], Color.red );
        }
    }

    internal void AddEdges( ref List<Vector3> lines )
    {
        if( IsValid() )
        {
            for( int i = 0; i < Vertices.Length; i++ )
            {
                // Each edge is pushed as a start and end pair, including the closing edge from the
                // last vertex back to the first, so ClipByPlanes can step through the list by 2.
                lines.Add( Vertices[i] );
                lines.Add( Vertices[(i + 1) % Vertices.Length] );
            }
        }
    }

    internal Polygon3D ClipByPlanes( Plane[] planes )
    {
        // Each plane rebuilds the edges of the current result and refills temp with the points
        // that survive. Example: for the triangle (0,1), (1,-1), (-1,-1) and a plane that keeps
        // y>0, the result is (0,1), (0.5,0), (-0.5,0).
        List<Vector3> temp = new List<Vector3>( Vertices );
        Polygon3D clipped = null;
        foreach( Plane p in planes )
        {
            clipped = new Polygon3D( temp.ToArray() );
            List<Vector3> lines = new List<Vector3>();
            clipped.AddEdges( ref lines );
            temp.Clear();
            for( int i = 0; i < lines.Count; i += 2 )
            {
                Vector3 start = lines[i];
                Vector3 end = lines[i + 1];
                // This reduces to "either endpoint is on the positive side". Edges lying wholly on
                // the negative side add nothing.
                if( p.GetSide( start ) || (!p.GetSide( start ) && p.GetSide( end )) )
                {
                    Vector3 direction = end - start;
                    Vector3 dirNorm = direction.normalized;
                    Ray ray = new Ray( start, dirNorm );
                    float distance = 0;
                    // Raycast also returns false for a ray parallel to the plane or pointing away
                    // from it. The start point is then kept as it is.
                    if( p.Raycast( ray, out distance ) && distance < direction.magnitude )
                    {
                        if( p.GetSide( start ) )
                        {
                            temp.Add( start );
                            temp.Add( start + dirNorm * distance );
                        }
                        else
                        {
                            // An edge entering the kept side adds only the crossing point. Its end
                            // point is added as the start of the next edge.
                            temp.Add( start + dirNorm * distance );
                        }
                    }
                    else
                    {
                        temp.Add( start );
                    }
                }
            }
        }

        // With an empty planes array, the loop never runs and the result is a copy of the original
        // vertices.
        clipped = new Polygon3D( temp.ToArray() );
        return clipped;
    }

    override public string ToString()
    {
        if( this.IsValid() )
        {
            string result = "Polygon with " + Vertices.Length + " vertices:\n";
            for( int i = 0; i < Vertices.Length; i++ )
            {
                result = result + "\tvertex " + i + ":\t( " + Vertices[i].x + ", " + Vertices[i].y + ", " + Vertices[i].z + " )\n";
            }
            return result;
        }
        return "Unmapped Polygon";
    }
}
