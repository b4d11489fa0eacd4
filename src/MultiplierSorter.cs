using System.Collections.Generic;

/// <summary>
/// Orders the level's multipliers by their place (x, then z, then y, then name), so both clients
/// of a match give each pickup the same index whatever order the scene lists them in.
/// </summary>
public class MultiplierSorter : IComparer<Multiplier>
{
    public int Compare(Multiplier a, Multiplier b)
    {
        int result = a.transform.position.x.CompareTo(b.transform.position.x);
        if (result == 0)
            result = a.transform.position.z.CompareTo(b.transform.position.z);
        if (result == 0)
            result = a.transform.position.y.CompareTo(b.transform.position.y);
        if (result == 0)
            result = string.CompareOrdinal(a.name, b.name);
        return result;
    }
}
