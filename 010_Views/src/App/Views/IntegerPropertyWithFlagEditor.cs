/*
 * Edits an integer property that carries a flag, shown as an on/off pair of radio buttons next to
 * a numeric input. LoadPropertyDefinition fills in the name, bounds, default value, flag label and
 * default flag from the property definition. LoadPropertyValue then applies the stored flag and
 * number. While the flag is on, the numeric input is disabled, skipped by IsValid and not written
 * by StoreValue. Both radio check handlers and LoadPropertyValue go through UpdateControls, which
 * keeps the input's enabled state in step with the flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.AdvancedDataTypes;

namespace App.Views
{
    /* Represents the editor for Integer Property */
    internal sealed partial class IntegerPropertyWithFlagEditor : PropertyPageBase
    {
        /// <summary>
        /// Initialization
        /// </summary>
        public IntegerPropertyWithFlagEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get Integer Property Data.
        /// </summary>
        private IntegerPropertyWithFlag GetProperty()
        {
            return (IntegerPropertyWithFlag)emq();
        }

        /// <summary>
        /// Get Integer Property Value
        /// </summary>
        private IntegerPropertyWithFlagValue GetPropertyValue()
        {
            return (IntegerPropertyWithFlagValue)ems();
        }

        /// <summary>
        /// Load Definition
        /// </summary>
        public override void LoadPropertyDefinition()
        {
            nameText.Text = (GetProperty()).Name;
            // MinValue and MaxValue from the definition bound valueInput. DefaultValue fills it,
            // and LoadPropertyValue later replaces that value only when the stored flag is off.
            valueInput.dje_zG9ZERJLW_ejd = (GetProperty()).MinValue;
            valueInput.dje_zDKVD4E7J_ejd = (GetProperty()).MaxValue;
            valueInput.Value = (GetProperty()).DefaultValue;
            onRadio.Content = (GetProperty()).FlagLabel;
            if ((GetProperty().IsFlagCheckedByDefault))
            {
                onRadio.IsChecked = true;
            }
            else
            {
                offRadio.IsChecked = true;
            }
        }

        /// <summary>
        /// Load Value
        /// </summary>
        public override void LoadPropertyValue()
        {
            // The flag is applied first so that IsFlagChecked reflects the stored value. When the
            // flag is on, the stored number is not loaded and valueInput keeps the default set by
            // LoadPropertyDefinition.
            SetFlagChecked((GetPropertyValue()).Flag);
            if (!(IsFlagChecked()))
            {
                SetCurrentValue(GetPropertyValue().Value);
            }
            // This runs after the flag is set so that valueInput's enabled state matches the
            // loaded flag.
            UpdateControls();
        }

        /// <summary>
        /// Validate Value
        /// </summary>
        public override bool IsValid()
        {
            // A checked flag makes the page valid without asking valueInput to validate, since the
            // number is then ignored.
            return IsFlagChecked() || valueInput.qrv(GetProperty().Name, null);
        }

        /// <summary>
        /// Save Value
        /// </summary>
        public override void StoreValue()
        {
            (GetPropertyValue()).Flag = IsFlagChecked();
            // The number is written only when the flag is off, so a previously stored Value stays
            // unchanged while the flag is on.
            if (!GetPropertyValue().Flag)
            {
                (GetPropertyValue()).Value = GetCurrentValue().Value;
            }
        }

        private void UpdateControls()
        {
            // valueInput is enabled only when the flag is off.
            Morph.CSContracts.Util.WpfUtil.EnableControls(
                !IsFlagChecked(), valueInput);
        }

        /// <summary>
        /// Handle Event
        /// </summary>
        private void FlagOnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Handle Event
        /// </summary>
        private void FlagOffChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Get Current Value.
        /// </summary>
        private int? GetCurrentValue()
        {
            return valueInput.qrw();
        }

        /// <summary>
        /// Set Current Value.
        /// </summary>
        private void SetCurrentValue(int? @value)
        {
            valueInput.Value = @value;
        }

        /// <summary>
        /// Get Current Flag.
        /// </summary>
        private bool IsFlagChecked()
        {
            // The flag state is read from onRadio alone.
            return (onRadio.IsChecked.Value);
        }

        /// <summary>
        /// Set Current Flag.
        /// </summary>
        private void SetFlagChecked(bool @value)
        {
            if (@value)
            {
                onRadio.IsChecked = true;
            }
            else
            {
                offRadio.IsChecked = true;
            }
        }
    }
}
