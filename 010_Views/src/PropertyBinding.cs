/*
 * Records one property change on an object, with its target, property name, and the values before
 * and after. Either value can be written back through ReflectionUtil by property name, so the
 * change can be undone or redone. The object can also describe itself as text.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Util;

/// <summary>
/// 
/// </summary>
public sealed class PropertyBinding
{
  /// <summary>
  /// 
  /// </summary>
  public PropertyBinding(object? obj, string propertyName, object? originalValue, object? updatedValue)
  {
    SetTarget(obj);
    SetPropertyName(propertyName);
    SetOriginalValue(originalValue);
    SetUpdatedValue(updatedValue);
  }

  private object? iTarget;

  private object? iOriginalValue;

  private object? iUpdatedValue;

  private string iPropertyName = string.Empty;

  public object? GetTarget() => iTarget;

  public void SetTarget(object? value) => iTarget = value;

  public string GetPropertyName() => iPropertyName;

  public void SetPropertyName(string value) => iPropertyName = value;

  public object? GetOriginalValue() => iOriginalValue;

  public void SetOriginalValue(object? value) => iOriginalValue = value;

  public object? GetUpdatedValue() => iUpdatedValue;

  public void SetUpdatedValue(object? value) => iUpdatedValue = value;

  /// <summary>
  /// Writes the value back by name, so it works for any target type as long as the property name
  /// matches.
  /// </summary>
  public void ApplyOriginalValue() => ReflectionUtil.SetPropertyValue(GetTarget(), GetPropertyName(), GetOriginalValue());

  public void ApplyUpdatedValue() => ReflectionUtil.SetPropertyValue(GetTarget(), GetPropertyName(), GetUpdatedValue());

  /// <summary>
  /// The display name of the module the changed object belongs to (the module itself, or the module of its group,
  /// table or action); empty for an object outside a module.
  /// </summary>
  public string GetModuleDisplayName() => GetTarget() switch
  {
    Module module => module.DisplayName,
    Group group => group.Module?.DisplayName ?? string.Empty,
    Table table => table.Module?.DisplayName ?? string.Empty,
    ActionBase action => action.Table?.Module?.DisplayName ?? string.Empty,
    _ => string.Empty
  };

  /// <summary>
  /// Both texts go through GetValueText, so the two sides of ToString are formatted the same way.
  /// </summary>
  public string GetOriginalValueText() => GetValueText(GetOriginalValue());

  public string GetUpdatedValueText() => GetValueText(GetUpdatedValue());

  /// <summary>
  /// A Table value is shown by its Name, a null value as an empty string, and anything else by
  /// ToString().
  /// </summary>
  private string GetValueText(object? value) => value is Table t ? t.Name : value?.ToString() ?? string.Empty;

  /// <summary>
  /// For example, a Name change from "a" to "b" gives "Name: a -&gt; b".
  /// </summary>
  public override string ToString() => $"{GetPropertyName()}: {GetOriginalValueText()} -> {GetUpdatedValueText()}";
}
