using System;

public class GiftData
{
    public Reward reward;
    public int weight;

    public GiftData(Reward gr, int w)
    {
        reward = gr;
        weight = w;
    }
}

public class Range<T> where T : IComparable<T>
{ 
    public T Minimum { get; set; }
    public T Maximum { get; set; }

    public override string ToString()
    {
        return string.Format("[{0} - {1}]", Minimum, Maximum);
    }

    /// <summary>
    /// Bounds are inclusive, so [3 - 3] is valid. For reference types, Minimum must be non-null.
    /// </summary>
    public bool IsValid()
    {
        return Minimum.CompareTo(Maximum) <= 0;
    }

    //Used to check if a value is within the range.
    public bool ContainsValue(T value)
    {
        // Both ends are inclusive: [1 - 5] contains 1 and 5.
        return (Minimum.CompareTo(value) <= 0) && (value.CompareTo(Maximum) <= 0);
    }

    //Used to check if this range is inside the range of another range.
    public bool IsInsideRange(Range<T> Range)
    {
        // Both ranges must be valid. For example, [1 - 3] is inside [0 - 5], but [4 - 2] never is.
        return this.IsValid() && Range.IsValid() && Range.ContainsValue(Minimum) && Range.ContainsValue(Maximum);
    }

    //used to check if another range is inside this range.
    public bool ContainsRange(Range<T> Range)
    {
        return this.IsValid() && Range.IsValid() && this.ContainsValue(Range.Minimum) && this.ContainsValue(Range.Maximum);
    }
}
