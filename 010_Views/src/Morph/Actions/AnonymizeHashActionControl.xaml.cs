/*
 * Edits an anonymize-hash action through WPF controls. ShowPropertiesOverride copies the action's
 * values into the controls. GetPropertyChangesOverride compares the controls with the action and
 * records each difference. Apply writes the control values back to the action. All three methods
 * reach the controls through the private wrapper properties at the end of the class. The salt is
 * shown and kept only while UseSalt is checked, and SetAvailabilityOfControls updates its
 * visibility on load and whenever the checkbox changes.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;
using Application = System.Windows.Application;

namespace Morph.Actions
{
    /// <summary>
    /// Action control for rule AnonymizeHash
    /// </summary>
    internal partial class AnonymizeHashActionControl : ActionEditorBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new action control for AnonymizeHash.
        /// </summary>
        public AnonymizeHashActionControl() => InitializeComponent();

        #endregion

        /// <summary>
        /// The action being edited and shown.
        /// </summary>
        public AnonymizeHashAction CastedAction => (AnonymizeHashAction)Action;

        #region Override of ActionEditorBase

        /// <summary>
        /// Shows the data in the dialog.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            NewColumnName = CastedAction.NewColumnName;
            ctlPosition.Initialize(CastedAction.Position, CastedAction.FirstInput);
            UseSalt = CastedAction.UseSalt;
            // When salt is off, the password box is cleared so no stored salt is displayed.
            Salt = UseSalt ? CastedAction.Salt : string.Empty;
            AnonymizeEmptyValues = CastedAction.AnonymizeEmptyValues;
            // Without a calculated first input there are no dataset field names to offer, so the
            // column list starts in limited mode with a null source and only the saved names, and
            // the prevalidation label is shown.
            if (Action.IsFirstInputCalculated == false)
            {
                WpfUtil.SetVisibility(true, lblPrevalidation);
                ctlColumnNames.LimitedMode = true;
                ctlColumnNames.Initialize(null, CastedAction.ColumnNames, true);
            }
            else
            {
                WpfUtil.SetVisibility(false, lblPrevalidation);
                ctlColumnNames.LimitedMode = false;
                // With a calculated input, the dataset's field names become the choices and the
                // saved names are preselected.
                ctlColumnNames.Initialize(Action.FirstInput.Dataset.FieldNames, CastedAction.ColumnNames, true);
            }
            // This runs after UseSalt is set, so the salt controls' visibility matches the loaded
            // checkbox state.
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Set initial focus.
        /// </summary>
        public override void SetInitialFocus() => txtNewColumnName.Focus();

        /// <summary>
        /// Creates a set of changes made.
        /// </summary>
        /// <param name="propertyChanges">The current set of changes.</param>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (NewColumnName != CastedAction.NewColumnName)
            {
                propertyChanges.AddItem(propNewColumnName, CastedAction.NewColumnName, NewColumnName);
            }
            ctlPosition.GetPropertyChanges(propertyChanges);
            if (UseSalt != CastedAction.UseSalt)
            {
                propertyChanges.AddItem(propUseSalt, CastedAction.UseSalt, UseSalt);
            }
            // A salt edit counts only while salt is enabled, which matches Apply storing an empty
            // salt otherwise.
            if (UseSalt && Salt != CastedAction.Salt)
            {
                propertyChanges.AddItem(propSalt, CastedAction.Salt, Salt);
            }
            if (AnonymizeEmptyValues != CastedAction.AnonymizeEmptyValues)
            {
                propertyChanges.AddItem(propAnonymizeEmptyValues, CastedAction.AnonymizeEmptyValues, AnonymizeEmptyValues);
            }
            // Column names are compared only once the list has items, and the comparison goes
            // through AreSetsEqual rather than an ordered check.
            if (ctlColumnNames.AreItemsInitialized && !CollectionUtil.AreSetsEqual(CastedAction.ColumnNames, ColumnNames))
            {
                propertyChanges.AddItem(propColumnNames, CastedAction.ColumnNames, ColumnNames);
            }
        }

        /// <summary>
        /// Writes the properties to the Action.
        /// </summary>
        public override void Apply()
        {
            CastedAction.NewColumnName = NewColumnName;
            ctlPosition.Apply();
            CastedAction.UseSalt = UseSalt;
            // When salt is off, the stored salt is reset to an empty string.
            CastedAction.Salt = UseSalt ? Salt : string.Empty;
            CastedAction.AnonymizeEmptyValues = AnonymizeEmptyValues;
            // ColumnNames builds a fresh collection from the current selection on each read.
            CastedAction.ColumnNames = ColumnNames;
        }

        /// <summary>
        /// Configure the availability of controls based on values.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(UseSalt, pwdSalt, tbSaltInfo);
            // The host container is resized because showing or hiding the salt controls changes
            // the editor's height.
            Container.Resize();
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Reapplies the salt controls' visibility whenever the checkbox state changes.
        /// </summary>
        private void chkUseSalt_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        #endregion
        #region Private

        /// <summary>
        /// These resolved strings are looked up once, when the type is initialised, and serve as
        /// the property keys for change entries.
        /// </summary>
        private static readonly string propNewColumnName = ResourceStrings.ResolveString(548610859);
        private static readonly string propUseSalt = ResourceStrings.ResolveString(548610775);
        private static readonly string propSalt = ResourceStrings.ResolveString(548610761);
        private static readonly string propAnonymizeEmptyValues = ResourceStrings.ResolveString(548610814);
        private static readonly string propColumnNames = ResourceStrings.ResolveString(548610787);

        private string NewColumnName { get => txtNewColumnName.Text; set => txtNewColumnName.Text = value; }

        /// <summary>
        /// Reading this requires IsChecked to hold a value, because a null checkbox state makes
        /// Value throw.
        /// </summary>
        private bool UseSalt { get => chkUseSalt.IsChecked.Value; set => chkUseSalt.IsChecked = value; }
        private string Salt { get => pwdSalt.Password; set => pwdSalt.Password = value; }

        private bool AnonymizeEmptyValues { get => chkAnonymizeEmptyValues.IsChecked.Value; set => chkAnonymizeEmptyValues.IsChecked = value; }

        /// <summary>
        /// A new StringCollection is built on every read, so callers never share the control's
        /// selection list.
        /// </summary>
        private StringCollection ColumnNames => new StringCollection(ctlColumnNames.SelectedItems);
    
        #endregion
    }
}
