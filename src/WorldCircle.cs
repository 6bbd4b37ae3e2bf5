/*
 * A circle in world space, meant to face the camera. ProjectToScreen maps the center, and a point
 * one radius along the camera's up vector, to screen space. The distance between those two
 * projections becomes the ScreenCircle radius.
 */
using UnityEngine;

internal sealed class WorldCircle
{
    internal float Radius;
    internal Vector3 Center;

    internal WorldCircle( Vector3 center, float radius )
    {
        Radius = radius;
        Center = center;
    }

    internal WorldCircle()
    {
        Center = Vector3.zero;
        Radius = 1f;
    }

    internal ScreenCircle ProjectToScreen( Camera camera )
    {
        Vector3 A = camera.WorldToScreenPoint( Center );
        Vector3 B = camera.WorldToScreenPoint( Center + Radius * (camera.transform.up) );

        // Vector3.Distance includes the difference in depth between the two projected points. Only
        // then is A converted to a Vector2, which drops its depth.
        return new ScreenCircle( A, Vector3.Distance( A, B ) );
    }

    internal void DrawDebug()
    {
        // Camera.current is set only while a camera is rendering, so this must be called from a
        // rendering callback.
        Debug.DrawLine( Center - Radius * (Camera.current.transform.up), Center + Radius * (Camera.current.transform.up), Color.red );
        Debug.DrawLine( Center - Radius * (Camera.current.transform.right), Center + Radius * (Camera.current.transform.right), Color.red );
    }
}
