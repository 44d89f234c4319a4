/*
 * Lists the example projects found in the subfolders of an Examples folder next to the executable,
 * and lets the user open them or their instructions. Refresh builds one expected project path per
 * subfolder and hands the list to ctlItems. ctlItems shows the localized examples title as its
 * empty message when nothing loads. The Open button, a thumbnail click and the context menu items
 * all resolve a project path from the clicked element through ctlItems. They then either open that
 * project or launch an HTML instructions file named after the project's folder.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.HomeScreen;

/// <summary>
/// Interaction logic for ExamplesControl.xaml
/// </summary>
partial class ExamplesControl : UserControl
{
    public ExamplesControl()
    {
        InitializeComponent();

        ctlItems.ItemContextMenu = ItemContextMenu;
        ctlItems.SetEmptyMessage(Localizer.Localize(this, Properties.Resources.TitleExamples));
        ctlItems.SetItemTemplate((DataTemplate)FindResource(@"ExampleItemTemplate"));
    }

    public void Refresh() => ctlItems.LoadProjects(GetExamples());

    private void btnOpen_Click(object sender, System.Windows.RoutedEventArgs e) => ctlItems.OpenProject(ctlItems.GetProjectPath(sender));

    private void imgThumbnail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        ctlItems.OpenProject(ctlItems.GetProjectPath(sender));
        e.Handled = true;
    }

    private void lnkInstructions_Click(object sender, System.Windows.RoutedEventArgs e) => OpenInstructions(ctlItems.GetProjectPath(sender));

    public bool IsContentLoaded => ctlItems.IsPopulated();

    private List<string> GetExamples()
    {
        var list = new List<string>();

        // Any error while listing folders is swallowed and yields an empty list, so Refresh shows
        // the empty state instead of throwing.
        try
        {
            if (Directory.Exists(ExamplesFolderPath))
            {
                var directoryInfo = new DirectoryInfo(ExamplesFolderPath);
                foreach (var dirInfo in directoryInfo.GetDirectories())
                    list.Add(GetProjectPath(dirInfo.Name));
            }
        }
        catch
        {
            list = new List<string>();
        }

        return list;
    }

    public void OpenInstructions(string fileName)
    {
        try
        {
            // Launch errors go to the global handler instead of propagating to the click handler.
            FileSystemUtil.Launch(GetInstructionsPath(fileName));
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    /// <summary>
    /// For a subfolder named Demo this builds Examples\Demo\Demo plus the project extension.
    /// Whether the file exists is not checked.
    /// </summary>
    private string GetProjectPath(string name) => Path.Combine(ExamplesFolderPath, name, name + Properties.Resources.MorphProjectExt);

    /// <summary>
    /// Works backward from a project path: for Examples\Demo\Demo plus the project extension, it
    /// returns Examples\Demo\Demo plus the .htm extension from resources.
    /// </summary>
    private string GetInstructionsPath(string fileName)
    {
        var folder = Path.GetDirectoryName(fileName);
        var folderName = Path.GetFileName(folder);
        return Path.Combine(folder, folderName + Properties.Resources.HtmFileExt);
    }

    public static string ExamplesFolderPath => Path.Combine(Global.ExeFolderPath, @"Examples");

    private ContextMenu ItemContextMenu => (ContextMenu)FindResource(@"ItemContextMenu");

    /// <summary>
    /// PlacementTarget is the item the context menu was opened over, so both menu commands act on
    /// that item's project.
    /// </summary>
    private void mnuOpen_Click(object sender, System.Windows.RoutedEventArgs e) => ctlItems.OpenProject(ctlItems.GetProjectPath(ItemContextMenu.PlacementTarget));
    private void mnuInstructions_Click(object sender, System.Windows.RoutedEventArgs e) => OpenInstructions(ctlItems.GetProjectPath(ItemContextMenu.PlacementTarget));
}
