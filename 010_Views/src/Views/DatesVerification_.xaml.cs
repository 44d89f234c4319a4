/*
 * Edits one date verification in a panel. Initialize copies the model's date kind, format, six
 * option conditions and two allow flags into controls. ApplyPropertyChanges records each control
 * that differs from the model as an old and new value pair. Reset then writes the controls back
 * into the model, so the changes can only be gathered while the model still holds its old values.
 * The date format takes part only when the Standard kind is chosen. Its editor is enabled or
 * disabled whenever either kind radio becomes checked.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Actions.Verify;
using Morph.Wpf.Common.Utils;
using System.Windows;

namespace Views
{
    internal partial class DatesVerificationEditor : VerifyActionPanelBase
    {
        /// <summary>
        /// Editor panel for a DatesVerification. Values are loaded into controls, compared against
        /// the model in ApplyPropertyChanges, and written back only in Reset.
        /// </summary>
        public DatesVerificationEditor(VerificationBase verification)
            : base(verification)
        {
            InitializeComponent();
            // Called once after the XAML controls exist, so FormatEditor is never shown with its
            // list option.
            FormatEditor.HideListOption();
        }

        private DatesVerification GetDatesVerification()
        {
            // The cast relies on the base having been built from a DatesVerification. Any other
            // verification type throws here.
            return (DatesVerification)GetVerification();
        }

        public override void Initialize()
        {
            SetDateKind(GetDatesVerification().DateKind);
            // The editor gets Format.Clone() rather than the model's instance. The model's Format
            // is only assigned in Reset.
            SetFormat(GetDatesVerification().Format.Clone());
            OnlyDatesOption.SetCondition(GetDatesVerification().OnlyDates);
            LaterOption.SetCondition(GetDatesVerification().Later);
            EarlierOption.SetCondition(GetDatesVerification().Earlier);
            TimePartOption.SetCondition(GetDatesVerification().TimePart);
            PeriodLaterOption.SetCondition(GetDatesVerification().PeriodLater);
            PeriodEarlierOption.SetCondition(GetDatesVerification().PeriodEarlier);
            SetAllowEmptyValues(GetDatesVerification().AllowEmptyValues);
            SetAllowErrorValues(GetDatesVerification().AllowErrorValues);
        }

        /// <summary>
        /// Records each difference between the controls and the model as model, label, old value
        /// and new value, without changing the model. It must run before Reset, since it
        /// compares against the model's current values.
        /// </summary>
        public override void ApplyPropertyChanges(NamedItemCollection changes)
        {
            if (GetDateKind() != GetDatesVerification().DateKind)
            {
                changes.AddItem(GetDatesVerification(), ResourceStrings.ResolveString(548662660), GetDatesVerification().DateKind, GetDateKind());
            }
            // A changed format is recorded only under the Standard kind. Under Real the format is
            // ignored even if it was edited.
            if ((GetDateKind() == VerificationDateKind.Standard) && (GetFormat().Equals(GetDatesVerification().Format) == false))
            {
                changes.AddItem(GetDatesVerification(), ResourceStrings.ResolveString(548615341), GetDatesVerification().Format, GetFormat());
            }
            // The six option controls record their own changes into the same collection, after the
            // kind and format entries.
            OnlyDatesOption.LogChanges(changes);
            LaterOption.ReadIntoCondition(changes);
            EarlierOption.ReadIntoCondition(changes);
            TimePartOption.ApplyPropertyChanges(changes);
            PeriodLaterOption.CollectChanges(changes);
            PeriodEarlierOption.CollectChanges(changes);
            // Each allow flag adds an entry only when the checkbox differs from the model.
            if (GetAllowEmptyValues() != GetDatesVerification().AllowEmptyValues)
            {
                changes.AddItem(GetDatesVerification(), ResourceStrings.ResolveString(548629599), GetDatesVerification().AllowEmptyValues, GetAllowEmptyValues());
            }
            if (GetAllowErrorValues() != GetDatesVerification().AllowErrorValues)
            {
                changes.AddItem(GetDatesVerification(), ResourceStrings.ResolveString(548662709), GetDatesVerification().AllowErrorValues, GetAllowErrorValues());
            }
        }

        public override void Reset()
        {
            GetDatesVerification().DateKind = GetDateKind();
            // The Format in the model is replaced only under Standard, matching the check in
            // ApplyPropertyChanges. Under Real the model keeps its previous format.
            if (GetDateKind() == VerificationDateKind.Standard)
            {
                GetDatesVerification().Format = GetFormat();
            }
            OnlyDatesOption.SaveState();
            LaterOption.WriteFromControls();
            EarlierOption.WriteFromControls();
            TimePartOption.Reset();
            PeriodLaterOption.ApplyChanges();
            PeriodEarlierOption.ApplyChanges();
            GetDatesVerification().AllowEmptyValues = GetAllowEmptyValues();
            GetDatesVerification().AllowErrorValues = GetAllowErrorValues();
        }

        /// <summary>
        /// Real is returned only when KindZeroRadio is checked. Any other state, including
        /// KindOneRadio checked, gives Standard.
        /// </summary>
        public VerificationDateKind GetDateKind()
        {
            if ((bool)KindZeroRadio.IsChecked == false)
            {
                return VerificationDateKind.Standard;
            }

            return VerificationDateKind.Real;
        }

        /// <summary>
        /// Real checks KindZeroRadio and every other kind checks KindOneRadio. A round trip through
        /// GetDateKind therefore returns the same kind.
        /// </summary>
        public void SetDateKind(VerificationDateKind kind)
        {
            if (kind == VerificationDateKind.Real)
            {
                KindZeroRadio.IsChecked = true;
            }
            else
            {
                KindOneRadio.IsChecked = true;
            }
        }

        /// <summary>
        /// The format editor is enabled only under Standard, the only kind whose format is compared
        /// and saved.
        /// </summary>
        private void UpdateFormatEnabled()
        {
            WpfUtil.EnableControls(GetDateKind() == VerificationDateKind.Standard, FormatEditor);
        }

        public TypifiedText GetFormat()
        {
            return FormatEditor.TypifiedText;
        }

        public void SetFormat(TypifiedText format)
        {
            // The format is shown together with the action's FirstInput. When Action is not an
            // ActionBase, null is passed instead.
            FormatEditor.SetValueWithColumns(format, ((ActionBase)Action)?.FirstInput);
        }

        public bool GetAllowEmptyValues()
        {
            return (bool)AllowEmptyCheck.IsChecked;
        }

        public void SetAllowEmptyValues(bool value)
        {
            AllowEmptyCheck.IsChecked = value;
        }

        public bool GetAllowErrorValues()
        {
            return (bool)AllowErrorCheck.IsChecked;
        }

        public void SetAllowErrorValues(bool value)
        {
            AllowErrorCheck.IsChecked = value;
        }

        private void KindZeroRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Both radio handlers re-evaluate the kind, so checking either one keeps the format
            // editor's enabled state current.
            UpdateFormatEnabled();
        }

        private void KindOneRadio_Checked(object sender, RoutedEventArgs e)
        {
            UpdateFormatEnabled();
        }
    }
}
