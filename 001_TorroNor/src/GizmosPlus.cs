/*
 * Draws wire shapes with Gizmos.DrawLine, for use inside gizmo drawing callbacks. The arc is a fan
 * of short chords rotated about the Y axis. The arrow is a flat outline in the plane spanned by
 * forward and right. The box is the twelve edges of a bounds volume, rotated and then offset.
 */
using UnityEngine;

public static class GizmosPlus
{
    public static void DrawArc(Vector3 center, Vector3 dir, float angle, float distance)
    {
        // Arc length for this radius and sweep. For example, 90 degrees at distance 2 gives
        // 2*2*π/4 ≈ 3.14, which makes 12 chords.
        var arcLength = distance * 2f * Mathf.PI * (angle/360f);

        // make the mesh quality depend on the length of the line, but also always
        // have a usable line even for very short lines:
        var linecount = Mathf.Max((int) (arcLength/.25f), 2);

        // Rotating back by half the sweep centres the arc on dir. All rotations are about Y, so
        // the arc lies flat in the XZ plane.
        var rotToFirst = Quaternion.Euler(0f, -angle/2f, 0f);
        // Step angle: with 90 degrees and 12 lines, 90/12 is 7.5 degrees.
        var rotPerLine = Quaternion.Euler(0f, angle/linecount, 0f);

        // dir is scaled, not normalised, so its length multiplies the radius.
        var curVec = dir*distance;

        // start the vec at the first point:
        curVec = rotToFirst*curVec;

        // Each chord covers angle/linecount degrees, so after linecount steps the sweep ends at
        // +angle/2.
        for (var i = 0; i < linecount; ++i)
        {
            // draw all the lines:
            var nextVec = rotPerLine*curVec;
            Gizmos.DrawLine(center + curVec, center + nextVec);

            // rotate onto the next line:
            curVec = nextVec;
        }
    }

    public static void DrawArrow(Vector3 position, Vector3 forward, Vector3 right,
        float shaftWidth, float headWidth, float headLen, float length)
    {
        // The shaft runs length - headLen along forward, and the head fills the rest up to
        // endPoint.
        var straight = (length - headLen)*forward;

        var endPoint = position + length*forward;
        // Offsets apply on both sides of the centre line, so the shaft is 2*shaftWidth wide when
        // right has unit length.
        var shaftOffset = shaftWidth*right;
        var headOffset = headWidth*right;

        Gizmos.DrawLine(position + shaftOffset, position + shaftOffset + straight);
        Gizmos.DrawLine(position - shaftOffset, position - shaftOffset + straight);
        Gizmos.DrawLine(position - shaftOffset, position + shaftOffset);

        // These shoulders step from the shaft edge out to the head width. The last two lines meet
        // at the tip.
        Gizmos.DrawLine(position + shaftOffset + straight, position + headOffset + straight);
        Gizmos.DrawLine(position - shaftOffset + straight, position - headOffset + straight);
        Gizmos.DrawLine(position + headOffset + straight, endPoint);
        Gizmos.DrawLine(position - headOffset + straight, endPoint);
    }
    
    public static void DrawBoundingBox(Vector3 position, Quaternion rotation, Bounds _bounds)
    {
        // Corners are rotated about the bounds' own origin before position is added, so _bounds is
        // read in local space.
        Vector3 _p1 = rotation * new Vector3(_bounds.min.x, _bounds.max.y, _bounds.min.z) + position;
        Vector3 _p2 = rotation * new Vector3(_bounds.min.x, _bounds.max.y, _bounds.max.z) + position;
        Vector3 _p3 = rotation * new Vector3(_bounds.max.x, _bounds.max.y, _bounds.max.z) + position;
        Vector3 _p4 = rotation * new Vector3(_bounds.max.x, _bounds.max.y, _bounds.min.z) + position;

        Vector3 _p5 = rotation * new Vector3(_bounds.min.x, _bounds.min.y, _bounds.min.z) + position;
        Vector3 _p6 = rotation * new Vector3(_bounds.min.x, _bounds.min.y, _bounds.max.z) + position;
        Vector3 _p7 = rotation * new Vector3(_bounds.max.x, _bounds.min.y, _bounds.max.z) + position;
        Vector3 _p8 = rotation * new Vector3(_bounds.max.x, _bounds.min.y, _bounds.min.z) + position;

        // Top face (max y) first, then the bottom face, then the four vertical edges joining
        // matching corners.
        Gizmos.DrawLine(_p1, _p2);
        Gizmos.DrawLine(_p2, _p3);
        Gizmos.DrawLine(_p3, _p4);
        Gizmos.DrawLine(_p4, _p1);

        Gizmos.DrawLine(_p5, _p6);
        Gizmos.DrawLine(_p6, _p7);
        Gizmos.DrawLine(_p7, _p8);
        Gizmos.DrawLine(_p8, _p5);

        Gizmos.DrawLine(_p1, _p5);
        Gizmos.DrawLine(_p2, _p6);
        Gizmos.DrawLine(_p3, _p7);
        Gizmos.DrawLine(_p4, _p8);        
    }
}
