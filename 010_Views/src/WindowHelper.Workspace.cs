using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Morph.Workflow.Workspace;

/// <summary>
/// The WindowHelper members that work on the workspace, its tables and action tiles, the action catalogue and the
/// charset editor (moved unchanged out of WindowHelper.cs).
/// </summary>
internal static partial class WindowHelper
{
	public static Table CreateTableAt(WorkspaceControl workspace, Point? location, Size? size, string name, bool exactName, Point? origin)
	{
		if (!location.HasValue)
		{
			location = GetRandomPosition(workspace, origin);
		}
		Table table = new Table
		{
			Name = workspace.Group.Module.GetNewTableName(name, exactName),
			Left = location.Value.X,
			Top = location.Value.Y
		};
		if (size.HasValue)
		{
			table.Width = size.Value.Width;
			table.Height = size.Value.Height;
		}
		table.Group = workspace.Group;
		return table;
	}

	public static void UpdateOverlayImage(SelectableImageTile tile)
	{
		ActionBase actionBase = tile.Tag as ActionBase;
		if (actionBase != null)
		{
			tile.SetIcon(GetOverlayImage(actionBase));
		}
	}

	public static void UpdateNoteIndicator(SelectableImageTile tile)
	{
		ActionBase actionBase = tile.Tag as ActionBase;
		if (actionBase != null)
		{
			tile.SetIsActive(!string.IsNullOrEmpty(actionBase.Note));
		}
	}

	public static ImageSource GetOverlayImage(ActionBase action)
	{
		if (action != null)
		{
			if (action.EnabledState == ActionEnabledState.ExplicitlyDisabled)
			{
				return Morph.Global.OverlayDisabledImageSource;
			}
			if (action.EnabledState == ActionEnabledState.SkippedInCheckpoint)
			{
				return Morph.Global.OverlaySkippedImageSource;
			}
			if (Morph.Licensing.LicenseManager.LicenseInfo.IsFreeVersion() && ActionRegistry.IsFlaggedAction(action))
			{
				return Morph.Global.OverlayUnavailableImageSource;
			}
			if (action.IsSkipped)
			{
				return Morph.Global.OverlaySkippedImageSource;
			}
			if (action.State == ActionState.Invalid)
			{
				return Morph.Global.OverlayInvalidImageSource;
			}
			if (action.State == ActionState.NeedsRefresh)
			{
				return Morph.Global.OverlayRefreshImageSource;
			}
			if (action.EnabledState == ActionEnabledState.TemporarilyEnabled)
			{
				return Morph.Global.OverlayEnabledTemporarilyImageSource;
			}
		}
		return null;
	}

	public static bool TryGetTextEncoding(TypifiedPath path, Project project, Module module, CharsetDefinitionControl control, MetaDataset metaDataset)
	{
		TextEncodingType encoding;
		bool num = DataDriversUtil.TryGetEncoding(path, project, module.Parameters, out encoding, metaDataset);
		if (num)
		{
			control.EncodingType = encoding;
		}
		return num;
	}

	public static Table FindTable(List<Morph.Controls.DataGrid.DataGridColumn> columns)
	{
		if (!CollectionUtil.IsListNullOrEmpty(columns))
		{
			WorkspaceTableControl workspaceTableControl = Morph.Wpf.Common.Utils.WpfUtil.FindParentByType<WorkspaceTableControl>(columns[0].DataGrid);
			if (workspaceTableControl != null)
			{
				return workspaceTableControl.Table;
			}
		}
		return null;
	}

	public static void LogException(Exception exception, string message)
	{
		try
		{
			string text = LogHelpers.BuildExceptionReport(exception, message, AppUtil.GetApplicationProductName() + ResourceStrings.ResolveString(548435695));
			EventLog eventLog = new EventLog(ResourceStrings.ResolveString(548543150));
			eventLog.Source = ResourceStrings.ResolveString(548543150);
			// The entry is cut to 30000 chars to stay below the event log's per-entry size limit;
			// any logging failure is swallowed so it can't mask the original error.
			eventLog.WriteEntry(text.Left(30000), EventLogEntryType.Error, 1);
		}
		catch
		{
		}
	}
}
