/*
 * Wizard step that shows, checks and stores an address held by the object returned from gzj().
 * ShowProperties copies each field from that object into the boxes. Validate checks the required
 * boxes in a fixed order and stops at the first failure. Apply writes the trimmed box contents
 * back, including the state caption. The state picker is shown and filled only while the selected
 * country carries a KnownStatesList, and moving forward always opens a new
 * ReviewSubmitStepControl.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.ReferenceBooks.Countries;
using Morph.CSContracts.ReferenceBooks.Countries.CountryStates;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for AddressStepControl.xaml
    /// </summary>
    internal sealed partial class AddressStepControl
    {
        public AddressStepControl()
        {
            InitializeComponent();

            // The country list is filled once here, before ShowProperties can select a stored
            // country in it.
            CountryBox.abdy(CountriesList.GetAll());
        }

        #region PageBase

        public override bool HasBackButton { get { return true; } }
        public override bool HasNextButton { get { return true; } }

        public override void ShowProperties()
        {
            SetFirstLine(gzj().ghw());
            SetSecondLine(gzj().ghy());
            SetExtraLine(gzj().gia());
            SetCity(gzj().gic());
            SetRegion(gzj().gie());
            // Country must be set and CheckState run before the stored state is applied, so the
            // state goes into a picker that already holds that country's states.
            SetCountry(gzj().gig());
            CheckState();
            SetPostalCode(gzj().gim());
            SetState(gzj().gii());
            SetPhone(gzj().gio());
        }

        /// <summary>
        /// Only the first line, country, city and postal code are required; the second line, extra
        /// line, region and phone are never checked. The state is checked only while its picker is
        /// visible, and its prompt uses the caption that CheckState set for the chosen country.
        /// </summary>
        public override bool Validate()
        {
            // Address
            if (!FirstLineBox.yhr(gzx("Purchase.BillAddress.Label"), false, null)) return false;
            // Country
            if (!CountryBox.bql(gzx("Purchase.BillCountry.Label"), null)) return false;
            // City
            if (!CityBox.yhr(gzx("Purchase.BillCity.Label"), false, null)) return false;
            // Postal code
            if (!PostalCodeBox.yhr(gzx("Purchase.BillPostal.Label"), false, null)) return false;
            // State
            if (StateBox.Visibility == Visibility.Visible && !StateBox.bql(StateCaptionRun.Text, null)) return false;
            return true;
        }

        public override void Apply()
        {
            gzj().ghx(GetFirstLine());
            gzj().ghz(GetSecondLine());
            gzj().gib(GetExtraLine());
            gzj().gid(GetCity());
            gzj().gif(GetRegion());
            gzj().gih(GetCountry());
            gzj().gin(GetPostalCode());
            gzj().gij(GetState());
            gzj().gip(GetPhone());
            // The caption next to the state picker is stored as well; it is empty when the country
            // has no known states.
            gzj().gil(StateCaptionRun.Text);
        }

        public override PageBase MoveNext()
        {
            return new Morph.Purchase.ReviewSubmitStepControl();
        }

        private void CountriesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckState();
        }

        /// <summary>
        /// Runs on every country change and from ShowProperties. If the country's CountryStates is
        /// a KnownStatesList, the label and picker become visible, the caption takes the list's
        /// Caption and the picker gets its States. With no country or any other states type, both
        /// are hidden, the caption is cleared and bpq(false) is called on the picker.
        /// </summary>
        private void CheckState()
        {
            WpfUtil.SetVisibility(GetCountry() != null && GetCountry().CountryStates is KnownStatesList,
                StateLabel, StateBox);
            if (GetCountry() != null)
            {
                var states = GetCountry().CountryStates as KnownStatesList;
                if (states != null)
                {
                    StateCaptionRun.Text = states.Caption;
                    StateBox.yik(states.States);
                    return;
                }
            }
            StateCaptionRun.Text = string.Empty;
            StateBox.bpq(false);
        }

        #endregion
        #region accessors

        /// <summary>
        /// Getters trim surrounding whitespace but setters store values unchanged, so " Main St "
        /// shown in the box is saved by Apply as "Main St".
        /// </summary>
        private string GetFirstLine()
        {
            return FirstLineBox.Text.Trim();
        }

        private void SetFirstLine(string value)
        {
            FirstLineBox.Text = value;
        }

        private string GetSecondLine()
        {
            return SecondLineBox.Text.Trim();
        }

        private void SetSecondLine(string value)
        {
            SecondLineBox.Text = value;
        }

        private string GetExtraLine()
        {
            return ExtraLineBox.Text.Trim();
        }

        private void SetExtraLine(string value)
        {
            ExtraLineBox.Text = value;
        }

        private string GetCity()
        {
            return CityBox.Text.Trim();
        }

        private void SetCity(string value)
        {
            CityBox.Text = value;
        }

        private string GetRegion()
        {
            return RegionBox.Text.Trim();
        }

        private void SetRegion(string value)
        {
            RegionBox.Text = value;
        }

        private Country GetCountry()
        {
            return CountryBox.bqf();
        }

        private void SetCountry(Country value)
        {
            CountryBox.bqg(value);
        }

        private State GetState()
        {
            return StateBox.bqf();
        }

        private void SetState(State value)
        {
            StateBox.bqg(value);
        }

        private string GetPostalCode()
        {
            return PostalCodeBox.Text.Trim();
        }

        private void SetPostalCode(string value)
        {
            PostalCodeBox.Text = value;
        }

        private string GetPhone()
        {
            return PhoneBox.Text.Trim();
        }

        private void SetPhone(string value)
        {
            PhoneBox.Text = value;
        }

        #endregion
    }
}
