/// <summary>
/// Holds one optional sample count, which stays null until a caller assigns it.
/// </summary>
internal sealed class CountHolder
{
    public int? sampleCount;
}
