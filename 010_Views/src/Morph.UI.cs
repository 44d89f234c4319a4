/*
 * Provides the undo/redo action that moves a report object back onto or off its report page, the
 * base control for connector editors, and helpers that open the catalog file browser dialog.
 * ReportObjectNavigator brings the right module, mode and tab into view before it adds or removes
 * the object on the page. ConnectorEditorBase holds the connector, command, change watcher and
 * action container for each concrete editor. FileBrowserHelper sends every browse request through
 * FileBrowserDialog.ShowDialog and turns the picked catalog object into a path, a path-and-object
 * tuple or null.
 */
#pragma warning disable

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;
using FileSystemActionHelper = Morph.Workflow.FileSystemActionHelper;
using Size = Morph.CSContracts.Configuration.Size;

/// <summary>
/// Undo and Restore both rely on the two fields captured at construction, so one instance can be
/// replayed in either direction any number of times.
/// </summary>
internal sealed class ReportObjectNavigator : WorkAreaAction
{
    private readonly ReportObject reportObject;
    private readonly ReportPage reportPage;

    public ReportObjectNavigator(ReportObject reportObject, ReportPage reportPage)
    {
        this.reportObject = reportObject;
        this.reportPage = reportPage;
    }

    /// <summary>
    /// Undo of a deleted object. The steps run in order: select the module, switch mode, open the page's tab,
    /// then put the object back on the page, selected (its designer is found through the open tab).
    /// </summary>
    public override void Undo()
    {
        GetModuleBar().SelectModule(reportObject.Module);

        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.SelectPage(reportPage);
        GetWorkArea().ReportTabControl.AddObjectToPage(reportObject, reportPage, true);
    }

    /// <summary>
    /// Redo: the same navigation as Undo, then the object is taken off the page again.
    /// </summary>
    public override void Restore()
    {
        GetModuleBar().SelectModule(reportObject.Module);

        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.SelectPage(reportPage);
        GetWorkArea().ReportTabControl.RemoveObjectFromPage(reportObject, reportPage);
    }

    /// <summary>
    /// Built from the current display names, so the text follows any later rename of the object,
    /// page or module.
    /// </summary>
    public override string Description
    {
        get { return $@"Link to report object '{reportObject.DisplayName}' on report page '{reportPage.Name}' in module '{reportPage.Module.DisplayName}'"; }
    }
}

/// <summary>
/// Concrete editors implement ShowProperties, GetPropertyChanges and Apply. The base keeps only the
/// shared state that callers set and read through the accessor pairs below.
/// </summary>
internal abstract class ConnectorEditorBase : UserControl, IDisposable
{
    private QlikServerDataConnector dataConnector;
    private QlikSenseCommandBase command;
    private AppControlWatcher controlWatcher;
    private Morph.Actions.ActionContainer actionContainer;

    public abstract void ShowProperties();
    public abstract void GetPropertyChanges(NamedItemCollection changes);
    public abstract void Apply();

    protected ConnectorEditorBase()
    {

    }

    public virtual QlikServerDataConnector DataConnector
    {
        get { return dataConnector; }
        set { dataConnector = value; }
    }

    public QlikSenseCommandBase GetCommand()
    {
        return command;
    }

    public void SetCommand(QlikSenseCommandBase command)
    {
        this.command = command;
    }

    public virtual void Dispose()
    {

    }

    /// <summary>
    /// The watcher observes the current Content, so Content must be set before binding. Any change
    /// the watcher detects is passed to the changed callback.
    /// </summary>
    public void BindEvents(Action<EventArgs> changed)
    {
        controlWatcher = new AppControlWatcher(new object[] { Content }, changed, Array.Empty<string>());
        controlWatcher.Attach();
    }

    /// <summary>
    /// Detaches only the watcher made by the latest BindEvents call. It does nothing if BindEvents
    /// was never called.
    /// </summary>
    public void UnbindEvents()
    {
        controlWatcher?.Detach();
    }

    public Morph.Actions.ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    /// <summary>
    /// Passing null clears the container and skips initialization. Otherwise the container fills
    /// its properties from the current Content, so Content should already be in place.
    /// </summary>
    public void SetActionContainer(Morph.Actions.ActionContainer value)
    {
        actionContainer = value;
        actionContainer?.AutoInitializeProperties(Content);
    }
}

static internal class FileBrowserHelper
{
    /// <summary>
    /// Returns null when the dialog fails, is cancelled with no object, or the picked object is not
    /// a CatalogItemBase.
    /// </summary>
    static public string BrowseForItemPath(string path, Window owner)
    {
        var result = ShowFileBrowser(ResultPicker.CreateWithDefaultFilter(path, owner));

        return (result?.Item2 as CatalogItemBase)?.FullPath;
    }

    /// <summary>
    /// Same as BrowseForItemPath, but the picker comes from CreateForMetric, which sets which
    /// catalog items the browser offers.
    /// </summary>
    static public string BrowseForCatalogItemPath(string path, Window owner)
    {

        var result = ShowFileBrowser(ResultPicker.CreateForMetric(path, owner));

        return (result?.Item2 as CatalogItemBase)?.FullPath;
    }

    /// <summary>
    ///     Select a directory in the file browser.
    /// </summary>
    /// <param name="path"> The default path to highlight. </param>
    /// <param name="owner"> The owner (parent) of the file browser. </param>
    /// <returns> The selected full path. </returns>
    static public string BrowseForDirectory(string path, Window owner)
    {
        try
        {
            object result;

            FileBrowserDialog.ShowDialog(new CatalogFileBrowser(false, owner), out result, path,
                ResourceStrings.ResolveString(548655629), ResourceStrings.ResolveString(548655662), null,
                false, false, true, string.Empty,
                ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), owner);

            // A picked catalog directory yields its full path directly.
            var directory = result as CatalogDirectory;
            if (directory != null)
            {
                return directory.FullPath;
            }

            // A string result that is empty after trimming spaces and both slash kinds counts as
            // the root. For example, " \\/" trims to "" and returns "/", while "/a" trims to "a"
            // and falls through to null.
            var str = result as string;
            if (str != null && string.IsNullOrWhiteSpace(str.Trim(new char[] { ' ', '\\', '/' })))
            {
                return "/";
            }
        }
        catch (Exception exception)
        {
            ExceptionDialog.ShowException(exception, "Unable to open folder browser", owner);
            return null;
        }

        return null;
    }

    static public Tuple<string, object> ShowFileBrowser(ResultPicker picker)
    {
        // The null check sits outside the try, so a null picker throws to the caller instead of
        // showing the exception dialog.
        System.ArgumentNullException.ThrowIfNull(picker, nameof(picker));

        try
        {
            // The picker supplies the show-all flag, owner window, result-type filter and initial
            // search text for the dialog.
            CatalogFileBrowser browser = new CatalogFileBrowser(picker.GetShowAll(), picker.GetWindow());
            browser.SetResultTypeFilter(picker.GetFilter());

            object result;
            string path = FileBrowserDialog.ShowDialog(browser, out result, picker.GetSearchText(),
                ResourceStrings.ResolveString(548636988), ResourceStrings.ResolveString(548655555), null,
                false, true, true, string.Empty,
                ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), picker.GetWindow());

            // Item1 is the path string the dialog returns and Item2 is the raw selected object.
            // Callers such as BrowseForItemPath read only Item2.
            return new Tuple<string, object>(path, result);
        }
        catch (Exception exception)
        {
            ExceptionDialog.ShowException(exception, "Unable to open folder browser", picker.GetWindow());
            return null;
        }
    }

    /// <summary>
    /// Each of the three overloads below differs only in which ResultPicker factory builds the
    /// picker.
    /// </summary>
    static public Tuple<string, object> ShowFileBrowser(string targetPath, Window owner)
    {
        return ShowFileBrowser(ResultPicker.CreateWithDefaultFilter(targetPath, owner));
    }

    static public Tuple<string, object> ShowFileBrowserForFiles(string targetPath, Window owner)
    {
        return ShowFileBrowser(ResultPicker.CreateForTypeFilter(targetPath, owner));
    }

    static public Tuple<string, object> ShowFileBrowserWithFilter(string targetPath, Window owner)
    {
        // With IsResultAccepted as the filter, folders are rejected and every other catalog result
        // type is accepted.
        return ShowFileBrowser(ResultPicker.CreateWithFilter(targetPath, owner, new ResultPicker.ResultFilter(IsResultAccepted)));
    }

    /// <summary>
    ///     Select a directory in the file browser.
    /// </summary>
    /// <param name="path"> The default path to highlight. </param>
    /// <param name="owner"> The owner (parent) of the file browser. </param>
    /// <returns> The selected full path and object. </returns>
    static public Tuple<string, object> BrowseForDirectoryWithResult(string path, Window owner)
    {
        try
        {
            object result;

            // Uses the same dialog arguments as BrowseForDirectory but keeps the raw selection
            // alongside the path.
            FileBrowserDialog.ShowDialog(new CatalogFileBrowser(false, owner), out result, path,
                ResourceStrings.ResolveString(548655629), ResourceStrings.ResolveString(548655662), null,
                false, false, true, string.Empty,
                ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), owner);

            var directory = result as CatalogDirectory;
            if (directory != null)
            {
                return new Tuple<string, object>(directory.FullPath, result);
            }

            var str = result as string;
            if (str != null && string.IsNullOrWhiteSpace(str.Trim(new char[] { ' ', '\\', '/' })))
            {
                return new Tuple<string, object>("/", result);
            }

            // Unlike BrowseForDirectory, an unrecognized selection still returns a tuple: the path
            // is null, but the object stays available. A null tuple instead means the dialog
            // threw.
            return new Tuple<string, object>(null, result);
        }
        catch (Exception exception)
        {
            ExceptionDialog.ShowException(exception, "Unable to open folder browser", owner);
            return null;
        }
    }

    /// <summary>
    /// Returns false only for CatalogResultType.Folder. For example, Folder gives false and any
    /// other value gives true.
    /// </summary>
    static internal bool IsResultAccepted(CatalogResultType checkResult)
    {
        return checkResult != CatalogResultType.Folder;
    }
}
