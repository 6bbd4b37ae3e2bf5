/*
 * A line segment in world space. It can report its length, project its ends through a camera to a
 * ScreenSegment, dropping depth, and draw itself for debugging.
 */
using UnityEngine;
using TalneVel;

internal sealed class Segment3D
{
    internal Vector3 Start;
    internal Vector3 End;

    internal Segment3D( Vector3 a, Vector3 b )
    {
        Start = a;
        End = b;

    }

    internal float Length()
    {
        return Vector3.Distance( Start, End );
    }

    internal ScreenSegment ProjectToScreen( Camera cam )
    {
        Vector2 A = cam.WorldToScreenPoint( Start );
        Vector2 B = cam.WorldToScreenPoint( End );
        return new ScreenSegment( A, B );
    }
    internal void DrawDebug()
    {
        Debug.DrawLine( Start, End, Color.red );
    }
}
