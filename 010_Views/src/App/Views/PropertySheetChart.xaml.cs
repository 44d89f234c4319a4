/*
 * Hosts a chart editor in a property sheet for one chart workspace item. It picks a table,
 * category or series editor from the item's view state and wires that editor's events back into
 * the sheet. Apply takes the editor's recorded change, marks the chart's action edited,
 * invalidates the chart, publishes the change and refreshes the shell trees. The editor host's
 * height is recomputed when the sheet, the editor layout or the description changes. The
 * source-table combo box pushes the chosen table back to the workspace item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;

namespace App.Views
{
	internal sealed partial class ChartEditorPage : PropertySheetBase
	{
		/// <summary>
		/// Workspace item whose chart this sheet edits; set once in the constructor through
		/// SetContext and read everywhere through GetContext.
		/// </summary>
		private ChartWorkspaceItem mElement;

		public ChartEditorPage(ChartWorkspaceItem e)
		{
			InitializeComponent();
			this.SizeChanged += (v, s) =>
			{
				UpdateLayoutSizes();
			};
			// SetContext must run before the content-view subscription below, because GetContext
			// returns null until it does.
			SetContext(e);

			// Selecting an object in the item's content view selects this chart in the shell's
			// control tree.
			this.GetContext().ContentView.ObjectContentSelected += (s, e1) =>
			{
				Shell().ControlTree().SelectChartObject(this.GetContext().GetChart());
			};
		}

		public ChartWorkspaceItem GetContext()
		{
			return mElement;
		}

		private void SetContext(ChartWorkspaceItem e)
		{
			mElement = e;
		}

		public void RefreshTableSelector()
		{
			NoDataInfo.Text = "Visual chart  :  " + SelectedActionObject().TypeName + StringResources.Get(1620329623);
			WpfUtil.SetVisibility(SelectedActionObject().Tables.Count == 0, NoDataInfo);
			// The handler is detached while the combo box is refilled so repopulating it does not
			// call ChangeSourceTable; it is reattached after the refill.
			cbSource.SelectionChanged -= TableComboBoxOnOnSelectionChanged;
			// When the chart names a source table that does not resolve to an object, the name is
			// passed so the combo box can still show it; otherwise the resolved table, possibly
			// null, is passed.
			if (!string.IsNullOrEmpty(GetChart().SourceTableName) && GetChart().SourceTable == null)
			{
				cbSource.SetCollection(SelectedActionObject().Tables, GetChart().SourceTableName, null, true, null);
			}
			else
			{
				cbSource.SetCollection(SelectedActionObject().Tables, GetChart().SourceTable, null, null);
			}
			cbSource.SelectionChanged += TableComboBoxOnOnSelectionChanged;
			ChartEditor actionPlugIn = null;
			// No view state gives the table editor, a Category gives a category editor and a
			// Series gives a series editor; any other view state leaves the current editor in
			// place.
			if (GetContext().GetViewState() == null)
			{
				actionPlugIn = new TableEditor(GetContext().GetChart().Core);
			}
			else
			{
				Category category = GetContext().GetViewState() as Category;
				if (category != null)
				{
					actionPlugIn = new CategoryEditor(category);
				}
				else
				{
					Series series = GetContext().GetViewState() as Series;
					if (series != null)
					{
						actionPlugIn = new SeriesEditor(series, GetContext().GetChart().Core);
					}
				}
			}
			if (actionPlugIn != null)
			{
				SetEditor(actionPlugIn);
			}
		}

		public ChartEditor GetEditor()
		{
			// Casts the host's content, so this is null until SetEditor has run once.
			return (ChartEditor)EditorHostControl.Content;
		}

		public void SetEditor(ChartEditor e)
		{
			// Handlers come off the outgoing editor first, so a replaced editor no longer drives
			// this sheet.
			if (GetEditor() != null)
			{
				GetEditor().ActionDescriptionChangedEvent -= ActionPlugInDescriptionChanged;
				GetEditor().ActionIsEditedEvent -= ActionPlugInIsEdited;
				GetEditor().ActionLayoutChangedEvent -= ActionPlugInLayoutChanged;
				GetEditor().ActionPreviewChangedEvent -= ActionPlugInPreviewChanged;
				GetEditor().SendPlugInSignatureChangedEvent -= ActionPlugInChanged;
			}
			EditorHostControl.Content = e;
			// Input and model are assigned before SetupActionData so the editor loads its data
			// against them, and handlers are attached only after setup.
			e.FirstInput = GetContext().Action.FirstInput;
			e.ActionModel = GetContext().GetContentView();
			HelpBlock.Text = e.MiniHelp;
			DescriptionBox.Text = e.Information();
			WpfUtil.SetVisibility(e.HasAssistenceRenderedWPF(), AssistancePanel);
			// The note box and source-table grid are shown only while the table editor is active.
			WpfUtil.SetVisibility(e is TableEditor, NoteBox, SourceGrid);
			e.SetupActionData();
			e.ActionDescriptionChangedEvent += ActionPlugInDescriptionChanged;
			e.ActionIsEditedEvent += ActionPlugInIsEdited;
			e.ActionLayoutChangedEvent += ActionPlugInLayoutChanged;
			e.ActionPreviewChangedEvent += ActionPlugInPreviewChanged;
			e.SendPlugInSignatureChangedEvent += ActionPlugInChanged;
			UpdatePreviewImage();
			UpdateTitle();
			RefreshButtons();
			RefreshDescriptionVisibility();
			UpdateLayoutSizes();
		}
		#region Screen

		public override void RefreshScreen()
		{
			RefreshTableSelector();
			LoadNote();
		}

		public override bool? ActionPlugInCallResultPreview(bool reShow)
		{
			if (GetEditor() != null && GetEditor().IsEdited())
			{
				return EditorHelper.ShowResultPreview(this, reShow);
			}
			return null;
		}

		public void RefreshPreview()
		{
			PreviewImage.Source = GetEditor().PreviewImageSource();
		}

		public void UpdateLayoutSizes()
		{
			// Skips work before the first layout pass, while ActualHeight is 0, or when no editor
			// is set.
			if (ActualHeight > 0 && GetEditor() != null)
			{
				GetEditor().UpdateLayout();

				// The editor gets the sheet height minus header, description and note heights with
				// margins, and minus the assistance panel only when it is shown. Example: a 600
				// sheet with 50, 80 and 70 leaves 400, so an editor wanting 450 gets 400 and one
				// wanting 300 gets 302; a negative remainder is clamped to 0.
				double maxHeight = ActualHeight
								   - WpfUtil.ActualHeightWithMargins(HeaderGrid)
								   - WpfUtil.ActualHeightWithMargins(DescriptionBox)
								   - WpfUtil.ActualHeightWithMargins(NoteBox)
								   - (GetEditor().HasAssistenceRenderedWPF() ? WpfUtil.ActualHeightWithMargins(AssistancePanel) : 0);
				double desiredHeight = GetEditor().DesiredSize.Height + 2;
				if (maxHeight < 0)
				{
					maxHeight = 0;
				}
				if (desiredHeight > maxHeight)
				{
					desiredHeight = maxHeight;
				}
				EditorHostControl.Height = desiredHeight;
			}
		}

		private void TableComboBoxOnOnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			GetContext().ChangeSourceTable(GetSelectedTable());
		}

		private void ActionPlugInDescriptionChanged(object sender, ObjectEventArgs<ChangeRecorder> e)
		{
			RefreshScreen();
			UpdateLayoutSizes();
			Shell().RefreshControlTree();
			Shell().RefreshTabTree();
			GetContext().ApplyChange(e.Object, false, false);
		}

		private void ActionPlugInIsEdited(object sender, EventArgs e)
		{
			RefreshButtons();
		}

		private void ActionPlugInPreviewChanged(object sender, EventArgs e)
		{
			UpdatePreviewImage();
		}

		private void ActionPlugInLayoutChanged(object sender, EventArgs e)
		{
			UpdateLayoutSizes();
		}

		private void ActionPlugInChanged(object sender, ObjectEventArgs<ChartEditor> e)
		{
			// Switching to the table editor clears the view state, so a later RefreshTableSelector
			// also chooses the table editor.
			if (e.Object is TableEditor)
			{
				GetContext().SetViewState(null);
			}
			SetEditor(e.Object);
		}

		private void TransferDataButtonClick(object sender, RoutedEventArgs e)
		{
			bool? resultPreview = ActionPlugInCallResultPreview(false);
			// Stops only when the preview returns false; null (no pending edits) or true goes on
			// to close the sheet.
			if (resultPreview.GetValueOrDefault() == false && resultPreview != null)
			{
				return;
			}
			CloseSheet();
		}

		private void ApplyButtonClick(object sender, RoutedEventArgs e)
		{
			Apply();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			GetEditor().Cancel();
		}

		private void CloseSheet()
		{
			// The editor can keep the sheet open, and an initialization editor also leaves it
			// shown.
			if (GetEditor().StaysOpen())
			{
				return;
			}
			if (!IsInitializationEditor())
			{
				SheetHost().ShowSheet(null);
				SheetHost().Refresh();
			}
		}

		private void RefreshButtons()
		{
			SetButtonsEnabled(GetEditor().IsEdited());
		}

		private void SetButtonsEnabled(bool enabled)
		{
			CancelButton.IsEnabled = enabled;
			PrimaryButton.IsEnabled = enabled;
		}

		public override bool Apply()
		{
			// A validation failure reports false and keeps the sheet open; an unedited editor
			// reports success without recording anything.
			if (!GetEditor().Validate())
			{
				return false;
			}
			if (!GetEditor().IsEdited())
			{
				return true;
			}
			ChangeRecorder change = GetEditor().Apply();
			// An empty change skips marking and invalidating the chart and the tree refresh and
			// resets the item's state instead, but it is still logged and published and the chart
			// is still selected.
			bool isEmpty = change.IsEmpty();
			if (!isEmpty)
			{
				((ActionBase)GetContext().GetChart().Action).IsEdited = true;
				GetContext().GetChart().Invalidate();
			}
			ErrorLogger.LogChange(GetContext().GetChart(), change);
			EventBus.Publish(new ItemChangedEventArgs(change, GetContext().GetChart()));
			if (!isEmpty)
			{
				Shell().RefreshControlTree();
				Shell().RefreshTabTree();
			}
			else
			{
				GetContext().ResetState();
			}
			Shell().ControlTree().SelectChartObject(GetContext().GetChart());
			// Auto-run fires only for a non-empty change when the selected action object has
			// AutoRun set.
			if (!isEmpty && SelectedActionObject().AutoRun)
			{
				AutoRunner.Run();
			}
			CloseSheet();
			return true;
		}

		public Chart GetChart()
		{
			if (GetContext() != null)
			{
				return (Chart)GetContext().ModelObject;
			}
			return null;
		}

		public override void Cancel(bool reload = true)
		{
			if (GetEditor() != null)
			{
				GetEditor().Cancel();
				((ActionBase)GetContext().GetChart().Action).IsEdited = true;
				if (reload)
				{
					// With reload, setup runs again so the editor shows the stored data after its
					// own Cancel.
					GetEditor().SetupActionData();
				}
				SetButtonsEnabled(false);
				UpdateLayoutSizes();
			}
		}

		public override void ActionSelectionChanged()
		{
			RefreshDescriptionVisibility();
		}

		public override void InterfaceStateChanged()
		{
			RefreshDescriptionVisibility();
		}

		private void RefreshDescriptionVisibility()
		{
			WpfUtil.SetVisibility(!IsInitializationEditor(), DescriptionBox);
		}

		private bool IsInitializationEditor()
		{
			// True when an action is selected in the shell and the table editor is active; this
			// hides the description and keeps CloseSheet from closing the sheet.
			return Shell().IsActionSelected() && GetEditor() is TableEditor;
		}

		private Table GetSelectedTable()
		{
			return cbSource.GetSelectedTable();
		}

		private void NoteBoxNoteChanged(object sender, ChangeEventArgs e)
		{
			// The old note is read for the published change before the next line overwrites it.
			EventBus.Publish(new GroupNoteChange(GetChart(), GetChart().Note, NoteBox.Note));
			GetChart().Note = NoteBox.Note;
		}

		public void UpdatePreviewImage()
		{
			if (GetEditor() != null)
			{
				PreviewImage.Source = GetEditor().PreviewImageSource();
			}
		}

		public void UpdateTitle()
		{
			if (GetEditor() != null && GetChart() != null)
			{
				GetEditor().SetChartName(GetChart().Name);
				TitleBlock.Text = GetEditor().Title();
			}
		}

		public void LoadNote()
		{
			if (GetChart() != null)
			{
				NoteBox.Note = GetChart().Note;
			}
		}
		#endregion
	}
}
