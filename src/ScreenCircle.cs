/*
 * A circle in screen space. AddCardinalPoints appends the four extreme points of the circle to a
 * list, in the order bottom-to-top then left-to-right as traced below.
 */
using UnityEngine;

internal sealed class ScreenCircle
{
    internal float Radius;
    internal Vector2 Center;

    internal ScreenCircle( Vector2 center, float radius )
    {
        Center = center;
        Radius = radius;
    }

    internal float Circumference()
    {
        return 2f * Mathf.PI * Radius;
    }

    internal void AddCardinalPoints( ref System.Collections.Generic.List<Vector2> listPoints )
    {
        // ar is (1,1), so the radius is applied equally on both axes. Example: center (10,20) and
        // radius 5 add (10,25), (10,15), (5,20), (15,20).
        Vector2 ar = Vector2.one;
        Vector2 px = new Vector2( Center.x, Center.y - Radius * (ar.y) );
        Vector2 py = new Vector2( Center.x, Center.y + Radius * (ar.y) );
        Vector2 nx = new Vector2( Center.x - Radius * (ar.x), Center.y );
        Vector2 ny = new Vector2( Center.x + Radius * (ar.x), Center.y );

        //Bounding box
        listPoints.Add( py );
        listPoints.Add( px );
        listPoints.Add( nx );
        listPoints.Add( ny );
    }

    override public string ToString()
    {
        return "Circle1D [center:" + Center + ", radius:" + Radius;
    }
}
