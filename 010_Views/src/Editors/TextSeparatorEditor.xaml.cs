/*
 * Edits a TextSeparator object held in a dependency property, using a combo box of allowed
 * separator types and a button that opens a hex-string dialog for a custom separator. Assigning
 * the TextSeparator or the list of allowed types rebuilds the combo box. User choices are written
 * straight into the existing TextSeparator object, and each one raises ValueChanged. Validate and
 * ThrowIfInvalid apply the same rule: the Custom type needs a non-empty custom separator. Validate
 * reports a failure in the UI, while ThrowIfInvalid throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for TextSeparatorEditor.xaml
    /// </summary>
    internal sealed partial class TextSeparatorEditor : UserControl
    {
        public TextSeparatorEditor()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TextSeparatorProperty =
            DependencyProperty.Register(
                nameof(TextSeparator),
                typeof(TextSeparator),
                typeof(TextSeparatorEditor),
                new UIPropertyMetadata(
                    new PropertyChangedCallback(RefreshControl)));

        public void RefreshSeparators()
        {
            // With no TextSeparator, nothing is built. SetSeparatorTypes called earlier only
            // stores the types until the property is assigned.
            if (TextSeparator == null)
                return;

            // Set up the items available in the combobox
            _textEditorFolder.SelectionChanged -= OnTextEditorFolderSelectionChanged;
            _textEditorFolder.Initialize(TextSeparator.SeparatorType, GetSeparatorTypes());
            // Items are matched by enum description. A visual separator goes at the Custom entry's
            // index, or at LineBreak's if Custom is not offered. When neither is offered, no
            // separator is added.
            int idxCustom = _textEditorFolder.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.Custom));
            if (idxCustom == -1)
                idxCustom = _textEditorFolder.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.LineBreak));
            if (idxCustom != -1)
                _textEditorFolder.InsertSeparator(idxCustom);
            _textEditorFolder.SelectionChanged += OnTextEditorFolderSelectionChanged;
            ShowVisibilityForCustomSeparatorButton();
        }

        public bool Validate(Action statusBarMessageSeenByUser)
        {
            // Reads the combo selection, not TextSeparator.SeparatorType, and requires
            // TextSeparator to be set.
            if (GetCurrentTextSeparatorTypeOption() == TextSeparatorType.Custom && string.IsNullOrEmpty(TextSeparator.CustomSeparator))
            {
                statusBarMessageSeenByUser?.Invoke();
                // Focus moves to the button, because the custom value is entered only through its
                // dialog.
                _customSeparatorButton.Focus();
                MessageDialogs.ShowError("The custom separator cannot be empty. Click the button with the \"...\" text to enter a custom separator.", this);
                return false;
            }
            return true;
        }

        public void ThrowIfInvalid()
        {
            // Same condition as Validate, raised as an exception without any UI.
            if (GetCurrentTextSeparatorTypeOption() == TextSeparatorType.Custom && string.IsNullOrEmpty(TextSeparator.CustomSeparator))
                throw new Exception("The custom separator cannot be empty. Click the button with the \"...\" text to enter a custom separator.");
        }

        public void FocusSeparator()
        {
            _textEditorFolder.Focus();
        }

        private void ShowVisibilityForCustomSeparatorButton()
        {
            // The custom button is visible only while the Custom type is selected.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(TextSeparator.SeparatorType == TextSeparatorType.Custom, _customSeparatorButton);
        }

        private void OnCustomSeparatorOnClick(object sender, RoutedEventArgs e)
        {
            string customSeparator = TextSeparator.CustomSeparator;
            // The dialog edits a local copy. The separator is written back and reported only when
            // the dialog returns true.
            if (Views.CharSequenceDialog.EditHexString(ref customSeparator, Window.GetWindow(this)))
            {
                TextSeparator.CustomSeparator = customSeparator;
                RaiseValueChanged(EventArgs.Empty);
            }
        }

        private void OnTextEditorFolderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes the shared TextSeparator object in place instead of assigning a new one, so
            // the property-changed callback does not fire.
            TextSeparator.SeparatorType = GetCurrentTextSeparatorTypeOption();
            ShowVisibilityForCustomSeparatorButton();
            RaiseValueChanged(EventArgs.Empty);
        }

        private TextSeparatorType GetCurrentTextSeparatorTypeOption()
        {
            return _textEditorFolder.SelectedEnumValue<TextSeparatorType>();
        }

        public double ComboWidth
        {
            get
            {
                return _textEditorFolder.Width;
            }
            set
            {
                _textEditorFolder.Width = value;
            }
        }

        public TextSeparatorType[] GetSeparatorTypes()
        {
            return _separatorTypes;
        }

        public void SetSeparatorTypes(TextSeparatorType[] value)
        {
            _separatorTypes = value;
            RefreshSeparators();
        }

        public TextSeparator TextSeparator
        {
            get
            {
                return (TextSeparator)GetValue(TextSeparatorProperty);
            }
            set
            {
                SetValue(TextSeparatorProperty, value);
            }
        }

        /// <summary>
        /// Called for every new TextSeparator value, so the combo box always reflects the assigned
        /// object.
        /// </summary>
        private static void RefreshControl(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextSeparatorEditor)d).RefreshSeparators();
        }

        public event EventHandler ValueChanged;
        protected void RaiseValueChanged(EventArgs e) => ValueChanged?.Invoke(this, e);

        /// <summary>
        /// Starts empty, so the combo box has no types until SetSeparatorTypes is called.
        /// </summary>
        private TextSeparatorType[] _separatorTypes = new TextSeparatorType[0];
    }
}
