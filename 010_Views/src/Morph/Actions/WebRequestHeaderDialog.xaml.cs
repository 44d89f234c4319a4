/*
 * A modal dialog for editing one WebRequestHeader. ShowDialog creates it with the item, the column
 * options and a dataset. On Loaded it fills the name and value from Item and puts the value editor
 * in translation-only or column mode. A list of frequent headers from WebRequestFrequentValues
 * lets the user pick a name, and selecting one lists its known values, which are shown only for a
 * Verbatim value. Typing a name that matches a frequent header, ignoring case, shows a help link.
 * OK validates, and only then copies the name and value back to Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ChartEditor.Views;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.WebRequests;

namespace Morph.Actions
{
	internal partial class WebRequestHeaderDialog : ActionDialog
	{
		/// <summary>
		/// Loaded before the fields are filled, and searched by the list handlers and by
		/// ShowFrequentHeaderHelp.
		/// </summary>
		private FrequentHeader[] _frequentHeaders;

		public WebRequestHeaderDialog()
		{
			InitializeComponent();
			Loaded += window_Loaded;
		}

		public WebRequestHeader Item { get; set; }

		public bool AllowColumns { get; set; }

		public MetaDataset MetaDataset { get; set; }

		public IEnumerable<string> ColumnNames { get; set; }



		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Resizable with a grip and manually sized, so the window keeps its size instead of
			// fitting its content.
			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Manual;
		}

		private void window_Loaded(object sender, RoutedEventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);

			// Frequent headers must load first, because setting Header in ShowProperties can raise
			// txtHeader_TextChanged, which searches _frequentHeaders.
			ShowFrequentHeaders();
			ShowProperties();

			if (AllowColumns == false)
			{
				ctlValue.Mode_TranslationOnly();
				ctlValue.SetFirstDatasetHeader(MetaDataset);
			}
			else
			{
				ctlValue.Mode_WithColumns();
				ctlValue.SetColumnNames(ColumnNames);
			}
		}

		private void ShowProperties()
		{
			Header = Item.Header;
			Value = Item.Value;
			// Runs after the value is loaded, because visibility depends on the value type.
			SetAvailabilityOfControls();
		}

		private bool Validate()
		{
			// Checks the name before the value and stops at the first failure.
			if (!txtHeader.Validate(Localize("HTTP header name is missing")))
				return false;

			if (!ctlValue.Validate(Localize("HTTP header value is missing")))
				return false;

			return true;
		}

		private bool Apply()
		{
			if (!Validate())
				return false;

			// Item is changed only after both checks pass.
			Item.Header = Header;
			Item.Value = Value;

			return true;
		}

		private void SetAvailabilityOfControls()
		{
			// Frequent values are shown only for a Verbatim value, matching SetFrequentValue,
			// which inserts only into verbatim values.
			WpfUtil.SetVisibility(Value.Type == TypifiedTextType.Verbatim, tbValues, lstValues);
		}



		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (Apply())
				DialogResult = true;
		}

		private void txtHeader_TextChanged(object sender, TextChangedEventArgs e)
		{
			ShowFrequentHeaderHelp();
		}

		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			txtHeader.Clear();
			ctlValue.ClearText();
		}

		private void ctlValue_TypeOrValueChanged(object sender, EventArgs e)
		{
			SetAvailabilityOfControls();
		}

		private void lstHeaders_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ShowFrequentValues();
		}

		private void lstHeaders_ItemDoubleClick(object sender, ObjectEventArgs e)
		{
			SetFrequentHeader();
		}

		private void lstHeaders_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				SetFrequentHeader();
		}

		private void lstValues_ItemDoubleClick(object sender, ObjectEventArgs e)
		{
			SetFrequentValue();
		}

		private void lstValues_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				SetFrequentValue();
		}

		private void lnkHelp_Click(object sender, RoutedEventArgs e)
		{
			Global.OpenPage((string) tbHelpUrl.Tag);
		}



		private string Header
		{
			// Trimmed on read, so " Accept " is stored as "Accept". The setter writes the text
			// unchanged.
			get { return txtHeader.Text.Trim(); }
			set { txtHeader.Text = value; }
		}

		private TypifiedText Value
		{
			get { return ctlValue.TypifiedText; }
			set { ctlValue.SetTypifiedText(value, MetaDataset); }
		}



		private void ShowFrequentHeaders()
		{
			_frequentHeaders = WebRequestFrequentValues.GetFequentHeaders();
			this.lstHeaders.ItemsSource = _frequentHeaders.Select(d => d.Name);
		}

		private void ShowFrequentValues()
		{
			if (lstHeaders.SelectedItem != null)
			{
				// Matches the selected name exactly as listed.
				var fv = _frequentHeaders.SingleOrDefault(obj => obj.Name == lstHeaders.GetSelectedItemAsString());
				if (fv != null)
					lstValues.ItemsSource = fv.Values;
			}
			else
				lstValues.ItemsSource = null;
		}

		private void SetFrequentHeader()
		{
			// Copying the name into the text box also updates the help link through TextChanged.
			if (lstHeaders.SelectedItem != null)
				txtHeader.Text = lstHeaders.GetSelectedItemAsString();
		}

		private void SetFrequentValue()
		{
			// Picking a value also fills in its header name. The value is written into the
			// editor's current TypifiedText, and the combo text is then refreshed to show it.
			if (lstValues.SelectedItem != null && Value.Type == TypifiedTextType.Verbatim)
			{
				SetFrequentHeader();
				Value.Value = lstValues.GetSelectedItemAsString();
				ctlValue.SetComboBoxText();
			}
		}

		private void ShowFrequentHeaderHelp()
		{
			// Ignores case, so a typed name with different casing still finds its frequent entry.
			var fv = _frequentHeaders.SingleOrDefault(obj => StringUtil.AreStringsEqualCaseInsensitive(obj.Name, this.Header));
			if (fv != null)
			{
				this.tbHelpUrl.Text = fv.Name;
				// The link shows the listed name, and Tag holds the URL that lnkHelp_Click opens.
				this.tbHelpUrl.Tag = fv.HelpUrl;
			}
			// Hides the help when the typed name matches no frequent header.
			WpfUtil.SetVisibility(fv != null, tbHelp);
		}



		public static bool ShowDialog(WebRequestHeader item, bool allowColumns, IEnumerable<string> columnNames, MetaDataset metaDataset, Window owner = null)
		{
			var dlg = new WebRequestHeaderDialog()
			{
				Item = item,
				AllowColumns = allowColumns,
				ColumnNames = columnNames,
				MetaDataset = metaDataset,
				Owner = owner
			};
			// Returns true only when OK passed Apply and set DialogResult. Any other way of
			// closing returns false.
			return dlg.ShowDialog().Value;
		}
	}
}
