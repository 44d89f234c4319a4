/*
 * Picks one of four data templates for catalog item view models. The checks run in a fixed order:
 * unknown first, then metric result, then state result. An item matching more than one check
 * therefore gets the template of the first match.
 */
#nullable disable annotations
using System.Windows;
using System.Windows.Controls;

#region TemplateSelector Class
internal sealed class TemplateSelector : DataTemplateSelector
{
 #region Private Fields
 /// <summary>
 /// This template is used for every item that matches none of the three checks.
 /// </summary>
 readonly DataTemplate m_defaultTemplate;
 readonly DataTemplate m_template2;
 readonly DataTemplate m_template3;
 readonly DataTemplate m_template4;
 #endregion Private Fields

 #region Constructor
 public TemplateSelector(DataTemplate defaultTemplate, DataTemplate template2, DataTemplate template3, DataTemplate template4)
 {
  m_defaultTemplate = defaultTemplate;
  m_template2 = template2;
  m_template3 = template3;
  m_template4 = template4;
 }
 #endregion Constructor

 #region Overrides
 public override DataTemplate SelectTemplate(object item, DependencyObject container)
 {
  CatalogItemViewModel viewModel = item as CatalogItemViewModel;
  if(viewModel != null)
  {
   // Keep this check first: moving it later would let a metric or state check claim an item that
   // is also unknown.
   if(viewModel.IsUnknown())
   {
    return(m_template4);
   }
   if(viewModel.IsMetricResult())
   {
    return(m_template2);
   }
   if(viewModel.IsStateResult())
   {
    return(m_template3);
   }
  }
  // This is also returned for null and for items that are not CatalogItemViewModel.
  return(m_defaultTemplate);
 }
 #endregion Overrides
}
#endregion TemplateSelector Class
