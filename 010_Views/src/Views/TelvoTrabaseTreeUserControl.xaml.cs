/*
 * Holds the optional result-type filter that ReloadAsync applies, raises ItemChosen when an item
 * is opened, and turns failed loads into an error shown in the panel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.Wpf.Common.Utils;

// ReSharper disable once CheckNamespace

namespace Views;

/// <summary>
///     Interaction logic for TelvoTrabaseTreeUserControl.xaml
/// </summary>
internal sealed partial class TelvoTrabaseTreeUserControl
{
    /// <summary>
    /// Empty by default, which ReloadAsync treats as no filter.
    /// </summary>
    private CatalogResultType[] resultTypes = Array.Empty<CatalogResultType>();

    public event ObjectEventHandler<Guid> ItemChosen;
    public CatalogResultType[] GetResultTypes() { return resultTypes; }

    public void SetResultTypes(CatalogResultType[] value) { resultTypes = value; }

    protected void RaiseItemChosen(Guid id)
    {
        ItemChosen?.Invoke(this, new ObjectEventArgs<Guid>(id));
    }

    private bool IsResultTypeIncluded(CatalogItem asset)
    {
        return GetResultTypes().Contains(asset.ResultType);
    }

    /// <summary>
    /// Cancellation is ignored, since every new load cancels the previous one; other failures hide
    /// the indicator and show the error.
    /// </summary>
    private void OnLoadFailed(Exception exp)
    {
        if (exp is not OperationCanceledException)
        {
            OnLoadCompleted();
            errorPanel.SetError(exp, null, string.Empty);

            WpfUtil.SetVisibility(errorPanel.HasMessage(), errorPanel);
        }
    }
}
