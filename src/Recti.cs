using System;

/// <summary>Integer rectangle from Min (inclusive) to Max (exclusive) on Veci2's x-z plane.</summary>
[Serializable]
public struct Recti
{
    public Veci2 Min;
    public Veci2 Max;

    public Recti(Veci2 min, Veci2 max)
    {
        Min = min;
        Max = max;
    }
}
