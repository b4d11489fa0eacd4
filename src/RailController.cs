using UnityEngine;

/// <summary>
/// One grindable rail: the straight line between its two RailPoint children ("RailPoint (Start)"
/// and "RailPoint (End)", as EditorMarkRails makes them). A horizontal rail runs along world x, any
/// other along world z: the board slides along the rail's axis and is pulled onto its line across.
/// </summary>
public class RailController : MonoBehaviour
{
    /// <summary>
    /// Across the rail (and in height), a board this close is near enough to be steered onto it;
    /// across it, this close is over it.
    /// </summary>
    public float reach = 1.5f;
    public float overDistance = 0.3f;

    /// <summary>
    /// Above or below the rail, a board within this is at the same height.
    /// </summary>
    public float sameHeight = 0.3f;

    /// <summary>
    /// True when the rail runs along world x.
    /// </summary>
    public bool horizontal
    {
        get
        {
            EnsurePoints();
            return isHorizontal;
        }
    }

    private bool isHorizontal;
    private Vector3 start;
    private Vector3 end;
    private bool hasPoints;

    /// <summary>
    /// Reads the end points from the first two RailPoint children and derives the axis; until
    /// both exist (EditorMarkRails adds them after the controller) it tries again on each query.
    /// </summary>
    private void EnsurePoints()
    {
        if (!hasPoints)
            FindPoints();
    }

    private void FindPoints()
    {
        RailPoint[] railPoints = GetComponentsInChildren<RailPoint>(true);
        if (railPoints.Length < 2)
        {
            start = end = transform.position;
            return;
        }
        start = railPoints[0].transform.position;
        end = railPoints[1].transform.position;
        isHorizontal = Mathf.Abs(end.x - start.x) > Mathf.Abs(end.z - start.z);
        hasPoints = true;
    }

    private float Along(Vector3 pos)
    {
        return isHorizontal ? pos.x : pos.z;
    }

    private float Across(Vector3 pos)
    {
        return isHorizontal ? pos.z : pos.x;
    }

    /// <summary>
    /// 0 at the start point, 1 at the end point, unclamped.
    /// </summary>
    private float Fraction(Vector3 pos)
    {
        float length = Along(end) - Along(start);
        return length == 0f ? 0f : (Along(pos) - Along(start)) / length;
    }

    private bool IsAlongRail(Vector3 pos)
    {
        float t = Fraction(pos);
        return t >= 0f && t <= 1f;
    }

    /// <summary>
    /// The point of the rail line beside pos, on the rail's top.
    /// </summary>
    private Vector3 PointOnRail(Vector3 pos)
    {
        Vector3 point = Vector3.Lerp(start, end, Fraction(pos));
        return isHorizontal ? new Vector3(pos.x, point.y, point.z) : new Vector3(point.x, point.y, pos.z);
    }

    private float DistanceAcross(Vector3 pos)
    {
        return Mathf.Abs(Across(pos) - Across(PointOnRail(pos)));
    }

    /// <summary>
    /// The rail's height beside pos, between the heights of its end points.
    /// </summary>
    public float GetRailHeight(Vector3 pos)
    {
        EnsurePoints();
        return Mathf.Lerp(start.y, end.y, Mathf.Clamp01(Fraction(pos)));
    }

    /// <summary>
    /// The point a board at pos moving with vel should head for: on the rail line, one step
    /// ahead along the rail in the direction it moves. While approaching (not locked) the point
    /// stays between the end points.
    /// </summary>
    public Vector3 NextPosition(Vector3 pos, Vector3 vel, float speedXZ, bool locked)
    {
        EnsurePoints();
        float step = speedXZ * Time.fixedDeltaTime;
        float direction = Along(vel) >= 0f ? 1f : -1f;
        Vector3 next = isHorizontal ? pos + new Vector3(direction * step, 0f, 0f) : pos + new Vector3(0f, 0f, direction * step);
        if (!locked)
        {
            float min = Mathf.Min(Along(start), Along(end));
            float max = Mathf.Max(Along(start), Along(end));
            float along = Mathf.Clamp(Along(next), min, max);
            next = isHorizontal ? new Vector3(along, next.y, next.z) : new Vector3(next.x, next.y, along);
        }
        Vector3 onRail = PointOnRail(next);
        onRail.y = GetRailHeight(next);
        return onRail;
    }

    /// <summary>
    /// Beside the rail between its ends, within reach across it and in height, and not moving
    /// away from it.
    /// </summary>
    public bool isNearRail(Vector3 pos, Vector3 vel)
    {
        EnsurePoints();
        if (!IsAlongRail(pos) || Mathf.Abs(pos.y - GetRailHeight(pos)) > reach)
            return false;

        float offset = Across(pos) - Across(PointOnRail(pos));
        if (Mathf.Abs(offset) > reach)
            return false;

        // Moving away across the rail only counts while already over it.
        return Mathf.Abs(offset) <= overDistance || offset * Across(vel) <= 0f;
    }

    /// <summary>
    /// Right above or on the rail line, between its ends.
    /// </summary>
    public bool isOverRail(Vector3 pos)
    {
        EnsurePoints();
        return IsAlongRail(pos) && DistanceAcross(pos) <= overDistance;
    }

    public bool isSameHeightAsRail(Vector3 pos)
    {
        return Mathf.Abs(pos.y - GetRailHeight(pos)) <= sameHeight;
    }

    public bool isHigherThanRail(Vector3 pos)
    {
        return pos.y > GetRailHeight(pos);
    }
}
