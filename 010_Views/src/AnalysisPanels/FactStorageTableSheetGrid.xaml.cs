/*
 * Lists the analysis objects of a table as rows in a two-column grid: a stretching object button
 * on the left and a fixed-size remove button on the right, followed by a drop-down for adding new
 * objects. SetWorkspaceTable must be called before RebuildAnalysisList or any click handler,
 * because Table, GetWorkArea and all handlers read through the stored workspace table without a
 * null check. Every handler first leaves diagram mode on the work area, then hands the action to
 * the workspace table. The grid is only refreshed when a caller invokes RebuildAnalysisList again.
 */
namespace AnalysisPanels
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using Morph.Wpf.Common.Utils;
	using Morph.Workflow.Workspace;

	internal sealed class AnalysisObjectsControl : UserControl
	{
		/// <summary>
		/// Root layout of the control; its rows are recreated from scratch on each rebuild, while
		/// its two columns are set once in the constructor.
		/// </summary>
		private readonly Grid mainGrid;
		private MenuItem _menuItemStandaloneEdition;
		/// <summary>
		/// Null until SetWorkspaceTable runs; every accessor and handler dereferences it directly.
		/// </summary>
		private WorkspaceTableControl _tableControl;
		public AnalysisObjectsControl()
		{
			this.mainGrid = new Grid();
			// Column 0 takes all remaining width for object buttons and notes, and column 1 sizes
			// itself to the remove buttons.
			WpfUtil.AddGridColumns(this.mainGrid, new GridLength[]
			{
				new GridLength(1.0, GridUnitType.Star),
				GridLength.Auto
			});
			base.Content = this.mainGrid;
		}

		public WorkspaceTableControl GetWorkspaceTable()
		{
			return this._tableControl;
		}

		public void SetWorkspaceTable(WorkspaceTableControl tableControl)
		{
			this._tableControl = tableControl;
		}

		public Morph.Workflow.WorkArea.WorkAreaControl GetWorkArea()
		{
			return this.GetWorkspaceTable().WorkArea;
		}

		public Morph.CSContracts.Table Table
		{
			get
			{
				return this.GetWorkspaceTable().Table;
			}
		}

		public void RebuildAnalysisList()
		{
			// Both children and row definitions are cleared so that repeated rebuilds do not pile
			// up stale rows.
			this.mainGrid.Children.Clear();
			this.mainGrid.RowDefinitions.Clear();
			if (!this.Table.AnalysisView.IsEmpty)
			{
				foreach (Morph.CSContracts.Analysis.AnalysisObject current in this.Table.AnalysisView.AnalysisObjects)
				{
					// Each analysis object gets its own row, shared by its object button in column
					// 0 and its remove button in column 1.
					WpfUtil.AddGridRow(this.mainGrid, null, null);
					string text = current.Name;
					ImageSource imageSource = GetObjectIcon(current);
					Thickness? imageMargin = new Thickness?(new Thickness(10.0, 5.0, 5.0, 5.0));
					Thickness? margin = new Thickness?(new Thickness(5.0));
					// The analysis object is passed to the button here, and SetView later reads it
					// back from the button's Tag.
					AnalysisObjectButton objectButton = ControlFactory.CreateObjectButton(text, imageSource, null, null, 24.0, 24.0, imageMargin, margin, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, Orientation.Horizontal, current, new RoutedEventHandler(this.SetView));
					objectButton.SetBackgroundOnMouseEnter(false);
					objectButton.SetAddContextMenuOnLeftClick(true);
					WpfUtil.AddToGrid(objectButton, this.mainGrid, 0, -1, 1, 1);
					ImageSource deleteImage = IconLoader.GetImage(ResourceStrings.GetString(931001148));
					// The tooltip is a resource prefix followed by the object's type name in lower
					// case.
					string toolTip = ResourceStrings.GetString(931029729) + current.TypeName.ToLower();
					WpfUtil.AddToGrid(ControlFactory.CreateImageButton(deleteImage, toolTip, null, null, 16.0, 16.0, null, null, null, true, HorizontalAlignment.Center, VerticalAlignment.Center, null, current, new RoutedEventHandler(this.RemoveView)), this.mainGrid, 1, -1, 1, 1);
					// A non-empty note adds a second row for the same object, spanning both
					// columns and indented from the left.
					if (!string.IsNullOrEmpty(current.Note))
					{
						NoteControl noteControl = new NoteControl();
						noteControl.Note = current.Note;
						noteControl.Margin = new Thickness(48.0, 3.0, 0.0, 3.0);
						WpfUtil.AddGridRow(this.mainGrid, null, null);
						WpfUtil.AddToGrid(noteControl, this.mainGrid, 0, -1, 2, 1);
					}
				}
			}
			else
			{
				// With no analysis objects, a single placeholder text row spanning both columns
				// replaces the list.
				WpfUtil.AddGridRow(this.mainGrid, null, null);
				WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(ResourceStrings.GetString(931015184), new Thickness?(new Thickness(10.0)), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null), this.mainGrid, 0, -1, 2, 1);
			}
			// The add drop-down always goes in the last row, whether or not the list is empty.
			WpfUtil.AddGridRow(this.mainGrid, null, null);
			MenuButton contextMenuCreateImageButton = new MenuButton
			{
				Text = ResourceStrings.GetString(930985149),
				Image = IconLoader.GetImage(ResourceStrings.GetString(930985149)),
				Margin = new Thickness(5.0),
				Height = 25.0,
				ImageSpacing = 5,
				ArrowSpacing = 3,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
				Template = (ControlTemplate)this.FindResource(ResourceStrings.GetString(930999608))
			};
			// The paste item's enabled state is refreshed each time the menu opens, not when it is
			// built.
			contextMenuCreateImageButton.Menu.Opened += new RoutedEventHandler(this.AddAnalysisButton_ContextMenu_Opened);
			contextMenuCreateImageButton.Menu.Items.Add(ControlFactory.CreateMenuItem(ResourceStrings.GetString(931134956), new RoutedEventHandler(this.CreateNewChart_Click), null, null));
			contextMenuCreateImageButton.Menu.Items.Add(ControlFactory.CreateMenuItem(ResourceStrings.GetString(931134622), new RoutedEventHandler(this.CreateNewTable_Click), null, null));
			contextMenuCreateImageButton.Menu.Items.Add(new Separator());
			// Kept in a field so the Opened handler can enable or disable it later.
			this._menuItemStandaloneEdition = ControlFactory.CreateMenuItem(ResourceStrings.GetString(931016079), new RoutedEventHandler(this.MenuItemStandaloneEdition_Click), null, null);
			contextMenuCreateImageButton.Menu.Items.Add(this._menuItemStandaloneEdition);
			WpfUtil.AddToGrid(contextMenuCreateImageButton, this.mainGrid, 0, -1, 2, 1);
		}

		private void AddAnalysisButton_ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			WpfUtil.EnableControls(this.GetWorkspaceTable().CanPasteAnalysisObject, new UIElement[]
			{
				this._menuItemStandaloneEdition
			});
		}

		private void CreateNewChart_Click(object sender, RoutedEventArgs e)
		{
			if (this.GetWorkArea().DiagramMode)
			{
				this.GetWorkArea().AppControl.SwitchFromDiagramMode();
			}
			this.GetWorkspaceTable().AddChart(null);
		}

		private void CreateNewTable_Click(object sender, RoutedEventArgs e)
		{
			if (this.GetWorkArea().DiagramMode)
			{
				this.GetWorkArea().AppControl.SwitchFromDiagramMode();
			}
			this.GetWorkspaceTable().AddCrossTable(null);
		}

		private void MenuItemStandaloneEdition_Click(object sender, RoutedEventArgs e)
		{
			// Checked again at click time, since the enabled state was only set when the menu
			// opened.
			if (this.GetWorkspaceTable().CanPasteAnalysisObject)
			{
				if (this.GetWorkArea().DiagramMode)
				{
					this.GetWorkArea().AppControl.SwitchFromDiagramMode();
				}
				this.GetWorkspaceTable().PasteAnalysisObject();
			}
		}

		private void RemoveView(object sender, RoutedEventArgs e)
		{
			if (this.GetWorkArea().DiagramMode)
			{
				this.GetWorkArea().AppControl.SwitchFromDiagramMode();
			}
			// The sender must be the ImageButton created in RebuildAnalysisList; its Tag holds the
			// object to remove.
			Morph.CSContracts.Analysis.AnalysisObject analysisObject = (Morph.CSContracts.Analysis.AnalysisObject)((Morph.Controls.ImageButton)sender).Tag;
			this.GetWorkspaceTable().RemoveAnalysisObject(analysisObject);
		}

		private void SetView(object sender, RoutedEventArgs e)
		{
			if (this.GetWorkArea().DiagramMode)
			{
				this.GetWorkArea().AppControl.SwitchFromDiagramMode();
			}
			Morph.CSContracts.Analysis.AnalysisObject analysisObject = (Morph.CSContracts.Analysis.AnalysisObject)((AnalysisObjectButton)sender).Tag;
			this.GetWorkspaceTable().SetView(analysisObject);
		}

		public static ImageSource GetObjectIcon(Morph.CSContracts.Analysis.AnalysisObject analysisObject)
		{
			// A null argument matches neither type check and returns null, as does any other
			// subtype.
			if (analysisObject is Morph.CSContracts.Analysis.AnalysisChart)
			{
				return IconLoader.GetImage(ResourceStrings.GetString(931016185));
			}
			if (analysisObject is Morph.CSContracts.Analysis.AnalysisCrossTable)
			{
				return IconLoader.GetImage(ResourceStrings.GetString(931016175));
			}
			return null;
		}
	}
}
