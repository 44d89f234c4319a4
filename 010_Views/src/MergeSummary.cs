/*
 * Turns one merge result into fixed row counts and display strings for a report. The constructor
 * looks up each known dataset and stores its length in a private field. After that, the counts can
 * only be read, either raw through the Get methods or as text through the Format methods.
 * GetDataset reads the result's dataset dictionary again on every call, while the counts stay as
 * they were when the object was built. The two static switches translate between ConnectorKind and
 * ProjectionId, and GetDataset depends on that translation to find each dataset.
 */
using Morph.CSContracts.PdfReporting;
using static Morph.DataServices.Merging;
using Morph.FSContracts;


internal sealed class MergeSummary
{
    /// <summary>
    /// Each count field holds the row count of one dataset and is written only once, by its private
    /// setter in the constructor. A dataset that is absent from the result leaves its field at 0.
    /// </summary>
    private int _leftCount;
    private int _leftDataCount;
    private int _leftUpdateCount;
    private int _leftUnmatchedCount;
    private int _rightCount;
    private int _rightDataCount;
    private int _rightUpdateCount;
    private int _rightUnmatchedCount;
    private int _rightMissingInCount;
    private int _commonCount;
    private int _commonLeftDiffCount;
    private int _commonRightDiffCount;
    private int _commonLeftUpdateCount;
    private int _commonRightUpdateCount;
    private int _commonLeftNotMatchedCount;
    private int _commonRightNotMatchedCount;
    private int _commonLeftDuplicateCount;
    private int _commonRightDuplicateCount;
    /// <summary>
    /// Every dataset, zone, connection and warning lookup goes through this result. If the
    /// constructor receives null, its first GetDataset call throws a NullReferenceException when it
    /// reads Datasets.
    /// </summary>
    private readonly MergeProfileResult _mergeResult;

    public MergeSummary(MergeProfileResult projection)
    {
        _mergeResult = projection;
        // When the dataset is missing, GetDataset returns null, "?.Length" yields null and "?? 0"
        // stores 0. When the dataset has 250 rows, 250 is stored.
        SetLeftCount(GetDataset(ConnectorKind.LeftTable)?.Length ?? 0);
        SetLeftDataCount(GetDataset(ConnectorKind.LeftDuplicateKeys)?.Length ?? 0);
        SetLeftUpdateCount(GetDataset(ConnectorKind.LeftUniqueKeys)?.Length ?? 0);
        SetLeftUnmatchedCount(GetDataset(ConnectorKind.LeftNotMatchedKeys)?.Length ?? 0);
        SetRightCount(GetDataset(ConnectorKind.RightTable)?.Length ?? 0);
        SetRightDataCount(GetDataset(ConnectorKind.RightDuplicateKeys)?.Length ?? 0);
        SetRightUpdateCount(GetDataset(ConnectorKind.RightUniqueKeys)?.Length ?? 0);
        SetRightUnmatchedCount(GetDataset(ConnectorKind.RightNotMatchedKeys)?.Length ?? 0);
        SetRightMissingInCount(GetDataset(ConnectorKind.RightMatchedIgnoredKeys)?.Length ?? 0);
        SetCommonCount(GetDataset(ConnectorKind.ResultTable)?.Length ?? 0);
        SetCommonLeftDiffCount(GetDataset(ConnectorKind.ResultLeftDuplicateKeys)?.Length ?? 0);
        SetCommonLeftUpdateCount(GetDataset(ConnectorKind.ResultLeftUniqueKeys)?.Length ?? 0);
        SetCommonRightDiffCount(GetDataset(ConnectorKind.ResultRightDuplicateKeys)?.Length ?? 0);
        SetCommonRightUpdateCount(GetDataset(ConnectorKind.ResultRightUniqueKeys)?.Length ?? 0);
        SetCommonLeftNotMatchedCount(GetDataset(ConnectorKind.ResultNotMatchedInLeft)?.Length ?? 0);
        SetCommonRightNotMatchedCount(GetDataset(ConnectorKind.ResultNotMatchedInRight)?.Length ?? 0);
        // This line and the next both map through ToProjectionId to CommonLeftPlusRightPlus. They
        // therefore read the same dataset, so the two duplicate counts always hold the same value.
        SetCommonLeftDuplicateCount(GetDataset(ConnectorKind.LeftDuplicateDuplicates)?.Length ?? 0);
        SetCommonRightDuplicateCount(GetDataset(ConnectorKind.RightDuplicateDuplicates)?.Length ?? 0);
    }

    /// <summary>
    /// The setters are private, so outside code can read the counts but can never change them after
    /// construction.
    /// </summary>
    public int GetLeftCount() => _leftCount;

    private void SetLeftCount(int value) => _leftCount = value;

    public int GetLeftDataCount() => _leftDataCount;

    private void SetLeftDataCount(int value) => _leftDataCount = value;

    public int GetLeftUpdateCount() => _leftUpdateCount;

    private void SetLeftUpdateCount(int value) => _leftUpdateCount = value;

    public int GetLeftUnmatchedCount() => _leftUnmatchedCount;

    private void SetLeftUnmatchedCount(int value) => _leftUnmatchedCount = value;

    public int GetRightCount() => _rightCount;

    private void SetRightCount(int value) => _rightCount = value;

    public int GetRightDataCount() => _rightDataCount;

    private void SetRightDataCount(int value) => _rightDataCount = value;

    public int GetRightUpdateCount() => _rightUpdateCount;

    private void SetRightUpdateCount(int value) => _rightUpdateCount = value;

    public int GetRightUnmatchedCount() => _rightUnmatchedCount;

    private void SetRightUnmatchedCount(int value) => _rightUnmatchedCount = value;

    public int GetRightMissingInCount() => _rightMissingInCount;

    private void SetRightMissingInCount(int value) => _rightMissingInCount = value;

    public int GetCommonCount() => _commonCount;

    private void SetCommonCount(int value) => _commonCount = value;

    public int GetCommonLeftDiffCount() => _commonLeftDiffCount;

    private void SetCommonLeftDiffCount(int value) => _commonLeftDiffCount = value;

    public int GetCommonRightDiffCount() => _commonRightDiffCount;

    private void SetCommonRightDiffCount(int value) => _commonRightDiffCount = value;

    public int GetCommonLeftUpdateCount() => _commonLeftUpdateCount;

    private void SetCommonLeftUpdateCount(int value) => _commonLeftUpdateCount = value;

    public int GetCommonRightUpdateCount() => _commonRightUpdateCount;

    private void SetCommonRightUpdateCount(int value) => _commonRightUpdateCount = value;

    public int GetCommonLeftNotMatchedCount() => _commonLeftNotMatchedCount;

    private void SetCommonLeftNotMatchedCount(int value) => _commonLeftNotMatchedCount = value;

    public int GetCommonRightNotMatchedCount() => _commonRightNotMatchedCount;

    private void SetCommonRightNotMatchedCount(int value) => _commonRightNotMatchedCount = value;

    public int GetCommonLeftDuplicateCount() => _commonLeftDuplicateCount;

    private void SetCommonLeftDuplicateCount(int value) => _commonLeftDuplicateCount = value;

    public int GetCommonRightDuplicateCount() => _commonRightDuplicateCount;

    private void SetCommonRightDuplicateCount(int value) => _commonRightDuplicateCount = value;

    /// <summary>
    /// Every Format method except FormatCommonDelta passes its count through FormatCount. A zero
    /// count therefore shows the fixed empty-value text rather than a number.
    /// </summary>
    public string FormatLeftCount() => FormatCount(this.GetLeftCount());

    public string FormatLeftDataCount() => FormatCount(this.GetLeftDataCount());

    public string FormatLeftUpdateCount() => FormatCount(this.GetLeftUpdateCount());

    public string FormatLeftUnmatchedCount() => FormatCount(this.GetLeftUnmatchedCount());

    public string FormatRightCount() => FormatCount(this.GetRightCount());

    public string FormatRightDataCount() => FormatCount(this.GetRightDataCount());

    public string FormatRightUpdateCount() => FormatCount(this.GetRightUpdateCount());

    public string FormatRightUnmatchedCount() => FormatCount(this.GetRightUnmatchedCount());

    public string FormatRightMissingInCount() => FormatCount(this.GetRightMissingInCount());

    /// <summary>
    /// Unlike the other Format methods, this one does not show a single count. It shows the result
    /// count together with how far it differs from the left count.
    /// </summary>
    public string FormatCommonDelta() => BuildCommonDelta();

    public string FormatCommonLeftDiffCount() => FormatCount(this.GetCommonLeftDiffCount());

    public string FormatCommonRightDiffCount() => FormatCount(this.GetCommonRightDiffCount());

    public string FormatCommonLeftUpdateCount() => FormatCount(this.GetCommonLeftUpdateCount());

    public string FormatCommonRightUpdateCount() => FormatCount(this.GetCommonRightUpdateCount());

    public string FormatCommonLeftNotMatchedCount() => FormatCount(this.GetCommonLeftNotMatchedCount());

    public string FormatCommonRightNotMatchedCount() => FormatCount(this.GetCommonRightNotMatchedCount());

    public string FormatCommonLeftDuplicateCount() => FormatCount(this.GetCommonLeftDuplicateCount());

    public string FormatCommonRightDuplicateCount() => FormatCount(this.GetCommonRightDuplicateCount());

    /// <summary>
    /// TryGetValue leaves the out variable null when the key is absent, so a missing dataset
    /// returns null rather than throwing. An unmapped kind falls through to ProjectionId.Left and
    /// returns the left dataset.
    /// </summary>
    public IDataset GetDataset(ConnectorKind kind)
    {
        this._mergeResult.Datasets.TryGetValue(ToProjectionId(kind), out IDataset dataset);
        return dataset;
    }

    /// <summary>
    /// These zone and connection arrays come straight from the merge result's properties and are
    /// not wrapped or filtered.
    /// </summary>
    public MergeZonesDefinition[] GetLeftTableZones() => this._mergeResult.LeftTableZones;

    public MergeZonesDefinition[] GetRightTableZones() => this._mergeResult.RightTableZones;

    public MergeZonesDefinition[] GetResultTableZones() => this._mergeResult.ResultTableZones;

    public ZoneConnection[] GetLeftConnections() => this._mergeResult.LeftConnections;

    public ZoneConnection[] GetRightConnections() => this._mergeResult.RightConnections;

    public string[] GetWarnings() => this._mergeResult.Wanrings;


    /// <summary>
    /// The delta is the result count minus the left count. If both are 100, the delta is 0 and only
    /// FormatCount(100) is returned. If the result has 120 and the left has 100, the delta is 20.
    /// The output is then FormatCount(120), an opening resource text, a positive-only prefix, 20 in
    /// the number format, and a closing resource text.
    /// </summary>
    private string BuildCommonDelta()
    {
        int num1 = this.GetCommonCount() - this.GetLeftCount();
        if (num1 == 0)
        {
            return FormatCount(this.GetCommonCount());
        }

        // The prefix is added only when the delta is positive. For a delta of -10 the prefix is
        // empty, and the number itself is written using the shared number format.
        string empty = num1 > 0 ? ResourceStrings.ResolveString(548628680) : string.Empty;
        // The delta is formatted directly with ToString rather than through FormatCount, so a
        // negative delta still appears as a number and is not replaced by the empty-value text.
        return FormatCount(this.GetCommonCount()) + ResourceStrings.ResolveString(548627627) +
               empty + num1.ToString(ResourceStrings.ResolveString(548645810)) + ResourceStrings.ResolveString(548627618);
    }

    /// <summary>
    /// Any count of zero or less returns one fixed resource text. A positive count is formatted
    /// with the shared number format resource, the same format that BuildCommonDelta uses for the
    /// delta.
    /// </summary>
    private static string FormatCount(int i) =>
        i <= 0 ? ResourceStrings.ResolveString(548645800) : i.ToString(ResourceStrings.ResolveString(548645810));


    /// <summary>
    /// This switch maps each connector kind to the key its dataset is stored under in the merge
    /// result. Most kinds map one to one. The two duplicate-duplicate kinds share a single key.
    /// </summary>
    public static ProjectionId ToProjectionId(ConnectorKind projectionID)
    {
        switch (projectionID)
        {
            case ConnectorKind.LeftTable:
                return ProjectionId.Left;
            case ConnectorKind.LeftDuplicateKeys:
                return ProjectionId.LeftPlus;
            case ConnectorKind.LeftUniqueKeys:
                return ProjectionId.LeftMinus;
            case ConnectorKind.LeftNotMatchedKeys:
                return ProjectionId.LeftMinMaxIgnore;
            case ConnectorKind.RightTable:
                return ProjectionId.Right;
            case ConnectorKind.RightDuplicateKeys:
                return ProjectionId.RightPlus;
            case ConnectorKind.RightUniqueKeys:
                return ProjectionId.RightMinus;
            case ConnectorKind.RightNotMatchedKeys:
                return ProjectionId.RightMinMaxIgnore;
            case ConnectorKind.RightMatchedIgnoredKeys:
                return ProjectionId.RightMinMaxIgnoreInner;
            case ConnectorKind.ResultTable:
                return ProjectionId.Common;
            case ConnectorKind.ResultLeftDuplicateKeys:
                return ProjectionId.CommonLeftPlus;
            case ConnectorKind.ResultLeftUniqueKeys:
                return ProjectionId.CommonLeftMinus;
            case ConnectorKind.ResultRightDuplicateKeys:
                return ProjectionId.CommonRightPlus;
            case ConnectorKind.ResultRightUniqueKeys:
                return ProjectionId.CommonRightMinus;
            case ConnectorKind.ResultNotMatchedInLeft:
                return ProjectionId.CommonLeftMinMaxIgnore;
            case ConnectorKind.ResultNotMatchedInRight:
                return ProjectionId.CommonRightMinMaxIgnore;
            case ConnectorKind.LeftDuplicateDuplicates:
            // Both duplicate-duplicate kinds fall through to the same case. That is why GetDataset
            // returns one dataset for either kind.
            case ConnectorKind.RightDuplicateDuplicates:
                return ProjectionId.CommonLeftPlusRightPlus;
            default:
                // Any kind not listed above is treated as the left table rather than causing an
                // error.
                return ProjectionId.Left;
        }
    }

    /// <summary>
    /// This is the reverse mapping of ToProjectionId. For every kind with its own key,
    /// ToZoneKind(ToProjectionId(k), flag) returns k whatever the flag is. The flag only matters
    /// for the shared duplicate-duplicate key.
    /// </summary>
    public static ConnectorKind ToZoneKind(ProjectionId projectionID, bool right)
    {
        switch (projectionID)
        {
            case ProjectionId.Left:
                return ConnectorKind.LeftTable;
            case ProjectionId.LeftPlus:
                return ConnectorKind.LeftDuplicateKeys;
            case ProjectionId.LeftMinus:
                return ConnectorKind.LeftUniqueKeys;
            case ProjectionId.LeftMinMaxIgnore:
                return ConnectorKind.LeftNotMatchedKeys;
            case ProjectionId.Right:
                return ConnectorKind.RightTable;
            case ProjectionId.RightPlus:
                return ConnectorKind.RightDuplicateKeys;
            case ProjectionId.RightMinus:
                return ConnectorKind.RightUniqueKeys;
            case ProjectionId.RightMinMaxIgnore:
                return ConnectorKind.RightNotMatchedKeys;
            case ProjectionId.RightMinMaxIgnoreInner:
                return ConnectorKind.RightMatchedIgnoredKeys;
            case ProjectionId.Common:
                return ConnectorKind.ResultTable;
            case ProjectionId.CommonLeftPlus:
                return ConnectorKind.ResultLeftDuplicateKeys;
            case ProjectionId.CommonLeftMinus:
                return ConnectorKind.ResultLeftUniqueKeys;
            case ProjectionId.CommonRightPlus:
                return ConnectorKind.ResultRightDuplicateKeys;
            case ProjectionId.CommonRightMinus:
                return ConnectorKind.ResultRightUniqueKeys;
            case ProjectionId.CommonLeftMinMaxIgnore:
                return ConnectorKind.ResultNotMatchedInLeft;
            case ProjectionId.CommonRightMinMaxIgnore:
                return ConnectorKind.ResultNotMatchedInRight;
            case ProjectionId.CommonLeftPlusRightPlus:
                // True gives LeftDuplicateDuplicates and false gives RightDuplicateDuplicates.
                // Callers that need to round-trip RightDuplicateDuplicates must pass false.
                return right ? ConnectorKind.LeftDuplicateDuplicates : ConnectorKind.RightDuplicateDuplicates;
            default:
                // An unknown projection id maps to LeftTable, which matches the Left fallback in
                // ToProjectionId.
                return ConnectorKind.LeftTable;
        }
    }
}
