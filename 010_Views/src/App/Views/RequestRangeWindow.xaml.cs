/*
 * Modal dialog that lets the user pick one model object from a list shown by an embedded picker,
 * optionally grouped. ShowPicker fills the dialog's fields before showing it, and OnWindowLoaded
 * hands them to the picker, so they must be set before the window loads. The OK button is enabled
 * only while the picker has a selection. OK and item activation both commit through
 * AcceptSelection, which sets DialogResult and so closes the modal window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.CSContracts;

namespace App.Views
{
    internal sealed partial class ModelObjectSelectionDialog : DialogWindowBase
    {
        private List<ModelObject> availableObjects;
        private ModelObject selectedObject;
        private IList<Group> groups;

        public ModelObjectSelectionDialog()
        {
            InitializeComponent();
        }

        public List<ModelObject> GetAvailableObjects()
        {
            return availableObjects;
        }

        public void SetAvailableObjects(List<ModelObject> objects)
        {
            availableObjects = objects;
        }

        public ModelObject GetSelectedObject()
        {
            return selectedObject;
        }

        public void SetSelectedObject(ModelObject modelObject)
        {
            selectedObject = modelObject;
        }

        public IList<Group> GetGroups()
        {
            return groups;
        }

        public void SetGroups(IList<Group> value)
        {
            groups = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Lets the user resize the dialog with a grip; setting SizeToContent to Manual stops
            // the window from snapping back to its content size.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
            // Passes the available objects, the groups and the preselected object to the picker,
            // with an empty string as the last argument.
            picker.yzk(GetAvailableObjects(), GetGroups(), GetSelectedObject(), string.Empty);
            // Syncs the OK button at load time, so a dialog opened with no preselection starts
            // with OK disabled.
            UpdateOkButtonState();
        }

        private void OnPickerSelectionChanged(object sender, EventArgs e)
        {
            UpdateOkButtonState();
        }

        private void OnPickerItemActivated(object sender, ObjectEventArgs<int> e)
        {
            AcceptSelection();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            AcceptSelection();
        }

        private void UpdateOkButtonState()
        {
            okButton.IsEnabled = picker.yzx() != null;
        }

        private void AcceptSelection()
        {
            // When nothing is selected, DialogResult stays unset, so activating an empty selection
            // leaves the dialog open.
            if (picker.yzx() != null)
            {
                SetSelectedObject(picker.yzx());
                DialogResult = true;
            }
        }

        public static bool ShowPicker(List<ModelObject> objects, ref ModelObject selected, IList<Group> groups, Window owner)
        {
            var dialog = new ModelObjectSelectionDialog();
            dialog.SetAvailableObjects(objects);
            dialog.SetSelectedObject(selected);
            dialog.SetGroups(groups);
            // Falls back to the window returned by AppServices.fpn when the caller passes no
            // owner.
            dialog.Owner = owner ?? AppServices.fpn();

            // accepted is true only when AcceptSelection set DialogResult to true.
            bool accepted = dialog.ShowDialog().Value;
            // On cancel, the caller's ref argument keeps its original value.
            if (accepted)
                selected = dialog.GetSelectedObject();
            return accepted;
        }
    }
}
