using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Parameters;
using Views;

/// <summary>
/// Represents an editor for text parameters.
/// </summary>
internal sealed class TextParameterEditor2 : ParameterEditorBase2 {

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="TextParameterEditor2"/> class.
    /// </summary>
    public TextParameterEditor2() {
        // Starts at single-line height; ApplyTextOptions resizes the box once a text parameter is
        // assigned.
        _textBox = new ActionTextBox() { Height = 24.0 };
        _textBox.TextChanged += OnTextChanged;
        BuildLayout(true, _textBox);
    }

    #endregion Constructors

    #region Fields (1)

    /// <summary>
    /// The text box.
    /// </summary>
    private readonly ActionTextBox _textBox;

    #endregion Fields

    #region Properties (3)

    /// <summary>
    /// Gets or sets the parameter.
    /// </summary>
    public override ParameterBase Parameter {
        get { return base.Parameter; }
        set {
            // The base parameter is set before Value because setting the text raises TextChanged.
            // That handler writes the same text back to the new parameter and raises OnChanged.
            base.Parameter = value;
            if (base.Parameter != null)
                Value = base.Parameter.Value;
            // Runs even when value is null. A parameter that is not a text parameter leaves the
            // box's layout as it was.
            ApplyTextOptions(value);
        }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public override string Value {
        get { return _textBox.Text; }
        set { _textBox.Text = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the editor is read only.
    /// </summary>
    public override bool IsReadOnly {
        get { return _textBox.IsReadOnly; }
        set { _textBox.IsReadOnly = value; }
    }

    #endregion Properties

    #region Methods (4)

    /// <summary>
    /// Applies the text options of the specified parameter.
    /// </summary>
    public override void SetParameterForAdditionalData(ParameterBase parameter) {
        ApplyTextOptions(parameter);
    }

    /// <summary>
    /// Sets the background of the text box.
    /// </summary>
    public override void OnBrushChanged(Brush brush) {
        _textBox.SetBackground(brush);
    }

    private void OnTextChanged(object sender, EventArgs e) {
        // Every edit is written to the parameter at once, before listeners are notified.
        if (Parameter != null)
            Parameter.Value = Value;
        OnChanged(e);
    }

    private void ApplyTextOptions(ParameterBase parameter) {
        // Only a TextParameter changes the layout; any other parameter leaves every setting
        // unchanged.
        if (parameter is TextParameter textParameter) {
            // In multi-line mode Enter and Tab insert text instead of moving focus, lines wrap,
            // and the height triples from 24 to 72.
            if (textParameter.MultiLine) {
                _textBox.AcceptsReturn = true;
                _textBox.AcceptsTab = true;
                _textBox.TextWrapping = TextWrapping.Wrap;
                _textBox.Height = 72.0;
                _textBox.Style = (Style)FindResource(ResourceStrings.ResolveString(548532691));
                _textBox.Padding = new Thickness(0.0);
                _textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                return;
            }
            _textBox.AcceptsReturn = false;
            _textBox.AcceptsTab = false;
            _textBox.TextWrapping = TextWrapping.NoWrap;
            _textBox.Height = 24.0;
            _textBox.Style = (Style)FindResource(ResourceStrings.ResolveString(548597207));
            // Single-line mode pads 3 above and below inside the 24-high box and restores the
            // settings the multi-line branch changed.
            _textBox.Padding = new Thickness(0.0, 3.0, 0.0, 3.0);
            _textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }
    }
    #endregion Methods

}
