/*
 * Shows and gathers edits for a general verification made of seven sub-checks: no duplicates,
 * non-empty values, no empty values, no errors, a regular-expression match, values from a column
 * and a non-empty table. Each sub-check has its own child control. Every public method fans the
 * same call out to all seven controls in the same order. The page keeps no copy of the values; it
 * casts the verification from its base class each time it needs it.
 */
namespace AnalysisPanels
{
    using Morph.CSContracts.Actions.Verify;
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for VerifyVerificationControl.xaml
    /// </summary>
    internal sealed partial class VerifyVerificationControl : VerificationPageBase
    {
        #region Constructor
        public VerifyVerificationControl(VerificationBase verification)
            : base(verification)
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Private functions
        private GeneralVerification GetGeneralVerification()
        {
            // The cast throws InvalidCastException if the verification given to the constructor is
            // not a GeneralVerification, so this page works only with that type.
            return (GeneralVerification)GetVerification();
        }
        #endregion Private functions

        #region Public functions
        /// <summary>
        /// Populate the UI controls with the properties of our active verification
        /// </summary>
        public override void LoadFromVerification()
        {
            // Each child control receives the matching part of the verification.
            NoDuplicatesControl.ShowProperties(GetGeneralVerification().NoDuplicates);
            HasNonEmptyValuesControl.ShowProperties(GetGeneralVerification().HasNonEmptyValues);
            NoEmptyValuesControl.ShowProperties(GetGeneralVerification().NoEmptyValues);
            NoErrorsControl.ShowProperties(GetGeneralVerification().NoErrors);
            MatchesRegExControl.ShowProperties(GetGeneralVerification().MatchesRegEx);
            ValuesFromColumnControl.ShowProperties(GetGeneralVerification().ValuesFromColumn);
            TableNotEmptyControl.ShowProperties(GetGeneralVerification().TableNotEmpty);
        }

        /// <summary>
        /// Report any proposed changes that would have to be made to the properties 
        /// to match the input from the UI controls
        /// </summary>
        public override void CollectPropertyChanges(PropertyChangeSet changes)
        {
            // All seven children add to the same change set; the page itself adds no entries.
            NoDuplicatesControl.CollectPropertyChanges(changes);
            HasNonEmptyValuesControl.CollectPropertyChanges(changes);
            NoEmptyValuesControl.CollectPropertyChanges(changes);
            NoErrorsControl.CollectPropertyChanges(changes);
            MatchesRegExControl.CollectPropertyChanges(changes);
            ValuesFromColumnControl.CollectPropertyChanges(changes);
            TableNotEmptyControl.CollectPropertyChanges(changes);
        }

        public override void ResetPropertyChanges()
        {
            // Only the child controls are reset; the verification object is not touched here.
            NoDuplicatesControl.ResetPropertyChanges();
            HasNonEmptyValuesControl.ResetPropertyChanges();
            NoEmptyValuesControl.ResetPropertyChanges();
            NoErrorsControl.ResetPropertyChanges();
            MatchesRegExControl.ResetPropertyChanges();
            ValuesFromColumnControl.ResetPropertyChanges();
            TableNotEmptyControl.ResetPropertyChanges();
        }
        #endregion Public functions
    }
}
