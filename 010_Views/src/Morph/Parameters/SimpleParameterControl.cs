/*
 * Shows the value editor for a single parameter in the simple parameters view. Setting the
 * Parameter dependency property, directly or through a binding, calls SetParameter, which records
 * the current value and rebuilds the content through LoadValueControl. Known parameter types get a
 * matching editor control; any other type, or no parameter at all, gets a read-only text of the
 * display value plus a localized label. Validate, Apply, HasChanges and the write-only
 * pass-through properties act on the current editor and fall back to neutral results when there is
 * none.
 */
namespace Morph.Parameters
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Controls;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;

    internal class SimpleParameterControl : UserControl
    {
        private readonly Grid _grid;
        private TextBox? _txtAdvanced;
        private TextBlock? _tbAdvanced;
        private ParameterEditor2? _ctlParameter;
        private ParameterBase? _parameter;
        /// <summary>
        /// Parameter value recorded when the parameter was set; HasChanges compares the editor's
        /// value against it.
        /// </summary>
        private string? _savedValue = string.Empty;

        public SimpleParameterControl() : base()
        {
            _grid = new Grid();
            _grid.AddGridRows(new GridLength(1, GridUnitType.Auto), GridLength.Auto);
            Content = _grid;
        }

        /// <summary>
        /// Binds two-way by default, and ParameterChangedCallback forwards each new value to
        /// SetParameter.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(
            "Parameter", typeof(ParameterBase), typeof(SimpleParameterControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ParameterChangedCallback));

        /// <summary>
        /// Loads a specific user control used to edit the parameter's value.
        /// </summary>
        private void LoadValueControl()
        {
            // Removes the previous editor or fallback text before building the new content.
            _grid.Children.Clear();
            _ctlParameter = null;
            // Type checks run in this order, so a parameter matching several of these types gets
            // the first matching editor.
            if (_parameter is TextParameter)
            {
                _ctlParameter = new PropertyTextBox();
            }
            else if (_parameter is DateParameter)
            {
                _ctlParameter = new DateValueEditor(false);
            }
            else if (_parameter is FilePathParameter)
            {
                _ctlParameter = new TextPropertyEditor2(false);
            }
            else if (_parameter is FolderPathParameter)
            {
                _ctlParameter = new TextPropertyEditor(false);
            }
            else if (_parameter is CalculatedParameter)
            {
                _ctlParameter = new CalculatedParameterControl(true);
            }
            if (_ctlParameter != null)
            {
                // Height must be restricted to avoid wrong layouting when resizing the dialog
                _ctlParameter.Height = 24;
                _ctlParameter.SetParameter(_parameter);
                _ctlParameter.AddToGrid(_grid, 0, 0, 1, 1);
            }
            else
            {
                // Fallback for types without a simple editor: a read-only text box 24 high showing
                // the display value, plus the localized TxtAdvancedMode label.
                _txtAdvanced = ControlFactory.CreateTextBox(null, null, 24, null,
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
                _txtAdvanced.IsReadOnly = true;
                // A null parameter also reaches this branch and then shows an empty text.
                _txtAdvanced.Text = _parameter?.DisplayValue;
                _txtAdvanced.AddToGrid(_grid, 0, 0, 1, 1);
                _tbAdvanced = ControlFactory.CreateTextLabel(Localizer.Localize("TxtAdvancedMode"),
                    new Thickness(0, 5, 0, 0),
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
                _tbAdvanced.AddToGrid(_grid, 0, 1, 1, 1);
            }
        }

        public string ProjectFilePath
        {
            set
            {
                // Forwarded to the editor's OnParameterNameChanged and ignored when there is no
                // editor.
                _ctlParameter?.OnParameterNameChanged(value);
            }
        }

        public ParameterCollection Parameters
        {
            set
            {
                // These setters reach only the current editor, so they have to be set again after
                // Parameter changes, because LoadValueControl creates a new editor.
                if (_ctlParameter != null) 
                {
                    _ctlParameter.Parameters = value;
                }
            }
        }

        public string CurrentParameterName
        {
            set
            {
                if (_ctlParameter != null)
                {
                    _ctlParameter.CurrentParameterName = value;
                }
            }
        }

        public bool Validate()
        {
            // In the fallback view there is nothing to validate, so this returns true; otherwise
            // the editor decides through CanNavigateAway.
            return _ctlParameter == null || _ctlParameter.CanNavigateAway(null);
        }

        public void Apply()
        {
            _ctlParameter?.Apply();
        }

        /// <summary>
        /// Uses ordinal string comparison, e.g. a saved "a" and an editor value "a" report no
        /// change; the fallback view never reports changes.
        /// </summary>
        public bool HasChanges => _ctlParameter != null && _ctlParameter.Value != _savedValue;

        #region private event Handlers

        private static void ParameterChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((SimpleParameterControl)obj).SetParameter((ParameterBase?)args.NewValue);
        }

        #endregion event Handlers

        #region public properties

        public event EventHandler? ValueChanged;

        protected virtual void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        public ParameterBase? Parameter
        {
            get => (ParameterBase?)GetValue(ParameterProperty);
            set
            {
                SetValue(ParameterProperty, value);
            }
        }

        #endregion public properties

        #region Internal Methods

        public void SetParameter(ParameterBase? value)
        {
            _parameter = value;
            // Recorded before the editor is built, so HasChanges starts from the value the
            // parameter had when assigned; it is null when there is no parameter.
            _savedValue = _parameter?.Value;
            LoadValueControl();
        }
        
        #endregion Internal Method
    }
}
