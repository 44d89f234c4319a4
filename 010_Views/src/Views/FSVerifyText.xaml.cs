/*
 * Edits a text-values verification. Initialize loads each of its conditions into a matching editor
 * and its two allow flags into toggles. ApplyPropertyChanges has every editor record its pending
 * change into the shared collection. It also adds an entry, old value before new, for each toggle
 * whose state differs from the verification. Reset writes the edited state into the verification:
 * each editor's ApplyChanges runs, then both flags are assigned from the toggles. The same twelve
 * editors appear in the same order in all three methods.
 */
using CSContracts = Morph.CSContracts;

namespace Views
{
    internal sealed partial class FSVerifyText : VerifyActionPanelBase
    {
        #region Constructor

        public FSVerifyText(CSContracts.Actions.Verify.VerificationBase verification) : base(verification)
        {
            InitializeComponent();
        }

        #endregion

        #region Setters / Getters

        /// <summary>
        /// Re-casts the base class's verification on each access. The panel only works with a
        /// TextValuesVerification; any other VerificationBase makes this cast throw
        /// InvalidCastException.
        /// </summary>
        CSContracts.Actions.Verify.TextValuesVerification TextValuesVerification
        {
            get
            {
                var d = (CSContracts.Actions.Verify.TextValuesVerification)GetVerification();
                return d;
            }
        }

        public bool GetAllowEmptyValues()
        {
            // IsChecked.Value requires the toggle to be true or false. A null state would throw
            // InvalidOperationException.
            bool r = (AllowEmptyValuesToggle.IsChecked.Value);
            return r;
        }

        public void _SetAllowEmptyValues(bool value)
        {
            AllowEmptyValuesToggle.IsChecked = value;
        }

        public bool GetAllowErrorValues()
        {
            // Same rule as GetAllowEmptyValues: a null toggle state throws.
            bool r = (AllowErrorValuesToggle.IsChecked.Value);
            return r;
        }

        public void _SetAllowErrorValues(bool value)
        {
            AllowErrorValuesToggle.IsChecked = value;
        }

        #endregion

        #region Functions

        public override void Initialize()
        {
            // Each condition editor receives the matching condition object of the verification,
            // one editor per property.
            OnlyTextValues.SetCondition(TextValuesVerification.OnlyTextValues);
            NoTrailingWhitespace.SetCondition(TextValuesVerification.NoTrailingWhitespace);
            NoLeadingWhitespace.SetCondition(TextValuesVerification.NoLeadingWhitespace);
            IsNotWhitespace.SetCondition(TextValuesVerification.IsNotWhitespace);
            NoLineBreaks.SetCondition(TextValuesVerification.NoLineBreaks);
            NoHiddenCharacters.SetCondition(TextValuesVerification.NoHiddenCharacters);
            IsNotInCase.SetCondition(TextValuesVerification.IsNotInCase);
            TextLengthLess.SetCondition(TextValuesVerification.TextLengthLess);
            TextLengthGreater.SetCondition(TextValuesVerification.TextLengthGreater);
            Characters.SetCondition(TextValuesVerification.Characters);
            WordsMin.SetCondition(TextValuesVerification.WordsMin);
            WordsMax.SetCondition(TextValuesVerification.WordsMax);
            // The flags go through the underscore setters, which only set the toggles and record
            // nothing.
            _SetAllowEmptyValues(TextValuesVerification.AllowEmptyValues);
            _SetAllowErrorValues(TextValuesVerification.AllowErrorValues);
        }

        public override void ApplyPropertyChanges(NamedItemCollection changes)
        {
            OnlyTextValues.RecordChanges(changes);
            NoTrailingWhitespace.RecordChanges(changes);
            NoLeadingWhitespace.RecordChanges(changes);
            IsNotWhitespace.RecordChanges(changes);
            NoLineBreaks.RecordChanges(changes);
            NoHiddenCharacters.RecordChanges(changes);
            IsNotInCase.RecordChanges(changes);
            // The length and word-count editors record their changes the same way as the other
            // editors; the character editor uses its own CollectChanges.
            TextLengthLess.RecordChanges(changes);
            TextLengthGreater.RecordChanges(changes);
            Characters.CollectChanges(changes);
            WordsMin.RecordChanges(changes);
            WordsMax.RecordChanges(changes);
            // An entry is added only on a difference. For example, a verification with
            // AllowEmptyValues false and the toggle checked yields one entry from false to true;
            // an unchanged toggle adds nothing.
            if (GetAllowEmptyValues() != TextValuesVerification.AllowEmptyValues)
                changes.AddItem(TextValuesVerification, nameof(TextValuesVerification.AllowEmptyValues), TextValuesVerification.AllowEmptyValues, GetAllowEmptyValues());
            if (GetAllowErrorValues() != TextValuesVerification.AllowErrorValues)
                changes.AddItem(TextValuesVerification, nameof(TextValuesVerification.AllowErrorValues), TextValuesVerification.AllowErrorValues, GetAllowErrorValues());
        }

        public override void Reset()
        {
            // Editors are applied in the same order in which ApplyPropertyChanges recorded them.
            OnlyTextValues.ApplyChanges();
            NoTrailingWhitespace.ApplyChanges();
            NoLeadingWhitespace.ApplyChanges();
            IsNotWhitespace.ApplyChanges();
            NoLineBreaks.ApplyChanges();
            NoHiddenCharacters.ApplyChanges();
            IsNotInCase.ApplyChanges();
            TextLengthLess.ApplyChanges();
            TextLengthGreater.ApplyChanges();
            Characters.ApplyChanges();
            WordsMin.ApplyChanges();
            WordsMax.ApplyChanges();
            // The flags are assigned without comparison, so both are written even when unchanged.
            TextValuesVerification.AllowEmptyValues = GetAllowEmptyValues();
            TextValuesVerification.AllowErrorValues = GetAllowErrorValues();
        }

        #endregion
    }
}
