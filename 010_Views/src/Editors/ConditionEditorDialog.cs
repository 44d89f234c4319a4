/*
 * Modal dialog that picks one condition column and decides whether the new condition joins an
 * existing group or starts a new And/Or group. Prompt is the entry point: it sets Columns, the
 * tree, the preselected group and the owner, then shows the window. On Loaded the dialog builds
 * the filtered column list and the group controls. d_Accept reads the choices back into fields and
 * sets DialogResult, and Prompt copies them out only when the result is true. d_allowedColumns
 * holds the columns currently shown, and d_groups is index-aligned with groupSelector's items, so
 * groupSelector's index maps straight onto d_groups.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Conditions;
using Morph.Wpf.Common.Utils;
#endregion


namespace Editors
{
	/// <summary />
	internal sealed partial class ConditionEditorDialog : DialogWindow
	{
		/// <summary>
		/// Must be set before the window loads, because the load handler calls GetAllGroups on it.
		/// </summary>
		private ConditionTree d_tree;
		private ConditionGroup d_conditionGroup;
		private ConditionColumn d_column;
		private List<ConditionColumn> d_columns;
		private ConditionGroupType d_groupType;
		/// <summary>
		/// The list bound to columnList. It is rebuilt on every filter and is the only list
		/// d_Accept looks in for the selection.
		/// </summary>
		private List<ConditionColumn> d_allowedColumns;
		private List<ConditionGroup> d_groups;
		
		/// <summary />
		public ConditionEditorDialog ()
			: base ()
		{
			this.InitializeComponent();
			
			// Respond to user interface events.
			this.Loaded += new RoutedEventHandler(this.OnWindowLoaded);
		}
		
		#region Properties
		
		/// <summary />
		public ConditionTree GetConditionTree ()
		{
			return d_tree;
		}
		
		/// <summary />
		public void SetConditionTree (ConditionTree tree)
		{
			d_tree = tree;
		}
		
		/// <summary />
		public ConditionGroup GetSelectedGroup ()
		{
			return d_conditionGroup;
		}
		
		/// <summary />
		public void SetSelectedGroup (ConditionGroup conditionGroup)
		{
			d_conditionGroup = conditionGroup;
		}
		
		/// <summary />
		public ConditionColumn GetSelectedColumn ()
		{
			return d_column;
		}
		
		/// <summary />
		public void SetSelectedColumn (ConditionColumn column)
		{
			d_column = column;
		}
		
		/// <summary />
		public List<ConditionColumn> Columns
		{
			get { return d_columns; }
			set { d_columns = value; }
		}
		
		/// <summary />
		public ConditionGroupType GetGroupType ()
		{
			return d_groupType;
		}
		
		/// <summary />
		public void SetGroupType (ConditionGroupType groupType)
		{
			d_groupType = groupType;
		}
		
		
		#endregion Properties
		
		// ===============================================================
		#region Event Handling Methods
		protected override void OnInitialized (EventArgs e)
		{
			base.OnInitialized (e);
			
			// These run after base initialization, so they take effect over any size settings made
			// during InitializeComponent.
			this.SizeToContent = SizeToContent.Manual;
			this.ResizeMode = ResizeMode.CanResizeWithGrip;
		}
		
		private void OnWindowLoaded (object sender, EventArgs v)
		{
			try
			{
				// Remove maximize/mininize buttons.
				WpfUtil.RemoveWindowMinimizeButton (this);
				WpfUtil.RemoveWindowMaximizeButton (this);
				
				// Initialize our UI.
				d_NewColumnOptionsControl ();
				d_NewGroupOptionsControl ();
				this.searchBox.Focus ();
			}
			catch (Exception ex)
			{
				// Any failure while building the UI, such as a tree that was never set, is
				// reported here instead of escaping the Loaded event.
				ReportError (ex);
			}
		}
		
		private void d_NewColumnOptionsControl ()
		{
			// With a null or empty Columns list the filter never runs, so d_allowedColumns stays
			// empty until a search runs.
			d_allowedColumns = new List<ConditionColumn> ();
			if (!CollectionUtil.IsListNullOrEmpty (this.Columns))
			{
				this.FilterColumns (String.Empty);
			}
			
			d_groups = this.GetConditionTree ().GetAllGroups ();
			
			// Hide Top Layer Controls if there are no Sub Layers
			WpfUtil.SetVisibility (!CollectionUtil.IsListNullOrEmpty (d_groups), this.groupPanel);
			
			if (!CollectionUtil.IsListNullOrEmpty (d_groups))
			{
				this.groupModeSelector.ItemsText = ResourceStrings.ade (-272423117);
				// The items are ToString texts built from d_groups in order. A selector index
				// therefore points at the same element of d_groups.
				this.groupSelector.SetItems (d_groups.Select (g => g.ToString ()).ToArray ());
				
				if (this.GetSelectedGroup () != null)
				{
					// Mode index 2 means "existing group". If the preselected group is not in
					// d_groups, IndexOf gives -1, nothing is selected and the OK button stays
					// disabled.
					this.groupModeSelector.SelectedIndex = 2;
					this.groupSelector.SelectedIndex = d_groups.IndexOf (this.GetSelectedGroup ());
				}
				else
				{
					this.groupSelector.SelectedIndex = -1;
				}
			}
				
			// No Sub Layers, so remove the top level layer allocation
			else
			{
				// Collapsing the row to height 0 removes its space, and the mode selector stays
				// visible only when the tree has a root.
				this.groupRow.Height = new GridLength (0);
				WpfUtil.SetVisibility (this.GetConditionTree ().Root != null, groupModeSelector, groupPanel);
				
				if (this.GetConditionTree ().Root != null)
				{
					this.groupModeSelector.ItemsText = ResourceStrings.ade (-272423010);
				}
			}
		}
		
		/// <summary />
		public void FilterColumns (string nameFilter)
		{
			// The filter is a case-insensitive substring match, and a null or empty filter keeps
			// every column. For example, filter "id" keeps "OrderId" and "ID". Columns must not be
			// null here.
			d_allowedColumns = new List<ConditionColumn> ();
			 
			foreach (ConditionColumn column in this.Columns)
			{
				if (String.IsNullOrEmpty (nameFilter)
					|| StringUtil.StringContainsCaseInsensitive (column.Name, nameFilter))
				{
					this.d_allowedColumns.Add (column);
				}
			}
			
			this.columnList.ItemsSource = this.d_allowedColumns;
		}
		
		private void d_NewGroupOptionsControl ()
		{
			this.groupSelector.IsEnabled = this.groupModeSelector.SelectedIndex == 2;
			// OK is enabled unless mode 2 (existing group) is chosen without a group picked.
			this.confirmButton.IsEnabled = (this.groupModeSelector.SelectedIndex != 2) || (this.groupSelector.SelectedIndex > -1);
		}
		
		private void d_Accept ()
		{
			// The search is only over the visible columns. If the checked column has been filtered
			// out, this finds nothing and the user sees the error below.
			this.SetSelectedColumn (d_allowedColumns.FirstOrDefault (c => c.IsSelected));
			
			if (this.GetSelectedColumn () == null)
			{
				this.columnList.Focus ();
				MessageBoxUtil.ErrorMessageBox (ResourceStrings.ade (-272423297), null);
				return;
			}
			
			if (groupModeSelector.SelectedIndex == 2 &&  groupSelector.SelectedIndex > -1)
			{
				// User selected one of the existing groups.
				SetSelectedGroup (d_groups[groupSelector.SelectedIndex]);
			}
			else
			{
				// User elected to create a new group.
				SetSelectedGroup (null);
				// Index 0 gives And. Any other index reaching this branch gives Or, including mode
				// 2 when no group is selected.
				SetGroupType (groupModeSelector.SelectedIndex == 0 ? ConditionGroupType.And : ConditionGroupType.Or);
			}
		
			// Setting DialogResult closes the dialog. The early return above leaves it open so the
			// user can pick a column.
			this.DialogResult = true;
		}
		
		
		// *****************************************************************
		// Below are the event handling methods of this class.
		// *****************************************************************
		
		private void OnSearchTextChanged (object sender, TextChangedEventArgs v)
		{
			try
			{
				this.FilterColumns (searchBox.Text);
			}
			catch (Exception ex)
			{
				ReportError (ex);
			}
		}		
		
		private void OnAvailableColumnSelectedItemChanged (object sender, RoutedEventArgs v)
		{
			try
			{
				var currentColumn = (ConditionColumn)((RadioButton)sender).Tag;
				// Clears IsSelected on every other column in the full Columns list, not only the
				// visible ones. This keeps a single selection across filter changes.
				var otherColumns = this.Columns.Except (new[] { currentColumn }).ToList ();
				otherColumns.ForEach (c => c.IsSelected = false);
			}
			catch (Exception ex)
			{
				ReportError (ex);
			}
		}
		
		private void OnGroupTypeChanged (object sender, ConnectorErrorEventArgs v)
		{
			d_NewGroupOptionsControl ();
		}

		private void OnParentGroupComboBoxSelectedItemChanged (object sender, ConnectorErrorEventArgs v)
		{
			d_NewGroupOptionsControl ();
		}
		
		private void OnOkButtonClicked (object sender, RoutedEventArgs v)
		{
			try
			{
				this.d_Accept ();
			}
			catch (Exception ex)
			{
				ReportError (ex);
			}
		}
		
		#endregion Event Handling Methods
		
		// =============================================================
		#region Methods
		
		/// <summary />
		public static bool Prompt (
			List<ConditionColumn> columns,
			out ConditionColumn column,
			ConditionTree tree,
			ref ConditionGroup conditionGroup,
			out ConditionGroupType groupType,
			Window owner)
		{
			// Columns is assigned before the window is shown, since the Loaded handler needs it to
			// build the list.
			var conditionWindow = new ConditionEditorDialog { Columns = columns };
			conditionWindow.SetConditionTree (tree);
			conditionWindow.SetSelectedGroup (conditionGroup);
			conditionWindow.Owner = owner;
			var result = conditionWindow.ShowDialog ();
			
			// Find out if user accepted the input parameters.
			groupType = ConditionGroupType.And;
			
			column = null;
			
			if (result.Value)
			{
				column = conditionWindow.GetSelectedColumn ();
				conditionGroup = conditionWindow.GetSelectedGroup ();
				groupType = conditionWindow.GetGroupType ();
			}
			
			return result.Value;
		}
		#endregion
	}
}
