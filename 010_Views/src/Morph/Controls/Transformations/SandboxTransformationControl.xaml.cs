/*
 * Hosts a paste-data control that supplies the dataset of a SandboxTransformation. When pasted
 * data becomes a dataset, the handler stores it on the transformation, invalidates the
 * transformations in the project that depend on it, and shows the transformation properties again,
 * passing the project's AutoRun setting. A change in whether pasting is possible refreshes the
 * context's button states. The property-changed subscription hooks are overridden to do nothing.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.Engine;
using Morph.FSContracts;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for SandboxTransformationControl.xaml
    /// </summary>
    internal partial class SandboxTransformationControl : ActionEditorBase
    {
        #region Constructors

        /// ------------------------------------------------------------------------------------
        public SandboxTransformationControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Overridden methods
        
        /// ------------------------------------------------------------------------------------
        protected override void SubscribePropertyChangedHandlers()
        {
            // Nothing here
        }

        /// ------------------------------------------------------------------------------------
        protected override void UnsubscribePropertyChangedHandlers()
        {
            // Nothing here
        }

        /// ------------------------------------------------------------------------------------
        public override void Dispose()
        {
            // The child paste control is disposed first, then the base editor's own cleanup runs.
            ctlPasteData.Dispose();
            base.Dispose();
        }

        #endregion

        #region Public properties, events and methods

        /// ------------------------------------------------------------------------------------
        public SandboxTransformation CastedTransformation
        {
            // Reads the action through GetAction(); the cast throws InvalidCastException if it is
            // not a SandboxTransformation.
            get { return (SandboxTransformation) GetAction(); }
        }

        #endregion

        #region Private methods and event handlers

        /// ------------------------------------------------------------------------------------
        private void ctlPasteData_CanPasteChanged(object sender, EventArgs e)
        {
            GetContext().UpdateButtonStates();
        }

        /// ------------------------------------------------------------------------------------
        private void ctlPasteData_DatasetCreated(object sender, ObjectEventArgs<Dataset> e)
        {
            CastedTransformation.Dataset = e.Object;
            // Runs after the new dataset is assigned, because the transformations that depend on
            // this action now have different input.
            ModelServices.InvalidateDependentTransformations(GetProject(), GetAction());
            // The last argument passes the project's AutoRun setting along with the refresh.
            GetContext().ShowTransformationProperties(false, false, GetProject().AutoRun);
        }

        #endregion
    }
}
