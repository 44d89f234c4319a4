/*
 * A connector for a file or folder dependency that was not found. It adds menu entries that open
 * the path, or the folder that holds it, through the shell. The title and the menu entries depend
 * on whether the path info is a folder. Opening a location uses the absolute path when there is
 * one. Otherwise a relative config path from the first part definition is resolved against the
 * project's file path. Errors from resolving or launching a path are shown in an error dialog
 * anchored to the label border.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.Workflow.Dependencies;
using Morph.Workflow.ModuleDiagram;

internal sealed class PathDependencyMenuControl : DependencyConnectorBase
{
	public PathDependencyMenuControl(TableControl tableControl, ActionBase actionBase,
		PathDependency pathDependency, SizeProfile sizeProfile)
		: base(tableControl, actionBase, pathDependency, sizeProfile)
	{
	}

	protected override string GetDefaultTitle()
	{
		return GetPathDependency().PathInfo.IsFolder ? "Folder not found" : "File not found";
	}

	private PathDependency GetPathDependency()
	{
		// Null when the base dependency is not a PathDependency.
		return GetDependency() as PathDependency;
	}

	private string GetLocationPath(string path)
	{
		// A folder is used as given. For a file the containing directory is used, e.g.
		// C:\data\a.csv gives C:\data.
		return GetPathDependency().PathInfo.IsFolder ? path : System.IO.Path.GetDirectoryName(path);
	}


	private void HandleOpenLocation()
	{
		if (!string.IsNullOrEmpty(GetPathDependency().PathInfo.AbsolutePath))
		{
			OpenPath(GetLocationPath(GetPathDependency().PathInfo.AbsolutePath));
			return;
		}

		// Only a non-empty relative config path is resolved. An empty or absolute one opens
		// nothing.
		if (!string.IsNullOrEmpty(GetPathDependency().PathInfo.FirstPartDefinition.ConfigPath) &&
		    FileSystemUtil.IsRelativePath(GetPathDependency().PathInfo.FirstPartDefinition.ConfigPath))
		{
			// Resolution errors are shown in the dialog and do not escape the click handler.
			try
			{
				var newPath = ContractsUtil.GetFullPath(
					GetPathDependency().PathInfo.FirstPartDefinition.ConfigPath, GetProject().FilePath);

				OpenPath(GetLocationPath(newPath));
			}
			catch (Exception e)
			{
				MessageDialogs.ShowError(e.Message, GetLabelBorder());
			}
		}
	}

	protected override void OnContextMenuBuilt(ContextMenu contextMenu)
	{
		if (GetPathDependency().PathInfo.IsFolder)
		{
			// A folder gets only the open entry. A file gets both the open-location entry and an
			// entry that opens the file itself.
			contextMenu.Items.Add(ControlFactory.CreateMenuItem("Open folder", HandleOpenLocationClick, null, null, null));
		}
		else
		{
			contextMenu.Items.Add(ControlFactory.CreateMenuItem("Open file location", HandleOpenLocationClick, null, null, null));
			contextMenu.Items.Add(ControlFactory.CreateMenuItem("Open", HandleOpenPath, null, null, null));
		}
	}

	private void HandleOpenLocationClick(object sender, RoutedEventArgs e)
	{
		HandleOpenLocation();
	}

	private void HandleOpenPath(object sender, RoutedEventArgs e)
	{
		PathDependencyListControl.Open(GetPathDependency(), GetProject(), GetLabelBorder());
	}

	private void OpenPath(string path)
	{
		try
		{
			// UseShellExecute lets the shell open the folder or file with its default handler.
			Process.Start(new ProcessStartInfo
			{
				FileName = path,
				UseShellExecute = true,
			});
		}
		catch (Exception e)
		{
			// The message is a resolved resource prefix followed by the exception text.
			MessageDialogs.ShowError(ResourceStrings.ResolveString(548429051) + e.Message, GetLabelBorder());
		}
	}
}
