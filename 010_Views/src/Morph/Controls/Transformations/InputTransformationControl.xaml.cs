/*
 * Lets the user paste data into an input transformation. A paste-state change asks the hosting
 * context to re-check whether a preview can run. A newly built dataset is stored on the
 * transformation, transformations that depend on it are invalidated in the project, and a preview
 * is shown using the project's AutoRun setting. Dispose releases the paste control before the base
 * editor.
 */
using System;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
    internal partial class InputTransformationControl : Views.ActionEditorBase
    {
        public InputTransformationControl()
        {
            this.InitializeComponent();
        }


        protected override void SubscribePropertyChangedHandlers()
        {
            // none
        }


        protected override void UnsubscribePropertyChangedHandlers()
        {
            // none
        }


        public override void Dispose()
        {
            this.ctlPasteData.Dispose();
            base.Dispose();
        }
        

        public InputTransformation CastedTransformation 
        {
            get
            {
                return (InputTransformation)this.GetAction();
            }
        }


        private void ctlPasteData_CanPasteChanged(object sender, EventArgs e)
        {
            this.GetContext().CanPreview();
        }
        
        
        private void ctlPasteData_DatasetCreated(object sender, ObjectEventArgs<Morph.FSContracts.Dataset> e)
        {
            this.CastedTransformation.Dataset = e.Object;
            // The dataset is assigned first, so later transformations are invalidated against the
            // new data before the preview is requested.
            Engine.ModelServices.InvalidateDependentTransformations(this.GetProject(), this.GetAction());

            this.GetContext().ShowPreview(false, false, this.GetProject().AutoRun);
        }
    }
}
