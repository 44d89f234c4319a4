/// <summary>
/// Holds a topic, set by both constructors, and a detail text that stays an empty string when the
/// one-argument constructor is used. Both values can be replaced later through Topic and SetDetail
/// with no checks.
/// </summary>
internal sealed class ChartNote
{
    #region private fields
    private string _topic = string.Empty;
    private string _detail = string.Empty;
    #endregion

    #region ctor
    public ChartNote(string topic)
    {
        Topic = topic;
    }
    #endregion

    public ChartNote(string topic, string detail)
    {
        Topic = topic;
        SetDetail(detail);
    }

    public string Topic
    {
        get { return _topic; }
        set { _topic = value; }
    }

    #region detail
    public string GetDetail() => _detail;

    public void SetDetail(string detail)
    {
        _detail = detail;
    }
    #endregion
}
