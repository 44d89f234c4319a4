/*
 * Edits an address record in OriginalData as one page in a chain of checkout pages. LoadFromModel
 * copies the record into the input controls, Validate checks the required inputs, SaveToModel
 * writes trimmed values back, and CreateModel supplies the next page. The selected country
 * controls the state picker: SetCountryStateVisibility shows or hides it and fills its list. That
 * method runs on load and on every country change, so the country has to be set before the state.
 */
using System.Windows;
using Morph.CSContracts.ReferenceBooks.Countries;
using Morph.CSContracts.ReferenceBooks.Countries.CountryStates;
using Morph.CSContracts.Util;


namespace App.Views
{
    internal sealed partial class CountryEditorPage : CheckoutPageBase
    {
        public CountryEditorPage()
        {
            InitializeComponent();

            // The country list is filled here, before any LoadFromModel call, so that assigning
            // Country can select an entry from it.
            CountryBox.SetItems(CountriesList.GetAll());
        }

        public override bool CanSave => true;

        public override bool CanLoad => true;

        public override void LoadFromModel()
        {
            this.Code = this.OriginalData.Code;
            this.Name = this.OriginalData.Name;
            this.Phone = this.OriginalData.Phone;

            this.Line1 = this.OriginalData.Line1;
            this.Line2 = this.OriginalData.Line2;
            this.Country = this.OriginalData.Country;

            // This call must come after Country and before CountryState. It loads the new
            // country's states into StateBox, or clears the selection when the country has no
            // known states, and setting the state any earlier would hit the old item list.
            this.SetCountryStateVisibility();

            this.City = this.OriginalData.City;
            this.CountryState = this.OriginalData.State;
            this.Zip = this.OriginalData.Zip;
        }

        public override bool Validate()
        {
            // The checks run in a fixed order and stop at the first failure, so only one problem
            // is reported per attempt.
            if (!this.CodeBox.ValidateText(this.Localize(StringResources.Get(1620348514)), false, null))
            {
                return false;
            }

            if (!this.CountryBox.ValidateSelection(this.Localize(StringResources.Get(1620478871)), null))
            {
                return false;
            }

            if (!this.Line1Box.ValidateText(this.Localize(StringResources.Get(1620478849)), false, null))
            {
                return false;
            }

            if (!this.CityBox.ValidateText(this.Localize(StringResources.Get(1620478899)), false, null))
            {
                return false;
            }

            // A state is required only while the picker is shown, which means the selected country
            // has a KnownStatesList. The country's state caption serves as the text for this
            // check.
            if (this.StateBox.Visibility == Visibility.Visible && !this.StateBox.ValidateSelection(this.CaptionRun.Text, null))
            {
                return false;
            }

            return true;
        }

        public override void SaveToModel()
        {
            this.OriginalData.Code = this.Code;
            this.OriginalData.Name = this.Name;
            this.OriginalData.Phone = this.Phone;
            this.OriginalData.Line1 = this.Line1;
            this.OriginalData.Line2 = this.Line2;
            this.OriginalData.Country = this.Country;
            this.OriginalData.City = this.City;
            this.OriginalData.State = this.CountryState;
            this.OriginalData.Zip = this.Zip;
            // The caption is saved alongside the state, and it is an empty string when the country
            // has no known states.
            this.OriginalData.StateCaption = this.CaptionRun.Text;
        }

        public override CheckoutPageBase CreateModel()
        {
            return new AddressSummaryPage();
        }

        #region events

        /// <summary>
        /// Refreshes the state picker on every country change, so its list always belongs to the
        /// country now selected.
        /// </summary>
        private void CountryComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.SetCountryStateVisibility();
        }

        #endregion

        #region getters / setters

        /// <summary>
        /// Getters trim and setters do not, so a loaded value with surrounding spaces comes back
        /// trimmed after a save.
        /// </summary>
        private string Code
        {
            get => this.CodeBox.Text.Trim();
            set => this.CodeBox.Text = value;
        }

        private string Name
        {
            get => this.NameBox.Text.Trim();
            set => this.NameBox.Text = value;
        }

        private string Phone
        {
            get => this.PhoneBox.Text.Trim();
            set => this.PhoneBox.Text = value;
        }

        private string Line1
        {
            get => this.Line1Box.Text.Trim();
            set => this.Line1Box.Text = value;
        }

        private string Line2
        {
            get => this.Line2Box.Text.Trim();
            set => this.Line2Box.Text = value;
        }

        private Country Country
        {
            get => CountryBox.SelectedEntity;
            set => CountryBox.SelectedEntity = value;
       }

        private State CountryState
        {
            get => StateBox.SelectedEntity;
            set => StateBox.SelectedEntity = value;
        }

        private string City
        {
            get => this.CityBox.Text.Trim();
            set => this.CityBox.Text = value;
        }

        private string Zip
        {
            get => this.ZipBox.Text.Trim();
            set => this.ZipBox.Text = value;
        }

        #endregion

        /// <summary>
        /// Sets country state control visibility based on a country selected
        /// </summary>
        private void SetCountryStateVisibility ()
        {
            // The type test is false for null, so with no country selected the picker and its
            // caption are hidden and disabled.
            bool knownStates = this.Country is Country && this.Country.CountryStates is KnownStatesList;

            WpfUtil.SetVisibility(
                knownStates,
                CaptionLabel, StateBox);

            if (knownStates)
            {
                KnownStatesList country = this.Country.CountryStates as KnownStatesList;

                this.CaptionRun.Text = country.Caption;
                this.StateBox.SetStates(country.States);
                this.StateBox.IsEnabled = true;
            }
            else
            {
                this.CaptionRun.Text = string.Empty;
                // Clearing the selection keeps a state left over from the previous country from
                // being saved with the new one.
                this.CountryState = null;
                this.StateBox.IsEnabled = false;
            }
        }
    }
}
