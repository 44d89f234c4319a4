/*
 * Abstract base for a connector entry that carries a ConnectorKind, a display title taken from
 * that kind's enum description, and a selection flag. ApplyTitleArgument reformats the title with
 * a given value for the right-side key kinds, the right result kinds and RightTable, and leaves
 * other titles unchanged. GetBrushFor maps kinds to the shared static brushes, reusing each left
 * or right brush for the matching result kinds, and falls back to white for any kind it does not
 * list.
 */
using System.Windows.Media;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

internal abstract class ConnectorItem
{
    // Fields

    private ConnectorKind kind;
    private string title = string.Empty;
    private bool isSelected;

    // Static fields

    private static readonly Brush leftDownBrush;
    private static readonly Brush leftUpBrush;
    private static readonly Brush leftNoMoveBrush;
    private static readonly Brush rightDownBrush;
    private static readonly Brush rightUpBrush;
    private static readonly Brush rightNoMoveBrush;
    private static readonly Brush rightMoveInBrush;
    private static readonly Brush centerLeftDoubleBrush;
    private static readonly Brush centerRightDoubleBrush;
    private static readonly Brush spareBrush;

    // Constructors

    public ConnectorItem(ConnectorKind type)
    {
        SetKind(type);
        // The title comes from the kind at construction; a later SetKind does not refresh it, and
        // only ApplyTitleArgument can change it afterwards.
        Title = EnumUtil.GetEnumDescription(GetKind());
    }

    // Instance methods

    public ConnectorKind GetKind() => kind;

    public void SetKind(ConnectorKind value) => kind = value;

    public string Title
    {
        get => title;
        private set => title = value;
    }

    public virtual bool IsSelected
    {
        get => isSelected;
        set => isSelected = value;
    }

    public virtual void ApplyTitleArgument(string aliasedTitle)
    {
        // The description is used as a composite format string, for example a description of
        // "Right {0}" with "Orders" gives "Right Orders". Because it formats the description and
        // not the current title, repeated calls replace the title rather than stacking arguments.
        if (HelperUtil.IsOneOf(GetKind(), new object[] { ConnectorKind.RightDuplicateKeys, ConnectorKind.RightUniqueKeys, ConnectorKind.RightNotMatchedKeys, ConnectorKind.RightMatchedIgnoredKeys,
            ConnectorKind.ResultRightDuplicateKeys, ConnectorKind.ResultRightUniqueKeys, ConnectorKind.RightTable }))
            Title = string.Format(EnumUtil.GetEnumDescription(GetKind()), aliasedTitle);
    }

    /// <summary>
    /// Empty virtual hook for derived items.
    /// </summary>
    public virtual void OnSelectionChanged(bool b)
    {
    }

    // Static methods

    public static Brush GetLeftDownBrush() => leftDownBrush;

    public static Brush GetLeftUpBrush() => leftUpBrush;

    public static Brush GetLeftNoMoveBrush() => leftNoMoveBrush;

    public static Brush GetRightDownBrush() => rightDownBrush;

    public static Brush GetRightUpBrush() => rightUpBrush;

    public static Brush GetRightNoMoveBrush() => rightNoMoveBrush;

    public static Brush GetRightMoveInBrush() => rightMoveInBrush;

    public static Brush GetCenterLeftDoubleBrush() => centerLeftDoubleBrush;

    public static Brush GetCenterRightDoubleBrush() => centerRightDoubleBrush;

    public static Brush GetSpareBrush() => spareBrush;

    /// <summary>
    /// Result kinds share the brush of the matching side kind, so ResultLeftUniqueKeys gets the
    /// same brush as LeftUniqueKeys and ResultNotMatchedInRight the same as RightNotMatchedKeys;
    /// RightTable and any kind not listed here get white.
    /// </summary>
    public static Brush GetBrushFor(ConnectorKind fontSize)
    {
        switch (fontSize)
        {
            case ConnectorKind.LeftDuplicateKeys:
                return GetLeftDownBrush();
            case ConnectorKind.LeftUniqueKeys:
                return GetLeftUpBrush();
            case ConnectorKind.LeftNotMatchedKeys:
                return GetLeftNoMoveBrush();
            case ConnectorKind.RightDuplicateKeys:
                return GetRightDownBrush();
            case ConnectorKind.RightUniqueKeys:
                return GetRightUpBrush();
            case ConnectorKind.RightNotMatchedKeys:
                return GetRightNoMoveBrush();
            case ConnectorKind.RightMatchedIgnoredKeys:
                return GetRightMoveInBrush();
            case ConnectorKind.ResultLeftDuplicateKeys:
                return GetLeftDownBrush();
            case ConnectorKind.ResultLeftUniqueKeys:
                return GetLeftUpBrush();
            case ConnectorKind.ResultRightDuplicateKeys:
                return GetRightDownBrush();
            case ConnectorKind.ResultRightUniqueKeys:
                return GetRightUpBrush();
            case ConnectorKind.LeftDuplicateDuplicates:
                return GetCenterLeftDoubleBrush();
            case ConnectorKind.RightDuplicateDuplicates:
                return GetCenterRightDoubleBrush();
            case ConnectorKind.ResultNotMatchedInLeft:
                return GetLeftNoMoveBrush();
            case ConnectorKind.ResultNotMatchedInRight:
                return GetRightNoMoveBrush();
            default:
                // A predefined WPF brush, not one of this class's static fields.
                return Brushes.White;
        }
    }
}
