internal sealed partial class DateParameterEditor : ParameterEditorBase
{
    private readonly App.Controls.ThemedDatePicker dateParameterControl;

    public DateParameterEditor() : base()
    {
        // The picker is created 24 high and its SelectedDateChanged handler is attached before it
        // is passed to the radio panel setup.
        this.dateParameterControl = new App.Controls.ThemedDatePicker
        {
            Height = 24,
        };
        this.dateParameterControl.SelectedDateChanged += this.SelectedDateChangedEventHandler;
        this.InitializeRadioPanelWithGroup(true, this.dateParameterControl);
    }

    public override Morph.CSContracts.Parameters.ParameterBase? Parameter
    {
        get => base.Parameter;
        set
        {
            base.Parameter = value;

            // A null parameter leaves the picker's current date untouched.
            if (base.Parameter != null)
            {
                // Copies the parameter's stored string through the Value setter, which parses it
                // into the picker.
                this.Value = base.Parameter.Value;
            }
        }
    }

    public override bool Validate(System.Action? onError = null)
    {
        return this.dateParameterControl.ValidateDate(true, onError);
    }

    public override string Value
    {
        // The getter formats the picker's selected date with DateParameter, and the setter parses
        // a string back with it.
        get => Morph.CSContracts.Parameters.DateParameter.FormatDateValue(this.dateParameterControl.SelectedDate);
        set => this.dateParameterControl.SelectedDate = Morph.CSContracts.Parameters.DateParameter.GetDateValue(value);
    }

    public override bool IsReadOnly
    {
        // Read-only state is the picker's text lock, not a separate flag.
        get => this.dateParameterControl.IsTextLocked();
        set => this.dateParameterControl.SetTextLocked(value);
    }
}
