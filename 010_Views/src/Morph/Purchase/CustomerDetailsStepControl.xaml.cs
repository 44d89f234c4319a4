/*
 * Collects the buyer's name, organization, tax id, address, country, state and postal code on one
 * wizard page, using the shared wizard state as its store. ShowProperties loads the stored values
 * into the controls. Validate checks the required fields and stops at the first one that fails.
 * Apply writes the trimmed values back, together with the caption of the state picker. Changing
 * the country shows the state picker and its caption only when the selected country carries a
 * KnownStatesList. Next always leads to ReviewSubmitStepControl.
 */
using Morph.CSContracts;
using Morph.CSContracts.ReferenceBooks.Countries;
using static Morph.CSContracts.ReferenceBooks.Countries.CountryStates;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Purchase
{
    internal partial class CustomerDetailsStepControl : WizardPage
    {
        public CustomerDetailsStepControl()
        {
            InitializeComponent();

            // The country list is filled once, at construction, so that ShowProperties can later
            // select a stored country from it.
            cboCountry.SetCountries(CountriesList.GetAll());
        }

        #region IStepControl Properties

        public override bool HasBackButton
        {
            get { return true; }
        }

        public override bool HasNextButton
        {
            get { return true; }
        }

        #endregion

        #region IStepControl Methods

        public override void ShowProperties()
        {
            PersonFullName = GetWizardState().GetPersonFullName();
            Organization = GetWizardState().GetOrganization();
            TaxId = GetWizardState().GetTaxId();
            AddressLine1 = GetWizardState().GetAddressLine1();
            AddressLine2 = GetWizardState().GetAddressLine2();
            Country = GetWizardState().GetCountry();
            // This rebuilds the state list for the restored country before State is assigned
            // below, so the saved state has a list to be selected from. If State were set first,
            // it would be set against the previous list or an empty one.
            HandleCountryChanged();
            City = GetWizardState().GetCity();
            State = GetWizardState().GetState();
            Zip = GetWizardState().GetPostalCode();
        }

        public override bool Validate()
        {
            if(!txtPersonFullName.ValidateInput(LocalizeText(Strings.RequiredPersonFullName), false, null, false))
                return false;

            if(!cboCountry.ValidateRequired(LocalizeText(Strings.RequiredCountry)))
                return false;

            if(!txtAddressLine1.ValidateInput(LocalizeText(Strings.RequiredAddressLine1), false, null, false))
                return false;

            if(!txtCity.ValidateInput(LocalizeText(Strings.RequiredCity), false, null, false))
                return false;

            // The state is required only while its picker is visible, which means the country has
            // a known state list. The country's own caption for that field is used as the error
            // message.
            if(cboState.Visibility == Visibility.Visible && !cboState.ValidateRequired(runState.Text))
                return false;

            return true;
        }

        public override void Apply()
        {
            GetWizardState().SetPersonFullName(PersonFullName);
            GetWizardState().SetOrganization(Organization);
            GetWizardState().SetTaxId(TaxId);
            GetWizardState().SetAddressLine1(AddressLine1);
            GetWizardState().SetAddressLine2(AddressLine2);
            GetWizardState().SetCountry(Country);
            GetWizardState().SetCity(City);
            GetWizardState().SetState(State);
            GetWizardState().SetPostalCode(Zip);
            // This stores the label shown beside the state picker. It is empty when the country
            // has no known state list.
            GetWizardState().SetStateCaption(runState.Text);
        }

        public override WizardPage MoveNext()
        {
            return new ReviewSubmitStepControl();
        }

        #endregion

        #region Events Handlers

        private void cboCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HandleCountryChanged();
        }

        #endregion

        #region Implementation

        private void HandleCountryChanged()
        {
            // The caption text block and the state combo are shown or hidden together, using the
            // same condition as the branch below.
            WpfUtil.SetVisibility(Country != null && Country.CountryStates is KnownStatesList, tbState, cboState);

            if(Country != null)
            {
                var knownStates = Country.CountryStates as KnownStatesList;

                if(knownStates != null)
                {
                    runState.Text = knownStates.Caption;
                    cboState.SetStates(knownStates.States);

                    return;
                }
            }

            // This is reached when no country is selected or the country has no known state list.
            // It clears the caption and empties the state combo so that states from a previously
            // selected country do not remain.
            runState.Text = string.Empty;
            cboState.Clear(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The text properties return trimmed control text, so Apply stores values without
        /// surrounding spaces. The setters write the value as given.
        /// </summary>
        private string PersonFullName
        {
            get { return txtPersonFullName.Text.Trim(); }
            set { txtPersonFullName.Text = value; }
        }

        private string Organization
        {
            get { return txtOrganization.Text.Trim(); }
            set { txtOrganization.Text = value; }
        }

        private string TaxId
        {
            get { return txtTaxId.Text.Trim(); }
            set { txtTaxId.Text = value; }
        }

        private string AddressLine1
        {
            get { return txtAddressLine1.Text.Trim(); }
            set { txtAddressLine1.Text = value; }
        }

        private string AddressLine2
        {
            get { return txtAddressLine2.Text.Trim(); }
            set { txtAddressLine2.Text = value; }
        }

        private Country Country
        {
            get { return cboCountry.SelectedItem; }
            set { cboCountry.SelectedItem = value; }
        }

        private State State
        {
            get { return cboState.SelectedItem; }
            set { cboState.SelectedItem = value; }
        }

        private string City
        {
            get { return txtCity.Text.Trim(); }
            set { txtCity.Text = value; }
        }

        private string Zip
        {
            get { return txtZip.Text.Trim(); }
            set { txtZip.Text = value; }
        }

        #endregion
    }
}
