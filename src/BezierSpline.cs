/*
 * Builds a piecewise cubic Bézier curve from a list of control points in the object's local space
 * and samples it in world space. BezierSpline maps a global parameter t in [0,1] to one segment
 * and a local offset. It then asks that segment's starting BezierControlPoint to evaluate itself
 * against the neighbours found through GetPrev and GetNext. In Straight and Auto modes that
 * evaluation rewrites the point's handles, and in Straight mode the next point's start handle too,
 * so sampling changes stored handles. Bezier holds the Bernstein-form formulas the points use.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class BezierSpline : MonoBehaviour
{

    /// <summary>
    /// Ordered points in local space; each consecutive pair forms one segment, plus a closing
    /// segment from the last point back to the first when loop is set.
    /// </summary>
    public List<BezierControlPoint> controlPoints = new List<BezierControlPoint>();

    /// <summary>
    /// Makes GetPrev and GetNext wrap around the list instead of clamping at its ends, and adds the
    /// closing segment to Evaluate.
    /// </summary>
    public bool loop;
    Transform m_tsm;
    public Transform tsm
    {
        // Caches the Transform on first access.
        get
        {
            if (m_tsm != null) return m_tsm;
            return m_tsm = transform;
        }
    }

    public Vector3 Evaluate(float t)
    {
        if (controlPoints.Count == 0) return Vector3.zero;
        if (controlPoints.Count == 1) return tsm.TransformPoint(controlPoints[0].position);

        // Every segment gets an equal share of t whatever its length, so speed along the curve
        // changes from segment to segment.
        int seg = controlPoints.Count - 1;
        if (loop) seg++;
        float all = seg * 1f;
        // all equals seg, so segSize is always 1 and offs below is just the fractional part of all
        // * t.
        float segSize = all / seg;
        t = Mathf.Clamp01(t);

        // With 4 points and no loop, seg is 3; t = 0.5 gives all * t = 1.5, index 1 and offs 0.5,
        // the middle of the second segment. At t = 1 index is 3, whose clamped next point is
        // itself, so the result is that point's position; with loop, index 4 is clamped to 3 with
        // offs 1, ending on the first point.
        int index = (int)(all * t);
        index = Mathf.Clamp(index, 0, controlPoints.Count - 1);
        float offs = all * t - segSize * index;

        // Can rewrite stored handles as a side effect, see BezierControlPoint.Evaluate.
        var pos = controlPoints[index].Evaluate(GetPrev(index), GetNext(index), offs);

        pos = tsm.TransformPoint(pos);

        return pos;
    }

    /// <summary>
    /// Fills container with local-space samples, unlike Evaluate which returns world space, then
    /// grows or trims it to exactly the number of samples taken.
    /// </summary>
    public void EvaluateAll(float subdivision, ref Vector3[] container)
    {
        int count = 0;
        for (int i = 0; i < this.controlPoints.Count; i++)
        {
            var point = controlPoints[i];
            var prev = GetPrev(i);
            var next = GetNext(i);
            float distance = (next.position - point.position).magnitude;
            // The step is 1 / (subdivision * distance), giving about subdivision samples per unit
            // of chord: distance 2 with subdivision 4 steps by 0.125 and yields 8 samples. When
            // next is the point itself, distance is 0, the step is infinite and only one sample is
            // taken.
            for (float j = 0; j < 1f; j += 1f / subdivision / distance)
            {
                Vector3 pos = controlPoints[i].Evaluate(prev, next, j);
                count++;
                // Grows by one element per sample beyond the current length, reallocating each
                // time.
                if (container.Length < count)
                    System.Array.Resize(ref container, count);

                container[count - 1] = pos;
            }
        }
        // Drops entries left over from a previous, longer fill.
        if (container.Length > count)
            System.Array.Resize(ref container, count);
    }

    /// <summary>
    /// Only sets the mode; stored handles keep their values until the next Evaluate or handle
    /// assignment.
    /// </summary>
    public void SetAllPointMode(BezierControlPointMode mode)
    {
        foreach (var point in this.controlPoints)
        {
            point.mode = mode;
        }
    }

    public BezierControlPoint GetPrev(int index)
    {
        // Looping wraps with Mathf.Repeat, so index 0 of 4 gives 3; otherwise it clamps, so the
        // first point is its own previous point.
        int i = loop ? (int)Mathf.Repeat(index - 1, controlPoints.Count) : Mathf.Clamp(index - 1, 0, controlPoints.Count - 1);
        return controlPoints[i];
    }

    public BezierControlPoint GetNext(int index)
    {
        // Looping wraps, so the last index gives 0; otherwise the last point is its own next
        // point.
        int i = loop ? (int)Mathf.Repeat(index + 1, controlPoints.Count) : Mathf.Clamp(index + 1, 0, controlPoints.Count - 1);
        return controlPoints[i];
    }

    public Vector3 EvaluateNormal(float t)
    {
        // Steps back at t = 1 so the forward sample stays on the curve; the result is the unit
        // direction of travel from a 0.01 finite difference, and zero if both samples coincide.
        if (t == 1f) t -= 0.01f;
        var a = Evaluate(t);
        var b = Evaluate(t + 0.01f);
        return (b - a).normalized;
    }

    public void AddPoint()
    {
        // The new point takes the last point's mode and sits one unit along +x from it; setting
        // position moves its handles along with it.
        var last = controlPoints.LastOrDefault();
        BezierControlPoint point = new BezierControlPoint(Vector3.zero);
        if (last != null)
        {
            point.mode = last.mode;
            point.position = last.position + Vector3.right;
        }
        controlPoints.Add(point);
    }

    public void InsertPoint(int index, Vector3 position)
    {
        // Inserted points get the default Auto mode and handles one unit either side on x.
        controlPoints.Insert(index, new BezierControlPoint(position));
    }

    public void RemovePoint(int index)
    {
        controlPoints.RemoveAt(index);
    }

    void OnDrawGizmos()
    {
        DrawDebugLine();
    }

    public void DrawDebugLine()
    {
        // Draws 200 short world-space segments in white at half intensity and half alpha.
        for (float t = 0f; t < 1f; t += 0.005f)
        {
            Debug.DrawLine(Evaluate(t), Evaluate(t + 0.005f), Color.white * 0.5f);
        }
    }
}


[System.Serializable]
public class BezierControlPoint
{

    /// <summary>
    /// Handles are stored as absolute local positions, not as offsets from m_position.
    /// </summary>
    [SerializeField] Vector3 m_tangentStart;
    [SerializeField] Vector3 m_position;
    [SerializeField] Vector3 m_tangentEnd;

    public Vector3 tangentStart
    {
        get
        {
            return m_tangentStart;
        }
        set
        {
            // Mirror places the end handle at this handle's reflection through position, while
            // Align keeps the end handle's length but points it the opposite way. With position at
            // the origin, tangentEnd (2,0,0) and a new tangentStart (0,1,0), Mirror gives (0,-1,0)
            // and Align gives (0,-2,0).
            var delta = value - position;
            if (mode == BezierControlPointMode.Mirror)
            {
                m_tangentEnd = -delta + position;
            }
            if (mode == BezierControlPointMode.Align)
            {
                var length = (m_tangentEnd - position).magnitude;
                m_tangentEnd = -delta.normalized * length + position;
            }
            m_tangentStart = value;
        }
    }

    public Vector3 position
    {
        get
        {
            return m_position;
        }
        set
        {
            // Shifts both handles by the same delta so their offsets from the point are kept.
            var delta = value - m_position;
            m_tangentStart += delta;
            m_tangentEnd += delta;
            m_position = value;
        }
    }

    public Vector3 tangentEnd
    {
        get
        {
            return m_tangentEnd;
        }
        set
        {
            // Same coupling as tangentStart with the two handles swapped.
            var delta = value - position;
            if (mode == BezierControlPointMode.Mirror)
            {
                m_tangentStart = -delta + position;
            }
            if (mode == BezierControlPointMode.Align)
            {
                var length = (m_tangentStart - position).magnitude;
                m_tangentStart = -delta.normalized * length + position;
            }
            m_tangentEnd = value;
        }
    }

    public BezierControlPointMode mode = BezierControlPointMode.Auto;

    /// <summary>
    /// The field initializer has already set Auto, so these assignments skip the Mirror and Align
    /// coupling; the position setter moves both zeroed handles onto position, then each is offset
    /// one unit along x.
    /// </summary>
    public BezierControlPoint(Vector3 position)
    {
        this.position = position;
        tangentStart = position;
        tangentEnd = position;
        tangentStart += Vector3.left;
        tangentEnd += Vector3.right;
    }

    /// <summary>
    /// TangentStart , TangentEndを更新して位置を返す
    /// </summary>
    /// <returns>ベジェ補間値</returns>
    public Vector3 Evaluate(BezierControlPoint prevPoint, BezierControlPoint nextPoint, float t)
    {
        // With no next point the curve stays at this point.
        if (nextPoint == null) return position;
        // 位置から位置に直線状に移動するだけ
        if (mode == BezierControlPointMode.Straight)
        {
            // Handles one third along the chord from each end make the cubic a straight line
            // traversed at constant speed.
            Vector3 d = nextPoint.position - this.position;
            m_tangentEnd = position + d / 3f;
            // Writes the next point's field directly, bypassing its setter and its Mirror or Align
            // coupling.
            nextPoint.m_tangentStart = nextPoint.position - d / 3f;
        }
        // 三次エルミート補間により曲線を生成
        if (mode == BezierControlPointMode.Auto)
        {
            if (prevPoint == null) return position;
            // Both handles lie along the neighbour-to-neighbour direction, each a third of the
            // distance to the neighbour on its side; at an unlooped end the neighbour is the point
            // itself, so that handle collapses onto position.
            Vector3 dirStart2End = nextPoint.position - prevPoint.position;
            Vector3 fwd = nextPoint.position - position;
            Vector3 rear = prevPoint.position - position;
            m_tangentStart = this.position - dirStart2End.normalized * (rear.magnitude / 3f);
            m_tangentEnd = this.position + dirStart2End.normalized * (fwd.magnitude / 3f);
        }
        // Uses this point's end handle and the next point's start handle; in Mirror and Align
        // modes these are the stored values.
        return Bezier.GetPoint(this.position, this.tangentEnd, nextPoint.tangentStart, nextPoint.position, t);
    }
}

/// <summary>
/// Bernstein-form quadratic and cubic Bézier evaluation and their first derivatives.
/// </summary>
public static class Bezier
{
    static public Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
    }

    static public Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
    }

    static public Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        // At t = 0.5 the four weights are 1/8, 3/8, 3/8 and 1/8.
        return
            oneMinusT * oneMinusT * oneMinusT * p0 +
            3f * oneMinusT * oneMinusT * t * p1 +
            3f * oneMinusT * t * t * p2 +
            t * t * t * p3;
    }

    static public Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return
            3f * oneMinusT * oneMinusT * (p1 - p0) +
            6f * oneMinusT * t * (p2 - p1) +
            3f * t * t * (p3 - p2);
    }
}
