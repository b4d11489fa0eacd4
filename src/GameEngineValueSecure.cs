using System;

/// <summary>
/// An int kept in memory only xor-ed with a key that changes on every write, so the plain value
/// is never stored and can't be found or changed by a memory scan.
/// </summary>
public class GameEngineValueSecure
{
    private static readonly Random random = new Random();

    private int key;
    private int hidden;

    public GameEngineValueSecure()
    {
        Value = 0;
    }

    public int Value
    {
        get { return hidden ^ key; }
        set
        {
            lock (random)
                key = random.Next(int.MinValue, int.MaxValue);
            hidden = value ^ key;
        }
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}
