/*
 * A WPF panel for editing the schema filter of a database data connector: an enable checkbox, a
 * filter mode, and a list of schema names. SetConnector stores the connector and loads a clone of
 * its schemas, and SchemasList is bound to that clone. Row edits, Add, Remove and
 * Load-from-database therefore all change the panel's own copy. Validate checks the entered
 * values, and SaveSettings or SaveSettingsTo writes the flag, the mode and a further clone of the
 * list back to a connector.
 */
using            System;
using System.       Collections.Generic;
using           System.Linq;
using      System.Windows;
using             System.Windows.Controls;
using                   System.Windows.Controls.Primitives;
using             System.Windows.Documents;
using   System.Windows.Markup;
using              Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using              Morph.CSContracts.Util;
using   Morph.CSContracts.Localization;

namespace App.Views
{
	/// <summary>
	/// Interaction logic for SchemaFilterPanel.xaml
	/// </summary>
	internal sealed partial class SchemaFilterPanel : UserControl
	{
		#region Public properties

		#endregion
		#region Public methods


		/// <summary>
		/// The label order must match FilterSchemasMode, since GetFilterMode and SetFilterMode cast
		/// between the mode and the radio list's value.
		/// </summary>
		public SchemaFilterPanel ()
		{
			InitializeComponent();

			RadioButtonList1.SetValues(new[]{Localize("Filter out selected schemas"), Localize("Include only selected schemas")});

			SetAddButtonEnabled();
		}

		/// <summary>
		/// With no connector nothing is loaded. The schemas are cloned so that edits stay in the
		/// panel until saved.
		/// </summary>
		public void LoadFromConnector ()
		{
			if (m_dataConnector != null)
			{
				SetFilterEnabled(m_dataConnector.FilterSchemas);
				SetFilterMode(m_dataConnector.FilterSchemasMode);
				SetSchemas(m_dataConnector.Schemas.Clone());
			}
		}

		/// <summary>
		/// Validates user input before save
		/// </summary>
		/// <param name="p_postValidationAction">Any action to execute after user clicks okay to override validation warnings</param>
		/// <returns>Whether input is valid</returns>
		public bool Validate (Action p_postValidationAction)
		{
			if (!IsFilterEnabled())
				return true;

			// An include-only filter with no schemas is rejected, while exclusive mode accepts an
			// empty list. The post-validation action runs before focus moves and the error is
			// shown.
			if (GetFilterMode() == FilterSchemasMode.Inclusive && !GetSchemas2().Any())
			{
				if (p_postValidationAction != null)
					p_postValidationAction();

				NewSchemaBox.Focus();

				MessageDialogs.ShowError(Localize("Please specify schemas to be included, add them using textbox below"), this);

				return false;
			}

			// Rows edited down to whitespace are rejected, and the first such row receives focus.
			foreach (string schema in GetSchemas2())
			{
				if (String.IsNullOrWhiteSpace(schema))
				{
					if (p_postValidationAction != null)
						p_postValidationAction();

					ControlFinder.FocusItemControl(SchemasList, schema, StringResources.Get(1620439738));

					MessageDialogs.ShowError(Localize("Please specify schemas in the list, use 'Add' button to add new ones"), this);

					return false;
				}
			}

			// A final check on schema names that look alike; a false result marks the input as
			// invalid.
			if (!Confirmations.FilterConflictingEntries(GetSchemas2(), GetItemControl, Localize("Schemas with similar names"), Localize(StringResources.Get(1620439623))
				, p_postValidationAction))
				return false;

			return true;
		}

		public void SaveSettings ()
		{
			SaveSettingsTo(m_dataConnector);
		}

		public void SaveSettingsTo (DbDataConnectorBase p_dataConnector)
		{
			p_dataConnector.FilterSchemas = IsFilterEnabled();
			p_dataConnector.FilterSchemasMode = GetFilterMode();
			// Hands over a copy of the collection the list is bound to, so later edits in the
			// panel do not change the connector's list.
			p_dataConnector.Schemas = GetSchemas2().Clone();
		}

		#endregion
		#region Events handlers

		private void OutputTypesCheckBoxChecked (object sender, RoutedEventArgs e)
		{
			WpfUtil.SetVisibility(IsFilterEnabled(), FilterOptionsPanel, SchemasPanel);
		}

		/// <summary>
		/// The row index comes from the text box's container. The trimmed text is written back only
		/// when it differs from the stored entry.
		/// </summary>
		private void CheckedItemControlTextBoxTextChanged (object sender, TextChangedEventArgs e)
		{
			var textBox = (TextBox) sender;
			var parent = textBox.FindParentByType<ContentPresenter>();

			int index = SchemasList.ItemContainerGenerator.IndexFromContainer(parent);
			string text = textBox.Text.Trim();

			if (GetSchemas2()[index] != text)
				GetSchemas2()[index] = text;
		}

		/// <summary>
		/// Removes the entry by the string stored in the button's Tag.
		/// </summary>
		private void RemoveButtonClickHandler (object sender, RoutedEventArgs e)
		{
			var button = (ImageButton) sender;

			GetSchemas2().Remove((string) button.Tag);
		}

		private void OnAddSchemaClick (object sender, RoutedEventArgs e)
		{
			if (!Confirmations.Validate(NewSchemaBox, "Please specify schemas to be added", false, null))
				return;

			// The duplicate check ignores case and compares against the trimmed name, so "Sales "
			// is refused when "sales" exists.
			if (GetSchemas2().Any(v => v.AreStringsEqualCaseInsensitive(GetNewSchemaName())))
			{
				NewSchemaBox.Focus();
				MessageDialogs.ShowError(Localize("The schema you are adding already exists"), this);
				return;
			}

			GetSchemas2().Add(GetNewSchemaName());

			NewSchemaBox.Text = String.Empty;
		}

		/// <summary>
		/// Reads every schema through a reader created for the current connector, lets the user
		/// pick some, and adds only those not already listed, ignoring case. Any failure is
		/// reported and shown as an error.
		/// </summary>
		private void OnLoadSchemasButtonClickHandler (object sender, RoutedEventArgs e)
		{
			try
			{
				var allSchemas = DataAccessorsFactory.CreateReader(m_dataConnector).GetSchemas(System.Threading.CancellationToken.None);

				var schemas = new List<string>();

				if (!SchemaPickerDialog.Open(allSchemas, ref schemas, Localize(StringResources.Get(1620439623)), Localize("Schemas to load")
					, true, Window.GetWindow(this)))
					return;

				foreach (string schema in schemas)
				{
					if (!GetSchemas2().Contains(schema, StringComparer.InvariantCultureIgnoreCase))
						GetSchemas2().Add(schema);
				}
			}
			catch(Exception ex)
			{
				ErrorLogger.ReportException(ex, null);
				MessageDialogs.ShowError(String.Format(Localize("An error occurred while loading schemas: {0}"), ex.Message), this);
			}
		}

		private void OnNewSchemaTextBoxTextChanged (object sender, TextChangedEventArgs e)
		{
			SetAddButtonEnabled();
		}

		#endregion
		#region Auxiliary methods

		private void SetAddButtonEnabled ()
		{
			AddButton.IsEnabled = !String.IsNullOrEmpty(GetNewSchemaName());
		}

		private Control GetItemControl (string p_text)
		{
			return SchemasList.FindItemControl<TextBox>(p_text, StringResources.Get(1620439738), false);
		}

		#endregion
		#region Accessors

		public DbDataConnectorBase GetConnector ()
		{
			return m_dataConnector;
		}

		public void SetConnector (DbDataConnectorBase p_value)
		{
			m_dataConnector = p_value;
			LoadFromConnector();
		}

		public Boolean IsFilterEnabled ()
		{
			return CheckBox.IsChecked.Value;
		}

		public void SetFilterEnabled (bool p_value)
		{
			CheckBox.IsChecked = p_value;
		}
		
		public FilterSchemasMode GetFilterMode ()
		{
			return (FilterSchemasMode) RadioButtonList1.GetValue();
		}
		
		public void SetFilterMode (FilterSchemasMode p_value)
		{
			RadioButtonList1.SetValue((int) p_value);
		}
		 
		public Morph.CSContracts.StringCollection GetSchemas2 ()
		{
			return (Morph.CSContracts.StringCollection) SchemasList.ItemsSource;
		}
		
		public void SetSchemas (Morph.CSContracts.StringCollection p_value)
		{
			SchemasList.ItemsSource = p_value;
		}

		public String GetNewSchemaName ()
		{
			return NewSchemaBox.Text.Trim();
		}
		 
		/// <summary>
		/// Falls back to an empty string when the localizer returns null.
		/// </summary>
		private string Localize (string p_key_en_US)
		{
			return Localizer.Localize(this, p_key_en_US) ?? string.Empty;
		}

		#endregion
		#region Private fields

		private DbDataConnectorBase m_dataConnector;
		#endregion
	}
}
