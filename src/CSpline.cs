/*
 * Evaluates a Catmull-Rom spline through an ArrayList of Vector3 knots for a parameter t from 0 to
 * 1, and draws it as debug line segments. SetKnots keeps a reference to the list it is given. The
 * Count-1 segments share t equally, whatever their length in space. Index clamping in GetKnot
 * reuses the end knots as their own outer neighbours.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

public class CSpline
{
    ArrayList m_Knots = null;

    public CSpline( ArrayList knots )
    {
        SetKnots(knots);
    }

    public void SetKnots(ArrayList knots)
    {
        m_Knots = knots;
    }

    public Vector3 GetPosition(float t)
    {
        // Any t of 0 or less returns the first knot, and any t of 1 or more returns the last knot.
        if (t <= 0)
        {
            return (Vector3)m_Knots[0];
        }
        else if (t >= 1)
        {
            return (Vector3)m_Knots[m_Knots.Count - 1];
        }

        // For example, 5 knots give oneFraction 0.25. Then t = 0.6 falls in segment 2, and its
        // local t is (0.6 - 0.5) / 0.25 = 0.4.
        float oneFraction = 1.0f / (m_Knots.Count - 1);
        int knotIndex = (int)(t / oneFraction);

        // At the first and last segment, index -1 or Count becomes 0 or Count-1 in GetKnot.
        Vector3 p0 = GetKnot(knotIndex - 1);
        Vector3 p1 = GetKnot(knotIndex);
        Vector3 p2 = GetKnot(knotIndex + 1);
        Vector3 p3 = GetKnot(knotIndex + 2);

        Vector3 c0 = -p0 + 3 * p1 - 3 * p2 + p3;
        Vector3 c1 = 2 * p0 - 5 * p1 + 4 * p2 - p3;
        Vector3 c2 = -p0 + p2;
        Vector3 c3 = 2 * p1;

        t -= oneFraction * knotIndex;
        t *= 1.0f / oneFraction;

        float t2 = t * t;
        float t3 = t2 * t;

        // At local t = 0 the sum is 2*p1 and at t = 1 it is 2*p2, so with the 0.5 factor the curve
        // passes through p1 and p2.
        Vector3 position = (c0 * t3
        + c1 * t2
        + c2 * t
        + c3) * 0.5f;

        return position;
    }

    public void Render( Color color )
    {
        Vector3 oldPos = Vector3.Zero;
        float maxT = 1.0f;
        // Samples t in steps of 0.01 while t is below 1. The first sample only seeds oldPos, and
        // each later sample draws a line from the sample before it.
        float dt = maxT / 100;
        for (float t = 0; t < maxT; t += dt)
        {
            Vector3 p = GetPosition(t);

            if (t > 0)
            {
                CGfxHelper.DebugLine(oldPos, p, color);
            }

            oldPos = p;
        }
    }

    Vector3 GetKnot(int knot_idx)
    {
        knot_idx = Math.Max(knot_idx, 0);
        knot_idx = Math.Min(knot_idx, m_Knots.Count - 1);
        return (Vector3)m_Knots[knot_idx];
    }
}
