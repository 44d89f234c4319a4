#nullable disable annotations
using System;

#region TypeBindingAttribute
/// <summary>
/// Attribute to place over a class to bind it to a type and a label.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
internal sealed class TypeBindingAttribute : Attribute
{
 // These Fields are private.
 readonly Type m_hasParameterUiType;
 readonly string m_categoryName;

 /// <summary>
 /// Constructor
 /// </summary>
 /// <param name="hasParameterUiType">The type this attribute binds to.</param>
 /// <param name="category">The label of the binding.</param>
 public TypeBindingAttribute(Type hasParameterUiType, string category)
 {
  // Both arguments are required; an empty category string is still accepted.
  if(hasParameterUiType == null)
   throw new ArgumentNullException("hasParameterUiType");
  if(category == null)
   throw new ArgumentNullException("category");

  m_hasParameterUiType = hasParameterUiType;
  m_categoryName = category;
 }

 public Type GetBoundType()
 {
  return(m_hasParameterUiType);
 }

 public string GetLabel()
 {
  return(m_categoryName);
 }
}
#endregion TypeBindingAttribute
