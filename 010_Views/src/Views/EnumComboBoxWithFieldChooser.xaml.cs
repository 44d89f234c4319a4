/*
 * Edits a TextSeparator object through a combo box of separator types and an edit button that
 * opens a hex-string dialog for a custom separator. The combo is rebuilt from the allowed type
 * list and the bound separator when either is set, but only once the separator is non-null. User
 * selections and dialog edits are written straight into the bound TextSeparator instance and then
 * announced through SeparatorChanged. Callers check the custom case with TryValidate, which
 * reports in the UI, or with Validate, which throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class TextSeparatorEditor
    {
        /// <summary>
        /// Replacing the bound separator rebuilds the combo through the callback; WPF skips the
        /// callback when the same instance is assigned again, so edits made inside that instance
        /// don't trigger a rebuild.
        /// </summary>
        public static readonly DependencyProperty TextSeparatorProperty = DependencyProperty.Register(
            "TextSeparator", typeof (TextSeparator), typeof (TextSeparatorEditor),
            new UIPropertyMetadata(null, OnPathPropertyChanged));

        static void OnPathPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((TextSeparatorEditor) o).RebuildItems();
        }

        public double ComboWidth
        {
            get { return separatorComboBox.Width; }
            set { separatorComboBox.Width = value; }
        }

        TextSeparatorType[] _types = new TextSeparatorType[0];

        public TextSeparatorType[] GetSeparatorTypes()
        {
            return _types;
        }

        /// <summary>
        /// Can be called before or after TextSeparator is set: a rebuild without a separator
        /// returns early, and the later of the two calls fills the combo.
        /// </summary>
        public void SetSeparatorTypes(TextSeparatorType[] types)
        {
            _types = types;
            RebuildItems();
        }

        public TextSeparator TextSeparator
        {
            get { return (TextSeparator) GetValue(TextSeparatorProperty); }
            set { SetValue(TextSeparatorProperty, value); }
        }

        public event EventHandler SeparatorChanged;

        public TextSeparatorEditor()
        {
            InitializeComponent();
        }

        public void RebuildItems()
        {
            if (TextSeparator == null) return;

            // The initialization below sets the selected index, which must not be reported
            // as a change, so we unsubscribe from the events.
            this.separatorComboBox.SelectionChanged -= HandleSelectionChanged;

            separatorComboBox.Initialize(TextSeparator.SeparatorType, GetSeparatorTypes());

            // Items are matched by their description text; the divider goes above the CustomText
            // entry, or above CustomBinaryText when CustomText isn't offered, and none is added if
            // neither is in the list.
            int idx = separatorComboBox.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.CustomText));
            if (idx == -1)
            {
                idx = separatorComboBox.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.CustomBinaryText));
            }

            if(idx != -1)
            {
                separatorComboBox.InsertSeparator(idx);
            }            

            // ...but do add them again when we're done.
            this.separatorComboBox.SelectionChanged += HandleSelectionChanged;


            CustomTextUpdated();
        }

        public bool TryValidate(Action action)
        {
            // Only CustomText needs a separator, so an empty CustomBinaryText passes; the caller's
            // action runs before focus moves to the edit button and the error is shown.
            if (SelectedType == TextSeparatorType.CustomText && string.IsNullOrEmpty(TextSeparator.CustomSeparator))
            {
                if (action != null) action();
                editButton.Focus();
                MessageDialogs.ShowError("You must choose a custom character separator.", this);
                return false;
            }
            return true;
        }

        public void Validate()
        {
            if (SelectedType == TextSeparatorType.CustomText && string.IsNullOrEmpty(TextSeparator.CustomSeparator))
            {
                throw new Exception("You must choose a custom character separator.");
            }
        }

        public void FocusComboBox()
        {
            separatorComboBox.Focus();
        }

        void CustomTextUpdated()
        {
            // The edit button shows only for CustomText, not for CustomBinaryText.
            WpfUtil.SetVisibility(TextSeparator.SeparatorType == TextSeparatorType.CustomText, editButton);
        }

        void OnOpenCustomCharacterSeparatorDialog(object sender, RoutedEventArgs e)
        {
            var customText = TextSeparator.CustomSeparator;

            // The dialog edits a local copy through ref; a cancelled dialog leaves the separator
            // unchanged and raises no event.
            if (CharSequenceDialog.EditHexString(ref customText, Window.GetWindow(this)))
            {
                TextSeparator.CustomSeparator = customText;
                RaiseSeparatorChanged(EventArgs.Empty);
            }
        }

        void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the choice into the bound object itself rather than assigning a new
            // TextSeparator, so the property callback doesn't run and the combo isn't rebuilt.
            TextSeparator.SeparatorType = SelectedType;
            CustomTextUpdated();
            RaiseSeparatorChanged(EventArgs.Empty);
        }

        TextSeparatorType SelectedType { get { return separatorComboBox.SelectedEnumValue<TextSeparatorType>(); } }

        protected void RaiseSeparatorChanged(EventArgs e)
        {
            SeparatorChanged?.Invoke(this, e);
        }
    }
}
