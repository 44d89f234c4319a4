/*
 * Edits a TenTenDataFormat in a modal dialog, either as a custom format string or as a type chosen
 * from TenTenDataInfo.Formats with a width and decimals setting. The format must be set before the
 * window loads, because OnLoaded copies it into the controls. OK copies the controls back into
 * that same object, so the caller sees the changes in place. The kind selector decides which panel
 * is shown and which fields are saved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class DataFormatDialog : DialogWindow
	{
		/// <summary>
		/// Read when the window loads and written on OK; when it is null, both load and save do
		/// nothing.
		/// </summary>
		private TenTenDataFormat format;

		public DataFormatDialog()
		{
			InitializeComponent();
			this.typeBox.AddGrouping("CUSTOM");
			this.typeBox.SelectedValuePath = "Name";
			this.typeBox.ItemsSource = TenTenDataInfo.Formats;
			// Index 0 is the blank entry standing for no decimals value, and GetDecimals and
			// SetDecimals rely on that offset of one.
			this.decimalsBox.ItemsSource = new string[]
			{
				string.Empty,
				"23456",
				"23,456",
				"23,456.7",
				"23,456.78",
				"23,456.789",
				"23,456.7890",
				"(23,456)",
				"(23,456.7)",
				"(23,456.78)"
			};
			base.Loaded += this.OnLoaded;
		}

		public TenTenDataFormat GetFormat()
		{
			return this.format;
		}

		public void SetFormat(TenTenDataFormat value)
		{
			this.format = value;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			base.SizeToContent = SizeToContent.Manual;
			this.Background = (System.Windows.Media.Brush)base.FindResource("BackgroundBrush");
		}

		private void OnLoaded(object sender, EventArgs e)
		{
			this.kindSelector.FocusSelected();
			this.LoadFromFormat();
		}

		public void LoadFromFormat()
		{
			if (this.GetFormat() != null)
			{
				this.SetCustomFormatSelected(this.GetFormat().IsCustomFormat);
				this.SetCustomFormat(this.GetFormat().CustomFormat);
				// The type is selected before UpdateExample runs, because the example panel reads
				// typeBox.SelectedItem.
				this.SetSelectedType(this.GetFormat().Type);
				// Sets the width box through the Width property below, which hides the window's
				// own width.
				this.Width = this.GetFormat().Width;
				this.SetDecimals(this.GetFormat().Decimals);
				this.UpdateExample();
				this.UpdatePanelVisibility();
			}
		}

		public void SaveToFormat()
		{
			if (this.GetFormat() != null)
			{
				this.GetFormat().IsCustomFormat = this.IsCustomFormatSelected();
				if (this.GetFormat().IsCustomFormat)
				{
					this.GetFormat().CustomFormat = this.GetCustomFormat();
					// In custom mode the early return leaves Type, Width and Decimals as they
					// were.
					return;
				}
				this.GetFormat().Type = this.GetSelectedType();
				this.GetFormat().Width = this.Width;
				this.GetFormat().Decimals = this.GetDecimals();
			}
		}

		private void UpdatePanelVisibility()
		{
			this.IsCustomFormatSelected().SetVisibility(new UIElement[]
			{
				this.customPanel
			});
			(!this.IsCustomFormatSelected()).SetVisibility(new UIElement[]
			{
				this.typePanel
			});
		}

		private void UpdateExample()
		{
			TenTenDataFormatInfo formatInfo = this.typeBox.SelectedItem as TenTenDataFormatInfo;
			(formatInfo != null).SetVisibility(new UIElement[]
			{
				this.examplePanel
			});
			if (formatInfo != null)
			{
				this.exampleValueText.Text = formatInfo.ExampleValue;
				this.displayedValueText.Text = formatInfo.DisplayedValue;
			}
		}

		private void OnKindSelectorChanged(object sender, ConnectorErrorEventArgs e)
		{
			this.UpdatePanelVisibility();
		}

		private void OnTypeBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.UpdateExample();
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			this.SaveToFormat();
			base.DialogResult = true;
		}

		public bool IsCustomFormatSelected()
		{
			// Index 1 is the custom kind; any other index, including no selection, counts as a
			// type choice.
			return this.kindSelector.SelectedIndex == 1;
		}

		public void SetCustomFormatSelected(bool value)
		{
			this.kindSelector.SelectedIndex = (value ? 1 : 0);
		}

		public string GetCustomFormat()
		{
			return this.customFormatBox.Text.Trim();
		}

		public void SetCustomFormat(string value)
		{
			this.customFormatBox.Text = value;
		}

		public string GetSelectedType()
		{
			if (this.typeBox.SelectedValue != null)
			{
				return this.typeBox.SelectedValue.ToString();
			}
			return string.Empty;
		}

		public void SetSelectedType(string value)
		{
			this.typeBox.SelectedValue = value;
		}

		/// <summary>
		/// Hides Window.Width, so Width on this dialog means the width box value, which is null
		/// when the box is empty.
		/// </summary>
		public new int? Width
		{
			get
			{
				return this.widthBox.GetValueAsInt();
			}
			set
			{
				this.widthBox.Value = value;
			}
		}

		public int? GetDecimals()
		{
			// Index 0 maps to null and index n maps to n - 1. For example, index 3 gives 2, and
			// SetDecimals(2) selects index 3 again, while a null value selects the blank entry.
			if (this.decimalsBox.SelectedIndex != 0)
			{
				return new int?(this.decimalsBox.SelectedIndex - 1);
			}
			return null;
		}

		public void SetDecimals(int? value)
		{
			this.decimalsBox.SelectedIndex = (value.HasValue ? (value.Value + 1) : 0);
		}

		public static bool EditFormat(TenTenDataFormat format)
		{
			DataFormatDialog dialog = new DataFormatDialog();
			dialog.SetFormat(format);
			// Returns true only when OK set DialogResult; closing the dialog any other way gives
			// false and leaves the format unchanged.
			return dialog.ShowDialog().Value;
		}
	}
}
