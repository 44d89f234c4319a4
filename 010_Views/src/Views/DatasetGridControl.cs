using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
	sealed class DatasetGridControl : UserControl, IComponentConnector
	{
		private static readonly Brush highlightBrush;

		private FontSizeSetting gridSettings;

		private Func<string, int> widthByNameProvider;

		private Func<int, int> widthProvider;

		private Func<int, int, Brush> backgroundProvider;

		private Func<int, int, Brush> foregroundProvider;

		private Func<int, int, ColumnFormat> formatProvider;

		private Func<int, bool> cornerIndicatorProvider;

		private static readonly Color darkHeaderColor;

		private static readonly Color darkBackgroundColor;

		private static readonly Color darkForegroundColor;

		private static readonly Color darkBorderColor;

		private static readonly Color lightHeaderColor;

		private static readonly Color lightBackgroundColor;

		private static readonly Color lightForegroundColor;

		private static readonly Color lightBorderColor;

		private IDataset dataset;

		public void RefreshGrid()
		{
			Grid.Refresh();
		}

		public void ClearGrid()
		{
			SetDataset(null);
			Grid.ApplyOptions(true, true);
		}

		public void CopySelection()
		{
			ClipboardActions.CopySelectedRows(Grid);
		}

		public void ExportSelection()
		{
			ClipboardActions.CopySelection(Grid, true);
		}

		public void CopyCurrentCell()
		{
			ClipboardActions.CopyRowList(Grid, new List<int>(1)
			{
				Grid.GetFooterRowCount()
			});
		}

		public async void ExportCurrentCellAsync()
		{
			await ClipboardActions.CopyRowsAsync(Grid, true, new List<int>(1)
			{
				Grid.GetFooterRowCount()
			});
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && ClipboardActions.CanCopyItem(Grid))
			{
				ClipboardActions.CopyItem(Grid);
				e.Handled = true;
			}
			base.OnPreviewKeyDown(e);
		}

		public DatasetGridControl()
		{
			InitializeComponent();
			ApplyLightTheme(Grid);
			Grid.SetCellStyleProvider(GetCellDisplay);
		}

		private void OnDarkThemeSelected(object sender, RoutedEventArgs args)
		{
			ApplyDarkTheme(Grid);
		}

		private void OnLightThemeSelected(object sender, RoutedEventArgs args)
		{
			ApplyLightTheme(Grid);
		}

		private void OnGridMouseDown(object sender, MouseButtonEventArgs args)
		{
			RaiseMouseDown(args);
		}

		private void OnMenuOpened(object sender, RoutedEventArgs args)
		{
			RaiseMenuOpened(args);
		}

		private Tuple<string, TextAlignment, Brush, Brush> GetCellDisplay(int column, int row)
		{
			Tuple<string, TextAlignment, Brush, Brush> result;
			if (!ContractsUtil.IsCellLocationValid(GetDataset(), column, row))
			{
				result = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
			}
			else
			{
				ColumnFormat format = ColumnFormat.NoFormat;
				if (GetFormatProvider() != null)
				{
					format = GetFormatProvider().Invoke(column, row);
				}
				else
				{
					format = GetDataset().Fields[column].MetaColumn.Format;
				}
				Brush backgroundColor = GetBackgroundProvider()?.Invoke(column, row);
				Brush textColor = GetForegroundProvider()?.Invoke(column, row);
				if (backgroundColor == null && textColor == null)
				{
					return CellFormatting.GetCellTextAndAlignmentColorWithFormat(GetDataset(), format, column, row, GetDefaultBrush(), GetHighlightBrush());
				}
				Cell cell = ContractsUtil.GetCell(GetDataset(), column, row);
				if (cell != null)
				{
					string text = ContractsUtil.GetCellText(cell, format);
					TextAlignment cellAlignment = CellFormatting.GetCellAlignment(cell);
					return new Tuple<string, TextAlignment, Brush, Brush>(text, cellAlignment, backgroundColor, cell.IsError ? GetHighlightBrush() : textColor);
				}
				result = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
			}
			return result;
		}

		public bool CanEditCells()
		{
			return Grid.IsIdle();
		}

		public DataGridColumnCollection Columns
		{
			get
			{
				return Grid.Columns;
			}
		}

		public int GetRowCount()
		{
			return Grid.GetRowCount();
		}

		public string GetCurrentText()
		{
			return Grid.GetPlaceholderText();
		}

		public void SetSearchText(string text)
		{
			Grid.SetPlaceholderText(text);
		}

		public void SetCurrentRow(int row)
		{
			Grid.SetCurrentRow(row, default(int?));
		}

		public void SetCurrentCell(int column, int row)
		{
			Grid.SetCurrentCell(column, row, default(int?));
		}

		public int GetCurrentColumn()
		{
			return Grid.GetHeaderRowCount();
		}

		public int GetCurrentRow()
		{
			return Grid.GetFooterRowCount();
		}

		public string GetCurrentCellText()
		{
			return Grid.GetStatusText();
		}

		public Cell GetCurrentCell()
		{
			Cell result;
			if (GetDataset() == null)
			{
				result = null;
			}
			else
			{
				result = ContractsUtil.GetCell(GetDataset(), Grid.GetFooterRowCount(), Grid.GetHeaderRowCount());
			}
			return result;
		}

		public ColumnFormat GetCurrentColumnFormat()
		{
			ColumnFormat result;
			if (GetDataset() != null && GetDataset().Fields.Length != 0 && NumberUtil.IsBetween(Grid.GetFooterRowCount(), 0, GetDataset().Fields.Length - 1, true, true) && GetDataset().Fields[Grid.GetFooterRowCount()].MetaColumn != null)
			{
				result = GetDataset().Fields[Grid.GetFooterRowCount()].MetaColumn.Format;
			}
			else
			{
				result = ColumnFormat.NoFormat;
			}
			return result;
		}

		public SortedSet<int> GetSelectedIndices()
		{
			return Grid.GetSelectedRows();
		}

		public List<string> GetSelectedColumnNames()
		{
			List<string> list = new List<string>();
			if (Grid.CanSelectRows())
			{
				foreach (int num in Grid.GetSelectedRows())
				{
					list.Add(Grid.Columns[num].Name);
				}
				return list;
			}
			return list;
		}

		public List<IField> GetSelectedFields()
		{
			List<IField> list = new List<IField>();
			if (Grid.CanSelectRows())
			{
				foreach (int i in Grid.GetSelectedRows())
				{
					list.Add(GetDataset().Fields[i]);
				}
			}
			return list;
		}

		public void SelectCell(int start, int end)
		{
			Grid.SelectRange(start, end);
		}

		public bool AllowSorting
		{
			get
			{
				return Grid.AllowSorting;
			}
			set
			{
				Grid.AllowSorting = value;
			}
		}

		public bool ShowHeaders
		{
			get
			{
				return Grid.GetShowRowHeaders();
			}
			set
			{
				Grid.SetShowRowHeaders(value);
			}
		}

		public bool AllowMultiSelect
		{
			get
			{
				return Grid.AllowFiltering;
			}
			set
			{
				Grid.AllowFiltering = value;
			}
		}

		public bool HasBorder
		{
			get
			{
				return FrameBorder.BorderThickness.Left > 0.0;
			}
			set
			{
				FrameBorder.BorderThickness = new Thickness(value ? 1.0 : 0.0);
			}
		}

		public Thickness GetBorderThickness()
		{
			return FrameBorder.BorderThickness;
		}

		public void SetBorderThickness(Thickness thickness)
		{
			FrameBorder.BorderThickness = thickness;
		}

		public ContextMenu GetRowContextMenu()
		{
			return Grid.CellContextMenu;
		}

		public ContextMenu GetColumnHeaderMenu()
		{
			return Grid.ColumnHeaderContextMenu;
		}

		public void SetColumnHeaderMenu(ContextMenu menu)
		{
			Grid.ColumnHeaderContextMenu = menu;
		}

		public bool ShowFilterRow
		{
			get
			{
				return Grid.GetIsReadOnly();
			}
			set
			{
				Grid.SetIsReadOnly(value);
			}
		}

		public bool AllowEditing
		{
			get
			{
				return Grid.GetAllowEditing();
			}
			set
			{
				Grid.SetAllowEditing(value);
			}
		}

		public FontSizeSetting GetGridSettings()
		{
			return gridSettings;
		}

		public void SetGridSettings(FontSizeSetting settings)
		{
			gridSettings = settings;
			GridSizeHelper.ApplySizePreset(Grid, gridSettings);
		}

		public void SetSortIndicator(string columnName, SortIndicator indicator)
		{
			DataGridColumn dataGridColumn = Grid.Columns.FindColumn(columnName);
			if (dataGridColumn != null)
			{
				dataGridColumn.SortIndicatorType = indicator;
			}
		}

		public void SetSortIndicator(int column, SortIndicator indicator)
		{
			if (NumberUtil.IsBetween(column, 0, Grid.Columns.Count - 1, true, true))
			{
				Grid.Columns[column].SortIndicatorType = indicator;
			}
		}

		public void SetColumnHighlight(int column, HighlightKind kind, Color? color)
		{
			if (Grid.Columns.Count > 0 && NumberUtil.IsBetween(column, 0, Grid.Columns.Count - 1, true, true))
			{
				Grid.Columns[column].HighlightType = kind;
				Grid.Columns[column].HighlightColor = color;
			}
		}

		public MenuItem AddCellMenuItem(int index, string header, Action action)
		{
			return InsertMenuItem(Grid.RowContextMenu, index, header, delegate(object _, RoutedEventArgs _)
			{
				if (action != null)
				{
					action();
				}
			});
		}

		public MenuItem AddHeaderMenuItem(int index, string header, Action action)
		{
			return InsertMenuItem(Grid.ColumnHeaderContextMenu, index, header, delegate(object _, RoutedEventArgs _)
			{
				if (action != null)
				{
					action();
				}
			});
		}

		public MenuItem AddRowMenuItem(int index, string header, Action action)
		{
			return InsertMenuItem(Grid.CellContextMenu, index, header, delegate(object _, RoutedEventArgs _)
			{
				if (action != null)
				{
					action();
				}
			});
		}

		private static MenuItem InsertMenuItem(ContextMenu menu, int index, string header, RoutedEventHandler handler)
		{
			MenuItem menuItem = ControlFactory.CreateMenuItem(header, handler, null, null, null);
			menu.Items.Insert(index, menuItem);
			return menuItem;
		}

		public void InsertCellMenuSeparator(int index)
		{
			Grid.RowContextMenu.Items.Insert(index, new Separator());
		}

		public void InsertHeaderMenuSeparator(int index)
		{
			Grid.ColumnHeaderContextMenu.Items.Insert(index, new Separator());
		}

		public void InsertRowMenuSeparator(int index)
		{
			Grid.CellContextMenu.Items.Insert(index, new Separator());
		}

		private void OnCopyCellClick(object sender, RoutedEventArgs args)
		{
			ClipboardActions.CopyItem(Grid);
		}

		private void OnCopyFocusedClick(object sender, RoutedEventArgs args)
		{
			ClipboardActions.CopyFocused(Grid);
		}

		public Func<string, int> GetWidthByNameProvider()
		{
			return widthByNameProvider;
		}

		public void SetWidthByNameProvider(Func<string, int> provider)
		{
			widthByNameProvider = provider;
		}

		public Func<int, int> GetWidthProvider()
		{
			return widthProvider;
		}

		public void SetWidthProvider(Func<int, int> provider)
		{
			widthProvider = provider;
		}

		public Func<int, int, Brush> GetBackgroundProvider()
		{
			return backgroundProvider;
		}

		public void SetBackgroundProvider(Func<int, int, Brush> provider)
		{
			backgroundProvider = provider;
		}

		public Func<int, int, Brush> GetForegroundProvider()
		{
			return foregroundProvider;
		}

		public void SetForegroundProvider(Func<int, int, Brush> provider)
		{
			foregroundProvider = provider;
		}

		public Func<int, int, ColumnFormat> GetFormatProvider()
		{
			return formatProvider;
		}

		public void SetFormatProvider(Func<int, int, ColumnFormat> provider)
		{
			formatProvider = provider;
		}

		public Func<int, bool> GetCornerIndicatorProvider()
		{
			return cornerIndicatorProvider;
		}

		public void SetCornerIndicatorProvider(Func<int, bool> provider)
		{
			cornerIndicatorProvider = provider;
		}

		public Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> GetCellDisplayProvider()
		{
			return Grid.GetCellStyleProvider();
		}

		public void SetCellDisplayProvider(Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> provider)
		{
			Grid.SetCellStyleProvider(provider);
		}

		public Action<int, int> GetCellActivatedAction()
		{
			return Grid.GetCellDoubleClickHandler();
		}

		public void SetCellActivatedAction(Action<int, int> action)
		{
			Grid.SetCellDoubleClickHandler(action);
		}

		public Action GetSelectionChangedAction()
		{
			return Grid.GetBeginEditHandler();
		}

		public void SetSelectionChangedAction(Action action)
		{
			Grid.SetBeginEditHandler(action);
		}

		public Action GetSortChangedAction()
		{
			return Grid.GetUnloadedHandler();
		}

		public void SetSortChangedAction(Action action)
		{
			Grid.SetUnloadedHandler(action);
		}

		public Action<int> GetColumnChangedAction()
		{
			return Grid.GetRowActivatedHandler();
		}

		public void SetColumnChangedAction(Action<int> action)
		{
			Grid.SetRowActivatedHandler(action);
		}

		public Action GetScrollChangedAction()
		{
			return Grid.GetSortChangedHandler();
		}

		public void SetScrollChangedAction(Action action)
		{
			Grid.SetSortChangedHandler(action);
		}

		public Action GetFocusChangedAction()
		{
			return Grid.GetSelectionChangedHandler();
		}

		public void SetFocusChangedAction(Action action)
		{
			Grid.SetSelectionChangedHandler(action);
		}

		public Func<int, int, bool> GetCanEditCellProvider()
		{
			return Grid.GetCellValidator();
		}

		public void SetCanEditCellProvider(Func<int, int, bool> provider)
		{
			Grid.SetCellValidator(provider);
		}

		public Action GetDataLoadedAction()
		{
			return Grid.GetEndEditHandler();
		}

		public void SetDataLoadedAction(Action action)
		{
			Grid.SetEndEditHandler(action);
		}

		public Func<int, int, bool> GetCanSelectCellProvider()
		{
			return Grid.GetCellEnabledProvider();
		}

		public void SetCanSelectCellProvider(Func<int, int, bool> provider)
		{
			Grid.SetCellEnabledProvider(provider);
		}

		public Func<int, int, bool> GetCanCopyCellProvider()
		{
			return Grid.GetCellEditablePredicate();
		}

		public void SetCanCopyCellProvider(Func<int, int, bool> provider)
		{
			Grid.SetCellEditablePredicate(provider);
		}

		public IDataset GetDataset()
		{
			return dataset;
		}

		private void SetDataset(IDataset value)
		{
			dataset = value;
		}

		public void LoadDataset(IDataset value)
		{
			ClearGrid();
			SetDataset(value);
			if (GetDataset() != null)
			{
				for (int i = 0; i <= GetDataset().Fields.Length - 1; i++)
				{
					IField field = GetDataset().Fields[i];
					int width;
					if (GetWidthProvider() != null)
					{
						width = GetWidthProvider().Invoke(i);
					}
					else if (GetWidthByNameProvider() != null)
					{
						width = GetWidthByNameProvider().Invoke(field.Name);
					}
					else
					{
						width = field.MetaColumn.Width;
					}
					DataGridColumn dataGridColumn = new DataGridColumn(field.Name, width)
					{
						HasCornerIndicator = (GetCornerIndicatorProvider()?.Invoke(i) ?? false)
					};
					Grid.Columns.Add(dataGridColumn);
				}
				Grid.SetRowCount(GetDataset().Length);
				return;
			}
			Grid.SetRowCount(0);
		}

		public static Brush GetDefaultBrush()
		{
			return ThemeBrushes.GetBrush();
		}

		public static Brush GetHighlightBrush()
		{
			return highlightBrush;
		}

		public static Color DarkHeaderColor()
		{
			return darkHeaderColor;
		}

		public static Color DarkBackgroundColor()
		{
			return darkBackgroundColor;
		}

		public static Color DarkForegroundColor()
		{
			return darkForegroundColor;
		}

		public static Color DarkBorderColor()
		{
			return darkBorderColor;
		}

		public static Color LightHeaderColor()
		{
			return lightHeaderColor;
		}

		public static Color LightBackgroundColor()
		{
			return lightBackgroundColor;
		}

		public static Color LightForegroundColor()
		{
			return lightForegroundColor;
		}

		public static Color LightBorderColor()
		{
			return lightBorderColor;
		}

		public static void ApplyDarkTheme(GridHostControl dataGrid)
		{
			dataGrid.SetHoverColor(DarkHeaderColor());
			dataGrid.SetActiveColor(DarkBackgroundColor());
			dataGrid.SetInactiveColor(DarkForegroundColor());
			dataGrid.SetDisabledColor(DarkBorderColor());
			dataGrid.Refresh();
		}

		public static void ApplyLightTheme(GridHostControl dataGrid)
		{
			dataGrid.SetHoverColor(LightHeaderColor());
			dataGrid.SetActiveColor(LightBackgroundColor());
			dataGrid.SetInactiveColor(LightForegroundColor());
			dataGrid.SetDisabledColor(LightBorderColor());
			dataGrid.Refresh();
		}

		public void AddMouseDownHandler(MouseButtonEventHandler handler)
		{
			mouseDown += handler;
		}

		public void RemoveMouseDownHandler(MouseButtonEventHandler handler)
		{
			mouseDown -= handler;
		}

		public void AddOpenedHandler(RoutedEventHandler handler)
		{
			menuOpened += handler;
		}

		public void RemoveOpenedHandler(RoutedEventHandler handler)
		{
			menuOpened -= handler;
		}

		private void RaiseMouseDown(MouseButtonEventArgs e)
		{
			mouseDown?.Invoke(this, e);
		}

		private void RaiseMenuOpened(RoutedEventArgs e)
		{
			menuOpened?.Invoke(this, e);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548472563), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		internal Delegate CreateEventDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				FrameBorder = (Border)target;
				return;
			case 2:
				Grid = (GridHostControl)target;
				return;
			case 3:
			{
				ContextMenu contextMenu = (ContextMenu)target;
				contextMenu.Opened += OnMenuOpened;
				return;
			}
			case 4:
			{
				MenuItem menuItem = (MenuItem)target;
				menuItem.Click += OnCopyCellClick;
				return;
			}
			case 5:
			{
				MenuItem menuItem2 = (MenuItem)target;
				menuItem2.Click += OnCopyFocusedClick;
				return;
			}
			case 6:
			{
				ContextMenu contextMenu2 = (ContextMenu)target;
				contextMenu2.Opened += delegate(object _, RoutedEventArgs args)
				{
					RaiseMenuOpened(args);
				};
				return;
			}
			case 7:
			{
				MenuItem menuItem3 = (MenuItem)target;
				menuItem3.Click += OnCopyCellClick;
				return;
			}
			case 8:
			{
				MenuItem menuItem4 = (MenuItem)target;
				menuItem4.Click += OnCopyFocusedClick;
				return;
			}
			case 9:
			{
				ContextMenu contextMenu3 = (ContextMenu)target;
				contextMenu3.Opened += OnSecondaryMenuOpened;
				return;
			}
			default:
				contentLoaded = true;
				return;
			}
		}

		void OnSecondaryMenuOpened(object sender, RoutedEventArgs args)
		{
			RaiseMenuOpened(args);
		}

		private MouseButtonEventHandler mouseDown;

		private RoutedEventHandler menuOpened;

		internal Border FrameBorder;

		internal GridHostControl Grid;

		private bool contentLoaded;
	}
}
