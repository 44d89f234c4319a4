using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;

namespace App.Items{/// <summary>
/// Represents a non-editable text box that shows the read-only value of a parameter.
/// </summary>
internal sealed class ParameterDisplay:ReadOnlyTextBoxBase{
/// <summary>The dependency property for the parameter.</summary>
public static readonly DependencyProperty ParameterProperty=DependencyProperty.Register(agf.onu(-1238315827),typeof(ParameterBase),typeof(ParameterDisplay),new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,new PropertyChangedCallback(OnParameterChanged)));
/// <summary>
/// WPF runs this on every change of Parameter, including a reset to null, so the text follows the
/// bound value without other calls.
/// </summary>
private static void OnParameterChanged(DependencyObject sender,DependencyPropertyChangedEventArgs e){
((ParameterDisplay)sender).UpdateDisplay((ParameterBase)e.NewValue);}
/// <summary>Gets or sets the <see cref="ParameterBase"/></summary>
public ParameterBase Parameter{get=>(ParameterBase)GetValue(ParameterProperty);set=>SetValue(ParameterProperty,value);}
/// <summary>Creates a new instance.</summary>
public ParameterDisplay(){Height=24;IsReadOnly=true;}
/// <summary>Shows the value of the given parameter in the text box.</summary>
/// <param name="newParameter">The parameter.</param>
public void UpdateDisplay(ParameterBase newParameter){parameter=newParameter;if(parameter!=null){
// The text is computed only here; changes inside the same parameter object show up only after
// UpdateDisplay runs again.
Text=parameter.IsEvaluated?parameter.EvaluatedValueToString():parameter.Value;return;}Text=string.Empty;}
private ParameterBase parameter;}}
