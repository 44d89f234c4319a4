/// <summary>
/// Two values kept together (ColumnMappingHelpers pairs each sanitized column name with its column).
/// </summary>
internal readonly struct ValuePair<T1, T2>
{
    private readonly T1 first;
    private readonly T2 second;

    public ValuePair(T1 first, T2 second)
    {
        this.first = first;
        this.second = second;
    }

    public T1 First() => first;

    public T2 Second() => second;
}
