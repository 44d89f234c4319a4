/*
 * Binds a contact address page to its model: LoadFromModel copies model fields into the text boxes
 * and selectors, ValidateInput checks the required entries, and SaveToModel writes the trimmed
 * control values back. The state selector and its caption are shown only when the chosen country
 * carries a KnownStatesList. UpdateStates refreshes them both on load and whenever the country
 * selection changes.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.ReferenceBooks.Countries;
using Morph.CSContracts.ReferenceBooks.Countries.CountryStates;
using Morph.CSContracts.Util;

namespace App.Views
{
	internal sealed partial class CountriesAddress
	{
		public CountriesAddress()
		{
			InitializeComponent();
			// The country list is filled once at construction so that LoadFromModel has items to
			// select a country from.
			CountrySelector.FillCountries(CountriesList.GetAll());
		}

		//----------------------------------------------------------------------------
		// Public Part
		//----------------------------------------------------------------------------

		#region [.Public part.]

		public override bool IsNavigationEnabled
		{
			get { return true; }
		}

		public override bool IsCacheable
		{
			get { return true; }
		}

		public override void LoadFromModel()
		{
			ContactName = Model.Name;
			Line = Model.AddressLine;
			Region = Model.Region;
			City = Model.City;
			PostalCode = Model.PostalCode;
			Country = Model.Country;
			// UpdateStates must run after Country is set and before StateValue, so the chosen
			// country's states are loaded before the saved state is selected among them.
			UpdateStates();
			Phone = Model.Phone;
			StateValue = Model.State;
			Email = Model.Email;
		}

		/// <summary>
		/// Checks stop at the first failing field, in the order name, country, city, phone, state,
		/// so each attempt reports only one problem.
		/// </summary>
		public override bool ValidateInput()
		{
			if (!NameTextBox.ValidateRequired(Localize("Name"), false, null))
				return false;

			if (!CountrySelector.ValidateSelection(Localize("Country"), null))
				return false;

			if (!CityTextBox.ValidateRequired(Localize("City"), false, null))
				return false;

			if (!PhoneTextBox.ValidateRequired(Localize("Phone"), false, null))
				return false;

			// The state is required only while its selector is visible, and the caption taken from
			// the country's states list serves as the field label.
			if (StateSelector.Visibility == Visibility.Visible && !StateSelector.ValidateSelection(CaptionRun.Text, null))
				return false;

			return true;
		}

		public override void SaveToModel()
		{
			Model.Name = ContactName;
			Model.AddressLine = Line;
			Model.Region = Region;
			Model.City = City;
			Model.PostalCode = PostalCode;
			Model.Country = Country;
			Model.Phone = Phone;
			Model.State = StateValue;
			Model.Email = Email;
			// The caption is empty when the country has no known states list, so the model then
			// receives an empty caption.
			Model.StateCaption = CaptionRun.Text;
		}

		public override EmailDialogBase CreateContent()
		{
			return new NextDialogPage();
		}

		#endregion

		//----------------------------------------------------------------------------
		// Private Part
		//----------------------------------------------------------------------------

		private void CountriesAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateStates();
		}

		/// <summary>
		/// A single flag shows or hides both caption and selector; the list is then filled from
		/// KnownStatesList or cleared, and a null country takes the clearing path.
		/// </summary>
		private void UpdateStates()
		{
			WpfUtil.SetVisibility(Country?.CountryStates is KnownStatesList, CaptionBlock, StateSelector);

			if (Country != null)
			{
				var kStates = Country.CountryStates as KnownStatesList;
				if (kStates != null)
				{
					CaptionRun.Text = kStates.Caption;
					StateSelector.FillStates(kStates.States);
					return;
				}
			}

			CaptionRun.Text = string.Empty;
			StateSelector.Clear(false);
		}

		/// <summary>
		/// Each text getter trims whitespace, so a field holding only spaces reads as empty.
		/// </summary>
		private string ContactName
		{
			get { return NameTextBox.Text.Trim(); }
			set { NameTextBox.Text = value; }
		}

		private string Line
		{
			get { return AddressLineOneTextBox.Text.Trim(); }
			set { AddressLineOneTextBox.Text = value; }
		}

		private string Region
		{
			get { return RegionTextBox.Text.Trim(); }
			set { RegionTextBox.Text = value; }
		}

		private string City
		{
			get { return CityTextBox.Text.Trim(); }
			set { CityTextBox.Text = value; }
		}

		private string PostalCode
		{
			get { return PostalCodeTextBox.Text.Trim(); }
			set { PostalCodeTextBox.Text = value; }
		}

		private Country Country
		{
			get { return CountrySelector.GetSelectedItem(); }
			set { CountrySelector.SelectItem(value); }
		}

		private State StateValue
		{
			get { return StateSelector.GetSelectedItem(); }
			set { StateSelector.SelectItem(value); }
		}

		private string Phone
		{
			get { return PhoneTextBox.Text.Trim(); }
			set { PhoneTextBox.Text = value; }
		}

		private string Email
		{
			get { return EmailTextBox.Text.Trim(); }
			set { EmailTextBox.Text = value; }
		}
	}
}
