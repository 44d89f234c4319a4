using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Parameters;

namespace Editors
{
  /// <summary>
  /// A read-only TextBox that shows the evaluated value of a parameter and lets the user pick another one (F4 or the button in the template).
  /// </summary>
  internal sealed class ParameterValueTextBox : TextBox
  {
    #region Dependency Properties

    /// <summary>
    /// Dependency property. Used to get or set the Parameter associated with a click on the button displayed for this TextBox (a button appears to the right of the TextBox).
    /// </summary>
    public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register( "Parameter", typeof( Parameter ), typeof( ParameterValueTextBox ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnParameterChanged ) );

    #endregion


    public ParameterValueTextBox()
    {
      // The template must supply a Border named PART_ToolBoxBorder for the picker button;
      // OnApplyTemplate only hooks it up if it is found.
      Template = (ControlTemplate)FindResource( "ToolTipTextBoxButtonTemplate" );
      IsReadOnly = true;
      VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
    }


    public ParameterCollection GetParameterCollection()
    {
      return this._parameterCollection;
    }


    public void SetParameterCollection( ParameterCollection parameterCollection )
    {
      this._parameterCollection = parameterCollection;
    }


    /// <summary>
    /// Wires up the button part of the template.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // A missing part is tolerated, and then only F4 opens the picker.
      Border button = (Border)GetTemplateChild( "PART_ToolBoxBorder" );

      if ( button != null )
      {
        button.MouseLeftButtonUp += this.PART_ToolBoxBorder_MouseLeftButtonUp;
      }

      base.OnApplyTemplate();
    }


    protected override void OnKeyDown( KeyEventArgs e )
    {
      if ( e.Key == Key.F4 )
      {
        // Base handling still runs afterwards, so F4 is not marked as handled here.
        ShowPickListAndProcesSelectedParameter(  );
      }

      base.OnKeyDown( e );
    }


    /// <summary>
    /// Uses the Parameter stored by SetParameter, which the bound Parameter property also updates;
    /// nothing happens while no Parameter is set.
    /// </summary>
    private void ShowPickListAndProcesSelectedParameter(  )
    {
      Parameter parameter = this.GetParameter();
      if ( parameter == null )
      {
        return;
      }

      string selectedParameterName = ExpressionEditorDialog.ShowDialogForUpdatingSingleParameter( parameter.Value, null, this.GetParameterCollection(), ParameterEditMode.EditParameters );

      // A null result or the same name counts as no change, so nothing is re-evaluated and no
      // event is raised.
      if ( selectedParameterName != null && selectedParameterName != parameter.Value )
      {
        parameter.Value = selectedParameterName;

        // All parameters are re-evaluated in the project's global context before ValueChanged
        // fires, so listeners see up-to-date values.
        Morph.Engine.Parameters.Evaluate( Morph.Engine.EvaluationContext.GlobalExpressionContext( AppActions.GetCurrentProject() ) );

        OnValueChanged( EventArgs.Empty );
      }
    }


    #region DependencyProperty wrappers

    private static void OnParameterChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
    {
      ( (ParameterValueTextBox)o ).SetParameter( (Parameter)e.NewValue );
    }


    /// <summary>
    /// Dependency property wrapper. Used to get or set the Parameter associated with a click on the button displayed for this TextBox (a button appears to the right of the TextBox).
    /// </summary>
    public Parameter Parameter
    {
      get
      {
        return (Parameter)GetValue( ParameterProperty );
      }

      set
      {
        SetValue( ParameterProperty, value );
      }
    }

    #endregion


    public Parameter GetParameter()
    {
      return this._parameter;
    }


    /// <summary>
    /// Sets the Parameter associated with this control.
    /// </summary>
    /// <param name="parameter"></param>
    public void SetParameter( Parameter parameter )
    {
      this._parameter = parameter;

      // Parameters that are null or not yet evaluated show a placeholder text instead of a value.
      if ( _parameter != null && _parameter.IsEvaluated )
      {
        this.Text = _parameter.EvaluatedValueToString( null );
        return;
      }

      this.Text = "Nog niet berekend...";
    }


    #region Fields

    private ParameterCollection _parameterCollection;
    private Parameter _parameter;

    #endregion


    #region Events

    public event EventHandler ValueChanged;

    #endregion


    #region Event invokers

    protected void OnValueChanged( EventArgs e )
    {
      if ( ValueChanged != null )
      {
        ValueChanged( this, e );
      }
    }

    #endregion


    #region Event handlers

    private void PART_ToolBoxBorder_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
    {
      ShowPickListAndProcesSelectedParameter(  );
    }

    #endregion
  }
}
