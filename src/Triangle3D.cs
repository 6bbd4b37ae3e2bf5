/*
 * A triangle in world space. It provides its area by Heron's formula, a normal from the winding
 * order, projection through a camera to a 2D Triangle, conversion to a three-vertex Polygon3D, and
 * debug output.
 */
using UnityEngine;

internal sealed class Triangle3D
{
    internal Vector3 VertexA;
    internal Vector3 VertexB;
    internal Vector3 VertexC;

    internal Triangle3D( Vector3 A, Vector3 B, Vector3 C )
    {
        this.VertexA = A;
        this.VertexB = B;
        this.VertexC = C;
    }

    internal float Area()
    {
        //Herrons Area of a Triangle Formulae
        float a = Vector3.Distance( VertexA, VertexB );
        float b = Vector3.Distance( VertexA, VertexC );
        float c = Vector3.Distance( VertexB, VertexC );
        // s is the half-perimeter. Example: sides 3, 4, 5 give s=6 and sqrt(6*3*2*1)=6.
        float s = (a + b + c) / 2;

        return Mathf.Sqrt( s * (s - a) * (s - b) * (s - c) );
    }

    internal Vector3 Normal()
    {
        // Swapping B and C reverses the winding and flips the normal.
        return Vector3.Cross( VertexB - VertexA, VertexC - VertexA ).normalized;
    }

    internal Triangle ProjectToScreen( Camera camera )
    {
        Vector2 A = camera.WorldToScreenPoint( VertexA );
        Vector2 B = camera.WorldToScreenPoint( VertexB );
        Vector2 C = camera.WorldToScreenPoint( VertexC );
        return new Triangle( A, B, C );
    }

    internal Polygon3D ToPolygon()
    {
        Vector3[] arr = new Vector3[3] { VertexA, VertexB, VertexC };
        return new Polygon3D( arr );
    }


    internal void DrawDebug()
    {
        Debug.DrawLine( VertexA, VertexB, Color.red );
        Debug.DrawLine( VertexB, VertexC, Color.red );
        Debug.DrawLine( VertexC, VertexA, Color.red );
    }

    override public string ToString()
    {
        // base.ToString returns the type name, so the vertex lines follow it.
        string result = base.ToString();

        result = result + "\nVertex A:" + "( " + VertexA.x + ", " + VertexA.y + ", " + VertexA.z + " )";
        result = result + "\nVertex B:" + "( " + VertexB.x + ", " + VertexB.y + ", " + VertexB.z + " )";
        result = result + "\nVertex C:" + "( " + VertexC.x + ", " + VertexC.y + ", " + VertexC.z + " )";

        return result;
    }
}
