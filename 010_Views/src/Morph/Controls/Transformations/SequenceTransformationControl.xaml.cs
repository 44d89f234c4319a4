using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;

#pragma warning disable 1591
#pragma warning disable 1574

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for SequenceActionControl.xaml
    /// </summary>
    internal partial class SequenceActionControl : ActionEditorBase
    {
        public SequenceActionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Throws InvalidCastException if the bound action is not a SequenceAction.
        /// </summary>
        public SequenceAction CastedTransformation => (SequenceAction) Action;

        public override void ShowPropertiesOverride()
        {
            // Clones the stored count so edits in the editor never reach the step's own object
            // until Apply assigns it back.
            this.Count = this.CastedTransformation.Count.Clone();
        }

        public override void SetInitialFocus()
        {
            this.numCount.FocusEditor();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {

            // A change is recorded only when the edited count differs by Equals from the stored
            // one, so an unchanged value adds no entry.
            if  (!  ( ( Count).Equals(this.CastedTransformation.Count)))
            {
                propertyChanges.Add("Count", this.CastedTransformation.Count, Count);
            }
        }
        public override void Apply()
        {
            this.CastedTransformation.Count = this.Count;
        }
        public override bool Validate()
        {
            // Returns the result of Validate on the count editor, which decides whether the
            // panel's input is accepted.
            return this.numCount.Validate("Count", null);
        }

        private TypifiedNumber Count
        {
            get => this.numCount.TypifiedNumber;
            set => this.numCount.TypifiedNumber = value;
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1574
