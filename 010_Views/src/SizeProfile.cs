/*
 * Immutable set of layout metrics for one DiagramDetail level, plus a static registry holding the
 * Small, Normal and Large profiles built once by the static constructor. The Normal instance is
 * stored both as the normal profile and in the dictionary, and the scaling helpers convert widths
 * between any profile and Normal using the ratio of their GetPitch values. Setters are private and
 * used only by the constructor, so each instance keeps its values. The dictionary itself is
 * returned directly, so callers can still add or replace entries.
 */
using System.Collections.Generic;
using Morph.CSContracts.Actions;

internal sealed class SizeProfile
{
    // Fields

    private DiagramDetail size;
    private double heightOfText;
    private double textHeightOfText;
    private int textFontSize;
    private double gapBetweenRows;
    private int gapAboveTextRow;
    private int gapBelowTextRow;
    private double gapBetweenColumns;
    private int textVerticalTextOffset;
    private int gapBeforeColumns;
    private int gapAfterColumns;
    private int actionPreviewDataGridTextAndHeaderHeight;
    private int actionPreviewDataGridTextAndHeaderWidth;
    private int actionPreviewDataGridRowHeight;
    private int actionPreviewDataGridHeaderVerticalGap;
    private int actionPreviewDataGridHorizontalTextAndHeaderGap;
    private static Dictionary<DiagramDetail, SizeProfile> profiles;
    private static SizeProfile normalProfile;

    // Constructors

    public SizeProfile(DiagramDetail size, double heightOfText, double textHeightOfText, int textFontSize, double gapBetweenRows, int gapAboveTextRow, int gapBelowTextRow, double gapBetweenColumns, int textVerticalTextOffset, int gapBeforeColumns, int gapAfterColumns, int actionPreviewDataGridTextAndHeaderHeight, int actionPreviewDataGridTextAndHeaderWidth, int actionPreviewDataGridRowHeight, int actionPreviewDataGridHeaderVerticalGap, int actionPreviewDataGridHorizontalTextAndHeaderGap)
    {
        // Each argument is stored through a private setter whose matching getter reads it back,
        // for example heightOfText through SetPitch and GetPitch, and textVerticalTextOffset
        // through SetRows and GetRows.
        SetSizeClass(size);
        SetPitch(heightOfText);
        SetSpan(textHeightOfText);
        SetUnit(textFontSize);
        SetMargin(gapBetweenRows);
        SetLength(gapAboveTextRow);
        SetStep(gapBelowTextRow);
        SetStroke(gapBetweenColumns);
        SetRows(textVerticalTextOffset);
        SetColumns(gapBeforeColumns);
        SetGap(gapAfterColumns);
        SetPadding(actionPreviewDataGridTextAndHeaderHeight);
        SetExtent(actionPreviewDataGridTextAndHeaderWidth);
        SetInset(actionPreviewDataGridRowHeight);
        SetDepth(actionPreviewDataGridHeaderVerticalGap);
        SetLimit(actionPreviewDataGridHorizontalTextAndHeaderGap);
    }

    // Initializations

    static SizeProfile()
    {
        profiles = new Dictionary<DiagramDetail, SizeProfile>();
        // Normal is built first so that one instance serves as both the normal profile and the
        // dictionary entry. Arguments follow the constructor's parameter order, so Normal has a
        // pitch of 3, Small 4 and Large 2.
        SetNormalProfile(new SizeProfile(DiagramDetail.Normal, 3d, 11d, 20, 14d, 25, 3, 2.5d, 4, 8, 16, 16, 22, 11, 3, 30));
        GetProfiles().Add(DiagramDetail.Small, new SizeProfile(DiagramDetail.Small, 4d, 8.5d, 16, 12d, 20, 2, 1.5d, 3, 6, 12, 12, 18, 7, 2, 25));
        // Same instance as GetNormalProfile, not a copy.
        GetProfiles().Add(DiagramDetail.Normal, GetNormalProfile());
        GetProfiles().Add(DiagramDetail.Large, new SizeProfile(DiagramDetail.Large, 2d, 13d, 24, 17d, 28, 4, 4d, 5, 10, 20, 20, 28, 15, 4, 40));
    }

    // Instance methods

    public DiagramDetail GetSizeClass() => size;

    private void SetSizeClass(DiagramDetail value) => size = value;

    public double GetPitch() => heightOfText;

    private void SetPitch(double value) => heightOfText = value;

    public double GetSpan() => textHeightOfText;

    private void SetSpan(double value) => textHeightOfText = value;

    public int GetUnit() => textFontSize;

    private void SetUnit(int value) => textFontSize = value;

    public double GetMargin() => gapBetweenRows;

    private void SetMargin(double value) => gapBetweenRows = value;

    public int GetLength() => gapAboveTextRow;

    private void SetLength(int value) => gapAboveTextRow = value;

    public int GetStep() => gapBelowTextRow;

    private void SetStep(int value) => gapBelowTextRow = value;

    public double GetStroke() => gapBetweenColumns;

    private void SetStroke(double value) => gapBetweenColumns = value;

    public int GetRows() => textVerticalTextOffset;

    private void SetRows(int value) => textVerticalTextOffset = value;

    public int GetColumns() => gapBeforeColumns;

    private void SetColumns(int value) => gapBeforeColumns = value;

    public int GetGap() => gapAfterColumns;

    private void SetGap(int value) => gapAfterColumns = value;

    public int GetPadding() => actionPreviewDataGridTextAndHeaderHeight;

    private void SetPadding(int value) => actionPreviewDataGridTextAndHeaderHeight = value;

    public int GetExtent() => actionPreviewDataGridTextAndHeaderWidth;

    private void SetExtent(int value) => actionPreviewDataGridTextAndHeaderWidth = value;

    public int GetInset() => actionPreviewDataGridRowHeight;

    private void SetInset(int value) => actionPreviewDataGridRowHeight = value;

    public int GetDepth() => actionPreviewDataGridHeaderVerticalGap;

    private void SetDepth(int value) => actionPreviewDataGridHeaderVerticalGap = value;

    public int GetLimit() => actionPreviewDataGridHorizontalTextAndHeaderGap;

    private void SetLimit(int value) => actionPreviewDataGridHorizontalTextAndHeaderGap = value;

    /// <summary>
    /// Truncates toward zero but returns a double: with Normal's pitch of 3, an input of 10 gives
    /// (int)3.33, which is 3.
    /// </summary>
    public double ToUnits(double preferredHeight) => (int)(preferredHeight / GetPitch());
    
    /// <summary>
    /// Reverses ToUnits only for exact multiples of the pitch: Normal turns 3 units back into 9,
    /// not the original 10.
    /// </summary>
    public double FromUnits(double originalHeight) => originalHeight * GetPitch();
    
    /// <summary>
    /// Truncated conversion of a Normal-scale width: Small (pitch 4) turns 100 into (int)(100 * 3 /
    /// 4) = 75, and Large (pitch 2) turns 100 into 150.
    /// </summary>
    public double ScaleFromNormal(double preferredWidth) => (int)(preferredWidth * GetNormalProfile().GetPitch() / GetPitch());
    
    /// <summary>
    /// Reverse direction without truncation: Small maps 75 back to 75 * 4 / 3 = 100, and Normal
    /// returns its input unchanged.
    /// </summary>
    public double ScaleToNormal(double originalWidth) => originalWidth * GetPitch() / GetNormalProfile().GetPitch();
    
    /// <summary>
    /// Twice GetRows minus one: Normal (4) gives 7, Small (3) gives 5 and Large (5) gives 9.
    /// </summary>
    public int GetMaxIndex() => GetRows() * 2 - 1;
    
    /// <summary>
    /// Integer division: Normal's 8 gives 4, Small's 6 gives 3 and Large's 10 gives 5.
    /// </summary>
    public int GetHalfColumns() => GetColumns() / 2;
    
    /// <summary>
    /// Integer division drops the half: Normal's 11 gives 5, Small's 7 gives 3 and Large's 15 gives
    /// 7.
    /// </summary>
    public int GetHalfInset() => GetInset() / 2;
    
    // Static methods

    public static Dictionary<DiagramDetail, SizeProfile> GetProfiles() => profiles;

    private static void SetProfiles(Dictionary<DiagramDetail, SizeProfile> value) => profiles = value;

    public static SizeProfile GetNormalProfile() => normalProfile;

    private static void SetNormalProfile(SizeProfile value) => normalProfile = value;

    public static SizeProfile GetProfile(DiagramDetail fontSize)
    {
        // The indexer throws KeyNotFoundException for any DiagramDetail without an entry; the
        // static constructor registers only Small, Normal and Large.
        return GetProfiles()[fontSize];
    }
}
