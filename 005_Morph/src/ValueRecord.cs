/*
 * Holds a name, an optional threshold and int-keyed doubles. GetValues returns the dictionary that
 * was passed in, not a copy, so changes made through it are seen by every holder.
 */
using System.Collections.Generic;

internal sealed class ValueRecord
{
    private readonly string name;
    private readonly double? threshold;
    private readonly Dictionary<int, double> values;

    public ValueRecord(string name, double? threshold, Dictionary<int, double> values)
    {
        this.name = name;
        this.threshold = threshold;
        this.values = values;
    }

    public string GetName()
    {
        return name;
    }

    public double? GetThreshold()
    {
        return threshold;
    }

    public Dictionary<int, double> GetValues()
    {
        return values;
    }
}
