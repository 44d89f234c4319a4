/*
 * Edits the options of an ImportGoogleSheetsTransformation inside a dialog: an offset-range flag
 * and a floating-point conversion error option. LoadFromTransformation copies the values into a
 * checkbox and a combo box, and CollectChanges compares the controls with the transformation.
 * SaveToTransformation then writes the control values back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using System.Windows;

namespace Views
{
	internal sealed partial class ImportGoogleSheetsPanel : DialogContent
	{
		public ImportGoogleSheetsPanel()
		{
			InitializeComponent();
		}

		public ImportGoogleSheetsTransformation GetTransformation()
		{
			return (ImportGoogleSheetsTransformation)GetEditedTransformation();
		}

		public override void LoadFromTransformation()
		{
			SetOffsetRange(GetTransformation().OffsetRange);
			SetErrorOption(GetTransformation().FloatingPointConversionErrorOption);
		}

		public override void SaveToTransformation()
		{
			GetTransformation().OffsetRange = GetOffsetRange();
			GetTransformation().FloatingPointConversionErrorOption = GetErrorOption();
		}

		public override void RefreshOptions()
		{
			ErrorOptionComboBox.FocusSelected();
		}

		public override void CollectChanges(PropertyChangeList changes)
		{
			if (GetOffsetRange() != GetTransformation().OffsetRange)
			{
				changes.AddChange(ResourceStrings.Lookup(1419701064), GetTransformation().OffsetRange, GetOffsetRange());
			}
			if (GetErrorOption() != GetTransformation().FloatingPointConversionErrorOption)
			{
				changes.AddChange(ResourceStrings.Lookup(1419701086), GetTransformation().FloatingPointConversionErrorOption, GetErrorOption());
			}
		}

		public override Size GetPreferredSize()
		{
			return new Size(450d, 220d);
		}

		/// <summary>
		/// The checkbox is inverted: checked means OffsetRange is false, and unchecked means true.
		/// SetOffsetRange applies the same inversion, so a value survives a load and save round
		/// trip.
		/// </summary>
		public bool GetOffsetRange()
		{
			return !OffsetRangeCheckBox.IsChecked.Value;
		}

		public void SetOffsetRange(bool offsetRange)
		{
			OffsetRangeCheckBox.IsChecked = !offsetRange;
		}

		/// <summary>
		/// The enum value is the combo box index, so the items must be listed in the same order as
		/// the enum's members. For example, index 0 maps to the member whose value is 0.
		/// </summary>
		public FloatingPointConversionErrorOption GetErrorOption()
		{
			return (FloatingPointConversionErrorOption)ErrorOptionComboBox.SelectedIndex;
		}

		public void SetErrorOption(FloatingPointConversionErrorOption option)
		{
			ErrorOptionComboBox.SelectedIndex = (int)option;
		}
	}
}
