namespace Morph.Actions
{
	using Wpf.Common.Utils;
	using System.Windows;
	using CSContracts;

	/// <summary>
	/// The advanced options of the Parquet import, opened from ImportApacheParquetActionControl in
	/// the AdvancedOptionsDialog: the Columns-mode settings of the action that the editor itself
	/// does not show (object paths as column names, INT96 handling, skipped rows).
	/// </summary>
	internal partial class ImportApacheParquetOptionsControl : ActionItemBase
	{
		public ImportApacheParquetOptionsControl()
		{
			InitializeComponent();
		}

		public CSContracts.Actions.ImportApacheParquetAction CastedAction => (CSContracts.Actions.ImportApacheParquetAction)Action;

		public override void ShowProperties()
		{
			UseObjectPathsAsColumnNames = CastedAction.UseObjectPathsAsColumnNames;
			Int96Handling = CastedAction.Int96Handling;
			UseSkipRows = CastedAction.UseSkipRows;
			SkipRows = CastedAction.SkipRows.Clone();
			WpfUtil.EnableControls(UseSkipRows, numSkipRows);
		}

		public override void Apply()
		{
			CastedAction.UseObjectPathsAsColumnNames = UseObjectPathsAsColumnNames;
			CastedAction.Int96Handling = Int96Handling;
			CastedAction.UseSkipRows = UseSkipRows;
			if (UseSkipRows)
			{
				CastedAction.SkipRows = SkipRows;
			}
		}

		public override void SetInitialFocus()
		{
			chkUseObjectPathsAsColumnNames.Focus();
		}

		public override void GetPropertyChanges(NamedItemCollection propertyChanges)
		{
			if (CastedAction == null)
				return;

			if (UseObjectPathsAsColumnNames != CastedAction.UseObjectPathsAsColumnNames)
				propertyChanges.AddItem(nameof(CastedAction.UseObjectPathsAsColumnNames), CastedAction.UseObjectPathsAsColumnNames, UseObjectPathsAsColumnNames);

			if (Int96Handling != CastedAction.Int96Handling)
				propertyChanges.AddItem(nameof(CastedAction.Int96Handling), CastedAction.Int96Handling, Int96Handling);

			if (UseSkipRows != CastedAction.UseSkipRows)
				propertyChanges.AddItem(nameof(CastedAction.UseSkipRows), CastedAction.UseSkipRows, UseSkipRows);

			if (UseSkipRows && !SkipRows.Equals(CastedAction.SkipRows))
				propertyChanges.AddItem(nameof(CastedAction.SkipRows), CastedAction.SkipRows, SkipRows);
		}

		public override Size DialogSize => new Size(450, 200);

		public bool UseObjectPathsAsColumnNames
		{
			get => chkUseObjectPathsAsColumnNames.IsChecked.GetValueOrDefault();
			set => chkUseObjectPathsAsColumnNames.IsChecked = value;
		}

		public ApacheParquetInt96Handling Int96Handling
		{
			get => cboInt96Handling.SelectedEnumValue<ApacheParquetInt96Handling>();
			set => cboInt96Handling.Initialize<ApacheParquetInt96Handling>(value, null);
		}

		public bool UseSkipRows
		{
			get => chkUseSkipRows.IsChecked.GetValueOrDefault();
			set => chkUseSkipRows.IsChecked = value;
		}

		public TypifiedNumber SkipRows
		{
			get => numSkipRows.TypifiedNumber;
			set => numSkipRows.BindTo(value, Action?.FirstInput);
		}

		private void chkUseSkipRows_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			WpfUtil.EnableControls(UseSkipRows, numSkipRows);
		}
	}
}
