#nullable disable annotations
using System;
using System.Windows;
using System.Windows.Controls;

#region Parameter Things
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
#endregion Parameter Things

#region SubstringConditionEditor

#region SubstringConditionEditor Class
internal sealed class SubstringConditionEditor : ConditionEditorBase
{
 readonly Grid m_grid;
 readonly ConditionValueEditor m_conditionStringsUI;

 public SubstringConditionEditor(ConditionItemControl item)
  : base(item)
 {
  m_grid = new Grid();
  m_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

  // The editor's change, validated, reset and error events are all passed on to the base class
  // through the handlers below.
  m_conditionStringsUI = ConditionValueEditor.CreateEditor(
   item,
   false,
   true,
   new EventHandler(Editor_Changed),
   new EventHandler(Editor_Validated),
   new EventHandler(Editor_Reset),
   null,
   new ErrorEventHandler(Editor_Error)
  );
  Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(m_conditionStringsUI, m_grid, 0, 0, 1, 1);
  Content = m_grid;
 }

 #region Overrides
 public override void ShowProperties()
 {
  // GetConditionSubstring casts, so this throws when the condition is not a
  // ConditionSubstringBase.
  m_conditionStringsUI.ConditionValue = GetConditionSubstring().Value;
 }

 public override void MakeReadOnly(bool value)
 {
  m_conditionStringsUI.SetEditing(value);
 }

 public override void ReloadValues()
 {
  m_conditionStringsUI.SetOptionValues(GetContextItems());
 }

 /// <summary>
 /// Gets the condition as a substring condition.
 /// </summary>
 public ConditionSubstringBase GetConditionSubstring()
 {
  return((ConditionSubstringBase)GetCondition());
 }

 /// <summary>
 /// Validates the controls on a data escape control.
 /// </summary>
 /// <param name="result">If the control has invalid values, add them to this string collection.</param>
 public override void ValidateOverride(StringListEx result)
 {
  // Only a non-empty error message is added to the result.
  result.AddIfNotNullOrEmpty(m_conditionStringsUI.GetValidationError("5129DDD4-3639-4EC8-B2F7-D3A53666C3A0"));
 }

 /// <summary>
 /// Gets the UI's ConditionValue
 /// </summary>
 /// <returns>The ConditionValue</returns>
 public override Morph.CSContracts.Conditions.ConditionValue[] GetValues()
 {
  return(new Morph.CSContracts.Conditions.ConditionValue[] { m_conditionStringsUI.ConditionValue });
 }

 /// <summary>
 /// Sets the UI's ConditionValues to the passed cvs values.
 /// </summary>
 /// <param name="cvs">The ConditionValues for the UI</param>
 public override void SetValues(Morph.CSContracts.Conditions.ConditionValue[] cvs)
 {
  // A null or empty array leaves the editor as it is; only the first value is copied.
  if(Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(cvs) == false)
  {
   cvs[0].CopyTo(m_conditionStringsUI.ConditionValue);
   m_conditionStringsUI.ReloadValue();
  }
 }
 #endregion Overrides

 #region Handlers
 void Editor_Changed(object sender, EventArgs e)
 {
  OnConditionChanged(e);
 }

 void Editor_Validated(object sender, EventArgs e)
 {
  OnValidated(e);
 }

 void Editor_Reset(object sender, EventArgs e)
 {
  OnReset(e);
 }

 void Editor_Error(object sender, ExceptionEventArgs2 e)
 {
  OnErrorRaised(e);
 }
 #endregion Handlers
}
#endregion SubstringConditionEditor Class
#endregion SubstringConditionEditor
