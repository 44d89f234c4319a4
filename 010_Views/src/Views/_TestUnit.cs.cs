/*
 * Provides three WPF pieces for editing commands and parameters. The SharePoint delete-rows editor
 * mirrors the command's delete mode and row-id column in two radio buttons and a selectable text
 * box. BuildContent fills the controls from the command, ApplyDataSource records differences as
 * old/new pairs, and RefreshContent writes the control values back. The Parquet column control
 * shows a column's type, opens an edit dialog and raises ColumnEdited when the dialog reports
 * success. The read-only parameter text box shows a parameter's evaluated value or raw value.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

#pragma warning disable CS0067
#pragma warning disable IDISP001
#pragma warning disable IDISP004
#pragma warning disable IDISP005

namespace Views
{
    internal sealed partial class SharePointListDeleteRowsEditor : SharePointListCommandControlBase
    {
        public SharePointListDeleteRowsEditor(global::Morph.CSContracts.Commands.SharePointListCommandBase parameter) : base(parameter)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts the base command to the delete-rows command; each member below reads and writes
        /// the command through this.
        /// </summary>
        public SharePointListCommandDeleteRows GetCommand14()
        {
            return (SharePointListCommandDeleteRows)GetCommand();
        }

        /// <summary>
        /// Sets the mode first so that the visibility call at the end sees the loaded radio state.
        /// The column list comes from the known column names of the first input, given the current
        /// name, and that name is then selected.
        /// </summary>
        public override void BuildContent()
        {
            __DeleteMode = GetCommand14().DeleteMode;
            __TextBoxWithLabel_RowIdsColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand14().RowIdsColumnName), GetCommand14().RowIdsColumnName, false);
            SetVisibility__TextBoxWithLabel_RowIdsColumnName();
        }

        /// <summary>
        /// Adds an entry only for values that differ from the command. For example, if the command
        /// holds ServerSideQuery and the user picks ToggleThroughIds with column "Id", this adds
        /// two entries: one for the mode and one for the column.
        /// </summary>
        public override void ApplyDataSource(NamedItemCollection propertyChanges)
        {
            if (__DeleteMode != GetCommand14().DeleteMode)
            {
                propertyChanges.AddItem(GetCommand14(), nameof(SharePointListCommandDeleteRows.DeleteMode), GetCommand14().DeleteMode, __DeleteMode);
            }

            // The column name matters only in id mode, so it is not compared in server-side query
            // mode.
            if (__DeleteMode == SharePointListDeleteMode.ToggleThroughIds)
            {
                if (__RowIdsColumnName != GetCommand14().RowIdsColumnName)
                {
                    propertyChanges.AddItem(GetCommand14(), nameof(SharePointListCommandDeleteRows.RowIdsColumnName), GetCommand14().RowIdsColumnName, __RowIdsColumnName);
                }
            }
        }

        public override void RefreshContent()
        {
            // The mode is written first because the check below reads it back from the command.
            GetCommand14().DeleteMode = __DeleteMode;
            if (GetCommand14().DeleteMode == SharePointListDeleteMode.ToggleThroughIds)
            {
                // In server-side query mode the command keeps its previous column name.
                GetCommand14().RowIdsColumnName = __RowIdsColumnName;
            }
        }

        /// <summary>
        /// The column box is visible only while the id radio button is checked.
        /// </summary>
        private void SetVisibility__TextBoxWithLabel_RowIdsColumnName()
        {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(__DeleteMode == SharePointListDeleteMode.ToggleThroughIds, __TextBoxWithLabel_RowIdsColumnName);
        }

        private void _OrderChanged(object sender, Morph.CSContracts.StringEventArgs e)
        {
            SetVisibility__TextBoxWithLabel_RowIdsColumnName();
        }

        /// <summary>
        /// Reads the mode from the id radio button. An unchecked id button is reported as
        /// ServerSideQuery. Setting a mode checks the matching button, and any value other than
        /// ToggleThroughIds checks the server-side button.
        /// </summary>
        private SharePointListDeleteMode __DeleteMode
        {
            get
            {
                if (__RadioButton_ToggleThroughIds.IsChecked.Value)
                {
                    return SharePointListDeleteMode.ToggleThroughIds;
                }
                else
                {
                    return SharePointListDeleteMode.ServerSideQuery;
                }
            }

            set
            {
                if (value == SharePointListDeleteMode.ToggleThroughIds)
                {
                    __RadioButton_ToggleThroughIds.IsChecked = true;
                }
                else
                {
                    __RadioButton_ServerSideQuery.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Read-only; RefreshContent and ApplyDataSource read this and never push a value back into
        /// the box.
        /// </summary>
        private string __RowIdsColumnName
        {
            get
            {
                return __TextBoxWithLabel_RowIdsColumnName.SelectedValue;
            }
        }

        /// <summary>
        /// Both radio handlers re-run the visibility rule so the column box follows the selected
        /// mode.
        /// </summary>
        private void __RadioButton_ToggleThroughIds_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibility__TextBoxWithLabel_RowIdsColumnName();
        }

        private void __RadioButton_ServerSideQuery_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibility__TextBoxWithLabel_RowIdsColumnName();
        }
    }

    internal sealed partial class ParquetColumnControl : UserControl
    {
        /// <summary>
        /// Raised only after the edit dialog reports success, not when Column is simply reassigned.
        /// </summary>
        public event EventHandler ColumnEdited;

        public ParquetColumnControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds two-way by default, so edits made through the control can flow back to a bound
        /// source; every change passes through SetColumn.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(
                                                                                        ResourceStrings.ResolveString(548613916),
                                                                                        typeof(ParquetColumnItem),
                                                                                        typeof(ParquetColumnControl),
                                                                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnColumnChanged)));

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            ShowColumnDialog();
        }

        private void TypeBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click opens the dialog; single clicks are ignored.
            if (e.ClickCount == 2)
            {
                ShowColumnDialog();
            }
        }

        public void RefreshView()
        {
            if (Column != null)
            {
                // An unprocessed column shows a fixed resource text in place of its enum
                // description.
                TypeText.Text = Column.Type == ApacheParquetColumnType.Unprocessed ? ResourceStrings.ResolveString(548603486) : EnumUtil.GetEnumDescription(Column.Type);
            }
            else
            {
                TypeText.Text = string.Empty;
            }

            // HasType selects both the border and background brushes, so an untyped or missing
            // column gets the second pair of resources.
            TypeBorder.BorderBrush = HasType() ? (Brush)FindResource(ResourceStrings.ResolveString(548603512)) : (Brush)FindResource(ResourceStrings.ResolveString(548603473));
            TypeBorder.Background = HasType() ? (Brush)FindResource(ResourceStrings.ResolveString(548603395)) : (Brush)FindResource(ResourceStrings.ResolveString(548603488));
        }

        private void ShowColumnDialog()
        {
            // The dialog edits the current Column object; the view is refreshed and listeners are
            // notified only when it returns true.
            if (Morph.Actions.ExportApacheParquet.ExportApacheParquetColumnDialog.ShowExportApacheParquetColumnDialog(Column, Window.GetWindow(this)))
            {
                RefreshView();
                OnColumnEdited(EventArgs.Empty);
            }
        }

        public bool HasType()
        {
            return Column != null && Column.Type != ApacheParquetColumnType.Unprocessed;
        }

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParquetColumnControl)d).SetColumn((ParquetColumnItem)e.NewValue);
        }

        public ParquetColumnItem Column
        {
            get { return (ParquetColumnItem)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        /// <summary>
        /// Also makes the column the DataContext so inner bindings resolve against it, then redraws
        /// the type display.
        /// </summary>
        private void SetColumn(ParquetColumnItem column)
        {
            Column = column;
            DataContext = Column;
            RefreshView();
        }

        private void OnColumnEdited(EventArgs e)
        {
            ColumnEdited?.Invoke(this, e);
        }
    }

    internal sealed class ParameterTextBox : ActionTextBox
    {
        private ParameterBase __Parameter;

        /// <summary>
        /// Fixed height and read-only: the box only displays the bound parameter.
        /// </summary>
        public ParameterTextBox()
        {
            Height = 24d;
            IsReadOnly = true;
        }

        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(
                                                                                        ResourceStrings.ResolveString(548616768),
                                                                                        typeof(ParameterBase),
                                                                                        typeof(ParameterTextBox),
                                                                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnParameterChanged)));

        private static void OnParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterTextBox)d).DisplayParameter((ParameterBase)e.NewValue);
        }

        public ParameterBase Parameter
        {
            get { return (ParameterBase)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        /// <summary>
        /// An evaluated parameter shows its evaluated value as a string, otherwise its raw Value. A
        /// null parameter clears the text.
        /// </summary>
        public void DisplayParameter(ParameterBase parameter)
        {
            __Parameter = parameter;
            if (__Parameter != null)
            {
                Text = __Parameter.IsEvaluated ? __Parameter.EvaluatedValueToString() : __Parameter.Value;
                return;
            }

            Text = string.Empty;
        }
    }
}
