/*
 * Edits the period of a runs-longer-than search condition using a numeric box placed between two
 * labels, loading the value from the condition and saving it back.
 */
using Morph.CSContracts.FindActions;
using System.Windows;
/// <summary>
/// GetCondition4 uses as, so a condition of another type gives null, and the load and save calls
/// then throw.
/// </summary>
internal sealed class PeriodConditionEditor:SearchConditionRowBase{private Views.NumericTextBox periodBox;public PeriodConditionEditor(Morph.CSContracts.FindActions.ActionSearchConditionBase b):base(b){}public ActionSearchConditionRunsLongerThan GetCondition4(){return GetCondition() as ActionSearchConditionRunsLongerThan;}
protected override void BuildContent(){int b=1;int c=9999;AddLabel(GetCondition4().Name);periodBox=ControlFactory.CreateDecimalTextBox(100,new Thickness(5),false,b,c,HorizontalAlignment.Stretch,VerticalAlignment.Center,null);AddElement(periodBox);AddLabel(ResourceStrings.ResolveString(548448758));}
public override void LoadFromCondition(){SetPeriodIntoControl(GetCondition4().Period);}
public override void SaveToCondition(){GetCondition4().Period=GetPeriodFromControl();}
public override bool Validate(){return periodBox.Validate(ResourceStrings.ResolveString(548659462),null);}
/// <summary>
/// Value throws when the box holds no number, so Validate has to pass before SaveToCondition is
/// called.
/// </summary>
private int GetPeriodFromControl(){return periodBox.GetValueAsInt().Value;}
private void SetPeriodIntoControl(int b){periodBox.Value=b;}}
