using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A rear wheel's skid trail: while shouldMark is set (Skateboard.DrawSkidMarks), the wheel's
/// path is laid down as a strip of points; the oldest fade out once maxPoints are down. A gap
/// in marking starts a new strip.
/// </summary>
public class SkidMark : MonoBehaviour
{
    public bool shouldMark;

    public int maxPoints = 200;
    public float minDistance = 0.1f;

    /// <summary>
    /// The strips laid down, oldest first.
    /// </summary>
    public List<List<Vector3>> strips { get; private set; } = new List<List<Vector3>>();

    private bool marking;

    private void LateUpdate()
    {
        if (!shouldMark)
        {
            marking = false;
            return;
        }

        Vector3 position = transform.position;
        if (!marking)
        {
            strips.Add(new List<Vector3>());
            marking = true;
        }
        List<Vector3> strip = strips[strips.Count - 1];
        if (strip.Count == 0 || (position - strip[strip.Count - 1]).magnitude >= minDistance)
        {
            strip.Add(position);
        }

        int count = 0;
        foreach (List<Vector3> s in strips)
            count += s.Count;
        while (count > maxPoints)
        {
            strips[0].RemoveAt(0);
            count--;
            if (strips[0].Count == 0)
                strips.RemoveAt(0);
        }
    }
}
