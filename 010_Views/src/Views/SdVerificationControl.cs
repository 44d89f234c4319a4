/*
 * Shows one enum-typed verification condition as a WPF row with a checkbox, text labels, a combo
 * box of options and an edit button, and converts between enum values and ints for binding. The
 * constructor builds the visual tree once. LoadState fills the controls from the condition
 * returned by GetCondition, LogChanges records what differs, and SaveState writes values back. The
 * combo box's selected index is the enum value itself. The checkbox decides whether anything
 * beyond the used flag is logged or saved, unless the condition is always used.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Controls;
// ReSharper disable PossiblyMistakenUseOfParamsMethod

namespace Views
{
    public sealed class IntToEnumConverter : IValueConverter
    {
        /// <summary>
        /// An unboxing cast, so it works for a boxed int or an int-backed enum; any other boxed
        /// type throws InvalidCastException.
        /// </summary>
        public object ConvertToInt(object value) => (int)value;

        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture) => ConvertToInt(value);

        /// <summary>
        /// Turns the number back into a member of targetType, for example 2 becomes the member
        /// whose value is 2.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture) => Enum.ToObject(targetType, value);
    }
    /// <summary>
    ///  Usercontrol for easy displaying VerificationCondition<T>
    /// </summary>
    internal class VerificationConditionEditor4<T> : ActionEditorBase2 where T : struct
    {
        private readonly CheckBox usedCheckBox;
        private readonly Border bottomBorder;
        private readonly Grid layoutGrid;
        private readonly WrapPanel contentPanel;
        private readonly GroupedComboBox optionsComboBox;
        private readonly ImageButton editButton;
        private readonly ConditionTextBox displayTextBox;
        private readonly ConditionTextBox displayText2Box;
        public VerificationConditionEditor4()
        {
            // The border is the whole content of the control, and its bottom-only thickness draws
            // a line under the row.
            Content = bottomBorder = ControlFactory.CreateBorder(null, ResourceStrings.ResolveString(548603395), ResourceStrings.ResolveString(548603512), new Thickness(0, 0, 0, 1), null, null, null);
            bottomBorder.Child = layoutGrid = new Grid();
            // The checkbox and the edit button size to fit, and the content panel takes the
            // remaining width.
            layoutGrid.AddGridColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            // The same handler serves both check and uncheck, so any toggle refreshes which
            // controls are enabled.
            usedCheckBox = ControlFactory.CreateCheckBox(string.Empty, false, new Thickness(0, 5, 0, 5), null, HorizontalAlignment.Left, VerticalAlignment.Center, OnCheckedChanged, OnCheckedChanged);
            usedCheckBox.AddToGrid(layoutGrid); //control increase size with invisible checkbox 

            contentPanel = new WrapPanel();
            contentPanel.AddToGrid(layoutGrid, 1, 0);

            displayTextBox = new ConditionTextBox { Margin = new Thickness(5, 5, 0, 5), HorizontalAlignment = HorizontalAlignment.Left, Height = 24 };
            // Clicking the text acts like a checkbox label, but only for optional conditions,
            // where the checkbox is visible.
            displayTextBox.MouseLeftButtonUp += (sender, e) =>
            {
                if (!GetCondition().IsUsedAlways)
                    usedCheckBox.IsChecked = !usedCheckBox.IsChecked;
            };
            contentPanel.Children.Add(displayTextBox);
            optionsComboBox = ControlFactory.CreateItemComboBox(null, 150, new Thickness(5, 5, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Center, null);
            contentPanel.Children.Add(optionsComboBox);
            displayText2Box = new ConditionTextBox { Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Left, Height = 24 };
            contentPanel.Children.Add(displayText2Box);
            //binding doesnt work for button.image.source
            editButton = ControlFactory.CreateImageButton(ResourceLoader.GetImage(ResourceStrings.ResolveString(548659621)), ResourceStrings.ResolveString(548659654), 24, 24, 16, 16, new Thickness(0, 5, 0, 5), new Thickness(0), null, true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, (sender, e) => EditVerdict());
            editButton.AddToGrid(layoutGrid, 2, 0);
        }

        /// <summary>
        /// The cast through object throws InvalidCastException if the editor holds a condition of
        /// another type.
        /// </summary>
        public new VerificationConditionEnum<T> GetCondition() => (VerificationConditionEnum<T>)(object)base.GetCondition();

        protected override void LoadState()
        {
            base.LoadState();
            // Always-used conditions hide and disable the checkbox, because the user cannot switch
            // them off.
            WpfUtil.SetVisibility(!GetCondition().IsUsedAlways, usedCheckBox);
            WpfUtil.EnableControls(!GetCondition().IsUsedAlways, usedCheckBox);

            //imnpossible to bind xaml Content = {Binding} instead of DataContext, ok then not use native binding system, just fill this in code straight
            displayTextBox.Text = GetCondition().DisplayText;
            // Either list works by position: the item at index n stands for the enum value n.
            optionsComboBox.ItemsSource = CollectionUtil.IsListNullOrEmpty(GetCondition().CustomOptions)
                                   ? EnumUtil.GetEnumDescriptions<T>().ToArray()
                                   : GetCondition().CustomOptions;
            displayText2Box.Text = GetCondition().DisplayText2;
            // The second label is hidden when it has no text.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(displayText2Box.Text), displayText2Box);
            // Always-used conditions are shown as checked, so GetIsChecked returns true for them
            // and their options are enabled.
            SetIsChecked(GetCondition().IsUsedAlways || GetCondition().IsUsed);
            // This must come after ItemsSource is filled, because the value is stored as a
            // position in that list.
            Value = GetCondition().Value;
            UpdateEnabledState();
        }
        public override void LogChanges(NamedItemCollection changes)
        {
            // The used flag is logged only for optional conditions, as old value then new value.
            if (!GetCondition().IsUsedAlways && GetIsChecked() != GetCondition().IsUsed)
            {
                changes.AddItem(GetCondition(), ResourceStrings.ResolveString(548660214), GetCondition().IsUsed, GetIsChecked());
            }
            // When the box is unchecked, edits in the combo box and the base state go unlogged,
            // matching SaveState.
            if (GetIsChecked())
            {
                if (!Value.Equals(GetCondition().Value))
                    changes.AddItem(GetCondition(), ResourceStrings.ResolveString(548617303), GetCondition().Value, Value);
                base.LogChanges(changes);
            }
        }
        public override void SaveState()
        {
            // IsUsed is written first, so the next test sees the new choice.
            if (!GetCondition().IsUsedAlways)
                GetCondition().IsUsed = GetIsChecked();
            // An unchecked optional condition keeps its previous Value and base state.
            if (GetCondition().IsUsedAlways || GetCondition().IsUsed)
            {
                GetCondition().Value = Value;
                base.SaveState();
            }
        }

        private void UpdateEnabledState() => WpfUtil.EnableControls(GetCondition().IsUsedAlways || GetIsChecked(), editButton, optionsComboBox);

        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateEnabledState();
        }

        /// <summary>
        /// An indeterminate (null) IsChecked counts as unchecked.
        /// </summary>
        public bool GetIsChecked() => usedCheckBox?.IsChecked ?? false;

        public void SetIsChecked(bool value)
        {
            if (usedCheckBox != null)
                usedCheckBox.IsChecked = value;
        }
        public T Value
        {
            // No selection gives index -1, which becomes the enum value -1. Casting to a T that is
            // not int-backed throws InvalidCastException.
            get => (T)(object)optionsComboBox.SelectedIndex;
            // Takes the member's number as the index, so a member with value 2 selects the third
            // item.
            set => optionsComboBox.SelectedIndex = System.Convert.ToInt32(value);
        }
        public bool ShowBorder { get => ActionEditorBase2.HasBottomBorder(bottomBorder); set => ActionEditorBase2.SetBottomBorder(bottomBorder, value); }
    }
}
