/*
 * Provides the editor panel for an action that exports data to an Apache Parquet file.
 * ShowPropertiesOverride copies the action's settings into the controls through private
 * properties, and each property maps one setting to one control. GetPropertyChangesOverride
 * compares the control values against the action and records each setting that differs. Apply
 * writes the values back to the action. Columns and the cell mismatch option take part only when
 * the columns mode is OnlySpecified, and the same condition decides whether those controls are
 * visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// ExportApacheParquetActionControl.xaml 的互動邏輯
    /// </summary>
    internal partial class ExportApacheParquetActionControl: ActionEditorBase
    {
        #region 初始化

        /// <summary>
        /// 初始化 <see cref="ExportApacheParquetActionControl"/> 類別的新執行個體。
        /// </summary>
        public ExportApacheParquetActionControl()
        {
            InitializeComponent();

            // The three selectors are filled from their enum types. The properties below convert
            // SelectedIndex to and from these enums by a plain cast, so they rely on the options
            // appearing in the same order as the enum values.
            rsColumnsMode.SetEnumOptionsExcept<ExportApacheParquetColumnsMode>(null);
            rsCellMismatchOption.SetEnumOptionsExcept<ExportApacheParquetCellMismatchOption>(null);
            rsFileExistsOption.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
        }
        #endregion 



        #region 基本屬性
        /// <summary>
        /// 取出這個控制項所編輯的 Action。
        /// </summary>
        /// 
        /// <value>這個控制項所編輯的 Action。</value>
        /// 
        public ExportApacheParquetAction CastedAction => (ExportApacheParquetAction)Action;


        #region FileName
        /// <summary>
        /// 取出或設定 FileName。
        /// </summary>
        /// 
        /// <value>要寫出的檔案路徑。</value>
        /// 
        private TypifiedPath FileName
        {
            get => ctlFileName.TypifiedPath;
            // The first input is passed along with the path, so the path control can work with
            // that input's column names.
            set => ctlFileName.SetTypifiedPathWithColumnNames(value, GetFirstInput());
        }
        #endregion


        #region ColumnsMode
        /// <summary>
        /// 取出或設定 ColumnsMode。
        /// </summary>
        /// 
        /// <value>Columns 模式。</value>
        /// 
        private ExportApacheParquetColumnsMode ColumnsMode
        {
            get => (ExportApacheParquetColumnsMode)rsColumnsMode.SelectedIndex;
            // The getter and setter both cast directly between SelectedIndex and the enum.
            set => rsColumnsMode.SelectedIndex = (int)value;
        }


        private void rsColumnsMode_SelectionChanged(object sender, StringEventArgs e)
        {
            // While Loading is set, ShowPropertiesOverride is assigning values one by one, and it
            // refreshes visibility once at its end. Outside loading, a mode change updates the
            // visibility right away.
            if (!Loading) SetAvailabilityOfControls();
        }
        #endregion


        #region Columns
        /// <summary>
        /// 取出或設定 Columns。
        /// </summary>
        /// 
        /// <value>要寫出的欄位。</value>
        /// 
        private ExportApacheParquetColumnCollection Columns
        {
            get => ctlColumns.GetSelectedColumns();
            // The column editor loads the saved columns together with the first input. Reading
            // returns only the columns the user has selected.
            set => ctlColumns.LoadColumns(value, GetFirstInput());
        }


        #region CellMismatchOption
        /// <summary>
        /// 取出或設定 CellMismatchOption。
        /// </summary>
        /// 
        /// <value>處理儲存格與資料行型別不符選項。</value>
        /// 
        private ExportApacheParquetCellMismatchOption CellMismatchOption
        {
            get => (ExportApacheParquetCellMismatchOption)rsCellMismatchOption.SelectedIndex;
            set => rsCellMismatchOption.SelectedIndex = (int)value;
        }
        #endregion
        #endregion


        #region Metadata
        /// <summary>
        /// 取出或設定 Metadata。
        /// </summary>
        /// 
        /// <value>自訂中介資料清單。</value>
        /// 
        private NameTextPairCollection Metadata
        {
            get => ctlMetadata.Items;
            set => ctlMetadata.Items = value;
        }
        #endregion


        #region Compression
        /// <summary>
        /// 取出或設定 Compression。
        /// </summary>
        /// 
        /// <value>壓縮方式。</value>
        /// 
        private ApacheParquetCompression Compression
        {
            get => cboCompression.SelectedEnumValue<ApacheParquetCompression>();
            // Assigning initializes the combo box with the value. Reading converts the current
            // selection back into the enum.
            set => cboCompression.Initialize(value, null);
        }
        #endregion


        #region FileExistsOption
        /// <summary>
        /// 取出或設定 FileExistsOption。
        /// </summary>
        /// 
        /// <value>檔案已經存在的話</value>
        /// 
        private FileExistsOptionWithRename FileExistsOption
        {
            get => (FileExistsOptionWithRename)rsFileExistsOption.SelectedIndex;
            set => rsFileExistsOption.SelectedIndex = (int)value;
        }
        #endregion
        #endregion



        #region 方法
        /// <summary>
        /// 處理控制項載入完畢事件。
        /// </summary>
        /// 
        /// <param name="sender">觸發事件的來源。</param>
        /// <param name="e">事件參數。</param>
        /// 
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // Called on Loaded rather than in the constructor. The open button needs the project,
            // the module and the first input, which the editor provides.
            ctlFileName.ShowOpenButton(Localize(Strings.ApacheParquetsExtensionFilterWithExamples),
                       GetProject(),
                       GetModule(),
                       GetFirstInput(),
                       null);
        }


        private void SetAvailabilityOfControls()
        {
            // The column list, its label and the mismatch selector are shown only in OnlySpecified
            // mode. For example, switching to any other mode hides all three. Their stored values
            // are kept but not applied.
            WpfUtil.SetVisibility(ColumnsMode == ExportApacheParquetColumnsMode.OnlySpecified, ctlColumns,
                                                                                               tbCellMismatchOption,
                                                                                               rsCellMismatchOption);
        }


        /// <summary>
        /// 顯示與這個控制項有關的屬性。
        /// </summary>
        /// 
        public override void ShowPropertiesOverride()
        {
            // FileName and Metadata are assigned as clones, so edits in the controls work on
            // copies. GetPropertyChangesOverride can then compare them against the action's own
            // values.
            FileName = CastedAction.FileName.Clone();
            CellMismatchOption = CastedAction.CellMismatchOption;
            // ColumnsMode is set before SetAvailabilityOfControls runs at the end. The visibility
            // check reads it back from the selector.
            ColumnsMode = CastedAction.ColumnsMode;
            Columns = CastedAction.Columns;
            Metadata = CastedAction.Metadata.Clone();
            Compression = CastedAction.Compression;
            FileExistsOption = CastedAction.FileExistsOption;
            SetAvailabilityOfControls();
        }


        /// <summary>
        /// 將輸入焦點移到這個控制項該去的地方。
        /// </summary>
        /// 
        public override void SetInitialFocus() => ctlFileName.Focus();


        /// <summary>
        /// 查核資料是否改變了。
        /// </summary>
        /// 
        /// <param name="propertyChanges">改變了的屬性。</param>
        /// 
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            // Each setting is recorded with its name, the action's current value and the control's
            // value, and only when they differ.
            if (!FileName.Equals(CastedAction.FileName))
                propertyChanges.AddItem(nameof(CastedAction.FileName), CastedAction.FileName, FileName);

            if (ColumnsMode != CastedAction.ColumnsMode)
                propertyChanges.AddItem(nameof(CastedAction.ColumnsMode), CastedAction.ColumnsMode, ColumnsMode);

            // Columns and the mismatch option are compared only in OnlySpecified mode. This
            // matches Apply, which writes them only in that mode, so hidden edits are never
            // reported as changes.
            if (ColumnsMode == ExportApacheParquetColumnsMode.OnlySpecified)
            {
                // SequenceEqual is order-sensitive. Reordering the same columns counts as a
                // change, and so does adding or removing one. Each pair of columns is compared by
                // the column comparer.
                if (!Columns.SequenceEqual(CastedAction.Columns, new ExportApacheParquetColumnComparer()))
                    propertyChanges.AddItem(nameof(CastedAction.Columns), CastedAction.Columns, Columns);

                if (CellMismatchOption != CastedAction.CellMismatchOption)
                    propertyChanges.AddItem(nameof(CastedAction.CellMismatchOption), CastedAction.CellMismatchOption, CellMismatchOption);
            }

            // Metadata pairs are compared in order with the pair comparer. A different count or
            // order is reported as a change.
            if (!Metadata.SequenceEqual(CastedAction.Metadata, new NameTextPairComparer()))
                propertyChanges.AddItem(nameof(CastedAction.Metadata), CastedAction.Metadata, Metadata);

            if (Compression != CastedAction.Compression)
                propertyChanges.AddItem(nameof(CastedAction.Compression), CastedAction.Compression, Compression);

            if (FileExistsOption != CastedAction.FileExistsOption)
                propertyChanges.AddItem(nameof(CastedAction.FileExistsOption), CastedAction.FileExistsOption, FileExistsOption);
        }


        /// <summary>
        /// 將資料套用到這個控制項所編輯的特定動作。
        /// </summary>
        /// 
        public override void Apply()
        {
            CastedAction.FileName = FileName;
            CastedAction.ColumnsMode = ColumnsMode;

            // In any other mode, the action keeps its previous Columns and CellMismatchOption.
            // They are restored into the controls if the mode is switched back later.
            if (ColumnsMode == ExportApacheParquetColumnsMode.OnlySpecified)
            {
                CastedAction.Columns = Columns;
                CastedAction.CellMismatchOption = CellMismatchOption;
            }

            CastedAction.Metadata = Metadata;
            CastedAction.Compression = Compression;
            CastedAction.FileExistsOption = FileExistsOption;
        }


        /// <summary>
        /// 取出或設定該動作編輯控制項的 <see cref="ActionContainer" />。
        /// </summary>
        /// 
        /// <value>承放該動作編輯控制項的容器。</value>
        /// 
        public override ActionContainer Container
        {
            get => base.Container;
            set
            {
                base.Container = value;
                // The metadata editor receives the same container as this editor, and it is
                // updated on every assignment.
                ctlMetadata.Container = value;
            }
        }
        #endregion
    }
}
