/*
 * A modal dialog for picking one ModelObject from a grouped list. PickObject fills in the objects,
 * groups and current selection, shows the window, and copies the choice back through its ref
 * argument only when the user confirms. On load, the list starts on the caller's current object.
 * The OK button is enabled only while an item is selected, and both OK and double-click go through
 * SubmitWindow.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
  internal sealed partial class ModelObjectSelectionWindow : DialogWindowBase
  {
    private List<ModelObject> _modelObjects;
    private ModelObject _selectedObject;
    private IList<Group> _groups;

    public ModelObjectSelectionWindow()
    {
      InitializeComponent();
    }

    public List<ModelObject> GetModelObjects()
    {
      return _modelObjects;
    }

    public void SetModelObjects(List<ModelObject> modelObjects)
    {
      _modelObjects = modelObjects;
    }

    public ModelObject GetSelectedObject()
    {
      return _selectedObject;
    }

    public void SetSelectedObject(ModelObject selectedObject)
    {
      _selectedObject = selectedObject;
    }

    public IList<Group> GetGroups()
    {
      return _groups;
    }

    public void SetGroups(IList<Group> groups)
    {
      _groups = groups;
    }

    protected override void OnInitialized(System.EventArgs e)
    {
      base.OnInitialized(e);

      // Manual sizing stops the window from snapping back to its content size once the user drags
      // the grip.
      ResizeMode = ResizeMode.CanResizeWithGrip;
      SizeToContent = SizeToContent.Manual;
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs args)
    {
      WpfUtil.RemoveWindowMaximizeButton(this);
      WpfUtil.RemoveWindowMinimizeButton(this);

      // The initial selection is the object passed into PickObject, and the following call syncs
      // the OK button to it.
      objectList.Initialize(GetModelObjects(), GetGroups(), GetSelectedObject(), string.Empty);
      OnSelectionChanged();
    }

    private void OnObjectsViewSelectionChanged(object sender, System.EventArgs args)
    {
      OnSelectionChanged();
    }

    private void OnObjectsViewMouseDoubleClick(object sender, ObjectEventArgs<int> args)
    {
      // A double-click with nothing selected does nothing, because SubmitWindow checks the
      // selection.
      SubmitWindow();
    }

    private void OnOKClick(object sender, RoutedEventArgs args)
    {
      SubmitWindow();
    }

    private void OnSelectionChanged()
    {
      okButton.IsEnabled = objectList.SelectedItem != null;
    }

    private void SubmitWindow()
    {
      // Setting DialogResult to true closes the modal window, and ShowDialog then returns true.
      if (objectList.SelectedItem != null)
      {

        SetSelectedObject(objectList.SelectedItem);
        DialogResult = true;
      }
    }

    /// <summary>
    /// Returns true only on confirmation; on cancel, modelObject keeps the caller's value.
    /// </summary>
    public static bool PickObject(List<ModelObject> items, ref ModelObject modelObject, IList<Group> inputFields, Window owner)
    {
      ModelObjectSelectionWindow window = new ModelObjectSelectionWindow();

      window.SetModelObjects(items);
      window.SetSelectedObject(modelObject);
      window.SetGroups(inputFields);
      // Without an explicit owner, the dialog attaches to any active application window.
      window.Owner = owner ?? AppIcons.GetAnyActiveWindow();

      // Closing without submitting leaves DialogResult false, so the ref argument is not updated.
      bool dialogResult = window.ShowDialog().Value;
      if (dialogResult)
      {
        modelObject = window.GetSelectedObject();
      }
      return dialogResult;
    }
  }
}
