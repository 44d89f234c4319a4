/*
 * Wraps a catalog item for display, exposing its identity, description and result type. When the
 * item carries a computed metric or state, it also exposes that value's text, error, font size and
 * last-update wording. The full CatalogItem is captured once in the constructor; other item kinds
 * leave it null, so the getters fall back to empty text, null, false or Unknown. Retrieve text and
 * tooltip choose between workflow, remote-folder and default wording.
 */
using System;
using System.Windows.Media;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;

/// <summary>
/// Exposes a catalog item, its computed metric and its computed state for display.
/// </summary>
internal sealed class CatalogItemViewModel
{
    private CatalogItemBase item;
    /// <summary>
    /// Set only when the wrapped item is a CatalogItem; it stays null for unknown and other item
    /// kinds, so the getters below check for it.
    /// </summary>
    private CatalogItem catalogItem;
    private ImageSource image;

    public CatalogItemViewModel(CatalogItemBase item)
    {
        SetItem(item);
        CatalogItem ci = GetItem() as CatalogItem;
        if (ci != null)
        {
            SetCatalogItem(ci);
            // Only full catalog items get an icon; other items keep a null Image.
            Image = IconLibrary.FindImage(ci.IconName);
        }
    }

    public CatalogItemBase GetItem()
    {
        return item;
    }
    private void SetItem(CatalogItemBase value)
    {
        item = value;
    }
    public CatalogItem GetCatalogItem()
    {
        return catalogItem;
    }
    private void SetCatalogItem(CatalogItem value)
    {
        catalogItem = value;
    }

    public ImageSource Image
    {
        get => image;
        set => image = value;
    }

    public Guid Id => GetItem().Id;

    public string GetIdText()
    {
        return Id.ToString();
    }
    public Guid? GetParentId()
    {
        return GetItem().ParentId;
    }

    public string Name => GetItem().Name;

    /// <summary>
    /// Null when the item is not a CatalogItem.
    /// </summary>
    public string Description => GetCatalogItem()?.Description;

    public string GetLongDescription()
    {
        return GetCatalogItem()?.LongDescription;
    }
    public string GetFullPath()
    {
        return GetItem().FullPath;
    }
    public CatalogResultType GetResultType()
    {
        // Unknown items are checked first because they have no CatalogItem to read a result type
        // from; any other item without one also gets Unknown.
        return IsUnknown() ? CatalogResultType.Unknown : GetCatalogItem()?.ResultType ?? CatalogResultType.Unknown;
    }
    public bool IsUnknown()
    {
        // Decided by the item's runtime type, not by any flag on it.
        return GetItem() is UnknownCatalogItem;
    }

    public string WhyUnknown
    {
        get
        {
            UnknownCatalogItem unknown = GetItem() as UnknownCatalogItem;
            // Non-unknown items report an empty reason rather than null.
            return unknown == null ? string.Empty : unknown.WhyUnknown;
        }
    }

    public bool IsMetricResult()
    {
        return GetCatalogItem()?.IsMetricResult ?? false;
    }

    public string ComputedMetricText
    {
        get
        {
            string text = GetCatalogItem()?.ComputedMetric?.MainValueText;
            // A missing item, a missing metric and an empty main value all show the same
            // placeholder string, which StateFontSize also compares against.
            return string.IsNullOrEmpty(text) ? ResourceStrings.ResolveString(548645800) : text;
        }
    }

    /// <summary>
    /// True only when the item and metric both exist and the error list has at least one entry; a
    /// missing item or metric counts as no error, so IsComputedMetricValid is then true.
    /// </summary>
    public bool IsComputedMetricError => !CollectionUtil.IsListNullOrEmpty(GetCatalogItem()?.ComputedMetric?.Errors);

    public bool IsComputedMetricValid => !IsComputedMetricError;

    /// <summary>
    /// When IsComputedMetricError is true, the item and metric exist and Errors has an entry, so
    /// index 0 is present; only the first error is shown.
    /// </summary>
    public string ComputedMetricErrorText => IsComputedMetricError ? GetCatalogItem()?.ComputedMetric.Errors[0] : string.Empty;

    public bool HasProject()
    {
        return CatalogResultBase.HasProject(GetResultType());
    }
    public bool IsPreviewable()
    {
        // Only table, chart and cross-table results can be previewed; Unknown never can.
        return HelperUtil.IsOneOf(GetResultType(), CatalogResultType.Table, CatalogResultType.Chart, CatalogResultType.CrossTable);
    }
    public bool IsCrossTable()
    {
        return GetResultType() == CatalogResultType.CrossTable;
    }

    public string RetrieveText
    {
        get
        {
            if (GetCatalogItem() == null) { return string.Empty; }
            // Workflow is checked before remote folder, so an item flagged as both gets the
            // workflow wording; the tooltip below uses the same order.
            if (GetCatalogItem().IsWorkflowResult) { return ResourceStrings.ResolveString(548651241); }
            if (GetCatalogItem().IsRemoteFolderResult) { return ResourceStrings.ResolveString(548664338); }
            return ResourceStrings.ResolveString(548651256);
        }
    }

    public ImageSource RetrieveImage
    {
        get
        {
            // A missing catalog item counts as not a remote folder and gets the default image.
            bool isRemoteFolder = GetCatalogItem()?.IsRemoteFolderResult ?? false;
            return isRemoteFolder
                ? ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978))
                : ResourceLoader.GetImage(ResourceStrings.ResolveString(548658220));
        }
    }

    public string RetrieveToolTip
    {
        get
        {
            if (GetCatalogItem() == null) { return string.Empty; }
            if (GetCatalogItem().IsWorkflowResult) { return ResourceStrings.ResolveString(548656087); }
            if (GetCatalogItem().IsRemoteFolderResult) { return ResourceStrings.ResolveString(548656117); }
            return ResourceStrings.ResolveString(548656019);
        }
    }

    public double MetricFontSize => GetMetricFontSize(ComputedMetricText);

    /// <summary>
    /// Returns a smaller font size for longer metric texts.
    /// </summary>
    public static double GetMetricFontSize(string text)
    {
        // For example, a 12-character text is longer than 10 but not longer than 15, so it gets
        // 24; 16 or more characters give 15; null, empty or up to 10 characters give 32.
        if (!string.IsNullOrEmpty(text))
        {
            if (text.Length > 15) { return 15; }
            if (text.Length > 10) { return 24; }
        }
        return 32;
    }

    public string MetricLastUpdated => FormatLastUpdated(GetCatalogItem()?.ComputedMetric);

    /// <summary>
    /// Describes when the metric was last updated: today, yesterday or on a given date.
    /// </summary>
    public static string FormatLastUpdated(CatalogItemComputedMetric metric)
    {
        if (metric == null || !metric.LastUpdated.HasValue) { return string.Empty; }

        DateTime updated = metric.LastUpdated.Value;
        // Compares calendar dates against today on the local clock. A value from 23:50 the day
        // before gets the yesterday prefix plus its time; older values, and any dated after today,
        // get the full date and time.
        DateTime today = DateTime.Now.Date;
        if (updated.Date == today)
        {
            return ResourceStrings.ResolveString(548656042) + updated.ToShortTimeString();
        }
        if (updated.Date == today.AddDays(-1))
        {
            return ResourceStrings.ResolveString(548655960) + updated.ToShortTimeString();
        }
        return ResourceStrings.ResolveString(548655996) + updated.ToShortDateString() + ResourceStrings.ResolveString(548655082) + updated.ToShortTimeString();
    }

    public bool IsStateResult()
    {
        return GetCatalogItem()?.IsStateResult ?? false;
    }

    /// <summary>
    /// Unlike ComputedMetricText, an empty ValueText is kept as is; only a missing item, state or
    /// value gets the placeholder.
    /// </summary>
    public string ComputedStateText => GetCatalogItem()?.ComputedState?.ValueText ?? ResourceStrings.ResolveString(548645800);

    public bool IsComputedStateError => !CollectionUtil.IsListNullOrEmpty(GetCatalogItem()?.ComputedState?.Errors);

    public bool IsComputedStateValid => !IsComputedStateError;

    public string ComputedStateErrorText => IsComputedStateError ? GetCatalogItem()?.ComputedState.Errors[0] : string.Empty;

    public double StateFontSize
    {
        get
        {
            string text = ComputedStateText;
            // The placeholder and empty text get the largest size. Other text shrinks in steps as
            // it grows: 8 characters give 16, 13 give 14 and 20 give 12.
            if (string.IsNullOrEmpty(text) || text == ResourceStrings.ResolveString(548645800)) { return 18; }
            int length = text.Length;
            if (length <= 5) { return 18; }
            if (length <= 10) { return 16; }
            if (length <= 15) { return 14; }
            return 12;
        }
    }

    /// <summary>
    /// The argument's static type selects the CatalogItemComputedState overload below.
    /// </summary>
    public string StateLastUpdated => FormatLastUpdated(GetCatalogItem()?.ComputedState);

    /// <summary>
    /// Describes when the state was last updated: today, yesterday or on a given date.
    /// </summary>
    public static string FormatLastUpdated(CatalogItemComputedState state)
    {
        if (state == null || !state.LastUpdated.HasValue) { return string.Empty; }

        DateTime updated = state.LastUpdated.Value;
        DateTime today = DateTime.Now.Date;
        if (updated.Date == today)
        {
            return ResourceStrings.ResolveString(548656042) + updated.ToShortTimeString();
        }
        if (updated.Date == today.AddDays(-1))
        {
            return ResourceStrings.ResolveString(548655960) + updated.ToShortTimeString();
        }
        return ResourceStrings.ResolveString(548655996) + updated.ToShortDateString() + ResourceStrings.ResolveString(548655082) + updated.ToShortTimeString();
    }
}
