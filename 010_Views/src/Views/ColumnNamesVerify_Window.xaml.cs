/*
 * Edits a column-names verification through eight workflow-info controls, one per property of the
 * verification handed to the base class. Initialize loads each control from the property of the
 * same name. ApplyPropertyChanges has each control add its edits to a shared change collection.
 * Reset calls ApplyChanges on every control. All three methods walk the controls in the same
 * order.
 */
namespace Views
{
    using Morph.CSContracts.Actions.Verify;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    internal sealed partial class ColumnNamesVerificationEditor : VerifyActionPanelBase
    {
        public ColumnNamesVerificationEditor(VerificationBase verification) : base(verification)
        {
            // Creates the XAML-declared controls used by the methods below; they are null until
            // this call.
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast runs on every read, so a verification of any other type fails here with
        /// InvalidCastException.
        /// </summary>
        private ColumnNamesVerification ColumnNamesVerification
        {
            get
            {
                return (ColumnNamesVerification)this.GetVerification();
            }
        }

        public override void Initialize()
        {
            this.NamesFromColumn.LoadWorkflowInfoControl(this.ColumnNamesVerification.NamesFromColumn);

            this.Characters.LoadWorkflowInfoControl(this.ColumnNamesVerification.Characters);

            this.ColumnExists.LoadWorkflowInfoControl(this.ColumnNamesVerification.ColumnExists);

            this.ColumnDoesNotExist.LoadWorkflowInfoControl(this.ColumnNamesVerification.ColumnDoesNotExist);

            this.AllColumnNamesContain.LoadWorkflowInfoControl(this.ColumnNamesVerification.AllColumnNamesContain);

            this.NoColumnNameContains.LoadWorkflowInfoControl(this.ColumnNamesVerification.NoColumnNameContains);

            this.ColumnCountLess.LoadWorkflowInfoControl(this.ColumnNamesVerification.ColumnCountLess);

            this.ColumnCountGreater.LoadWorkflowInfoControl(this.ColumnNamesVerification.ColumnCountGreater);
        }

        /// <summary>
        /// All eight controls, the two column-count controls too, record their changes through
        /// CollectChanges.
        /// </summary>
        public override void ApplyPropertyChanges(NamedItemCollection changes)
        {
            this.NamesFromColumn.CollectChanges(changes);

            this.Characters.CollectChanges(changes);

            this.ColumnExists.CollectChanges(changes);

            this.ColumnDoesNotExist.CollectChanges(changes);

            this.AllColumnNamesContain.CollectChanges(changes);

            this.NoColumnNameContains.CollectChanges(changes);

            this.ColumnCountLess.CollectChanges(changes);

            this.ColumnCountGreater.CollectChanges(changes);
        }

        /// <summary>
        /// Touches only the controls, never the verification object, and calls each control's
        /// ApplyChanges in the same order as Initialize.
        /// </summary>
        public override void Reset()
        {
            this.NamesFromColumn.ApplyChanges();

            this.Characters.ApplyChanges();

            this.ColumnExists.ApplyChanges();

            this.ColumnDoesNotExist.ApplyChanges();

            this.AllColumnNamesContain.ApplyChanges();

            this.NoColumnNameContains.ApplyChanges();

            this.ColumnCountLess.ApplyChanges();

            this.ColumnCountGreater.ApplyChanges();
        }
    }
}
