/*
 * A 2D segment clipped in place against a Bounds2D by outcode clipping, limited to the chosen
 * edges; the result flags tell which ends moved, or that the segment lies wholly outside.
 */
using UnityEngine;

#region Publics
#endregion

/// <summary>
/// Which ends of a segment a clip moved; Outside when nothing of it is inside.
/// </summary>
[System.Flags]
internal enum ClipResult
{
    None = 0,
    ClippedStart = 1,
    ClippedEnd = 2,
    Outside = 4
}

/// <summary>
/// The edges of a Bounds2D to clip against, with the values of its outcode flags.
/// </summary>
[System.Flags]
internal enum ClipEdges
{
    left = 1,
    right = 2,
    bottom = 4,
    top = 8,
    all = 15
}

#region Internals

internal sealed class ScreenSegment
{
    #region new
    internal ScreenSegment (Vector2 pointA, Vector2 pointB)
    {
        PointA = pointA;
        PointB = pointB;
    }
    #endregion

    #region methods
    internal float Length ()
    {
        return Vector2.Distance(PointA, PointB);
    }

    internal ClipResult Clip (Bounds2D box)
    {
        return Clip(box, ClipEdges.all);
    }
    
    internal ClipResult Clip (Bounds2D box, ClipEdges areaCode)
    {
        ClipResult result = 0;
        int codeA = box.OutcodeOf(PointA);
        int codeB = box.OutcodeOf (PointB);
        
        // The direction is taken once; clipped points stay on the same line, so this slope holds
        // in every pass.
        float dx = PointB.x - PointA.x;
        float dy = PointB.y - PointA.y;
        
        // Loops until neither end lies beyond a chosen edge; each pass moves an outside end onto
        // the line of the edge it crosses and recomputes its outcode.
        while ((codeA & (int)areaCode) != 0 || (codeB & (int)areaCode) != 0)
        {
            // Both ends lie beyond the same edge, so nothing is inside; the points may already
            // have moved in earlier passes.
            if ((codeA & codeB & (int)areaCode) > 0)
            {
                return ClipResult.Outside;

            }
            if ((codeA & (int)areaCode) > 0)
            {
                if ((codeA & (int)areaCode & Bounds2D.LeftFlag) != 0)
                {
                    // A left or right flag on one end only means the ends differ in x, so dx is
                    // not zero. With box (0,0)–(10,10), A=(−5,5) and B=(5,5), A moves to (0,5) and
                    // the result is ClippedStart.
                    PointA.y += (box.Min.x - PointA.x) * dy / dx;
                    PointA.x = box.Min.x;

                }
                else if ((codeA & (int)areaCode & Bounds2D.RightFlag) != 0)
                {
                    PointA.y += (box.Max.x - PointA.x) * dy / dx;
                    PointA.x = box.Max.x;
                }

                // The y edges are tested with the outcode from before the x move, and the point
                // slides along the line onto the edge.
                if ((codeA & (int)areaCode & Bounds2D.BottomFlag) != 0)
                {
                    PointA.x += (box.Min.y - PointA.y) * dx / dy;
                    PointA.y = box.Min.y;

                }
                else if ((codeA & (int)areaCode & Bounds2D.TopFlag) != 0)
                {
                    PointA.x += (box.Max.y - PointA.y) * dx / dy;
                    PointA.y = box.Max.y;
                }

                codeA = box.OutcodeOf(PointA);
                result |= ClipResult.ClippedStart;
            }
            
            if ((codeB & (int)areaCode) > 0)
            {
                if ((codeB & (int)areaCode & Bounds2D.LeftFlag) != 0)
                {
                    PointB.y += (box.Min.x - PointB.x) * dy / dx;
                    PointB.x = box.Min.x;

                }
                else if ((codeB & (int)areaCode & Bounds2D.RightFlag) != 0)
                {
                    PointB.y += (box.Max.x - PointB.x) * dy / dx;
                    PointB.x = box.Max.x;
                }

                if ((codeB & (int)areaCode & Bounds2D.BottomFlag) != 0)
                {
                    PointB.x += (box.Min.y - PointB.y) * dx / dy;
                    PointB.y = box.Min.y;

                }
                else if ((codeB & (int)areaCode & Bounds2D.TopFlag) != 0)
                {
                    PointB.x += (box.Max.y - PointB.y) * dx / dy;
                    PointB.y = box.Max.y;
                }

                codeB = box.OutcodeOf(PointB);
                result |= ClipResult.ClippedEnd;
            }

        }
        return result;
    }
    
    internal void DebugDraw ()
    {
        // Debug.DrawLine places the points at z = 0 and draws the line for one frame.
        Debug.DrawLine(PointA, PointB, Color.green);
    }
    #endregion

    #region variables
    internal Vector2 PointA;
    internal Vector2 PointB;

    #endregion

}
#endregion
