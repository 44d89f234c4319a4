/*
 * Edits a numbers verification held by the base class. PopulateEditors copies its settings into
 * the sub-editors and the two allow toggles. RecordChanges lists what differs into a change
 * collection without modifying the verification. ApplySettings writes the UI values back into it.
 * RecordChanges compares the toggles against the verification's current values, so it must run
 * before ApplySettings; afterwards the values match and the allow settings record nothing.
 */
#region Using

using Morph.CSContracts.Actions.Verify;

#endregion

namespace Views
{
    /// <summary>
    ///     Description for NumbersVerificationEditor.
    /// </summary>
    internal sealed partial class NumbersVerificationEditor
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Creates a new instance of NumbersVerificationEditor.
        /// </summary>
        public NumbersVerificationEditor(VerificationBase verification)
            : base(verification)
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Casts on every call, so passing any other VerificationBase subtype to the constructor
        /// makes these methods throw InvalidCastException.
        /// </summary>
        private NumbersVerification Verification() => (NumbersVerification) this.GetVerification();
        public override void PopulateEditors()
        {
            this.OnlyNumbersEditor.ToReference(Verification().OnlyNumbers);
            this.IsNotNumberEditor.ToReference(Verification().IsNotNumber);
            this.NumberTypeEditor.ToReference(Verification().NumberType);
            this.IsGreaterEditor.ToReference(Verification().IsGreater);
            this.IsLessEditor.ToReference(Verification().IsLess);
            this.SetAllowEmptyValues(Verification().AllowEmptyValues);
            this.SetAllowErrorValues(Verification().AllowErrorValues);
        }
        public override void RecordChanges(NamedItemCollection changes)
        {
            this.OnlyNumbersEditor.RecordChanges(changes);
            this.IsNotNumberEditor.RecordChanges(changes);
            this.NumberTypeEditor.FromReference(changes);
            this.IsGreaterEditor.FromReference(changes);
            this.IsLessEditor.FromReference(changes);
            if (GetAllowEmptyValues() != Verification().AllowEmptyValues)
            {
                // Each entry holds the verification, a resource-string name, the old value and the
                // new value, in that order.
                changes.AddItem(Verification(), ResourceStrings.ResolveString(548629599), Verification().AllowEmptyValues, GetAllowEmptyValues());
            }
            if (GetAllowErrorValues() != Verification().AllowErrorValues)
            {
                changes.AddItem(Verification(), ResourceStrings.ResolveString(548662709), Verification().AllowErrorValues, GetAllowErrorValues());
            }
        }
        public override void ApplySettings()
        {
            this.OnlyNumbersEditor.ApplyChanges();
            this.IsNotNumberEditor.ApplyChanges();
            this.NumberTypeEditor.FromUI();
            this.IsGreaterEditor.FromUI();
            this.IsLessEditor.FromUI();
            // Writes straight into the verification, so the change-recording comparison against it
            // no longer sees a difference.
            Verification().AllowEmptyValues = this.GetAllowEmptyValues();
            Verification().AllowErrorValues = this.GetAllowErrorValues();
        }
        #endregion

        public bool GetAllowEmptyValues()
        {
            // Value throws when IsChecked is null; the setter here only ever assigns true or
            // false.
            return this.AllowEmptyValuesToggle.IsChecked.Value;
        }

        public void SetAllowEmptyValues(bool value)
        {
            this.AllowEmptyValuesToggle.IsChecked = value;
        }

        public bool GetAllowErrorValues()
        {
            return this.AllowErrorValuesToggle.IsChecked.Value;
        }

        public void SetAllowErrorValues(bool value)
        {
            this.AllowErrorValuesToggle.IsChecked = value;
        }
    }

}
