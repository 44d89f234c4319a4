/*
 * Edits a TypifiedExpression, a value paired with an expression or constant type, through an
 * expression text box and an option button. The object arrives through a two-way dependency
 * property whose change callback loads it into both controls. After that, each text edit and
 * option change writes back into that same object, and its type follows whether the text box input
 * is enabled. GetTypifiedExpression syncs before returning, and most other properties pass
 * straight through to the text box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Controls;

/// <summary>
/// A user control containing an ExpressionTextBox, and a SelectionOptionControl, to control whether it's just an expression
/// or an actual parameter.
/// </summary>
internal class TypifiedExpressionControl : System.Windows.Controls.UserControl
    {
    #region -- Child UI Controls

    private readonly SelectionOptionControl _ctlType;
    private readonly ExpressionTextBox _txtExpression;

    #endregion

    #region -- Control State

    private TypifiedExpression _typifiedExpression = null;

    #endregion

    #region -- Evs

    // ValueChanged

    public event EventHandler ValueChanged;
    /// <summary>
    /// Raised after an option change, once the object's type has been synced.
    /// </summary>
    public event EventHandler TypeChanged;
    /// <summary>
    /// Relayed from the text box just before it opens its expression dialog.
    /// </summary>
    public event EventHandler BeforeShowExpressionDialog;

    protected virtual void OnValueChanged(EventArgs e)
        {
        if (ValueChanged != null) {
            ValueChanged(this, e);
            }
        }

    protected virtual void OnTypeChanged(EventArgs e)
        {
        if (TypeChanged != null) {
            TypeChanged(this, e);
            }
        }

    protected virtual void OnBeforeShowExpressionDialog(EventArgs e)
        {
        if (BeforeShowExpressionDialog != null) {
            BeforeShowExpressionDialog(this, e);
            }
        }

    #endregion

    #region -- Cons

    public TypifiedExpressionControl()
        {
        var layout = new Grid();
        WpfUtil.AddGridColumns(layout, new[] { new GridLength(1, GridUnitType.Star), GridLength.Auto });

        _ctlType = new SelectionOptionControl
            {
            Width = 24,
            Height = 24,
            Margin = new Thickness(0),
            ToolTip = Localizer.Localize("TypifiedExpressionControl.ButtonTypeTooltip"),
            ItemsText = Localizer.Localize("TypifiedExpressionControl.ButtonTypeText")
            };
        _ctlType.SelectionChanged += ctlType_SelectionChanged;
        WpfUtil.AddToGrid(_ctlType, layout, 1, 0);

        // txt

        _txtExpression = new ExpressionTextBox { Height = 24 };
        _txtExpression.ExpressionChanged += txtExpression_ExpressionChanged;
        _txtExpression.AddDialogOpeningHandler(txtExpression_BeforeShowExpressionDialog);
        WpfUtil.AddToGrid(_txtExpression, layout, 0, 0);

        this.Content = layout;
        }

    #endregion

    #region -- Properties

    // DialogMode

    public ExportScope DialogMode
        {
        get => _txtExpression.Context;
        set => _txtExpression.Context = value;
        }

    // ParameterNames

    public IEnumerable<string> ParameterNames
        {
        get => _txtExpression.GetColumnNames();
        set => _txtExpression.SetColumnNames(value);
        }

    // CurrentParameterName

    public string CurrentParameterName
        {
        get => _txtExpression.GetCaption();
        set => _txtExpression.SetCaption(value);
        }

    // AllowEditParameters

    public bool AllowEditParameters
        {
        get => _txtExpression.AllowParameters;
        set => _txtExpression.AllowParameters = value;
        }

    // FindParameterCallback

    public Func<string, ParameterBase> FindParameterCallback
        {
        get => _txtExpression.GetParameterFactory();
        set => _txtExpression.SetParameterFactory(value);
        }

    // TextMaxLength

    public int TextMaxLength
        {
        get => _txtExpression.MaxLength;
        set => _txtExpression.MaxLength = value;
        }

    #endregion

    #region -- TypifiedExpression Property

    // TypifiedExpression dependency property

    public TypifiedExpression TypifiedExpression
        {
        // Registered with a null default and two-way binding by default. Calling
        // SetTypifiedExpression directly updates the controls and field but not this stored value,
        // so this getter can then return a different object than GetTypifiedExpression.
        set => SetValue(TypifiedExpressionProperty, value); // this triggers the callback that calls SetTypifiedExpression
        get => (TypifiedExpression)GetValue(TypifiedExpressionProperty);
        }

    // SetTypifiedExpression

    public void SetTypifiedExpression(TypifiedExpression value)
        {
        // The object is kept by reference, so syncs change the caller's instance. Input state and
        // text are set before the option index, so if setting the option raises SelectionChanged,
        // the handler syncs from controls that already hold the new state.
        _typifiedExpression = value;
        // The input (the expression editor button) shows only for Expression. The option index is the enum's numeric
        // value, so the order of the options must match the enum.
        if (_typifiedExpression != null) {
            _txtExpression.SetInputEnabled(_typifiedExpression.Type == TypifiedExpressionType.Expression);
            _txtExpression.Expression = _typifiedExpression.Value;
            _ctlType.SelectedOptionIndex = (int)_typifiedExpression.Type;
            }
        else {
            // With no object the controls reset to an empty expression, and later syncs do nothing
            // because the field is null.
            _txtExpression.SetInputEnabled(true);
            _txtExpression.Expression = "";
            _ctlType.SelectedOptionIndex = (int)TypifiedExpressionType.Expression;
            }
        }

    // GetTypifiedExpression

    public TypifiedExpression GetTypifiedExpression()
        {
        // Syncs first, so the result reflects the current text and input state; returns null when
        // nothing is assigned.
        SetTypifiedExpressionProperties();
        return _typifiedExpression;
        }

    // SetTypifiedExpressionProperties

    private void SetTypifiedExpressionProperties()
        {
        // Does nothing without an object. Example: text " a + b " with input disabled stores "a +
        // b" as Constant.
        if (_typifiedExpression != null) {
            _typifiedExpression.Value = _txtExpression.Expression.Trim();
            // The type comes from the text box's input state, not the option index, so the two
            // must be kept in step, as ctlType_SelectionChanged does.
            _typifiedExpression.Type = _txtExpression.IsInputEnabled() ? TypifiedExpressionType.Expression : TypifiedExpressionType.Constant;
            }
        }

    // TypifiedExpressionChangedCallback

    private static void TypifiedExpressionChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        (obj as TypifiedExpressionControl).SetTypifiedExpression(args.NewValue as TypifiedExpression);
        }

    // TypifiedExpressionProperty

    public static readonly DependencyProperty TypifiedExpressionProperty =
        DependencyProperty.Register("TypifiedExpression", typeof(TypifiedExpression), typeof(TypifiedExpressionControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(TypifiedExpressionChangedCallback)));

    #endregion

    #region -- Other Properties

    public string ExpressionTitle
        {
        set => _txtExpression.ValueTypeName = value;
        get => _txtExpression.ValueTypeName;
        }

    public IEnumerable<string> ColumnNames
        {
        set => _txtExpression.SetVariableNames(value);
        get => _txtExpression.GetVariableNames();
        }

    public string Value
        {
        set
            {
            // Ignored when no object is assigned; otherwise the value is stored as given, without
            // the trim a sync applies.
            if (_typifiedExpression != null) {
                _typifiedExpression.Value = value;
                _txtExpression.Expression = _typifiedExpression.Value;
                }
            }
        get => _typifiedExpression?.Value;
        }

    #endregion

    #region -- Event Handlers

    private void txtExpression_ExpressionChanged(object sender, EventArgs e)
        {
        // The text is written into the object before ValueChanged is raised, so handlers read the
        // updated value.
        SetTypifiedExpressionProperties();
        OnValueChanged(e);
        }

    private void txtExpression_BeforeShowExpressionDialog(object sender, EventArgs e)
        {
        OnBeforeShowExpressionDialog(e);
        }

    private void ctlType_SelectionChanged(object sender, EventArgs e)
        {
        // Option 0 is taken to be the expression. Any other option turns input off and marks
        // the expression as a constant.
        _txtExpression.SetInputEnabled(_ctlType.SelectedOptionIndex == 0);
        // Called only for its sync; the input state was set just before, so the derived type
        // matches the new option.
        GetTypifiedExpression();
        OnTypeChanged(EventArgs.Empty);
        }

    #endregion

    #region -- Methods

    // ValidateRequired

    public bool ValidateRequired(string fieldName)
        {
        // Checks only the text box content, whatever the type.
        return _txtExpression.ValidateNotEmpty(fieldName, false);
        }

    // Focus

    public void Focus()
        {
        // Hides the inherited Focus; a call through a UIElement reference reaches the base method
        // instead of the text box.
        _txtExpression.Focus();
        }

    #endregion
    }
