/*
 * Dialog for choosing which parameter names a catalog item uses. The Show overload taking a
 * project name leaves the parameters unset, so InitializeSelector fetches that project's
 * parameters from the selected server space. The overload taking a ParameterCollection makes
 * InitializeSelector use its names directly. On both paths the item's current names are
 * preselected. CaptureSelection replaces the item's names with a new collection built from the
 * selector's selected items.
 */
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;

internal sealed class ParameterNamesDialog : NameSelectorDialog
{
    private CatalogItem _item;
    private ParameterCollection _projectParameters;
    private string _project = string.Empty;

    public CatalogItem GetCatalogItem()
    {
        return _item;
    }

    private void SetCatalogItem(CatalogItem value)
    {
        _item = value;
    }

    public string GetProjectName()
    {
        return _project;
    }

    private void SetProjectName(string value)
    {
        _project = value;
    }

    public ParameterCollection GetParameters()
    {
        return _projectParameters;
    }

    private void SetParameters(ParameterCollection value)
    {
        _projectParameters = value;
    }

    /// <summary>
    /// Because this is async void, the caller resumes at the first await while loading goes on.
    /// base.InitializeSelector runs only after the names are set, on both branches.
    /// </summary>
    protected override async void InitializeSelector()
    {
        if (GetParameters() == null)
        {
            await LoadParametersAsync();
        }

        else
        {
            SetAvailableNames(GetParameters().Names);
            SetSelectedNames(GetCatalogItem().ParameterNames.ToList());
        }

        base.InitializeSelector();
    }

    protected override void CaptureSelection()
    {
        GetCatalogItem().ParameterNames = new StringCollection(Selector.SelectedItems);
    }

    public static bool Show(CatalogItem item, string project, Window owner)
    {
        var dlg = new ParameterNamesDialog();

        dlg.SetCatalogItem(item);
        dlg.SetProjectName(project);
        dlg.Title = Loc._ParameterProperties;
        dlg.SetHeaderText(Loc._OK);
        dlg.Owner = owner;

        // Returns the dialog result taken from the nullable value returned by ShowDialog.
        return dlg.ShowDialog().Value;
    }

    public static bool Show(CatalogItem item, ParameterCollection parameters, Window owner)
    {
        var dlg = new ParameterNamesDialog();

        dlg.SetCatalogItem(item);
        dlg.SetParameters(parameters);
        dlg.Title = Loc._ParameterProperties;
        dlg.SetHeaderText(Loc._OK);
        dlg.Owner = owner;

        return dlg.ShowDialog().Value;
    }

    private async Task LoadParametersAsync()
    {
        Selector.ShowProgressIndicator(string.Empty);
        ParameterBase[] parameters = null;
        try
        {
            try
            {
                using (BusyCursorScope.Begin())
                {
                    var serverConn = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);

                    var r = await serverConn.ApiClient.CatalogGetProjectParametersAsync(serverConn.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, GetProjectName(), CancellationToken.None);

                    // An error result is thrown into the catch below. A result that is neither ok
                    // nor error leaves parameters null.
                    if (r.IsOk)
                    {
                        parameters = r.ResultValue;
                    }
                    else if (r.IsError)
                    {
                        throw r.ErrorValue;
                    }
                }
            }
            catch (Exception ex)
            {
                Selector.HideProgressIndicator();
                // The exception message gets a resource suffix appended unless it already ends
                // with it, and then a second resource string follows.
                MessageDialogs.ShowError(StringUtil.AppendIfNotEndsWith(ex.Message, ResourceStrings.ResolveString(548617795), false) + ResourceStrings.ResolveString(548657417), this);
            }
        }
        finally
        {
            Selector.HideProgressIndicator();
        }

        // When loading fails, the available names are not set, but the item's current names are
        // still preselected.
        if (parameters != null)
        {
            var names = new List<string>();
            names.AddRange(parameters.Select(b => b.Name));
            SetAvailableNames(new ReadOnlyList<string>(names));
        }

        SetSelectedNames(GetCatalogItem().ParameterNames.ToList());
    }
}
