/*
 * Serves as a base for user controls that edit one parameter. A subclass overrides Value, Validate
 * and the additional-data hook, and setting Parameter decorates the control with the parameter's
 * label and note.
 */
using System;
using System.Windows.Controls;
using App.Controls;
using Morph.CSContracts.Parameters;

internal abstract partial class ParameterEditorBase : UserControl
{
    private Border? _border = null;
    private Grid? _grid;
    private EllipsisTextBlock? _labelBlock;
    private EllipsisTextBlock? _noteBlock;

    /// <summary>
    /// By default, validation always passes and never calls doOnFixed.
    /// </summary>
    public virtual bool Validate(Action? doOnFixed)
    {
        return true;
    }

    public virtual string Value { get; set; } = null!;
    public virtual bool IsReadOnly { get; set; } = false;

    public virtual void SetParameterForAdditionalData(ParameterBase param) { }

    /// <summary>
    /// Setting a null parameter only stores it. For a non-null one, AddLabel runs only when
    /// _needLabel is true, and AddNote runs only when HasNote is true.
    /// </summary>
    public virtual ParameterBase Parameter
    {
        get { return currentParameter; }
        set
        {
            currentParameter = value;
            if (currentParameter != null)
            {
                if (_needLabel)
                    AddLabel(currentParameter.DisplayName);
                if (currentParameter.HasNote)
                    AddNote(currentParameter.Note);
            }
        }
    }

    private ParameterCollection _parameters = null!;
    private string _label = string.Empty;
    private bool _needLabel = false;
    private EventHandler _valueChangedEventHandler = null!;
    protected ParameterBase currentParameter = null!;
}
